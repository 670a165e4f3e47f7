using UnityEngine;

namespace LORVINOR.Base
{
    /// <summary>
    /// Store settings, from the Resources asset "StoreConfig" (defaults when there is none).
    /// </summary>
    public class StoreConfig : ScriptableObject
    {
        private static StoreConfig _instance;

        public static StoreConfig Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.Load("StoreConfig") as StoreConfig;
                    if (_instance == null)
                    {
                        _instance = CreateInstance<StoreConfig>();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Google Play's base64 public key of the app, for in-app billing.
        /// </summary>
        [SerializeField]
        string androidIABAppKey = string.Empty;

        public string AndroidIABAppKey
        {
            get { return androidIABAppKey; }
            set { androidIABAppKey = value; }
        }
    }
}
