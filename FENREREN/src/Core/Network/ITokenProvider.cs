using System.Collections;

namespace FENREREN.Core.Network
{
    /// <summary>
    /// Supplies the access token sent under its header name; GenerateAccessToken is run as a
    /// coroutine when AccessToken is null.
    /// </summary>
    internal interface ITokenProvider
    {
        string AccessToken { get; set; }

        IEnumerator GenerateAccessToken();
    }
}
