/*
 * Lets the platform schedule and cancel local notifications by passing requests to the native side
 * through FENRERENBridge. A single lazily created manager is shared, and its nested Lifecycle
 * listener subscribes ScheduleNotifications to "SCHEDULE_LOCAL_NOTIFICATIONS" group monitor
 * messages on platform start and on every resume. Each such message's notificationId, message and
 * time are read and forwarded as a "FENRERENScheduleNotifications" bridge message. Removal joins
 * the ids into one string and sends it as "FENRERENRemoveNotifications".
 */
namespace FENREREN.LocalNotifications
{
    using System;
    using System.Collections.Generic;
    using FENREREN.Core.GroupMonitorService;
    using FENREREN.Core.Utils;

    /// <summary>
    /// Local Notifications manager.
    /// </summary>
    internal class LocalNotificationsManager
    {
        /// <summary>
        /// The s instance.
        /// </summary>
        private static LocalNotificationsManager sInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalNotificationsManager"/> class.
        /// </summary>
        private LocalNotificationsManager()
        {
            Logger.I("Local Notifications is on");
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static LocalNotificationsManager Instance
        {
            get
            {
                // The manager is built on first access only, so the "Local Notifications is on"
                // log line appears once for the shared instance.
                if (sInstance == null)
                {
                    sInstance = new LocalNotificationsManager();
                }

                return sInstance;
            }
        }

        internal void SubscribeGroupMonitorService()
        {
            // This runs from both OnPlatformStart and OnApplicationResume; the handler is taken
            // off first, so it stays registered once however often this runs.
            GroupMonitorServiceHandler.Instance.Unsubscribe("SCHEDULE_LOCAL_NOTIFICATIONS", this.ScheduleNotifications);
            GroupMonitorServiceHandler.Instance.Subscribe("SCHEDULE_LOCAL_NOTIFICATIONS", this.ScheduleNotifications);
        }

        private void ScheduleNotifications(GMSMessage value)
        {
            string notificationId = value.Info["notificationId"] as string;
            string message = value.Info["message"] as string;
            // Convert.ToInt32 rounds a fractional value to the nearest even integer, so 2.5
            // becomes 2 and 3.5 becomes 4. The int then widens back to double for the call below.
            int time = Convert.ToInt32(value.Info["time"]);
            this.ScheduleLocalNotifications(notificationId, message, time);
        }

        private void RemoveNotifications(GMSMessage value)
        {
            List<string> notificationIds = value.Info["notificationIds"] as List<string>;
            this.RemoveOutDatedLocalNotifications(notificationIds);
        }

        internal void ScheduleLocalNotifications(string notificationId, string message, double time)
        {
            // The id, text and time are handed to the bridge unchanged, as the arguments of the
            // named message.
            FENRERENBridge.Instance.SendMessage("FENRERENScheduleNotifications", notificationId, message, time);
        }

        internal void RemoveOutDatedLocalNotifications(List<string> notificationIds)
        {
            string identifiers = string.Empty;
            // Every id, including the last, is followed by "[sep]", so ["a", "b"] yields
            // "a[sep]b[sep]", and an empty list sends an empty string.
            foreach (string notificationId in notificationIds)
            {
                identifiers += notificationId + "[sep]";
            }

            FENRERENBridge.Instance.SendMessage("FENRERENRemoveNotifications", identifiers);
        }

        [LifecycleListener]
        internal class Lifecycle : ILifecycleListener
        {
            private LocalNotificationsManager mNotificationCenter;

            public Lifecycle()
            {
                // Building this listener also creates the shared manager if it does not exist yet.
                this.mNotificationCenter = LocalNotificationsManager.Instance;
            }

            public void OnAwake()
            {
                // empty
            }

            public void OnStart()
            {
                // empty
            }

            public void OnPlatformStart()
            {
                this.mNotificationCenter.SubscribeGroupMonitorService();
            }

            public void OnApplicationPause()
            {
                // empty
            }

            public void OnApplicationResume()
            {
                this.mNotificationCenter.SubscribeGroupMonitorService();
            }

            public void OnApplicationQuit()
            {
                // empty
            }
        }
    }
}
