/*
 * Holds a named group and its subscriber callbacks, with the list started empty so callers can add
 * to it directly.
 */
using System.Collections.Generic;

namespace FENREREN.Core.GroupMonitorService
{
    class Group
    {
        public Group(string name)
        {
            this.Name = name;
            this.MonitorsCallback = new List<MonitorServiceCallback>();
        }

        public string Name { get; set; }

        public List<MonitorServiceCallback> MonitorsCallback { get; set; }
    }
}
