using System;
using System.Collections;
using FENREREN.Core.Network;
using FENREREN.Core.Utils;
using UnityEngine;

namespace FENREREN
{
    /// <summary>
    /// Static entry to the platform: its settings, server, REST client and coroutine runner.
    /// Settings must be set before Init, which starts FENRERENMainMono.
    /// </summary>
    public static class FENRERENMain
    {
        private static string sPlatformServer;

        public static INPNFSettings Settings { get; set; }

        /// <summary>
        /// Base URL of the backend; read from the settings file unless Platform.Init has set it.
        /// </summary>
        public static string PlatformServer
        {
            get { return sPlatformServer ?? (sPlatformServer = PlatformSettings.Load().PlatformServer); }
            internal set { sPlatformServer = value; }
        }

        internal static FENRERENRestClient RestClient { get; set; }

        /// <summary>
        /// When set, coroutines run on this queue instead of the platform component.
        /// </summary>
        internal static CoroutineQueue Queue { get; set; }

        /// <summary>
        /// Raised once the file caches and the cached user have loaded.
        /// </summary>
        public static EventHandler<LoadCompleteArgs> LoadInvoker;

        /// <summary>
        /// Raised when the device profile was sent again after a resume.
        /// </summary>
        public static EventHandler InitProfileInvoker;

        internal static FENRERENMainMono Instance
        {
            get { return FENRERENMainMono.Instance; }
        }

        public static void Init()
        {
            FENRERENMainMono.Instantiate();
        }

        /// <summary>
        /// Returns null in queue mode.
        /// </summary>
        internal static Coroutine StartCoroutine(IEnumerator routine)
        {
            if (Queue != null)
            {
                Queue.StartCoroutine(routine);
                return null;
            }
            return Instance.StartCoroutine(routine);
        }
    }
}
