/*
 * A lazily created single instance maps group names to Group objects and passes each posted
 * message to every callback subscribed under that message's group name. Subscribe creates the
 * group on first use, Unsubscribe only removes from a group that already exists, and Post calls
 * the callbacks in subscription order.
 */
using System.Collections.Generic;

namespace FENREREN.Core.GroupMonitorService
{
    class GroupMonitorServiceHandler
    {
        private static GroupMonitorServiceHandler sInstance;

        private GroupMonitorServiceHandler()
        {
            this.GroupMap = new Dictionary <string, Group> ();
        }

        public static GroupMonitorServiceHandler Instance
        {
            get
            {
                if(sInstance == null)
                {
                    sInstance = new GroupMonitorServiceHandler();
                }
                return sInstance;
            }
        }

        public Dictionary <string , Group> GroupMap { get; private set; }

        public void Subscribe (string groupName ,  MonitorServiceCallback callback)
        {
            // Subscribing the same callback twice adds it twice, so it is then called twice per
            // Post.
            if(GroupMap.ContainsKey(groupName))
            {
                Group targetGroup = GroupMap[groupName];
                targetGroup.MonitorsCallback.Add(callback);
            }else
            {
                Group newGroup = new Group(groupName);
                newGroup.MonitorsCallback.Add(callback);

                GroupMap.Add(groupName , newGroup);
            }
        }

        public void Unsubscribe (string groupName , MonitorServiceCallback callback)
        {
            if(GroupMap.ContainsKey(groupName))
            {
                Group targetGroup = GroupMap[groupName];
                // List.Remove drops only the first matching delegate, and an unknown group or
                // callback is ignored.
                targetGroup.MonitorsCallback.Remove(callback);
            }
        }

        public virtual void Post (GMSMessage value)
        {
            // A null message, or one for a group nobody has subscribed to, is dropped silently.
            // Callbacks must not subscribe or unsubscribe to this group while Post runs, because
            // changing the list during foreach throws.
            if(value != null && GroupMap.ContainsKey(value.GroupName))
            {
                Group targetGroup = GroupMap[value.GroupName];

                foreach (var callback in targetGroup.MonitorsCallback)
                {
                    callback(value);
                }
            }
        }
    }
}
