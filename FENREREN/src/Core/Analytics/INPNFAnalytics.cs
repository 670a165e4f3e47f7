using System.Collections.Generic;

namespace FENREREN.Core.Analytics
{
    /// <summary>
    /// The native analytics object that the settings hand in.
    /// </summary>
    public interface INPNFAnalytics
    {
        void Init(string serverUrl, string appKey, string deviceId, string accessToken);

        void SetUserId(string userId);

        void UpdateAccessToken(string accessToken);

        void Start();

        void Stop();

        void RecordEvent(string key);

        void RecordEvent(string key, Dictionary<string, string> segmentation, int count);
    }
}
