using System.Collections;
using System.Collections.Generic;
using FENREREN.Core.Utils;
using FENREREN.Lib.MiniJSON;
using UnityEngine;

namespace FENREREN.Core.Network
{
    /// <summary>
    /// Gets an access token for a client id and secret with the client credentials grant
    /// (POST oauth/token), through a client that sends no tokens itself.
    /// </summary>
    internal class Auth : ITokenProvider
    {
        private const string TOKEN_PATH = "oauth/token";
        private const string ACCESS_TOKEN = "access_token";

        private readonly string mClientId;
        private readonly string mClientSecret;
        private readonly RestClient mClient;
        private readonly MonoBehaviour mContext;

        public string AccessToken { get; set; }

        internal Auth(string clientId, string clientSecret, string server, MonoBehaviour context)
        {
            mClientId = clientId;
            mClientSecret = clientSecret;
            mClient = new RestClient(server, context);
            mContext = context;
        }

        internal Auth(string clientId, string clientSecret, string server, CoroutineQueue queue)
        {
            mClientId = clientId;
            mClientSecret = clientSecret;
            mClient = new RestClient(server, queue);
        }

        /// <summary>
        /// Steps the request itself, so it works both as a nested coroutine and when a queue steps
        /// it frame by frame. AccessToken stays null when the reply has no token.
        /// </summary>
        public IEnumerator GenerateAccessToken()
        {
            Dictionary<string, object> requestParams = new Dictionary<string, object>();
            requestParams.Add("client_id", mClientId);
            requestParams.Add("client_secret", mClientSecret);
            requestParams.Add("grant_type", "client_credentials");
            IEnumerator request = mClient.postMethod(TOKEN_PATH, ContentType.APPLICATION_X_WWW_FORM_URLENCODED, null, requestParams, response =>
            {
                Dictionary<string, object> data = response.Exception == null ? Json.Deserialize(response.Text) as Dictionary<string, object> : null;
                if (data != null && data.ContainsKey(ACCESS_TOKEN))
                {
                    AccessToken = (string)data[ACCESS_TOKEN];
                    FENRERENMainMono platform = mContext as FENRERENMainMono;
                    if (platform != null)
                    {
                        platform.OnAccessTokenUpdated(AccessToken);
                    }
                }
                else
                {
                    Logger.E("Auth: no access token in the reply, status " + response.Status);
                }
            });
            while (request.MoveNext())
            {
                yield return request.Current;
            }
        }
    }
}
