using System;
using UnityEngine;

namespace LORVINOR.Base
{
    /// <summary>
    /// Game application configuration manager.
    /// </summary>
    public class AppConfig : ScriptableObject
    {
        /// <summary>
        /// Settings asset name for loading from resource.
        /// </summary>
        const string settingsAssetName = "AppConfig";

        /// <summary>
        /// Settings asset folder for loading from resource.
        /// </summary>
        const string settingsAssetFolder = "LORVINOR/Config/Resources";

        /// <summary>
        /// Settings asset extension for loading from resource.
        /// </summary>
        const string settingsAssetExtension = ".asset";

        /// <summary>
        /// The instance.
        /// </summary>
        private static AppConfig _instance;

        /// <summary>
        /// Every setter calls this, but only when a value actually changes. Nothing else depends on
        /// what it does.
        /// </summary>
        private static void DirtyEditor()
        {
        }

        /// <summary>
        /// The selected environment index.
        /// </summary>
        [SerializeField]
        int selectedEnvIndex = 0;

        /// <summary>
        /// The enviroments list.
        /// </summary>
        [SerializeField]
        string[] envLabels = new string[] { "Environment Name" };
        /// <summary>
        /// envLabels, enviroments, cdnUrls, baaSUrls and photonAppIds are parallel arrays, all
        /// indexed by selectedEnvIndex. Keep them the same length, or the static getters below
        /// throw IndexOutOfRangeException for environments that are missing from a shorter array.
        /// </summary>
        [SerializeField]
        string[] enviroments = new string[] { "Environment URL" };
        [SerializeField]
        string[] cdnUrls = new string[] { "CDN URL" };
        [SerializeField]
        string[] baaSUrls = new string[] { "BaaS URL" };
        [SerializeField]
        string[] photonAppIds = new string[] { "Photon App ID" };
        [SerializeField]
        string baaSUserName = string.Empty;
        [SerializeField]
        string baaSPassword = string.Empty;

        /// <summary>
        /// The game client version.
        /// </summary>
        [SerializeField]
        string appVersion;

        /// <summary>
        /// The selected platform index.
        /// </summary>
        [SerializeField]
        int selectedPlatformIndex;

        /// <summary>
        /// Package name / Bundle Id
        /// </summary>
        [SerializeField]
        string bundleId;

        /// <summary>
        /// API version
        /// </summary>
        [SerializeField]
        string apiVersion = "1.0.0";

        /// <summary>
        /// Platform list.
        /// </summary>
        [SerializeField]
        string[] platformLabels = new string[] { "Platform Name" };

        /// <summary>
        /// Is enterprise version.
        /// </summary>
        [SerializeField]
        bool isEnterprise;

        /// <summary>
        /// Build number.
        /// </summary>
        [SerializeField]
        string buildNumber = string.Empty;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static AppConfig Instance
        {
            // Loaded lazily on first access from a Resources asset named "AppConfig". If no such
            // asset exists, a fresh in-memory instance is created with the field defaults, and
            // that instance is not saved anywhere.
            get
            {
                // Unity's overloaded == also treats a destroyed object as null, so a destroyed
                // instance is loaded again here.
                if (_instance == null) {
                    _instance = Resources.Load (settingsAssetName) as AppConfig;
                    if (_instance == null) {
                        _instance = CreateInstance<AppConfig> ();
                    }
                }
                return _instance;
            }
        }

        public void Load()
        {
        }

        #region Enviroments

        /// <summary>
        /// Sets the index of the enviroment.
        /// </summary>
        /// <param name="index">Index.</param>
        public void SetEnvIndex(int index)
        {
            // The index is not range-checked. An out-of-range value is stored as given and makes
            // Environment, CDNUrl, BaaSUrl, PhotonAppId and EnvLabel throw.
            if (selectedEnvIndex != index) {
                selectedEnvIndex = index;
                DirtyEditor ();
            }
        }

        /// <summary>
        /// The first label that matches exactly wins when labels are duplicated. An unknown label
        /// leaves the current selection unchanged.
        /// </summary>
        public void SetEnvironmentByLabel(string label)
        {
            int envIndex = GetIndexByEnvironmentLabel(label);
            if (envIndex >= 0) {
                SetEnvIndex(envIndex);
            }
        }

        /// <summary>
        /// Gets the index of the enviroment.
        /// </summary>
        /// <value>The index of the enviroment.</value>
        public int SelectedEnvIndex { get { return selectedEnvIndex; } }

        /// <summary>
        /// Sets the enviroment.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="value">Value.</param>
        public void SetEnvironment(int index, string value)
        {
            // Throws if index lies outside the enviroments array; the array is never grown here.
            if (enviroments[index] != value) {
                enviroments[index] = value;
                DirtyEditor ();
            }
        }

        /// <summary>
        /// Gets or sets the enviroments.
        /// </summary>
        /// <value>The enviroments.</value>
        public string[] Environments
        {
            // Returns the live array. Writing into its elements bypasses the change check and
            // DirtyEditor.
            get { return enviroments; }
            set {
                // Compares by reference. Assigning the same array instance after editing it in
                // place does not count as a change, while a new array with identical contents
                // does.
                if (enviroments != value) {
                    enviroments = value;
                    DirtyEditor ();
                }
            }
        }

        /// <summary>
        /// Sets the Content Cache/Download URL.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="value">Value.</param>
        public void SetCDNUrl(int index, string value)
        {
            if (cdnUrls[index] != value) {
                cdnUrls[index] = value;
                DirtyEditor ();
            }
        }

        /// <summary>
        /// Gets or sets the CDN URLs.
        /// </summary>
        /// <value>The CDN URLs.</value>
        public string[] CDNUrls
        {
            get { return cdnUrls; }
            set {
                if (cdnUrls != value) {
                    cdnUrls = value;
                    DirtyEditor ();
                }
            }
        }

        /// <summary>
        /// Sets the baa S URL.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="value">Value.</param>
        public void SetBaaSUrl(int index, string value)
        {
            if (baaSUrls[index] != value) {
                baaSUrls[index] = value;
                DirtyEditor ();
            }
        }

        /// <summary>
        /// Gets or sets the baa S U ULs.
        /// </summary>
        /// <value>The baa S U ULs.</value>
        public string[] BaaSUrls
        {
            get { return baaSUrls; }
            set {
                if (baaSUrls != value) {
                    baaSUrls = value;
                    DirtyEditor ();
                }
            }
        }

        /// <summary>
        /// Sets the photon app identifier.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="value">Value.</param>
        public void SetPhotonAppId(int index, string value)
        {
            if (photonAppIds[index] != value) {
                photonAppIds[index] = value;
                DirtyEditor ();
            }
        }

        /// <summary>
        /// Gets or sets the photon app identifiers.
        /// </summary>
        /// <value>The photon app identifiers.</value>
        public string[] PhotonAppIds
        {
            get { return photonAppIds; }
            set {
                if (photonAppIds != value) {
                    photonAppIds = value;
                    DirtyEditor ();
                }
            }
        }

        /// <summary>
        /// Sets the env label.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="value">Value.</param>
        public void SetEnvLabel(int index, string value)
        {
            if (envLabels[index] != value) {
                envLabels[index] = value;
                DirtyEditor ();
            }
        }

        /// <summary>
        /// Gets or sets the env labels.
        /// </summary>
        /// <value>The env labels.</value>
        public string[] EnvLabels
        {
            get { return envLabels; }
            set {
                if (envLabels != value) {
                    envLabels = value;
                    DirtyEditor ();
                }
            }
        }

        /// <summary>
        /// Gets the selected environment URL.
        /// </summary>
        /// <value>The environment URL.</value>
        public static string Environment
        {
            // Each static getter goes through Instance, so the first one called may trigger the
            // Resources load.
            get { return Instance.enviroments [Instance.SelectedEnvIndex]; }
        }

        /// <summary>
        /// Gets the content distribution network URL.
        /// </summary>
        /// <value>The content distribution network URL.</value>
        public static string CDNUrl
        {
            get { return Instance.cdnUrls [Instance.SelectedEnvIndex]; }
        }

        /// <summary>
        /// Gets the BaaS URL.
        /// </summary>
        /// <value>The BaaS URL.</value>
        public static string BaaSUrl
        {
            get { return Instance.baaSUrls[Instance.SelectedEnvIndex]; }
        }

        /// <summary>
        /// Gets the photon app id.
        /// </summary>
        /// <value>The photon app id.</value>
        public static string PhotonAppId
        {
            get { return Instance.photonAppIds[Instance.SelectedEnvIndex]; }
        }

        /// <summary>
        /// Static view of the same field that the instance property BaaSUserName sets. It does not
        /// depend on the selected environment.
        /// </summary>
        public static string BaaSLoginUserName
        {
            get { return Instance.baaSUserName; }
        }

        public static string BaaSLoginPassword
        {
            get { return Instance.baaSPassword; }
        }

        public static string EnvLabel
        {
            get { return Instance.envLabels [Instance.SelectedEnvIndex]; }
        }

        public static bool IsValidEnvironment { 
            // Valid means the URL is non-null, non-empty and not the literal "0". Each test
            // re-reads Environment through Instance.
            get { return Environment != null && Environment.Length > 0 && !Environment.Equals ("0"); }
        }

        /// <summary>
        /// Gets or sets the app version.
        /// </summary>
        /// <value>The app version.</value>
        public string AppVersion
        {
            get { return appVersion; }
            set {
                // The static string.Equals accepts null on either side, so assigning null to an
                // unset value is not counted as a change.
                if (!string.Equals (appVersion, value)) {
                    appVersion = value;
                    DirtyEditor ();
                }
            }
        }

        /// <summary>
        /// Gets or sets the API version.
        /// </summary>
        /// <value>The API version.</value>
        public string APIVersion
        {
            get { return apiVersion; }
            set {
                if (!string.Equals (apiVersion, value)) {
                    apiVersion = value;
                    DirtyEditor ();
                }
            }
        }

        /// <summary>
        /// Gets or sets the BaaS username.
        /// </summary>
        /// <value>The BaaS username.</value>
        public string BaaSUserName
        {
            get { return baaSUserName; }
            set {
                if (!string.Equals (baaSUserName, value)) {
                    baaSUserName = value;
                    DirtyEditor ();
                }
            }
        }

        /// <summary>
        /// Gets or sets the BaaS password.
        /// </summary>
        /// <value>The BaaS password.</value>
        public string BaaSPassword
        {
            get { return baaSPassword; }
            set {
                if (!string.Equals (baaSPassword, value)) {
                    baaSPassword = value;
                    DirtyEditor ();
                }
            }
        }
        #endregion

        #region Platforms

        /// <summary>
        /// Sets the index of the platform.
        /// </summary>
        /// <param name="index">Index.</param>
        public void SetPlatformIndex(int index)
        {
            if (selectedPlatformIndex != index) {
                selectedPlatformIndex = index;
                DirtyEditor ();
            }
        }

        /// <summary>
        /// Gets the index of the platform.
        /// </summary>
        /// <value>The index of the platform.</value>
        public int SelectedPlatformIndex { get { return selectedPlatformIndex; } }

        /// <summary>
        /// Sets the platform.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="value">Value.</param>
        public void SetPlatform(int index, string value)
        {
            // Writes platformLabels, exactly as SetPlatformLabel does.
            if (platformLabels[index] != value) {
                platformLabels[index] = value;
                DirtyEditor ();
            }
        }

        /// <summary>
        /// Sets the platform label.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="value">Value.</param>
        public void SetPlatformLabel(int index, string value)
        {
            if (platformLabels[index] != value) {
                platformLabels[index] = value;
                DirtyEditor ();
            }
        }

        /// <summary>
        /// Gets or sets the platform labels.
        /// </summary>
        /// <value>The platform labels.</value>
        public string[] PlatformLabels
        {
            get { return platformLabels; }
            set {
                if (platformLabels != value) {
                    platformLabels = value;
                    DirtyEditor ();
                }
            }
        }

        public static string Platform
        {
            // Always "Android", whatever selectedPlatformIndex or platformLabels hold, so
            // IsValidPlatform is always true.
            get { return "Android"; }
        }

        public static bool IsValidPlatform { 
            get { return Platform != null && Platform.Length > 0 && !Platform.Equals ("0"); }
        }

        /// <summary>
        /// An unknown label leaves selectedPlatformIndex unchanged.
        /// </summary>
        public void SelectPlatformByPlatformLabel(string platformLabel)
        {
            int platformIndex = GetIndexByPlatformLabel(platformLabel);
            if (platformIndex >= 0) {
                SetPlatformIndex(platformIndex);
            }
        }
        #endregion

        #region Label Info Assist Methods
        private int GetIndexByPlatformLabel(string platformLabel)
        {
            int platformIndex = -1;
            // Ordinal, case-sensitive match that returns the first hit, or -1 when nothing
            // matches. A null label matches a null entry.
            for (int i = 0; i < platformLabels.Length; ++i) {
                if (string.Equals (platformLabel, platformLabels [i])) {
                    platformIndex = i;
                    break;
                }
            }
            return platformIndex;
        }
        private int GetIndexByEnvironmentLabel(string label)
        {
            int index = -1;
            for (int i = 0; i < envLabels.Length; ++i) {
                if (string.Equals (label, envLabels [i])) {
                    index = i;
                    break;
                }
            }
            return index;
        }
        #endregion

        #region Bundle Id
        public string BundleId
        {
            get { return bundleId; }
            set {
                if (!string.Equals (bundleId, value)) {
                    bundleId = value;
                    DirtyEditor ();
                }
            }
        }
        #endregion

        #region Is Enterprise
        public bool IsEnterprise
        {
            get { return isEnterprise; }
            set {
                if (isEnterprise != value) {
                    isEnterprise = value;
                    DirtyEditor ();
                }
            }
        }
        #endregion

        #region  Build Number
        public string BuildNumber
        {
            get { return buildNumber; }
            set {
                // The string != operator compares values, so this behaves like the string.Equals
                // checks in the other setters.
                if (buildNumber != value) {
                    buildNumber = value;
                    DirtyEditor ();
                }
            }
        }
        #endregion
    }
}
