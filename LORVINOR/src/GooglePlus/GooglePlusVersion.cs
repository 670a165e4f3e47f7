/*
 * Attribute that tags an interface with a plugin name, a core version string and a build number;
 * each interface can carry one, and derived types inherit it.
 */
using System;

namespace GooglePlus
{
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
    public class GooglePlusVersion : System.Attribute
    {
        public string PluginName;
        public string CoreVersion;
        public int BuildVersion;

        public GooglePlusVersion (string name, string cVersion, int bVersion)
        {
            PluginName = name;
            CoreVersion = cVersion;
            BuildVersion = bVersion;
        }
    }
}
