namespace FENREREN.Core.GroupMonitorService
{
    /// <summary>
    /// Called with each message posted to a group it subscribed to.
    /// </summary>
    internal delegate void MonitorServiceCallback(GMSMessage value);
}
