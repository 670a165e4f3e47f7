/*
 * Sends each session start and event first to the built-in platform service, then to the
 * registered services in the order they were registered, all through one shared instance created
 * on first use. The platform service is set up and initialized on an access-token update and takes
 * later tokens only once it reports ready.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FENREREN.Core.Analytics
{
    /// <summary>
    /// Sends sessions and events to the platform's analytics service and to every registered
    /// service. The platform service starts with the first access token.
    /// </summary>
    public class AnalyticsManager
    {
        private static AnalyticsManager sInstance;

        internal FENRERENAnalyticsService mFENRERENAnalyticsService = new FENRERENAnalyticsService();

        private readonly List<IAnalyticsService> mServices = new List<IAnalyticsService>();

        public static AnalyticsManager Instance
        {
            get { return sInstance ?? (sInstance = new AnalyticsManager()); }
        }

        public void Register(IAnalyticsService service)
        {
            // Contains uses the service's Equals, so registering the same service again is ignored
            // and it never gets a call twice.
            if (!mServices.Contains(service))
            {
                mServices.Add(service);
            }
        }

        public void StartSession()
        {
            mFENRERENAnalyticsService.StartSession();
            foreach (IAnalyticsService service in mServices)
            {
                service.StartSession();
            }
        }

        public void PostEvent(string key, Dictionary<string, string> parameters = null)
        {
            mFENRERENAnalyticsService.PostEvent(key, parameters);
            foreach (IAnalyticsService service in mServices)
            {
                service.PostEvent(key, parameters);
            }
        }

        internal void OnAccessTokenUpdated(string accessToken)
        {
            // Until the service is ready, each token update sets the device id again and calls
            // Init instead of passing the token on.
            if (mFENRERENAnalyticsService.IsReady)
            {
                mFENRERENAnalyticsService.UpdateAccessToken(accessToken);
            }
            else
            {
                mFENRERENAnalyticsService.SetConfig(FENRERENAnalyticsService.KEY_DEVICEID, SystemInfo.deviceUniqueIdentifier);
                mFENRERENAnalyticsService.Init();
            }
        }
    }
}
