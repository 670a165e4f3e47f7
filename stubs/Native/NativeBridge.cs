// Stand-in for the platform's native plug-in on the device (the UnityBridgePlugin component that Platform.Init finds
// in the first scene): there is no device here, so each request is logged, and local notifications are kept as
// scheduled (id -> message and seconds until shown) instead of being shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FENREREN
{
    public class NativeBridge : UnityBridgePlugin
    {
        internal readonly Dictionary<string, KeyValuePair<string, double>> Notifications = new Dictionary<string, KeyValuePair<string, double>>();

        public override string GetUserAgent()
        {
            return "Mozilla/5.0 (" + SystemInfo.operatingSystem + "; " + SystemInfo.deviceModel + ")";
        }

        public override void ReceiveMessage(string method, object[] args)
        {
            Debug.Log("NativeBridge: " + method + " " + string.Join(", ", Array.ConvertAll(args ?? new object[0], a => a == null ? "null" : a.ToString())));
            lock (Notifications)
            {
                if (method == "FENRERENScheduleNotifications")
                {
                    // A time of 0 (or no message) cancels the notification of that id.
                    double time = Convert.ToDouble(args[2]);
                    if (time > 0 && args[1] != null) Notifications[(string)args[0]] = new KeyValuePair<string, double>((string)args[1], time);
                    else Notifications.Remove((string)args[0]);
                }
                else if (method == "FENRERENRemoveNotifications")
                {
                    foreach (string id in ((string)args[0]).Split(new[] { "[sep]" }, StringSplitOptions.RemoveEmptyEntries)) Notifications.Remove(id);
                }
            }
        }
    }
}
