/*
 * Stores Google client IDs and scope strings in arrays indexed per platform. Instance loads the
 * "GooglePlusSettings" asset from a Resources folder. If no such asset exists, it falls back to a
 * fresh in-memory instance that holds the defaults. At runtime GPlus.Init reads ClientId and
 * ScopeUrl, which pick an entry by the running platform.
 */
using UnityEngine;
using System;
using System.Reflection;

namespace GooglePlus
{
    public class GPlusSettings : ScriptableObject
    {
        #region Asset Path Info
        private const string gplusSettingsPath = "GooglePlus/Resources";
        private const string gplusSettingsAssetName = "GooglePlusSettings";
        private const string gplusSettingsAssetExtension = ".asset";
        #endregion

        private static GPlusSettings _instance;

        public static GPlusSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Resources.Load searches every Resources folder by asset name alone.
                    _instance = Resources.Load(gplusSettingsAssetName) as GPlusSettings;
                    if (_instance == null)
                    {
                        // This fallback is not saved as an asset and keeps the placeholder IDs and
                        // empty scopes.
                        _instance = ScriptableObject.CreateInstance<GPlusSettings>();
                    }
                }
                return _instance;
            }
        }

        [SerializeField]
        private string[] _clientIds = new []{"YOUR_ANDROID_CLIENT_ID.apps.googleusercontent.com", "YOUR_IOS_CLIENT_ID.apps.googleusercontent.com"};
        public string[] ClientIds { 
            get {
                return _clientIds;
            } 
            set {
                // Compares array references, so assigning an array with equal contents still
                // counts as a change.
                if (this._clientIds != value) {
                    this._clientIds = value;
                    DirtyEditor();
                }
            }
        }

        [SerializeField]
        private string[] _scopes = new string[]{string.Empty, string.Empty};
        public string[] Scopes { 
            get {
                return _scopes;
            } 
            set {
                if (this._scopes != value) {
                    this._scopes = value;
                    DirtyEditor();
                }
            }
        }

        public void SetClientId(GPPlatform platform, string value) {
            // Casts the enum to an index, so any value outside 0–1 throws with the default
            // two-element arrays.
            if (ClientIds[(int)platform] != value) {
                ClientIds[(int)platform] = value;
                DirtyEditor();
            }
        }
        public void SetScope(GPPlatform platform, string value) {
            // No equality check, so DirtyEditor runs even when the value is unchanged.
            Scopes[(int)platform] = value;
            DirtyEditor();
        }



        public string ClientId { 
            get {
                // Index 1 is used on iPhone and index 0 on every other platform, including the
                // editor.
                if (Application.platform == RuntimePlatform.IPhonePlayer) {
                    return ClientIds[1];
                } else {
                    return ClientIds[0];
                }
            }
            set {
                if (Application.platform == RuntimePlatform.IPhonePlayer) {
                    ClientIds[1] = value;
                } 
                ClientIds[0] = value;
            }
        }

        public string ScopeUrl { 
            get {
                // Unlike ClientId, this indexes through GPPlatform instead of a literal 0 or 1.
                return GetScopeUrl( (Application.platform == RuntimePlatform.IPhonePlayer) ? GPPlatform.iOS : GPPlatform.Android);
            }
        }

        public string GetScopeUrl (GPPlatform platform)
        {
            return Scopes[(int)platform];
        }

        #region Static Methods

        public static void DirtyEditor ()
        {
        }

        public static GoogleScopeAttribute GetEnumAttribute(Enum value)
        {
            // Looks up the enum field by its name; a value with no such field, such as a combined
            // flags value, makes fi null.
            FieldInfo fi = value.GetType().GetField(value.ToString());

            GoogleScopeAttribute[] attributes = (GoogleScopeAttribute[])fi.GetCustomAttributes(typeof(GoogleScopeAttribute), false);

            // Throws if the field carries no GoogleScopeAttribute.
            return attributes[0];
        }
        #endregion
    }
}
