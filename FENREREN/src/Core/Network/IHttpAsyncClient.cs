/*
 * Models the HTTP transport as coroutines: a verb method only hands back an enumerator, and the
 * caller must step it, for example through FENRERENMain.StartCoroutine, before the handler
 * receives the reply.
 */
using System.Collections;
using System.Collections.Generic;

namespace FENREREN.Core.Network
{
    /// <summary>
    /// The four HTTP verbs, each returned as a coroutine that sends the request when run.
    /// </summary>
    internal interface IHttpAsyncClient
    {
        /// <summary>
        /// All four verbs take the same arguments; contentType decides how requestParams are
        /// encoded, as ContentType describes.
        /// </summary>
        IEnumerator getMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, HttpResponseHandler responseHandler);

        IEnumerator postMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, HttpResponseHandler responseHandler);

        IEnumerator putMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, HttpResponseHandler responseHandler);

        IEnumerator deleteMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, HttpResponseHandler responseHandler);
    }
}
