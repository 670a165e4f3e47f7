/*
 * Drives the app's launch sequence as a chain of callbacks, and handles pause, resume and quit.
 * Start begins platform init, followed by the remote version fetch, CDN content, the sprite
 * bundle, core modules, services, preloaded assets, user login or anonymous creation, backend
 * login and a version gate, before the main scene starts. Each handler detaches itself from the
 * event that called it, so a later firing of that event does not re-run the step. A failed launch
 * step either opens a dialog whose button quits the app or logs and halts. On pause it schedules
 * health-full reminders from pet regeneration times; on resume it cancels them and flags a content
 * version check that runs on the next FixedUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Net;
using FENREREN.Core;
using FENREREN.Core.Analytics;
using LORVINOR.Base;
using LORVINOR.Services;

/// <summary>
/// A single persistent controller reached through Instance. Alerts call its QuitApp and
/// LaunchAppUrl back by method name on this GameObject, so those names must stay as they are.
/// </summary>
public class AppController : Singleton<AppController>
{
    public const string STANDARD_CURRENCY_NAME = "Coin";
    public const string PREMIUM_CURRENCY_NAME = "Gem";
    public const string PVP_CURRENCY_NAME = "PVP_Token";
    public const string HEART_CURRENCY_NAME = "Heart";
    public const string HEALTH_NAME = "HealthPack";

    /// <summary>
    /// These are defaults that OnPlatformInitDone replaces with remote values when the matching
    /// custom keys exist. CheckContentVersion later compares fresh remote values against them by
    /// plain string inequality.
    /// </summary>
    public string CDN_VERSION = "2";
    public string MIN_APP_VERSION = "1.0.0";
    public string PLATFORM_VERSION = String.Empty;
    private bool waitForLaunch = false;
    /// <summary>
    /// Replaced in Start by the bundle version and compared against MIN_APP_VERSION in OnUserReady.
    /// </summary>
    private String APP_VERSION = "1.0.0";
	private AppTime appTime;
	public bool isOnline {get; private set;}
	
	public String sceneNameBeforeStore = null;
    public string baaSVerifiedUserId = string.Empty;
    /// <summary>
    /// Gates Start's launch set-up and the notification work on pause, resume and quit. While it is
    /// false, pausing and quitting touch no notifications.
    /// </summary>
    public bool isLoggedInAlready = false;
    public bool isTeamCheckCompleted = false;
    public GameObject appSceneCamera;
    public UISprite whiteBG;
    /// <summary>
    /// Set by whichever login path runs, and read in OnUserLoggedIn.
    /// </summary>
    private bool userisNew = true;
    /// <summary>
    /// Drive the white cover fade in Update: alpha starts at 1 and the fade stays active until
    /// alpha reaches 0.
    /// </summary>
    private bool isFadeOut = true;
    private float bgAlpha = 1;
    /// <summary>
    /// Set on resume and consumed by the next FixedUpdate. That handler clears it before running
    /// the content check, so the check runs once per resume.
    /// </summary>
    private bool checkContent = false;
    /// <summary>
    /// Held as fields only for IsConnected, which creates and disposes them on each call.
    /// </summary>
    private System.Net.WebClient client;
    private Stream stream;
    /// <summary>
    /// The longest remaining regeneration time in seconds, one for all pets and one for team
    /// members. CalculateNotificationTimer fills them during SetLocalNotification.
    /// </summary>
    private float notificationTimeInSecondForAll = 0;
    private float notificationTimeInSecondForTeam = 0;
	
	public event Action OnNetworkConnected;
	public event Action OnNetworkDisconnected;
	
	/// <summary>
	/// When the helper returns true, this instance returns early and is not marked to survive scene
	/// loads. Otherwise it persists across loads.
	/// </summary>
	void Awake()
    {		
        if (GameObjectRemoveHelper.FindAndRemoveGameObject(this.gameObject, "AppController"))
            return;
        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// appTime is created only in this branch, so GetAppTime returns null until Start has run it.
    /// </summary>
    void Start()
    { 
        DLog.Log("Platform: " + AppConfig.Platform, DLogColor.YELLOW);
        checkContent = false;

        // Called only if it is not loaded already.
        if (!isLoggedInAlready)
        {
            isFadeOut = true;
            LoadMainLevel();
            appTime = new AppTime(this);
            appTime.SyncTime();

            // Keep app alive.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            // Set app version from app bundle.
            APP_VERSION = CurrentBundleVersion.version;

            // Photon App ID.
            MultiplayerService.Instance.SetAppID(LORVINOR.Base.AppConfig.PhotonAppId);

            ConsoleService.Instance.Load(this.gameObject);

            DLog.Log("Application starts here.", DLogColor.YELLOW);

            LoadingSpinner.Instance.EnableLoadingSpinner(Language.Get("LOC_MATCHMAKING_LOADING"), false);
            isOnline = true;

            string appVersion = AppConfig.Instance.AppVersion;
            // From here on, the launch advances only through callbacks, starting with platform
            // init.
            StartLaunchFlow();
        }
    }
    
    /// <summary>
    /// Fades the white cover out over about three seconds. Alpha drops by deltaTime/3 each frame,
    /// so from 1 it reaches 0 after 3 seconds of frame time, for example 180 frames at 60 fps.
    /// </summary>
    void Update ()
    {
        if (isFadeOut)
        {
            bgAlpha -= Time.deltaTime/3;
            if (bgAlpha <= 0)
            {
                // Clamp to 0 and end the fade, hiding the cover from then on.
                bgAlpha = 0;
                isFadeOut = false;
                whiteBG.gameObject.SetActive(false);
            }
            else
            {
                // While the fade is running, the app scene camera is switched off every frame.
                appSceneCamera.SetActive(false);
            }
            whiteBG.alpha = bgAlpha;
   
        }
    }
    
    void OnDestroy()
    {
        
    }

    /// <summary>
    /// Loaded additively, so the objects already in the current scene, including this controller,
    /// stay.
    /// </summary>
    private void LoadMainLevel()
    {
        Application.LoadLevelAdditive("MainScene");
    }

    /// <summary>
    /// Cancelling first saves pets below full health and clears both reminder IDs;
    /// SetLocalNotification then schedules new ones.
    /// </summary>
    void OnApplicationQuit()
    {
        if (isLoggedInAlready)
        {
            CancelLocalNotification();
            SetLocalNotification();
        }
        DLog.Log("Close app service");
    }

    /// <summary>
    /// First step of the launch. A null error continues to the version fetch; any other error ends
    /// in the quit dialog.
    /// </summary>
    void StartLaunchFlow()
    {
        FENREREN.Platform.Init((FENRERENError error) =>
        {
            if(error == null)
            {
                OnPlatformInitDone();
            }
            else
            {
                DLog.LogError("Platform Init failed");
                ShowErrorQuitDialog(Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"));
            }
        });
    }

    /// <summary>
    /// Reads the remote version record, then loads local config and asks the CDN manager for
    /// contents; OnCDNDone continues the chain. iOS reads min_app_ios and every other platform
    /// reads min_app_android; a missing key leaves the default.
    /// </summary>
    private void OnPlatformInitDone()
    {
        FENREREN.Core.Configuration.Version.Get((FENREREN.Core.Configuration.Version versionData, FENRERENError error) =>
        {
            if (error == null)
            {
                PLATFORM_VERSION = versionData.ClientVersion;

                if (versionData.ContainsCustom("cdn_version"))
                {
                    CDN_VERSION = (string)versionData.GetCustom("cdn_version");
                }

                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    if (versionData.ContainsCustom("min_app_ios"))
                    {
                        MIN_APP_VERSION = (string)versionData.GetCustom("min_app_ios");
                    }
                }
                else
                {
                    if (versionData.ContainsCustom("min_app_android"))
                    {
                        MIN_APP_VERSION = (string)versionData.GetCustom("min_app_android");
                    }
                }
                DLog.Log("cdn_verison: " + CDN_VERSION, DLogColor.GREEN);
                ConfigDataManager.Instance.LoadLocalConfig();
                DLog.Log("config: " + ConfigDataManager.Instance.GetConfigValue("test_name", null), DLogColor.GREEN);

                // Handlers are attached before RetrieveContents is called, so completion or
                // storage events raised during that call are not missed.
                CDNDataManager.Instance.OnLoadedAllData += OnCDNDone;
                // Storage failures during CDN retrieval show the disk space alert through
                // HandleOnStorageFile.
                CDNDataManager.Instance.OnStorageFile += HandleOnStorageFile;
                CDNDataManager.Instance.RetrieveContents();
            }
            else
            {
                DLog.LogError("Version Init failed");   
                ShowErrorQuitDialog(Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"));
            }
        });
    }
    
    
	/// <summary>
	/// Detaches first, so a repeat of the all-data event does not load the sprite bundle again.
	/// </summary>
	private void OnCDNDone(){
        CDNDataManager.Instance.OnLoadedAllData -= OnCDNDone;
        StartLoadSpriteAsset();
    }

    /// <summary>
    /// Runs once core modules finish and moves the chain on to loading all services.
    /// </summary>
    private void OnAllCoreModuleLoaded()
    {
        CoreManager.Instance.OnAllCoreModuleLoaded -= OnAllCoreModuleLoaded;
        
        ServiceManager.Instance.OnAllServicesLoaded += HandleOnAllServicesLoaded;
        ServiceManager.Instance.LoadAllServices();
    }

    /// <summary>
    /// Posts session analytics with device details and records whether this is a first or returning
    /// launch. It then starts the preload asset download, whose completion calls UserInit.
    /// </summary>
    private void HandleOnAllServicesLoaded()
    {
        Dictionary<string, string> eventData = new Dictionary<string, string>();
        eventData["cdn"] = CDN_VERSION;
        eventData["udid"] = SystemInfo.deviceUniqueIdentifier;
        eventData["device"] = SystemInfo.deviceModel;
        eventData["os"] = SystemInfo.operatingSystem;
        eventData["mem"] = SystemInfo.systemMemorySize.ToString();
        eventData["store"] = "gplay";
        FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("start_session", eventData);
        FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("app_resume", null);

        // default is false
        if (!CustomPlayerPrefs.IsReturningLaunch)
        {
            CustomPlayerPrefs.IsReturningLaunch = true;
            FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("app_first_launch", null);
        }
        else
        {
            FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("app_return_launch", null);
        }

        ServiceManager.Instance.OnAllServicesLoaded -= HandleOnAllServicesLoaded;

        // Start downloading core asset bundle first.
        Dictionary<string, string> pdownData = new Dictionary<string, string>();
        pdownData["start_time"] = DateTime.UtcNow.ToString();
        AnalyticsManager.Instance.PostEvent("start_pre_downloading_start", pdownData);
        // The storage handler is also attached to the file downloader, so space errors during
        // preload raise the same alert.
        FileDownloader.Instance.OnStorageFile += HandleOnStorageFile;
        AssetBundleDataHandler.Instance.OnPreDownloadDone += UserInit;
        AssetBundleDataHandler.Instance.DownloadPreloadAssets();
    }

    /// <summary>
    /// Only a missing file (exist false) raises the alert; the launch is not stopped here.
    /// </summary>
    private void HandleOnStorageFile(bool exist, string file)
    {
        if (!exist)
        {
            AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), Language.Get("LOC_ALERT_ERROR_FILE_SPACE_TITLE"), Language.Get("LOC_ALERT_ERROR_FILE_SPACE_DETAIL"), AlertSizeType.MID);
            DLog.Log("Error Storage:  " + file);
        }
    }

    /// <summary>
    /// Loads the sprite bundle, using the md5 recorded for it in the bundle data table. On success
    /// it starts loading core modules, which continue at OnAllCoreModuleLoaded, and starts the
    /// spinner's random sprite.
    /// </summary>
    private void StartLoadSpriteAsset()
    {
        string bundleName = BundleManager.GetBundleName("Sprite");
        string bundlePath = BundleManager.GetBundlePath("Sprite");
        AssetBundleDataInfo bundleDataInfo = AssetBundleDataHandler.Instance.assetBundleDataDict[bundleName];
        string md5 = bundleDataInfo.md5;

        // The md5 from the bundle data is passed with the path. On error the launch ends in the
        // quit dialog, as a failed init does.
        BundleManager.Instance.LoadAssetBundle(bundlePath , md5,
                                               delegate(string error, AssetBundle _assetBundle) { // success handler
            if (string.IsNullOrEmpty(error))
            {
                DLog.Log("config: " + ConfigDataManager.Instance.GetConfigValue("test_name", null), DLogColor.GREEN);
                CoreManager.Instance.OnAllCoreModuleLoaded += OnAllCoreModuleLoaded;
                CoreManager.Instance.LoadAllCoreModules();
                LoadingSpinner.Instance.StartRandomSprite();
            }
            else
            {
                ShowErrorQuitDialog(Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"));
            }
        },
                                               null // error handler.
        );
    }

	/// <summary>
	/// Reached when preload assets are done. It logs the end time and detaches, then continues to
	/// login only if a valid Facebook app ID is set; otherwise the launch stops after the warning.
	/// </summary>
	public void UserInit() {
        Dictionary<string, string> pdownData = new Dictionary<string, string>();
        pdownData["end_time"] = DateTime.UtcNow.ToString();
        AnalyticsManager.Instance.PostEvent("start_pre_downloading_done", pdownData);
	    
		AssetBundleDataHandler.Instance.OnPreDownloadDone -= UserInit;
		if (FBSettings.IsValidAppId) {
            OnFBInitComplete();
        } else {
            Debug.LogWarning("You didn't specify a Facebook app ID.  Please add one using the Facebook menu in the main Unity editor.");
        }
	}
    
    /// <summary>
    /// The network probe runs only on resume, because &amp;&amp; short-circuits when paused is
    /// true. Being offline on resume shows an alert and returns before any notification or refresh
    /// work.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (!paused && !IsConnected())
        { 
            AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_NETWORK_UNREACHABLE"), AlertSizeType.MID);
            return;
        }

        if (isLoggedInAlready)
        {
            CancelLocalNotification();
            if (!paused)
            {
                FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("app_resume", null);
                if(appTime != null)
                    appTime.SyncTime();
                // The content check itself runs in FixedUpdate.
                checkContent = true;
            }
            else
            {
                // Going to the background schedules reminders from current pet health.
                SetLocalNotification();
                FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("app_pause", null);
            }
        }
    }

    /// <summary>
    /// Opens a read stream to a fixed web address, and any exception counts as offline.
    /// WebClient.OpenRead is synchronous, so the caller waits for the request. Both objects are
    /// disposed in finally on either outcome.
    /// </summary>
    public bool IsConnected()
    {
        try
        {
            client = new System.Net.WebClient();
            stream = client.OpenRead("http://www.google.com");
            return true;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (client != null)
                client.Dispose();

            if (stream != null)
                stream.Dispose();
        }
    }

    /// <summary>
    /// Re-fetches the remote version record and compares it to the values stored at launch by
    /// string inequality, so any difference, higher or lower, counts. An app version change takes
    /// precedence and opens the upgrade alert wired to LaunchAppUrl. Otherwise, a CDN version
    /// change opens an alert wired to QuitApp.
    /// </summary>
    private void CheckContentVersion()
    {
        LoadingSpinner.Instance.EnableLoadingSpinner(String.Empty, true);

        FENREREN.Core.Configuration.Version.Get((FENREREN.Core.Configuration.Version versionData, FENREREN.Core.FENRERENError error) =>
        {
            if (error == null)
            {
                bool shouldUpdate = false;
                PLATFORM_VERSION = versionData.ClientVersion;

                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    if (versionData.ContainsCustom("min_app_ios") && MIN_APP_VERSION != (string)versionData.GetCustom("min_app_ios"))
                    { 
                        shouldUpdate = true;
                    }
                }
                else
                {
                    if (versionData.ContainsCustom("min_app_android") && MIN_APP_VERSION != (string)versionData.GetCustom("min_app_android"))
                    {
                        shouldUpdate = true;
                    }
                }

                if (shouldUpdate)
                {
                    Dictionary<string, string> eventData = new Dictionary<string, string>();
                    eventData["current_version"] = MIN_APP_VERSION;
                    FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("force_upgrade", eventData);

                    AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_UPGRADE_TITLE"), Language.Get("LOC_ALERT_UPGRADE_DETAIL"), this.gameObject, "LaunchAppUrl", AlertSizeType.MID);

                }else if(versionData.ContainsCustom("cdn_version") && CDN_VERSION != (string)versionData.GetCustom("cdn_version")){
					Dictionary<string, string> eventData = new Dictionary<string, string>();
					eventData["current_version"] = CDN_VERSION;
					FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("force_cdn", eventData);

                    AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_CDN_UPDATE_TITLE"), Language.Get("LOC_ALERT_CDN_UPDATE_DETAIL"), this.gameObject, "QuitApp", AlertSizeType.MID);
				}

				DLog.Log("cdn_verison: " + CDN_VERSION, DLogColor.GREEN);
            }

            // The spinner is turned off whether or not the version fetch succeeded.
            LoadingSpinner.Instance.DisableLoadingSpinner();
        });
    }

    /// <summary>
    /// Before cancelling, saves through Pet.SaveData each pet entitlement with health data whose
    /// health is below the asset's maxHealth. Cancelling passes a time of 0 for both reminder IDs
    /// to the same scheduling call used to set them.
    /// </summary>
    void CancelLocalNotification()
    {
        // saving health data of pets.
        Dictionary<String, FENREREN.Collections.Entitlement> entitlements = CollectionCore.Instance.GetAllEntitlements();
        foreach (KeyValuePair<string, FENREREN.Collections.Entitlement> item in entitlements)
        {
            FENREREN.Collections.Entitlement ent = item.Value;
            if (ent.ContainsCustom("lastHealthUpdate") && ent.ContainsCustom("currentHealth"))
            {
                AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName(ent.AssetName);
                int currentHealth = int.Parse(ent.GetCustom("currentHealth").ToString());
                int maxHealth = int.Parse(assetInfo.asset.GetCustom("maxHealth").ToString());
                int regenRate = int.Parse(assetInfo.asset.GetCustom("regenRate").ToString());
                long lastHealthUpdate = long.Parse(ent.GetCustom("lastHealthUpdate").ToString());
                if (currentHealth < maxHealth)
                {
                    Pet pet = new Pet(assetInfo, ent);
                    pet.SaveData();
                }
            }
        }

        // cancelling notifications for player.
        Debug.LogError("cancel local notification.... 01");
        AndroidScheduleNotifications("00000000001", Language.Get("LOC_LOCAL_NOTI_HP_FULL_MSG"), 0);

        // cancelling notifications for team.
        AndroidScheduleNotifications("00000000002", Language.Get("LOC_LOCAL_NOTI_HP_FULL_MSG"), 0);
    }

    /// <summary>
    /// Builds one or two reminders. notificationTimeInSecondForAll comes from every entitlement
    /// with health data, and notificationTimeInSecondForTeam from the members of each team list.
    /// When both are 0, nothing is scheduled.
    /// </summary>
    void SetLocalNotification()
    {
        // Each pause times its reminders afresh; an earlier pause's values must not carry over.
        notificationTimeInSecondForAll = 0;
        notificationTimeInSecondForTeam = 0;
        // registering notifications for pets.
        Dictionary<String, FENREREN.Collections.Entitlement> entitlements = CollectionCore.Instance.GetAllEntitlements();
        foreach (KeyValuePair<string, FENREREN.Collections.Entitlement> item in entitlements)
        {
            FENREREN.Collections.Entitlement ent = item.Value;
            if (ent.ContainsCustom("lastHealthUpdate") && ent.ContainsCustom("currentHealth"))
            {

                AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName(ent.AssetName);

                CalculateNotificationTimer(assetInfo, ent, ref notificationTimeInSecondForAll);
            }
        }

        for (int i = 0; i < UserCustomData.Instance.teamsList.Count; i++)
        {
            int result = 0;
            List<object> entIds = UserCustomData.Instance.teamsList[i] as List<object>;

            // A team list containing the entry "yet" is skipped as a whole.
            if (!entIds.Contains("yet"))
            {
                foreach (object item in entIds)
                {
                    FENREREN.Collections.Entitlement ent = CollectionCore.Instance.GetEntitlementById((string)item);

                    if (ent.ContainsCustom("lastHealthUpdate") && ent.ContainsCustom("currentHealth"))
                    {
                        AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName(ent.AssetName);

                        CalculateNotificationTimer(assetInfo, ent, ref notificationTimeInSecondForTeam);
                    }
                }
            }
        }

        float finalNotificationTime = 0;
        finalNotificationTime = Mathf.Max(notificationTimeInSecondForAll, notificationTimeInSecondForTeam);

        if (finalNotificationTime > 0)
        {
            // Reminders more than an hour apart are scheduled separately under both IDs; otherwise
            // one reminder is set at the later time. Example: all 7200 s and team 1800 s differ by
            // 5400, giving reminders at 7201 and 1801 s; all 1000 and team 800 give one at 1001 s.
            if (Mathf.Abs(notificationTimeInSecondForAll - notificationTimeInSecondForTeam) > 3600)
            {
                Debug.LogError("registering local notification.... 01");
                AndroidScheduleNotifications("00000000001", Language.Get("LOC_LOCAL_NOTI_HP_FULL_MSG"), (int)notificationTimeInSecondForAll + 1);
                AndroidScheduleNotifications("00000000002", Language.Get("LOC_LOCAL_NOTI_HP_FULL_MSG"), (int)notificationTimeInSecondForTeam + 1);          
            }
            else
            {
                Debug.LogError("registering local notification.... 01");
                AndroidScheduleNotifications("00000000001", Language.Get("LOC_LOCAL_NOTI_HP_FULL_MSG"), (int)finalNotificationTime + 1);
            }
        }
    }

    /// <summary>
    /// Raises timer to this pet's remaining regeneration seconds when that is larger, so across
    /// calls it ends as the maximum. Time to full is floor((max - current + 1) / regenRate *
    /// health_regen_rate) seconds, measured from lastHealthUpdate read as DateTime ticks.
    /// </summary>
    void CalculateNotificationTimer(AssetInfo aInfo, FENREREN.Collections.Entitlement aEnt, ref float timer)
    {
        Pet pet = new Pet(aInfo, aEnt);
        int currentHealth = pet.currentHealth;
        int maxHealth = int.Parse(aInfo.asset.GetCustom("maxHealth").ToString());
        int regenRate = int.Parse(aInfo.asset.GetCustom("regenRate").ToString());
        long lastHealthUpdate = pet.lastHealthUpdate;
        if (currentHealth < maxHealth)
        {
            DateTime dtNow = AppController.Instance.GetAppTime().GetDateTime();
            int apart = (maxHealth - currentHealth + 1);

            float regenTime = int.Parse((string)ConfigDataManager.Instance.GetConfigValue("health_regen_rate", null));
            // Example: max 10, current 7, regenRate 2 and health_regen_rate 60 give apart 4 and
            // result floor(4 / 2 * 60) = 120 seconds.
            float result = Mathf.Floor(((float)apart / (float)regenRate) * regenTime);

            DateTime dt = new DateTime(lastHealthUpdate);
            int second = (int)dtNow.ToUniversalTime().Subtract(dt).TotalSeconds;

            if (result > second)
            {
                // An elapsed count not divisible by 10 is raised by one, so 45 becomes 46.
                if(second % 10 != 0) second++;
                // The target moment minus now gives back result minus second, for example 120 - 46
                // = 74 seconds, which becomes remainedTime.
                DateTime dtResult = dtNow.ToUniversalTime().Add(new TimeSpan(0, 0, (int)result - second));
                float remainedTime = Mathf.Abs((int)dtNow.ToUniversalTime().Subtract(dtResult).TotalSeconds);
                timer = Mathf.Max(timer, remainedTime);
            }
            else
            {
                // Enough time has passed to regenerate fully, so the pet is set and saved at max
                // health and adds nothing to timer.
                pet.SetHealth(pet.maxHealth);
                pet.SaveData();
            }
        }
    }

    public void IOSScheduleNotifications(string notificationId, string message, int time)
    {
    }

    /// <summary>
    /// time is in seconds as computed by SetLocalNotification, and it is sent to the Java side as
    /// text alongside the ID and message.
    /// </summary>
    public void AndroidScheduleNotifications(string notificationId, string message, int time)
    {
        // The Java bridge exists only on Android; iOS has its own method.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            IOSScheduleNotifications(notificationId, message, time);
            return;
        }
        object[] obj = new string[] { notificationId, message, time.ToString()};
        Debug.LogError("registering local notification.... 02");
        CallLNAndroidMethod("fenrerenScheduleNotifications", obj);
    }
    
    /// <summary>
    /// Gets the current Android activity from UnityPlayer and obtains the notification center
    /// instance with that activity and this GameObject's name. It then invokes the named method
    /// with args; the using blocks release each Java reference in reverse order.
    /// </summary>
    private void CallLNAndroidMethod(string methodName, params object[] args) {
        using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject currentActivity = player.GetStatic<AndroidJavaObject>("currentActivity"))
            {
				using (AndroidJavaClass fenrerenLocalNotificationCenterCls = new AndroidJavaClass("com.fenreren.sdk.npnflocalnotifications.FENRERENNotificationCenter"))
				{
					using (AndroidJavaObject fenrerenLocalNotificationCenterInst = fenrerenLocalNotificationCenterCls.CallStatic<AndroidJavaObject>("getInstance", currentActivity, this.gameObject.name))
					{
                        Debug.LogError("registering local notification.... 03");
						fenrerenLocalNotificationCenterInst.Call(methodName, args);
					}
				}
            }
        }
    }


    void OnFBInitComplete()
    {
        FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("fb_init_complete", null);
        Debug.Log("FB.Init completed: Is user logged in? " + SocialService.GetSocialNetwork(SocialType.Facebook).IsLoggedIn);

        LoginOrCreateUser();
    }
    
    /// <summary>
    /// A cached user ID leads to fetching that user; otherwise an anonymous user is created. Both
    /// paths end in OnUserLoggedIn.
    /// </summary>
    private void LoginOrCreateUser()
    {
        // Logged-in user. We will use user info from server.

        if (UserCore.Instance.fenrerenUserDataHandler.HasCachedUserId())
        {
            Dictionary<string, string> eventData = new Dictionary<string, string>();
            eventData["uid"] = UserCore.Instance.fenrerenUserDataHandler.LoadCachedUserId();
            FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("login_cached_user", eventData);
            LoginCachedUser(UserCore.Instance.fenrerenUserDataHandler.LoadCachedUserId());
        }
        else
        {
            // Not logged in. We need to create a new anonymous user.
            CreateAnonUser();
        }
    }

    /// <summary>
    /// Attaches OnUserLoggedIn to the retrieve event before sending the request, and marks the user
    /// as not new.
    /// </summary>
    public void LoginCachedUser(string userId)
    {
        userisNew = false;
        UserCore.Instance.fenrerenUserDataHandler.OnRetrieveUserDone += OnUserLoggedIn;
        UserCore.Instance.fenrerenUserDataHandler.GetUserById(userId);
    }
    
    /// <summary>
    /// Clears the backend-verified ID and creates an anonymous user with no properties.
    /// </summary>
    public void CreateAnonUser()
    {
        userisNew = true;
        baaSVerifiedUserId = string.Empty;
        Dictionary<string, object> anonUserProperties  = new Dictionary<string, object>();
        
        UserCore.Instance.fenrerenUserDataHandler.OnCreateAnonymousUserDone += OnUserLoggedIn;
        UserCore.Instance.fenrerenUserDataHandler.CreateAnonymousUser(anonUserProperties);
    }

    /// <summary>
    /// Detaches from both user events, because either login path may have attached it. On success
    /// it stores custom data and the user ID, then logs in to the backend. An error posts its code
    /// and opens the quit dialog.
    /// </summary>
    private void OnUserLoggedIn(FENREREN.Core.FENRERENError error)
    {
        UserCore.Instance.fenrerenUserDataHandler.OnCreateAnonymousUserDone -= OnUserLoggedIn;
        UserCore.Instance.fenrerenUserDataHandler.OnRetrieveUserDone -= OnUserLoggedIn;

        if (error == null)
        {
            Dictionary<string, string> eventData = new Dictionary<string, string>();
            eventData["uid"] = UserCore.Instance.mUser.UserId;
            eventData["pid"] = UserCore.Instance.mUser.Profiles.Current.Id;
            FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("user_logged_in", eventData);
            DLog.Log("login OnUserLoggedIn " + userisNew);

            // User is logged in.
            // Set user custom data like userid or fb username.
            UserCustomData.Instance.SetCustomData();
            UserCore.Instance.fenrerenUserDataHandler.SaveUserId();

            if (userisNew)
            {
                LoginBaaS();
                userisNew = false;
            }
            else
            {
                LoginBaaS();
            }
        }
        else
        {
            DLog.LogError("login error: " + error);
            Dictionary<string, string> eventData = new Dictionary<string, string>();
            if (error != null)
            {
                eventData["error"] = error.ErrorCode.ToString();
            }
            FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("user_login_error", eventData);
            ShowErrorQuitDialog(Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"));
        }
    }

    private void LoginBaaS()
    {
        BaaSManager.Instance.OnLogin += HandleOnBaaSLogin;
        BaaSManager.Instance.Login();
    }

    private void HandleOnBaaSLogin(string error)
    {
        BaaSManager.Instance.OnLogin -= HandleOnBaaSLogin;

        // The login reports "success", else "<status> : <message>"; a failed login stops the
        // launch after logging.
        if(error == "success")
        {
            OnUserReady();
        }
        else
        {
            DLog.Log("BaaS Login Error: " + error, DLogColor.MAGENTA);
        }
    }

    

    /// <summary>
    /// Last launch step. Without a ForceUpgradeCheck component on this GameObject, nothing further
    /// happens. When an upgrade is required, the alert stays up and the main scene never starts;
    /// otherwise the spinner is hidden and MainSceneController, found by object name, starts the
    /// main scene.
    /// </summary>
    private void OnUserReady()
    {
        ForceUpgradeCheck forceUpgrade = GetComponent<ForceUpgradeCheck>();
        if(forceUpgrade != null)
        {
            if (forceUpgrade.CheckForceUpgrade(APP_VERSION, MIN_APP_VERSION, this.gameObject, "LaunchAppUrl"))
            {
                // Required to upgrade. Stop the launch flow.
            }
            else
            {                
                LoadingSpinner.Instance.DisableLoadingSpinner();
                MainSceneController sceneManager = GameObject.Find("MainSceneController").GetComponent<MainSceneController>();
                if(sceneManager)
                {
                    sceneManager.StartMainScene();
                }
            }
        }
     }
    
    /// <summary>
    /// Android ends the process directly. Other platforms use Application.Quit, which is also the
    /// fallback if the kill throws.
    /// </summary>
    public void QuitApp()
    {
        try
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            else
            {
                Application.Quit();
            }
        }
		catch (Exception e)
        {
            DLog.LogError(e);
            Application.Quit();
        }
    }

    /// <summary>
    /// Used by every launch failure that opens a dialog; the alert's button calls QuitApp by name.
    /// </summary>
    public void ShowErrorQuitDialog(string body)
    {
        AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"), body, this.gameObject, "QuitApp", AlertSizeType.MID);
    }

    /// <summary>
    /// The confirm alert calls LaunchAppUrl back by name with a flag.
    /// </summary>
    public void ShowRatingsDialog()
    {
        AlertService.Instance.ShowConfirmAlertBox(Language.Get("LOC_ALERT_OK"), Language.Get("LOC_ALERT_RATE_LATER_BUTTON"), Language.Get("LOC_ALERT_RATING_TITLE"), Language.Get("LOC_ALERT_RATING_DETAIL"), this.gameObject, "LaunchAppUrl", AlertSizeType.MID);
        FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("show_ratings", null);
    }

    /// <summary>
    /// Alerts call this by name with a flag, and only true opens a URL. It reads the iOS or the
    /// Android store URL key by platform and posts it to analytics before opening it.
    /// </summary>
    private void LaunchAppUrl(bool flag)
    {
        if (flag)
        {
            string upgradeURl = String.Empty;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                upgradeURl = (string)ConfigDataManager.Instance.GetConfigValue("ios_store_url", null);
            }
            else
            {
                upgradeURl = (string)ConfigDataManager.Instance.GetConfigValue("google_store_url", null);
            }
            Dictionary<string, string> eventData = new Dictionary<string, string>();
            eventData["url"] = upgradeURl;
            FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("open_app_url", eventData);
            Application.OpenURL(upgradeURl);
        }
    }

    /// <summary>
    /// Consumes the resume flag set in OnApplicationPause: it clears the flag, then checks versions
    /// and refreshes entitlements and balances once.
    /// </summary>
    void FixedUpdate()
    {
      if(checkContent == true){
			checkContent = false;
			CheckContentVersion();
            CollectionCore.Instance.RefreshEntitlements();
            CurrencyCore.Instance.RefreshAllBalances(0);
		}
    }
    
    /// <summary>
    /// Returns null until Start has created it, which happens only when not already logged in.
    /// </summary>
    public AppTime GetAppTime()
    {
       return appTime; 
    }
}
