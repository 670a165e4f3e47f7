/*
 * Keeps one lazily created shared object that owns a VersionController and starts its version
 * lookups as coroutines, handing each result and error to the caller's callback.
 */
using FENREREN.Core.Utils;
using System;

namespace FENREREN.Core.Configuration
{
    internal class VersionManager
    {
        /// <summary>
        /// Stays null until Instance is first read.
        /// </summary>
        private static VersionManager sInstance;
        private VersionController mController;

        /// <summary>
        /// Private, so Instance is the only way to get one; building it logs once and creates the
        /// controller.
        /// </summary>
        private VersionManager()
        {
            Logger.I("Version Manager is on");
            mController = new VersionController();
        }

        public static VersionManager Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new VersionManager();
                }

                return sInstance;
            }
        }

        /// <summary>
        /// Fetches the version with the given id and passes it to the callback
        /// </summary>
        internal void GetVersionById(string versionId, bool includeCustom, Action<Version, FENRERENError> callback)
             => FENRERENMain.StartCoroutine(mController.GetVersionById(versionId, includeCustom, (version, error) => { callback?.Invoke(version, error); }));
    }
}
