/*
 * Loads the Adjust settings asset lazily on first access and caches it. When no asset exists, a
 * fresh instance with the field defaults is created instead, and later accesses reuse whichever
 * was made.
 */
using com.adjust.sdk;
using UnityEngine;

namespace LORVINOR.Base
{
    /// <summary>
    /// Adjust settings, from the Resources asset "AdjustConfig" (defaults when there is none).
    /// </summary>
    public class AdjustConfig : ScriptableObject
    {
        private static AdjustConfig _instance;

        public static AdjustConfig Instance
        {
            get
            {
                // Unity's overloaded == treats a destroyed object as null, so a destroyed cached
                // asset is loaded again.
                if (_instance == null)
                {
                    _instance = Resources.Load("AdjustConfig") as AdjustConfig;
                    if (_instance == null)
                    {
                        _instance = CreateInstance<AdjustConfig>();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// App tokens; SelectedKeyIndex picks the one in use.
        /// </summary>
        [SerializeField]
        string[] adjustKeys = new string[] { string.Empty };
        /// <summary>
        /// Not range-checked here. AdjustService indexes AdjustKeys with this value, so an index
        /// past the array end throws IndexOutOfRangeException there.
        /// </summary>
        [SerializeField]
        int selectedKeyIndex = 0;
        [SerializeField]
        AdjustUtil.LogLevel logLevel;

        public string[] AdjustKeys
        {
            get { return adjustKeys; }
        }

        public int SelectedKeyIndex
        {
            get { return selectedKeyIndex; }
        }

        /// <summary>
        /// Static, unlike the key accessors, so callers read it without going through Instance.
        /// </summary>
        public static AdjustUtil.LogLevel LogLevel
        {
            get { return Instance.logLevel; }
        }
    }
}
