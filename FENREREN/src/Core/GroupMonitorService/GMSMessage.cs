/*
 * Carries one group monitor message: the target group name, the sender name, and an Info payload
 * that the constructor leaves null.
 */
using System.Collections.Generic;

namespace FENREREN.Core.GroupMonitorService
{
    class GMSMessage
    {
        public GMSMessage(string groupName, string Sender)
        {
            this.GroupName = groupName;
            this.Sender = Sender;
        }

        public string GroupName { get; set; }

        public string Sender { get; set; }

        public Dictionary <string,object> Info { get; set; }
    }
}
