using System.Collections.Generic;
using FENREREN.Core;

namespace FENREREN.SocialGraph
{
    /// <summary>
    /// A friend of the user, as the social graph returns it.
    /// </summary>
    public class Friend : FENRERENModel
    {
        internal Friend(Dictionary<string, object> dictionary) : base(dictionary) {}
    }
}
