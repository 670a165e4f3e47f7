/*
 * Sends REST calls as Unity coroutines. Each public verb method returns the enumerator of send,
 * which does the following in order: checks the parameters, waits out any token refresh and the
 * shared in-flight limit, and fills missing access tokens. It then builds the URL, body and
 * headers and polls the Request each frame until it is done. Coroutines run on a MonoBehaviour or
 * on a CoroutineQueue, depending on the constructor used. Failed GETs (no response or status 500)
 * and any 401 while token providers exist are restarted as new coroutines with a higher retry
 * count, and results reach the caller only through the HttpResponseHandler.
 */
namespace FENREREN.Core.Network
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Security;
    using System.Security;
    using System.Text;
    using System.Threading;
    using FENREREN.Core.Utils;
    using FENREREN.Lib.HTTP;
    using FENREREN.Lib.JsonUtil;
    using FENREREN.Lib.MiniJSON;
    using UnityEngine;

    internal class HttpAsyncClient : IHttpAsyncClient
    {
        private const int MAX_RETRIES = 5;
        private const string METHOD_GET = "GET";
        private const string METHOD_POST = "POST";
        private const string METHOD_PUT = "PUT";
        private const string METHOD_DELETE = "DELETE";
        private const float HTTP_REQUEST_TIMEOUT = 60f;
        /// <summary>
        /// Set to 64000 in the static constructor and compared with the UTF-8 byte count of the
        /// serialized "custom" parameter.
        /// </summary>
        private static readonly int MAX_BYTES_IN_CUSTOM;
        /// <summary>
        /// Taken from ThreadPool.GetMaxThreads. send waits frame by frame while this minus
        /// sNumWorkerThreads is zero or less. sNumWorkerThreads is static, so requests from every
        /// client instance share one count.
        /// </summary>
        private static readonly int MAX_WORKER_THREADS;
        private static int sNumWorkerThreads;

        protected string mBaseUrl;
        private Dictionary<string, ITokenProvider> mTokenProviders;

        /// <summary>
        /// prepareCookies copies this collection into a new container each time; a null collection
        /// gives an empty container.
        /// </summary>
        public static CookieCollection sCookies;
        public static string sCookie;
        private MonoBehaviour mContext;
        private CoroutineQueue mQueue;
        /// <summary>
        /// Set while a token provider generates a token; other sends on this instance stall at the
        /// start of send each frame until it is cleared.
        /// </summary>
        private bool mRefreshingToken;

        /// <summary>
        /// Base URL falls back to empty. The MonoBehaviour hosts every coroutine this client
        /// starts, and mQueue stays null.
        /// </summary>
        internal HttpAsyncClient(string baseUrl, MonoBehaviour context)
        {
            mBaseUrl = baseUrl ?? string.Empty;
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }
            mContext = context;
        }

        /// <summary>
        /// Queue-backed variant: mContext stays null, so StartCoroutine routes to the queue and
        /// token generation is stepped by hand inside send.
        /// </summary>
        internal HttpAsyncClient(string baseUrl, CoroutineQueue queue)
        {
            mBaseUrl = baseUrl ?? string.Empty;
            if (queue == null)
            {
                throw new System.ArgumentNullException("queue");
            }
            mQueue = queue;
        }

        /// <summary>
        /// Dictionary keys become request header names and each provider's AccessToken becomes that
        /// header's value.
        /// </summary>
        internal HttpAsyncClient(string baseUrl, Dictionary<string, ITokenProvider> tokenProviders, MonoBehaviour context)
            : this(baseUrl, context)
        {
            mTokenProviders = tokenProviders;
        }

        internal HttpAsyncClient(string baseUrl, Dictionary<string, ITokenProvider> tokenProviders, CoroutineQueue queue)
            : this(baseUrl, queue)
        {
            mTokenProviders = tokenProviders;
        }

        /// <summary>
        /// Only the worker-thread figure from ThreadPool.GetMaxThreads is kept; the completion-port
        /// count is discarded.
        /// </summary>
        static HttpAsyncClient()
        {
            MAX_BYTES_IN_CUSTOM = 64 * 1000;
            int maxThreadCountA, maxThreadCount;
            ThreadPool.GetMaxThreads(out maxThreadCountA, out maxThreadCount);
            Logger.I("HttpAsyncClient: Maximum worker threads = " + maxThreadCountA);
            MAX_WORKER_THREADS = maxThreadCountA;
            sNumWorkerThreads = 0;
        }

        private CookieContainer prepareCookies()
        {
            CookieContainer cookieContainer = new CookieContainer();
            if (sCookies != null)
            {
                cookieContainer.Add(sCookies);
            }
            return cookieContainer;
        }

        private Request prepareRequestInfo(string method, string path, ContentType contentType, Dictionary<string, object> requestParams, Dictionary<string, string> header)
        {
            string formattedURL = requestURLFormatter(method, path, contentType, requestParams);
            var requestInfo = new Request(method, formattedURL);

            string requestContent = null;
            if (method != METHOD_GET)
            {
                // A DELETE without parameters still gets a body. An empty map serializes to "{}"
                // for JSON or "" for form encoding, whereas POST or PUT with null parameters sends
                // "".
                if (method == METHOD_DELETE && requestParams == null)
                {
                    requestParams = new Dictionary<string, object>();
                }

                requestContent = requestParamsFormatter(contentType, requestParams);
                var bytes = System.Text.Encoding.UTF8.GetBytes(requestContent);
                requestInfo.bytes = bytes;
            }
            if (header != null)
            {
                foreach (var key in header.Keys)
                {
                    requestInfo.headers.Add(key, header[key]);
                }
            }
            // A Content-Type supplied in the caller's header map takes precedence; otherwise one
            // derived from contentType is added.
            if (!requestInfo.headers.Contains("Content-Type"))
            {
                requestInfo.headers.Add("Content-Type", RestConfigurationUtils.GetRestConfigurationTypeString(contentType));
            }
            return requestInfo;
        }

        private string requestParamsFormatter(ContentType contentType, Dictionary<string, object> requestParams)
        {
            if (requestParams == null)
            {
                return string.Empty;
            }
            // Form-encoded bodies reuse the query string format, so keys and values are sent
            // URL-escaped.
            if (contentType == ContentType.APPLICATION_X_WWW_FORM_URLENCODED)
            {
                return queryStringFormatter(requestParams);
            }
            return Json.Serialize(requestParams);
        }

        private string requestURLFormatter(string method, string path, ContentType contentType, Dictionary<string, object> requestParams)
        {
            Uri combinedPath = new Uri(new Uri(mBaseUrl), path);
            // Form-encoded requests never carry parameters in the URL, whatever the method.
            if (contentType == ContentType.APPLICATION_X_WWW_FORM_URLENCODED)
            {
                return combinedPath.ToString();
            }
            return JsonURLFormatter(method, combinedPath, requestParams);
        }

        private string JsonURLFormatter(string method, Uri combinedPath, Dictionary<string, object> requestParams)
        {
            if (method == METHOD_GET)
            {
                // The '?' is appended even with no parameters. For example, a GET on "users" with
                // a null map ends in "users?".
                return combinedPath.ToString() + "?" + queryStringFormatter(requestParams);
            }
            return combinedPath.ToString();
        }

        /// <summary>
        /// Joins URL-escaped key=value pairs with '&amp;', using ToString on each value; for example {a:1,
        /// b:"x"} gives "a=1&amp;b=x". A null or empty map gives "".
        /// </summary>
        private string queryStringFormatter(Dictionary<string, object> requestParams)
        {
            string queryString = string.Empty;
            if (requestParams != null && requestParams.Count > 0)
            {
                foreach (string key in requestParams.Keys)
                {
                    queryString += Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(Convert.ToString(requestParams[key])) + "&";
                }
                queryString = queryString.Remove(queryString.Length - 1);
            }
            return queryString;
        }

        /// <summary>
        /// Only the "custom" entry is measured. Anything whose serialized form exceeds 64000 UTF-8
        /// bytes is rejected, and requests without that key always pass.
        /// </summary>
        private bool ValidateRequest(Dictionary<string, object> requestParams)
        {
            if (requestParams != null && requestParams.ContainsKey("custom"))
            {
                UTF8Encoding encoding = new UTF8Encoding();
                int numBytesInCustom = encoding.GetByteCount(JsonUtil.Serialize(requestParams["custom"]));
                if (numBytesInCustom > MAX_BYTES_IN_CUSTOM)
                {
                    return false;
                }
            }
            return true;
        }

        private IEnumerator send(string method, string path, Dictionary<string, string> header, ContentType contentType, Dictionary<string, object> requestParams, HttpResponseHandler responseHandler, int retries)
        {
            // Rejections before sending are reported as synthetic status 500 responses, and the
            // coroutine ends without touching the network.
            if (!ValidateRequest(requestParams))
            {
                responseHandler(HttpResponse.Create(path, method, 500, "Maxmium size of custom field is 64kB", contentType));
                yield break;
            }
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                responseHandler(HttpResponse.Create(path, method, 500, "NotReachable", contentType));
                yield break;
            }
            while (mRefreshingToken)
            {
                yield return null;
            }
            Logger.I("HttpAsyncClient: available worker threads = " + (MAX_WORKER_THREADS - sNumWorkerThreads));
            // The slot is taken only later, after token checks. A send that yields during token
            // generation therefore holds no slot yet.
            while ((MAX_WORKER_THREADS - sNumWorkerThreads) <= 0)
            {
                Logger.W("HttpAsyncClient: no available worker threads!");
                yield return null;
            }
            if (mTokenProviders != null && mTokenProviders.Count > 0)
            {
                foreach (ITokenProvider tokenProvider in mTokenProviders.Values)
                {
                    // A null token triggers generation. Afterwards the token is checked again, and
                    // failure ends the request with a response carrying only Exception (Status
                    // stays 0).
                    if (tokenProvider.AccessToken == null)
                    {
                        mRefreshingToken = true;
                        IEnumerator IEtoken = tokenProvider.GenerateAccessToken();
                        if (mContext != null)
                        {
                            yield return StartCoroutine(IEtoken);
                        }
                        else
                        {
                            // Without a MonoBehaviour, the generator is stepped once per frame.
                            // Values it yields, such as a WaitForSeconds, are ignored and just
                            // cost one frame each.
                            while (IEtoken.MoveNext()) { yield return null; }
                        }
                        if (tokenProvider.AccessToken == null)
                        {
                            Logger.C("Auth: Unable to generate a new access token!");
                            HttpResponse http_response = new HttpResponse();
                            http_response.Exception = "Unable to generate a new access token!";
                            responseHandler(http_response);
                            mRefreshingToken = false;
                            yield break;
                        }
                    }
                }
                mRefreshingToken = false;
            }
            // Freed again once the Request reports isDone. Nothing between these two points exits
            // early.
            sNumWorkerThreads++;

            Request r = prepareRequestInfo(method, path, contentType, requestParams, header);
            r.timeout = HTTP_REQUEST_TIMEOUT;
            if (mTokenProviders != null && mTokenProviders.Count > 0)
            {
                foreach (KeyValuePair<string, ITokenProvider> pair in mTokenProviders)
                {
                    r.headers.Add(pair.Key, pair.Value.AccessToken);
                }
            }
            r.Send();
            while (!r.isDone)
            {
                yield return null;
            }
            sNumWorkerThreads--;
            if (r.exception != null)
            {
                // These are exact type comparisons, so only these two exception types skip the
                // retry logic and are returned as status 500; subclasses fall through.
                if (r.exception.GetType() == typeof(SecurityException) || r.exception.GetType() == typeof(System.Security.Authentication.AuthenticationException))
                {
                    responseHandler(HttpResponse.Create(path, method, 500, r.exception.Message, contentType));
                    yield break;
                }
            }
            // Retries run as new coroutines and this one ends. A caller yielding on the returned
            // enumerator resumes before the retried request finishes; only responseHandler sees
            // its result.
            if (retries < MAX_RETRIES)
            {
                if (method == METHOD_GET)
                {
                    if (r == null || r.response == null || r.response.status == 500)
                    {
                        Logger.W("Server request failed: retry count=" + retries);
                        // The delay doubles per attempt: 1, 2, 4, 8 and 16 seconds for retry
                        // counts 0 to 4. The attempt with count 5 is delivered as is.
                        yield return new WaitForSeconds(Mathf.Pow(2, retries));
                        StartCoroutine(send(method, path, header, contentType, requestParams, responseHandler, retries + 1));
                        yield break;
                    }
                }

                // Clearing every token makes the restarted send generate fresh ones before
                // resending. This path applies to any method and has no delay.
                if (r != null && r.response != null && r.response.status == 401 && mTokenProviders != null && mTokenProviders.Count > 0)
                {
                    Logger.W("Server request failed: retry count=" + retries);
                    foreach (ITokenProvider tokenProvider in mTokenProviders.Values)
                    {
                        tokenProvider.AccessToken = null;
                    }
                    StartCoroutine(send(method, path, header, contentType, requestParams, responseHandler, retries + 1));
                    yield break;
                }
            }
            responseHandler(packageResponseData(r, RestConfigurationUtils.GetRestConfigurationTypeString(contentType), method, path));
        }

        /// <summary>
        /// With a queue this returns null, so callers can only yield on the result when mContext is
        /// set.
        /// </summary>
        private Coroutine StartCoroutine(IEnumerator e)
        {
            if (mContext != null)
            {
                return mContext.StartCoroutine(e);
            }
            mQueue.StartCoroutine(e);
            return null;
        }

        /// <summary>
        /// When the request failed with an exception, Text and Status keep their defaults (null and
        /// 0). Path is the request's absolute URI, including any query string.
        /// </summary>
        private HttpResponse packageResponseData(Request r, string contentType, string method, string path)
        {
            HttpResponse response = new HttpResponse();
            if (r != null)
            {
                if (r.exception != null)
                {
                    response.Exception = r.exception.Message;
                }
                else
                {
                    response.Text = r.response.Text;
                    response.Status = r.response.status;
                }
                response.Path = r.uri.AbsoluteUri;
                response.Method = r.method;
                if (r.response != null)
                {
                    response.Message = r.response.message;
                }
            }
            else
            {
                response.Path = path;
                response.Method = method;
            }
            response.Content_type = contentType;
            return response;
        }

        /// <summary>
        /// Nothing is sent until the returned enumerator is run. A null path becomes empty, which
        /// resolves to the base URL itself.
        /// </summary>
        public IEnumerator getMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, HttpResponseHandler responseHandler)
        {
            return send(METHOD_GET, path ?? string.Empty, header, contentType, requestParams, responseHandler, 0);
        }

        public IEnumerator postMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, HttpResponseHandler responseHandler)
        {
            return send(METHOD_POST, path ?? string.Empty, header, contentType, requestParams, responseHandler, 0);
        }

        public IEnumerator putMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, HttpResponseHandler responseHandler)
        {
            return send(METHOD_PUT, path ?? string.Empty, header, contentType, requestParams, responseHandler, 0);
        }

        public IEnumerator deleteMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, HttpResponseHandler responseHandler)
        {
            return send(METHOD_DELETE, path ?? string.Empty, header, contentType, requestParams, responseHandler, 0);
        }
    }
}
