using FENREREN.Core.Users.Tracking;

namespace FENREREN
{
    /// <summary>
    /// Holds the device profile that the platform reports.
    /// </summary>
    public interface IUserTrackingController
    {
        DeviceProfile DeviceProfile { get; }
    }
}
