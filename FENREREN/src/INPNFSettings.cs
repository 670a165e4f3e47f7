using FENREREN.Core.Analytics;
using FENREREN.Core.Users.Tracking;

namespace FENREREN
{
    /// <summary>
    /// The app's credentials and version, the device profile and the native analytics object.
    /// </summary>
    public interface INPNFSettings
    {
        string AppId { get; }

        string AppSecret { get; }

        string AppVersion { get; }

        DeviceProfile DeviceProfile { get; }

        INPNFAnalytics Analytics { get; }
    }
}
