// Stand-in for the platform's native analytics plug-in (the INPNFAnalytics object that the SDK settings hand in):
// the native library can't be had here, so each session and event is kept in memory and posted to the
// platform server's analytics path (POST {server}analytics/events).
using System;
using System.Collections.Generic;
using System.Net;
using FENREREN.Lib.MiniJSON;
using UnityEngine;

namespace FENREREN.Core.Analytics
{
    internal class NativeAnalytics : INPNFAnalytics
    {
        private string mServerUrl, mAppKey, mDeviceId, mAccessToken, mUserId;

        /// <summary>Every event recorded, newest last, as sent to the server.</summary>
        internal readonly List<Dictionary<string, object>> Events = new List<Dictionary<string, object>>();

        public void Init(string serverUrl, string appKey, string deviceId, string accessToken)
        {
            mServerUrl = serverUrl;
            mAppKey = appKey;
            mDeviceId = deviceId;
            mAccessToken = accessToken;
        }

        public void SetUserId(string userId) { mUserId = userId; }

        public void UpdateAccessToken(string accessToken) { mAccessToken = accessToken; }

        public void Start() { RecordEvent("session_start"); }

        public void Stop() { RecordEvent("session_end"); }

        public void RecordEvent(string key) { RecordEvent(key, null, 1); }

        public void RecordEvent(string key, Dictionary<string, string> segmentation, int count)
        {
            Dictionary<string, object> data = new Dictionary<string, object> {
                { "appKey", mAppKey }, { "deviceId", mDeviceId }, { "userId", mUserId }, { "key", key }, { "count", count },
                { "segmentation", segmentation == null ? null : ToObjects(segmentation) } };
            lock (Events) Events.Add(data);
            string body = Json.Serialize(data), url = mServerUrl, token = mAccessToken;
            if (url == null) return;
            // Sent without holding a pool thread while the server answers (the SDK's own requests wait for those).
            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            if (token != null) client.Headers["access_token"] = token;
            client.UploadStringCompleted += (sender, e) =>
            {
                if (e.Error != null) Debug.LogWarning("NativeAnalytics: event " + key + " not sent: " + e.Error.Message);
                client.Dispose();
            };
            client.UploadStringAsync(new Uri(new Uri(url), "analytics/events"), body);
        }

        private static Dictionary<string, object> ToObjects(Dictionary<string, string> values)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> pair in values) result[pair.Key] = pair.Value;
            return result;
        }
    }
}
