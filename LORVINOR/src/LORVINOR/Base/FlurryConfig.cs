/*
 * Loads the Flurry settings the same way AdjustConfig does. The first access loads the Resources
 * asset or creates a default instance, and every later access reuses it.
 */
using UnityEngine;

namespace LORVINOR.Base
{
    /// <summary>
    /// Flurry settings, from the Resources asset "FlurryConfig" (defaults when there is none).
    /// </summary>
    public class FlurryConfig : ScriptableObject
    {
        private static FlurryConfig _instance;

        public static FlurryConfig Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.Load("FlurryConfig") as FlurryConfig;
                    if (_instance == null)
                    {
                        _instance = CreateInstance<FlurryConfig>();
                    }
                }
                return _instance;
            }
        }

        [SerializeField]
        string flurryKey = string.Empty;
        [SerializeField]
        bool setLogEnabled = false;

        /// <summary>
        /// FlurryKey is static, while SetLogEnabled is an instance property, so callers read the
        /// latter as FlurryConfig.Instance.SetLogEnabled.
        /// </summary>
        public static string FlurryKey
        {
            get { return Instance.flurryKey; }
        }

        public bool SetLogEnabled
        {
            get { return setLogEnabled; }
        }
    }
}
