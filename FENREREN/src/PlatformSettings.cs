using System;
using System.Collections.Generic;
using System.IO;
using FENREREN.Core.Analytics;
using FENREREN.Core.Users.Tracking;
using FENREREN.Lib.JsonUtil;

namespace FENREREN
{
    /// <summary>
    /// The SDK settings, read from a JSON file shipped with the game: the file named by the
    /// FENREREN_SETTINGS environment variable, else FENREREN/settings.json under the working
    /// directory. Keys: appId, appSecret, appVersion, platformServer.
    /// </summary>
    internal class PlatformSettings : INPNFSettings
    {
        private const string PATH_VARIABLE = "FENREREN_SETTINGS";
        private const string DEFAULT_PATH = "FENREREN/settings.json";

        public string AppId { get; private set; }

        public string AppSecret { get; private set; }

        public string AppVersion { get; private set; }

        public string PlatformServer { get; private set; }

        public DeviceProfile DeviceProfile { get; internal set; }

        /// <summary>
        /// The native analytics plugin.
        /// </summary>
        public INPNFAnalytics Analytics { get; private set; }

        internal static PlatformSettings Load()
        {
            string path = Environment.GetEnvironmentVariable(PATH_VARIABLE);
            Dictionary<string, object> data = JsonUtil.Deserialize(File.ReadAllText(string.IsNullOrEmpty(path) ? DEFAULT_PATH : path));
            if (data == null)
            {
                throw new InvalidDataException("FENREREN settings are not a JSON object");
            }
            PlatformSettings settings = new PlatformSettings();
            settings.AppId = (string)data["appId"];
            settings.AppSecret = (string)data["appSecret"];
            settings.AppVersion = (string)data["appVersion"];
            settings.PlatformServer = (string)data["platformServer"];
            settings.Analytics = new NativeAnalytics();
            return settings;
        }
    }
}
