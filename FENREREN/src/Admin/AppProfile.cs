/*
 * Copies the app credentials and version from the app settings, and the admin credentials when
 * given, into one serializable object whose values only its own constructor sets.
 */
using System;

namespace FENREREN.Admin
{
    /// <summary>
    /// App and admin credentials checked together; admin settings may be null. Cached once
    /// verified.
    /// </summary>
    [Serializable]
    internal class AppProfile
    {
        internal AppProfile(INPNFSettings appSettings, IAdminSettings adminSettings)
        {
            AppId = appSettings.AppId;
            AppSecret = appSettings.AppSecret;
            AppVersion = appSettings.AppVersion;
            // Without admin settings, AdminId and AdminSecret stay null; appSettings is read with
            // no null check and must be non-null.
            if (adminSettings != null)
            {
                AdminId = adminSettings.AdminId;
                AdminSecret = adminSettings.AdminSecret;
            }
        }

        internal string AppId { get; private set; }

        internal string AppSecret { get; private set; }

        internal string AppVersion { get; private set; }

        internal string AdminId { get; private set; }

        internal string AdminSecret { get; private set; }
    }
}
