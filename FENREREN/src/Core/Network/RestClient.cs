/*
 * Thin layer over HttpAsyncClient. Each constructor creates one client from a base URL plus either
 * a MonoBehaviour or a CoroutineQueue, with token providers in the internal overloads. Each verb
 * method forwards its arguments unchanged and returns the client's enumerator. The given handler
 * is wrapped in a lambda that calls it with the raw response, so a null handler throws only when
 * that lambda runs, not at call time.
 */
using System.Collections;
using System.Collections.Generic;

namespace FENREREN.Core.Network
{
    /// <summary>
    /// Rest client class.
    /// </summary>
    public class RestClient
    {
        /// <summary>
        /// Assigned once by whichever constructor runs, and shared by all four verb methods.
        /// </summary>
        internal HttpAsyncClient httpClient;

        public RestClient(string baseUrl, UnityEngine.MonoBehaviour context)
        {
            httpClient = new HttpAsyncClient(baseUrl, context);
        }

        public RestClient(string baseUrl, FENREREN.Core.Utils.CoroutineQueue queue)
        {
            httpClient = new HttpAsyncClient(baseUrl, queue);
        }

        /// <summary>
        /// The token-provider overloads are internal; FENRERENRestClient's constructors chain to
        /// them.
        /// </summary>
        internal RestClient(string baseUrl, Dictionary<string, ITokenProvider> tokenProviders, UnityEngine.MonoBehaviour context)
        {
            httpClient = new HttpAsyncClient(baseUrl, tokenProviders, context);
        }

        internal RestClient(string baseUrl, Dictionary<string, ITokenProvider> tokenProviders, FENREREN.Core.Utils.CoroutineQueue queue)
        {
            httpClient = new HttpAsyncClient(baseUrl, tokenProviders, queue);
        }

        public IEnumerator getMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, HttpResponseHandler eventHandler)
        {
            // The lambda only forwards, so the handler gets exactly what the client delivers,
            // including a null response.
            return httpClient.getMethod(path, contentType, header, requestParams, (responseData) =>
            {
                eventHandler(responseData);
            });
        }

        public IEnumerator postMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, HttpResponseHandler eventHandler)
        {
            return httpClient.postMethod(path, contentType, header, requestParams, (responseData) =>
            {
                eventHandler(responseData);
            });
        }

        public IEnumerator putMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, HttpResponseHandler eventHandler)
        {
            return httpClient.putMethod(path, contentType, header, requestParams, (responseData) =>
            {
                eventHandler(responseData);
            });
        }

        public IEnumerator deleteMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, HttpResponseHandler eventHandler)
        {
            return httpClient.deleteMethod(path, contentType, header, requestParams, (responseData) =>
            {
                eventHandler(responseData);
            });
        }
    }
}
