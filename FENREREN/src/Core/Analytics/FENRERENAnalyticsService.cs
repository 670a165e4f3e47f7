/*
 * Forwards analytics calls to an INPNFAnalytics object taken from FENRERENMain settings. Init
 * reads that object, the platform server and the app id, and marks the service initialized only
 * when all three are non-null. It passes along the device id stored earlier by SetConfig and the
 * current access token, so SetConfig must run before Init for the id to arrive. Every forwarding
 * method checks the initialized flag and logs an error instead of calling through when it is
 * false.
 */
using System.Collections.Generic;

namespace FENREREN.Core.Analytics
{
    internal class FENRERENAnalyticsService : IAnalyticsService
    {
        /// <summary>
        /// Gates every forwarding call; once true, later Init calls do nothing.
        /// </summary>
        private bool mIsInitialized;

        private string mServerUrl, mAppKey, mDeviceId;

        private INPNFAnalytics mAnalytics;

        public FENRERENAnalyticsService()
        {
        }

        /// <summary>
        /// Set true together with mIsInitialized and never reset here.
        /// </summary>
        public bool IsReady
        {
            get;
            private set;
        }

        public const string KEY_DEVICEID = "deviceId";

        public const string KEY_EVENT_IAP = "InAppPurchase";

        public const string KEY_IAP_PRODUCTID = "productId";

        public const string KEY_IAP_QUANTITY = "quantity";

        public const string KEY_IAP_PRICE = "price";

        public const string KEY_IAP_CURRENCY_TYPE = "currencyType";

        public const string KEY_IAP_DESCRIPTION = "description";

        public const string KEY_IAP_AUTODETECTED = "iap_autodetected";

        public void SetConfig(string key, object value)
        {
            // A null key throws NullReferenceException, and any key other than KEY_DEVICEID is
            // silently ignored.
            if (key.Equals(KEY_DEVICEID))
            {
                // A non-null value that is not a string throws InvalidCastException.
                mDeviceId = (string)value;
            }
        }

        public void Init()
        {
            // Repeated Init calls after success skip re-reading settings.
            if (!mIsInitialized)
            {
                mAnalytics = FENRERENMain.Settings.Analytics;
                mServerUrl = FENRERENMain.PlatformServer;
                mAppKey = FENRERENMain.Settings.AppId;

                // The device id is not checked, so a missing SetConfig call still lets Init
                // succeed with a null id.
                if (mAnalytics != null && mServerUrl != null && mAppKey != null)
                {
                    mIsInitialized = true;
                    mAnalytics.Init(mServerUrl, mAppKey, mDeviceId,
                                    FENRERENMain.Instance.Auth.AccessToken);
                    IsReady = true;
                }
                else
                {
                    // Leaving the flag false lets a later Init call retry once settings are filled
                    // in.
                    mIsInitialized = false;
                    FENREREN.Core.Utils.Logger.E("FENRERENAnalyticsService: Init: failed to initialize service: server URL or app key not specified");
                }
            }
        }

        public void SetUserId(string userId)
        {
            if (mIsInitialized)
            {
                mAnalytics.SetUserId(userId);
            }
            else
            {
                FENREREN.Core.Utils.Logger.E("FENRERENAnalyticsService: SetUserId: Service not initialized!");
            }
        }

        public void UpdateAccessToken(string value)
        {
            if (mIsInitialized)
            {
                mAnalytics.UpdateAccessToken(value);
            }
            else
            {
                FENREREN.Core.Utils.Logger.E("FENRERENAnalyticsService: UpdateAccessToken: Service not initialized!");
            }
        }

        public void StartSession()
        {
            if (mIsInitialized)
            {
                mAnalytics.Start();
            }
            else
            {
                FENREREN.Core.Utils.Logger.E("FENRERENAnalyticsService: StartSession: Service not initialized!");
            }
        }

        public void PostEvent(string key, Dictionary<string, string> parameters = null)
        {
            if (mIsInitialized)
            {
                // A supplied dictionary goes through the three-argument overload with a count of
                // 1; a null one uses the key-only overload.
                if (parameters != null)
                {
                    mAnalytics.RecordEvent(key, parameters, 1);
                }
                else
                {
                    mAnalytics.RecordEvent(key);
                }
            }
            else
            {
                FENREREN.Core.Utils.Logger.E("FENRERENAnalyticsService: PostEvent: Service not initialized!");
            }
        }

        public void InAppPurchaseEvent(string productId, int quantity, string price,
                                       string currencyType, string description = "")
        {
        }

        public void InAppPurchaseEventAutodetected(bool iapAutodetected, string productId, int quantity, string price,
                                                   string currencyType, string description = "")
        {
            if (mIsInitialized)
            {
                // The six keys are distinct constants, so Add never throws for duplicates. The
                // values may be null.
                Dictionary<string, string> data = new Dictionary<string, string>();

                // bool.ToString yields "True" or "False", and a quantity of 3 becomes "3".
                data.Add(KEY_IAP_AUTODETECTED, iapAutodetected.ToString());
                data.Add(KEY_IAP_PRODUCTID, productId);
                data.Add(KEY_IAP_QUANTITY, quantity.ToString());
                data.Add(KEY_IAP_PRICE, price);
                data.Add(KEY_IAP_CURRENCY_TYPE, currencyType);
                data.Add(KEY_IAP_DESCRIPTION, description);

                mAnalytics.RecordEvent(KEY_EVENT_IAP, data, 1);
            }
            else {
                FENREREN.Core.Utils.Logger.E("FENRERENAnalyticsService: InAppPurchaseEvent: Service not initialized!");
            }
        }

        /// <summary>
        /// Pairs with StartSession; both forward directly, with no local tracking of whether a
        /// session is open.
        /// </summary>
        public void EndSession()
        {
            if (mIsInitialized)
            {
                mAnalytics.Stop();
            }
            else {
                FENREREN.Core.Utils.Logger.E("FENRERENAnalyticsService: EndSession: Service not initialized!");
            }
        }
    }
}
