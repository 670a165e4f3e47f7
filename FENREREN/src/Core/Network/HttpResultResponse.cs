using System.Collections.Generic;

namespace FENREREN.Core.Network
{
    /// <summary>
    /// Receives the fields a tracking request read from its reply.
    /// </summary>
    internal delegate void HttpResultResponse(Dictionary<string, object> responseParams);
}
