/*
 * Builds versioned request paths for one app id and app version, and wraps the base REST client so
 * handlers receive a ResponseData instead of a raw HttpResponse. The constructors pass the base
 * URL, the token providers and either a MonoBehaviour or a CoroutineQueue to the base class. They
 * then precompute four path prefixes, which GetUrl and GetAppUrl extend with slash-separated
 * segments. The post, put and delete wrappers add a lastUpdatedBy entry to the request parameters
 * before delegating; get does not.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using FENREREN.Core.Utils;

namespace FENREREN.Core.Network
{
    /// <summary>
    /// Rest client class.
    /// </summary>
    internal class FENRERENRestClient : RestClient
    {
        /// <summary>
        /// App-level prefixes without the version. The two version-level paths are built from them,
        /// so InitializeUrlPaths must assign these first.
        /// </summary>
        private string mUrlAppPathV1;
        private string mUrlAppPathV2;
        private string mUrlPathV1;
        private string mUrlPathV2;

        internal FENRERENRestClient(string appId, string appVersion, string baseUrl, Dictionary<string, ITokenProvider> tokenProviders, MonoBehaviour context)
            : base(baseUrl, tokenProviders, context)
        {
            this.InitializeUrlPaths(appId, appVersion);
        }

        internal FENRERENRestClient(string appId, string appVersion, string baseUrl, Dictionary<string, ITokenProvider> tokenProviders, CoroutineQueue queue)
            : base(baseUrl, tokenProviders, queue)
        {
            this.InitializeUrlPaths(appId, appVersion);
        }

        private void InitializeUrlPaths(string appId, string appVersion)
        {
            mUrlAppPathV1 = string.Format("/v1/app/{0}", appId);
            mUrlAppPathV2 = string.Format("/v2/app/{0}", appId);
            // Depends on the app prefix assigned just above; e.g. appId "42" with appVersion "1.0"
            // gives "/v1/app/42/version/1.0". Neither value is escaped.
            mUrlPathV1 = string.Format("{0}/version/{1}", mUrlAppPathV1, appVersion);
            mUrlPathV2 = string.Format("{0}/version/{1}", mUrlAppPathV2, appVersion);
        }

        /// <summary>
        /// Starts from the version-level prefix and appends each segment after a slash, unescaped;
        /// e.g. V2 with "users", "7" gives "/v2/app/42/version/1.0/users/7". With no segments only
        /// the prefix is returned. An explicit null array throws NullReferenceException at
        /// p.Length.
        /// </summary>
        internal string GetUrl(UrlVersion v, params string[] p)
        {
            StringBuilder url = new StringBuilder();

            switch(v)
            {
                case UrlVersion.V1:
                    url.Append(mUrlPathV1);
                    break;
                case UrlVersion.V2:
                    url.Append(mUrlPathV2);
                    break;
            }

            for (int i = 0; i < p.Length; i++)
            {
                url.AppendFormat("/{0}", p[i]);
            }
            return url.ToString();
        }

        /// <summary>
        /// Same as GetUrl but starts from the app prefix without the version; e.g. V1 with "config"
        /// gives "/v1/app/42/config".
        /// </summary>
        internal string GetAppUrl(UrlVersion v, params string[] p)
        {
            StringBuilder url = new StringBuilder();

            switch(v)
            {
                case UrlVersion.V1:
                    url.Append(mUrlAppPathV1);
                    break;
                case UrlVersion.V2:
                    url.Append(mUrlAppPathV2);
                    break;
            }

            for (int i = 0; i < p.Length; i++)
            {
                url.AppendFormat("/{0}", p[i]);
            }
            return url.ToString();
        }

        /// <summary>
        /// Overloads the base get by handler type. The lambda adapts the base HttpResponseHandler
        /// callback into a ResponseDataHandler by parsing first.
        /// </summary>
        public IEnumerator getMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, ResponseDataHandler eventHandler)
        {
            return base.getMethod(path, contentType, header, requestParams, (httpResponse) =>
            {
                eventHandler(ParseResponseObject(httpResponse));
            });
        }

        public IEnumerator postMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, ResponseDataHandler eventHandler)
        {
            // Mutates the caller's dictionary before the request is built, so the lastUpdatedBy
            // key stays in it afterwards and replaces any value it already had.
            SetBaseAttributes(requestParams);
            return base.postMethod(path, contentType, header, requestParams, (httpResponse) =>
            {
                eventHandler(ParseResponseObject(httpResponse));
            });
        }

        public IEnumerator putMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, ResponseDataHandler eventHandler)
        {
            SetBaseAttributes(requestParams);
            return base.putMethod(path, contentType, header, requestParams, (httpResponse) =>
            {
                eventHandler(ParseResponseObject(httpResponse));
            });
        }

        public IEnumerator deleteMethod(string path, ContentType contentType, Dictionary<string, string> header, Dictionary<string, object> requestParams, ResponseDataHandler eventHandler)
        {
            SetBaseAttributes(requestParams);
            return base.deleteMethod(path, contentType, header, requestParams, (httpResponse) =>
            {
                eventHandler(ParseResponseObject(httpResponse));
            });
        }

        /// <summary>
        /// A null response is logged and passed on as null, so every ResponseDataHandler must
        /// accept null.
        /// </summary>
        private ResponseData ParseResponseObject(HttpResponse httpResponse)
        {
            ResponseData responseData = null;
            if (httpResponse != null)
            {
                responseData = new ResponseData(httpResponse);
            }
            else
            {
                Logger.C("response handler");
            }

            return responseData;
        }

        /// <summary>
        /// A null dictionary is skipped, and the request goes out without the attribute.
        /// </summary>
        private void SetBaseAttributes(Dictionary<string, object> requestParams)
        {
            if (requestParams != null)
            {
                requestParams["lastUpdatedBy"] = "sdk";
            }
        }
    }
}
