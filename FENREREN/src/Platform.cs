using System;
using FENREREN.Core;
using FENREREN.Core.Users.Tracking;
using FENREREN.Core.Utils;
using UnityEngine;

namespace FENREREN
{
    /// <summary>
    /// Starts the platform for the game.
    /// </summary>
    public static class Platform
    {
        /// <summary>
        /// Reads the settings, builds the device profile through the scene's native bridge (if
        /// any), then starts FENRERENMain. The callback gets null once the caches and the cached
        /// user have loaded, or the error that stopped the start.
        /// </summary>
        public static void Init(Action<FENRERENError> callback)
        {
            PlatformSettings settings;
            try
            {
                settings = PlatformSettings.Load();
            }
            catch (Exception e)
            {
                Logger.C("Platform: cannot read the settings: " + e.Message);
                if (callback != null)
                {
                    callback(new FENRERENError(FENRERENError.Code.OTHER_ERROR_CODE, e.Message));
                }
                return;
            }

            UnityBridgePlugin bridge = UnityEngine.Object.FindObjectOfType(typeof(UnityBridgePlugin)) as UnityBridgePlugin;
            FENRERENBridge.Instance.Bridge = bridge;
            UserTrackingController tracking = new UserTrackingController(bridge);
            tracking.DeviceProfile = CreateDeviceProfile(bridge == null ? null : bridge.GetUserAgent());
            settings.DeviceProfile = tracking.DeviceProfile;

            FENRERENMain.PlatformServer = settings.PlatformServer;
            FENRERENMain.Settings = settings;
            EventHandler<LoadCompleteArgs> onLoad = null;
            onLoad = (sender, args) =>
            {
                FENRERENMain.LoadInvoker -= onLoad;
                if (callback != null)
                {
                    callback(null);
                }
            };
            FENRERENMain.LoadInvoker += onLoad;
            FENRERENMain.Init();
        }

        private static DeviceProfile CreateDeviceProfile(string userAgent)
        {
            if (Util.GetPlatform() == "android")
            {
                AndroidDeviceProfile profile = new AndroidDeviceProfile();
                profile.SetAndroidDeviceInfo(userAgent);
                return profile;
            }
            return new DeviceProfile();
        }
    }
}
