/*
 * Runs the main menu scene: it loads the signed-in user's data, links a Facebook login to a
 * platform user and a backend record, reports analytics super properties, repairs pet teams and
 * picks announcements to show. Work moves through one-shot handlers, and each one removes itself
 * from its event when it runs. The social login path is: social login, then platform lookup by
 * login info, then backend lookup by Facebook id. That lookup either switches to a matching user
 * or attaches the login to the anonymous user and creates a backend record, then refreshes the
 * profile, which runs RefreshUserData again. platformUsers carries candidate users across the
 * asynchronous backend reply. AppController.Instance.baaSVerifiedUserId records whether the
 * current user has been matched to a backend record, which decides whether RefreshUserData starts
 * another lookup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LORVINOR.Base;
using LORVINOR.Services;
using FENREREN.Core;
using FENREREN.Core.Analytics;
using FENREREN.Core.Users;
using FENREREN.Collections;
using FENREREN.SocialGraph;

public class MainSceneController : MonoBehaviour
{

    public UILabel userNameLabel;
    public UILabel capacityLabel;
    public GameObject fbLoginButton;
    public GameObject requestsButton;
    ButtonFunctionCallOption transitionOption;
    private UserLoginInfo loginInfo;
    /// <summary>
    /// Set true by StartMainScene and cleared when a backend record matches a platform user or an
    /// upgrade completes.
    /// </summary>
    private bool needSocialData = false;
    /// <summary>
    /// Holds the candidate platform users between GetUserFromBaaS and HandleGetUserByFriendId,
    /// because the backend answer arrives later in a callback.
    /// </summary>
    private List<User> platformUsers = null;
    public GameObject titleObject;

    public MainMenuMapCameraController aMainMenuMapCameraController;

    public GameObject backPanelSky;
    private bool isBackPanelSkyMoveRight = true;

    /// <summary>
    /// Set true by Start on a return visit and by StartMainScene.
    /// </summary>
    public bool isMainMapLoaded = false;

    public UILabel debugTeamCounterLabel;

    public GameObject cheatStoreButton;

    void Start()
    {
        //Load Memory Allocation
        System.GC.Collect();

        Debug.LogError("MAIN SCENE1 " + Debug.isDebugBuild);
        // StartMainScene sets isLoggedInAlready, so once the scene has been started, any later
        // Start hides the title and goes straight to the map.
        if (AppController.Instance.isLoggedInAlready)
        {
            titleObject.SetActive(false);
            StartMainScene();
            isMainMapLoaded = true;
        }

        // Posted on every Start, whether or not the user was already logged in.
        FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("enter_mainmap", null);

    }

    public void StartMainScene()
    {
        needSocialData = true;
        // Starts the custom-data chain, which continues in HandleOnDefaultTeamCreated once the
        // default team exists.
        RefreshUserData();
        // The camera moves only when none of the four tutorial containers is in the scene, so it
        // is not moved while a tutorial object is present.
        if(GameObject.Find("Tutorial0Container") == null && GameObject.Find("Tutorial1Container") == null && GameObject.Find("Tutorial2Container") == null && GameObject.Find("Tutorial3Container") == null) {
            aMainMenuMapCameraController.StartCameraTransitionToMainMap(false);
        }
        // This flag makes later Start calls skip the title.
        AppController.Instance.isLoggedInAlready = true;
        isMainMapLoaded = true;
        CheckAnnouncement();
    }

    void OnApplicationPause(bool paused)
    {
    }

    void LoginFBUser()
    {
        Dictionary<string, string> eventProperties = new Dictionary<string, string>();
        // Post an event.
        FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("login_fb_user", null);
        // Subscribing before SocialLogin means a completion raised during the call is still
        // received; the handler unsubscribes itself.
        SocialService.Instance.onLoginComplete += HandleSocialLoginComplete;
        SocialService.SocialLogin(SocialType.Facebook);
    }

    void HandleSocialLoginComplete(SocialType socialType, bool success)
    {
        // Removing the handler first makes it run once for each LoginFBUser call, so repeated
        // logins do not stack subscriptions.
        SocialService.Instance.onLoginComplete -= HandleSocialLoginComplete;
        // The code needs both the reported success and the Facebook network saying it is logged in
        // before it starts the lookup chain.
        if(success && SocialService.GetSocialNetwork(SocialType.Facebook).IsLoggedIn) {

            // The spinner stays on across the asynchronous lookups. It is turned off by
            // UpdateUserUI when fbLoginButton is set, or by the failure paths.
            LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
            GetUserByLoginInfo();//have to wait for friend lists
        } else {
            DLog.Log("FB LOGIN FAIL", DLogColor.MAGENTA);
            UpdateUserUI();

            Dictionary<string, string> eventProperties = new Dictionary<string, string>();
            FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("social_login_fail", eventProperties);
            LoadingSpinner.Instance.DisableLoadingSpinner();

        }

        // Runs on both the success and the failure path.
        aMainMenuMapCameraController.BackToMainMap();
    }
    void HandleOnRefreshProfileDone(FENRERENError obj)
    {
        // obj is not read, so a failed refresh also continues into RefreshUserData, which reloads
        // custom data for whichever user is now current.
        UserCore.Instance.fenrerenUserDataHandler.OnRefreshProfileDone -= HandleOnRefreshProfileDone;
        RefreshUserData();
    }
    void RefreshUserData()
    {
        // The handler continues the chain, so it is attached before SetCustomData, which may raise
        // the event.
        UserCustomData.Instance.OnDefaultTeamCreated += HandleOnDefaultTeamCreated;
        UserCustomData.Instance.SetCustomData();
    }

    void HandleOnDefaultTeamCreated()
    {
        UserCustomData.Instance.OnDefaultTeamCreated -= HandleOnDefaultTeamCreated;
        if(SocialService.GetSocialNetwork(SocialType.Facebook).IsLoggedIn) {
            UserCustomData.Instance.SetGuest(false, true);
            string displayLastName = SocialService.GetSocialNetwork(SocialType.Facebook).LastName;
            // Keeps only the first letter of the last name, for example "Ab" becomes "A". An empty
            // name stays empty through Substring(0, 0). A null stays null, so the screen name
            // becomes the first name followed by a space.
            string displayLastName2 = displayLastName != null ? displayLastName.Substring (0, displayLastName.Length >= 1 ? 1 : displayLastName.Length) : null;
            UserCustomData.Instance.SetScreenName(SocialService.GetSocialNetwork(SocialType.Facebook).FirstName + " " + displayLastName2, true);
            // Each friend entry is read as a dictionary with a string "id". The collected ids are
            // added to the current profile's social data.
            List<object> friends = SocialService.GetSocialNetwork(SocialType.Facebook).GetFriends();
            if(friends != null) {
                List<String> friendIds = new List<String>();
                for (int i = 0; i < friends.Count; i++) {
                    Dictionary<String, System.Object> friend = friends [i] as Dictionary<String, System.Object>;
                    friendIds.Add((String)friend ["id"]);
                }
                UserCore.Instance.mUser.Profiles.Current.Social.AddFacebookFriends (friendIds, null);
            }
        }

        DLog.Log("set screen name: " + UserCustomData.Instance.screenName, DLogColor.GREEN);
        // Both refreshes are requested here. Their handlers remove themselves and push analytics
        // super properties.
        CurrencyCore.Instance.OnRefreshAllBalances += OnRefreshAllBalances;
        CurrencyCore.Instance.RefreshAllBalances(0);
        CollectionCore.Instance.OnLoadAllEntitlements += OnLoadAllEntitlements;
        CollectionCore.Instance.RefreshEntitlements();

        capacityLabel.text = "Pet Limit: " + UserCustomData.Instance.petInventorySpace.ToString();

        // When Facebook is logged in, SetGuest(false, true) above has already run, so a Facebook
        // user reaches the non-guest branch.
        if(!UserCustomData.Instance.isGuest) {
            if(!SocialService.GetSocialNetwork(SocialType.Facebook).IsLoggedIn) {
                UpdateUserUI();
            } else {
                // The current user has not yet been matched to a backend record, so a one-element
                // candidate list with the current (possibly anonymous) user is looked up by
                // Facebook id.
                if(AppController.Instance.baaSVerifiedUserId != UserCore.Instance.mUser.UserId) {
                    List<User> tempList = new List<User>();
                    tempList.Add(UserCore.Instance.mUser);
                    GetUserFromBaaS(tempList); //by anon user
                } else {
                   UpdateUserUI();
                }

                // In debug builds only, a second lookup by the same Facebook id checks for
                // duplicate backend records.
                if(Debug.isDebugBuild) {
                    BaaSManager.Instance.OnGetFriendsDebug += HandleFriendDebugCheck;
                    BaaSManager.Instance.GetUsersByFriendIdDebug(new string[] { SocialService.GetSocialNetwork(SocialType.Facebook).UserId});
                }
            }
        } else {//GUEST
            // A guest only gets the button and spinner update.
            UpdateUserUI();
        }

    }

    void HandleFriendDebugCheck(Dictionary<string, object> data)
    {
        BaaSManager.Instance.OnGetFriendsDebug -= HandleFriendDebugCheck;
        // More than one backend record for one Facebook id counts as a duplicate; zero or one
        // record shows nothing.
        if ((data != null) && (data.Count > 1))
        {
            Debug.LogError("Multiple Users: " + data.Count);
            foreach (string key_data in data.Keys)
            {
                Debug.LogError("key: " + key_data);
            }
            if (Debug.isDebugBuild)
            {
                LORVINOR.Base.Singleton<AlertService>.Instance.ShowAlertBox(PF.Localization.Language.Get("LOC_ALERT_OK"),
                    "DEBUG WARNING",
                     "You may have dup user data. Please check Baas and report. " + SocialService.GetSocialNetwork(SocialType.Facebook).UserId,
                     AlertSizeType.MID);
            }
        }
    }


    void HandleBaaSCreateUser(Dictionary<string, object> data)
    {

        BaaSManager.Instance.OnCreateUser -= HandleBaaSCreateUser;

        // Non-null data is the created backend record.
        if (data != null)
        {
            UserCustomData.Instance.userBaaSData = data;
            // Marking the id as verified makes the RefreshUserData that follows the profile
            // refresh take the UpdateUserUI branch instead of starting another backend lookup.
            AppController.Instance.baaSVerifiedUserId = UserCore.Instance.mUser.UserId;

            UpgradeUserComplete();
            UserCore.Instance.fenrerenUserDataHandler.OnRefreshProfileDone += HandleOnRefreshProfileDone;
            UserCore.Instance.fenrerenUserDataHandler.RefreshProfile(true);
        
        } else {
            DLog.LogError("BaaS Fail Create user????? ");
            // A null result stops at a quit dialog; the profile refresh is not started.
            AppController.Instance.ShowErrorQuitDialog("Please try again later");
        }
    }
    void GetUserFromBaaS(List<User> users)
    {
        platformUsers = users;
        BaaSManager.Instance.OnGetFriends += HandleGetUserByFriendId;
        // The query uses the Facebook user id, not a platform id. The matching against
        // platformUsers happens in HandleGetUserByFriendId.
        BaaSManager.Instance.GetUsersByFriendId(new string[] { SocialService.GetSocialNetwork(SocialType.Facebook).UserId});
    }

    void HandleGetUserByFriendId(Dictionary<string, object> data)
    {
        BaaSManager.Instance.OnGetFriends -= HandleGetUserByFriendId;
        // Clearing the id here lets the check after the loop tell whether any record in this reply
        // matched a candidate.
        AppController.Instance.baaSVerifiedUserId = null;
        // Null or empty data skips the loop, leaves the id empty and falls into the upgrade path
        // below.
        if ((data != null) && (data.Count > 0))
        {
            DLog.Log("BaaS GotUser " + platformUsers, DLogColor.CYAN);
            if(platformUsers != null) {
                Dictionary<String, System.Object> removedData = null;
                // Every returned backend record is walked; only a record whose fenrerenId matches an
                // enabled platform user switches the current user, but level, pets and tutorials
                // are applied for each record in turn, so with several records the last one wins.
                foreach (Dictionary<string, object> user_data in data.Values)
                {
                    String userid = (string)user_data["fenrerenId"];
                    for (int i = 0; i < platformUsers.Count; i++) {

                        // A record matches when its fenrerenId equals a candidate's UserId and the
                        // candidate's custom "enabled" value, read with true as the fallback, is
                        // true.
                        if(userid == platformUsers[i].UserId && (bool)platformUsers[i].Profiles.Current.GetCustom ("enabled", true)) {
                            UserCustomData.Instance.userBaaSData = user_data;

                            needSocialData = false;

                            // Makes the matched user current, mirrors it into UserCore, marks it
                            // verified and persists its id, in that order, so the profile refresh
                            // below works on the new user.
                            User.SetCurrent (platformUsers[i]);
                            UserCore.Instance.mUser = User.Current;
                            AppController.Instance.baaSVerifiedUserId = UserCore.Instance.mUser.UserId;
                            UserCore.Instance.fenrerenUserDataHandler.SaveUserId ();

                            // The refresh ends in HandleOnRefreshProfileDone, which runs
                            // RefreshUserData. Because the verified id now equals the user id, no
                            // second lookup is started.
                            UserCore.Instance.fenrerenUserDataHandler.OnRefreshProfileDone += HandleOnRefreshProfileDone;
                            UserCore.Instance.fenrerenUserDataHandler.RefreshProfile (true);

                            DLog.Log("User GetUserByLoginInfo Refresh: " + User.Current + " " + UserCore.Instance.mUser.UserId, DLogColor.GREEN);
                            Dictionary<string, string> eventProperties = new Dictionary<string, string>();  
                            eventProperties = new Dictionary<string, string>();
                            eventProperties["uid"] = UserCore.Instance.mUser.UserId;
                            FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("social_return_user", eventProperties);

                            // Stops at the first matching candidate for this record.
                            break;
                        }


                    }

                    // level and sublevel are stored as text and parsed with int.Parse, so a value
                    // that is not a number throws here.
                    String level = user_data["level"].ToString();
                    String sublevel = user_data["sublevel"].ToString();
                    UserCustomData.Instance.SetProgressionLevelDictionary(int.Parse(level), int.Parse(sublevel), true);

                    
                    List<object> pets = user_data["Pets"] as List<object>;
                    UserCustomData.Instance.UpdateUnlockedAssetInfoNames(pets);

                    List<object> tutorial_pet = user_data["Tutorials"] as List<object>;

                    CheckTutorialFromBaas(tutorial_pet);
                    BaaSManager.Instance.OnGetPVPData += HandleOnGetPVPData;
                    // The PVP query uses the current user id, which is the switched user if this
                    // record matched.
                    BaaSManager.Instance.GetPVPData(LORVINOR.Base.Singleton<UserCore>.Instance.mUser.UserId);
                }
            }
        }
        // An empty id means no record matched an enabled candidate. Passing null takes the success
        // branch of OnUpgradeAnonUserDone, which creates a backend record for the current user.
        if(String.IsNullOrEmpty(AppController.Instance.baaSVerifiedUserId)) {
            DLog.Log("can't find user in baas", DLogColor.CYAN);
            OnUpgradeAnonUserDone(null);
        
        }


    }

    void HandleOnGetPVPData(Dictionary<string, object> data)
    {
        BaaSManager.Instance.OnGetPVPData -= HandleOnGetPVPData;

        // A new PVPStats is built for each value, so only the last one is kept. A null or empty
        // reply gets default stats.
        if(data != null && data.Count >= 1) {
            foreach (Dictionary<string, object> pvpData in data.Values)
            {
                UserCustomData.Instance.playerPVPStats = new PVPStats(pvpData);
            }
        } else {
            UserCustomData.Instance.playerPVPStats = new PVPStats();
        }
        // Writes pending PlayerPrefs changes to storage.
        PlayerPrefs.Save ();
    }

    /// <summary>
    /// Each backend entry has the form "name,value". For example, "Parent,3" gives parentName
    /// "Parent" and value 3. An entry with no comma makes IndexOf return -1, and Substring(0, -1)
    /// throws.
    /// </summary>
    void CheckTutorialFromBaas(List<object> tutorial) {
        if(tutorial != null && tutorial.Count > 0) {
            foreach (object tutorial_data in tutorial)
            {
                String whole_data = tutorial_data.ToString ();

                int indexOfComa = whole_data.IndexOf (',');
                String parentName = whole_data.Substring (0, indexOfComa);

                UnityEngine.Debug.LogError (parentName);

                int value = int.Parse(whole_data.Substring(indexOfComa+1, whole_data.Length-indexOfComa-1));

                // Every tutorial parent is read from the backend, as the upload loop below writes each one.
                for (int j = 0; j < TutorialDataManager.Instance.tutorialData.Count; j++)
                {
                    Tutorial_Parent info = TutorialDataManager.Instance.tutorialData[j];
                    // The match is a substring test on parentObject. A parentName of "Tutorial1"
                    // matches both "Tutorial1" and "Tutorial10", and each match gets the same
                    // value.
                    if (info != null && info.parentObject.Contains(parentName))
                    {
                        CustomPlayerPrefs.SetTutorial("tutorial_" + info.parentObject, value);
                    }
                }
            }
        } else if(UserCustomData.Instance.userBaaSData != null) {
            List<object> autoUpdateData = new List<object>();
            for (int i = 0; i < TutorialDataManager.Instance.tutorialData.Count; i++) {
                Tutorial_Parent info = TutorialDataManager.Instance.tutorialData[i];
                // With an empty list, each parent is written as "parentObject,value" from local
                // prefs. With a null list, nothing is added and an empty list is sent.
                if(tutorial != null) {
                    int tutorialValue = CustomPlayerPrefs.GetTutorial("tutorial_" + info.parentObject);
                    String infoValue = info.parentObject + "," + tutorialValue.ToString();
                    autoUpdateData.Add(infoValue);
                }
            }
            // The record's objectId selects which backend record receives the progress.
            BaaSManager.Instance.UpdateTutorialProgression(UserCustomData.Instance.userBaaSData["objectId"].ToString(), autoUpdateData);
        }
    }
        

    void GetUserByLoginInfo()
    {
        Debug.LogError("---------->>>");
        loginInfo = new UserLoginInfo();
        OAuthTokens tokens = new OAuthTokens();
        tokens.AccessToken = SocialService.GetSocialNetwork(SocialType.Facebook).AccessToken;

        Dictionary<string, string> eventProperties = new Dictionary<string, string>(); 
        eventProperties["fbid"] = SocialService.GetSocialNetwork(SocialType.Facebook).UserId;
        eventProperties["fbthirdid"] = SocialService.GetSocialNetwork(SocialType.Facebook).ThirdPartyId;
        eventProperties["fbname"] = SocialService.GetSocialNetwork(SocialType.Facebook).UserName;
        FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("fb_login_success", eventProperties);
       
        // The login info carries the Facebook user id, third-party id and access token. It is kept
        // in loginInfo so the failure branch can attach it to the current user.
        loginInfo.AddFacebookInfo(SocialService.GetSocialNetwork(SocialType.Facebook).UserId, SocialService.GetSocialNetwork(SocialType.Facebook).ThirdPartyId, tokens);
        DLog.Log("AddLoginInfo: " + SocialService.GetSocialNetwork(SocialType.Facebook).UserId, DLogColor.GREEN);

        // If platform users are found, they all become backend-lookup candidates. Otherwise the
        // login info is added to the current anonymous user, and the chain continues in
        // OnUpgradeAnonUserDone.
        User.GetUsersByLoginInfo(loginInfo, (List<User> users, FENRERENError error) => {

            if(error == null && users != null && users.Count > 0) { //THIS WILL NOT BE NULL.. . since we already checked social login is true..(There should be no difference between facebook id and anon user id)
                for (int i = 0; i < users.Count; i++)
                {
                    DLog.Log("User GetUserByLoginInfo Success: " + users[i].UserId + " fd: " + SocialService.GetSocialNetwork(SocialType.Facebook).UserId, DLogColor.MAGENTA);
                }
                GetUserFromBaaS(users);
            } else {
                DLog.Log("User GetUserByLoginInfo Error: " + error + " - " + User.Current.UserId + " fd: " + SocialService.GetSocialNetwork(SocialType.Facebook).UserId, DLogColor.MAGENTA);
                UserCore.Instance.fenrerenUserDataHandler.OnAddLoginInfoDone += OnUpgradeAnonUserDone;
                UserCore.Instance.fenrerenUserDataHandler.AddLoginInfo(loginInfo);
            }
            
        });


    }
    void OnUpgradeAnonUserDone(FENRERENError addLoginInfoError)
    {
        // A null error means AddLoginInfo succeeded, or the call came from HandleGetUserByFriendId
        // with no backend match. In both cases a backend record is created for User.Current.
        if (addLoginInfoError == null)
        {
            UserCore.Instance.mUser = FENREREN.Core.Users.User.Current;
            UserCore.Instance.fenrerenUserDataHandler.SaveUserId();

            BaaSManager.Instance.OnCreateUser += HandleBaaSCreateUser;
            // The record pairs the platform user id with the Facebook id and name. The chain
            // continues in HandleBaaSCreateUser.
            BaaSManager.Instance.CreateUserById(UserCore.Instance.mUser.UserId, SocialService.GetSocialNetwork(SocialType.Facebook).UserId, SocialService.GetSocialNetwork(SocialType.Facebook).UserName);

            DLog.Log("User OnUpgradeAnonUserDone: " + FENREREN.Core.Users.User.Current + " " + UserCore.Instance.mUser.UserId, DLogColor.GREEN);
            Dictionary<string, string> eventProperties = new Dictionary<string, string>();
            eventProperties["uid"] = UserCore.Instance.mUser.UserId;
            FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("social_upgrade_user", eventProperties);
        }
        else
        {
            DLog.Log("User Failed AddLoginInfo Error: " + addLoginInfoError, DLogColor.MAGENTA);
            // On failure the spinner is cleared before the quit dialog so the dialog is not
            // covered.
            LoadingSpinner.Instance.DisableLoadingSpinner();
            AppController.Instance.ShowErrorQuitDialog("Please try again later");
        }

    }

    //upgrade guest account into FB account
    void UpgradeUserComplete()
    {
        needSocialData = false;
        UserCustomData.Instance.SetGuest(false, true);
        // The non-guest flag is saved through UpdateCustomData before the UI is refreshed and the
        // success alert is shown.
        UserCore.Instance.UpdateCustomData(true);
        UpdateUserUI();

        LORVINOR.Base.Singleton<AlertService>.Instance.ShowAlertBox(
            PF.Localization.Language.Get("LOC_ALERT_OK"),
            PF.Localization.Language.Get("LOC_ALERT_FB_SUCCESS_TITLE"),
            PF.Localization.Language.Get("LOC_ALERT_FB_SUCCESS_DETAIL"),
            AlertSizeType.MID
        );
    }
    void UpdateUserUI()
    {
        DLog.Log("FACEBOOK CHECK: " + SocialService.GetSocialNetwork(SocialType.Facebook).IsLoggedIn);
        if(requestsButton != null) {
            // The two buttons are toggled in opposite ways: requests are shown only when logged
            // in, and the login button only when logged out.
            if(SocialService.GetSocialNetwork(SocialType.Facebook).IsLoggedIn) {
                requestsButton.SetActive(true);
            } else {
                requestsButton.SetActive(false);
            }
        }

        if(fbLoginButton!= null) {
            if(SocialService.GetSocialNetwork(SocialType.Facebook).IsLoggedIn) {
                fbLoginButton.SetActive(false);
            } else {
                fbLoginButton.SetActive(true);
            }
            // The spinner is disabled only when fbLoginButton is set.
            LoadingSpinner.Instance.DisableLoadingSpinner();
        }
    }

    /// <summary>
    /// Each team is a list of entitlement ids, with "yet" marking an empty slot. Slots holding
    /// non-pet entitlements are turned into "yet", and partly empty teams are refilled at random
    /// from owned pets. The team layout is then reported as super properties.
    /// </summary>
    void CheckTeamInfo() {
        bool isUpdateRequired = false;

        UnityEngine.Debug.LogError("checking team info" + UserCustomData.Instance.teamsList.Count);
        //make sure this is pet
        for (int i = 0; i < UserCustomData.Instance.teamsList.Count; i++) {
            List<object> team = UserCustomData.Instance.teamsList [i] as List<object>;
            int count = 0;
            for (int j = 0; j < team.Count; j++) {
                if (team [j].Equals ("yet")) {
                    count += 1;
                } else {
                    Entitlement entitlement = CollectionCore.Instance.GetEntitlementById (team [j].ToString ());
                    if (entitlement != null) {
                        AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName (entitlement.AssetName);
                        if (assetInfo != null && !assetInfo.asset.AssetType.Equals ("Pets")) {
                            team [j] = "yet";
                            count += 1;
                        }
                    }
                }
            }

            // Only teams with one or two empty slots are refilled. For example, ["e1","yet","e3"]
            // where e3 is an item becomes ["e1","yet","yet"], with count 2. A team with no empty
            // slots, or with three or more, is left as it is.
            if (count != 0 && count < 3) {
                isUpdateRequired = true;
                Dictionary<string, Entitlement> todummy = CollectionCore.Instance.GetAllEntitlements ();
                // The pool starts as every owned entitlement. Anything that is not a resolvable
                // pet asset is then removed.
                List<string> availableEntitlements = new List<string> (todummy.Keys);
                foreach (KeyValuePair<string, Entitlement> entry in todummy) {
                    AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName (entry.Value.AssetName);
                    if (assetInfo == null || !assetInfo.asset.AssetType.Equals ("Pets")) {
                        availableEntitlements.Remove (entry.Key);
                    }
                }

                //now erase already choosed entitlements
                foreach (object data in team) {
                    string toCheck = data.ToString ();
                    if (!toCheck.Equals ("yet")) {
                        // Ids already in this team are removed, so the refill cannot put the same
                        // pet twice into one team. The pool is rebuilt for each team, so one pet
                        // can appear in several teams.
                        availableEntitlements.Remove (toCheck);
                    }
                }

                //now check team
                for (int j = 0; j < team.Count; j++) {
                    string checkingObject = team [j].ToString ();
                    if (checkingObject.Equals ("yet") && availableEntitlements.Count > 0) {
                        //pick random one from availableEntitlements and erase
                        int randomIndex = UnityEngine.Random.Range (0, availableEntitlements.Count);
                        string selectedEntitlementId = availableEntitlements [randomIndex];
                        team [j] = selectedEntitlementId;
                        availableEntitlements.Remove (selectedEntitlementId);
                    }
                }
            }
        }

        // Saves whenever any team had one or two empty slots, even when the pool was empty and
        // nothing was filled.
        if (isUpdateRequired) {	
            UserCore.Instance.UpdateCustomData (true);
        }

        Dictionary<string, object> properties = new Dictionary<string, object>();

        for (int i = 0; i < UserCustomData.Instance.teamsList.Count; i++) {
            List<object> team = UserCustomData.Instance.teamsList [i] as List<object>;
            for (int j = 0; j < team.Count; j++) {
                Entitlement entitlement = CollectionCore.Instance.GetEntitlementById (team [j].ToString ());
                if (entitlement != null) {
                    // Keys have the form "pet_team_slot", for example "pet_0_2". Slots whose id
                    // does not resolve to an entitlement are left out.
                    properties.Add ("pet_" + i + "_" + j, entitlement.AssetName);
                }
            }
        }

        LORVINOR.Services.MixpanelService.Instance.SetSuperProperties(properties);
    }
    void OnRefreshAllBalances(Dictionary<string, int> dict)
    {
        CurrencyCore.Instance.OnRefreshAllBalances -= OnRefreshAllBalances;
        Dictionary<string, object> properties = new Dictionary<string, object>();
        // Each currency balance becomes a super property, with the value as text.
        foreach (KeyValuePair<string, int> kvp in dict)
        {
            properties.Add(kvp.Key, kvp.Value.ToString());
        }

        LORVINOR.Services.MixpanelService.Instance.SetSuperProperties(properties);

    }



    void SettingButtonPressed() {
        GameObject SettingPanel = (GameObject)Instantiate (Resources.Load ("SettingsPrefab", typeof(GameObject)));
    }

    void OnLoadAllEntitlements()
    {

        // Unlocked asset names are updated before the team check, which reads entitlements and
        // asset info.
        UserCustomData.Instance.UpdateUnlockedAssetInfoNames (true);

        CollectionCore.Instance.OnLoadAllEntitlements -= OnLoadAllEntitlements;


        // The flag lives on AppController, so the team check runs only while the flag is unset,
        // not on every entitlement load.
        if (!AppController.Instance.isTeamCheckCompleted) {
            AppController.Instance.isTeamCheckCompleted = true;

            CheckTeamInfo ();
        }

        Dictionary<string, Entitlement> todummy = CollectionCore.Instance.GetAllEntitlements ();
        List<string> availableEntitlements = new List<string> (todummy.Keys);

        int petCounter = 0, heartCounter = 0;

        // Items count as hearts only when the asset name equals this configured health pack name.
        string healthPackname = (string)ConfigDataManager.Instance.GetConfigValue("health_pack_name", null);

        foreach (KeyValuePair<string, Entitlement> entry in todummy) {

            AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName (entry.Value.AssetName);
            if (assetInfo != null) {
                if (assetInfo.asset.AssetType.Equals ("Pets")) {
                    petCounter += 1;
                } else if (assetInfo.asset.AssetType.Equals ("Items") && assetInfo.asset.Name == healthPackname) {
                    heartCounter += 1;
                }
            }

        }

        Dictionary<string, object> properties = new Dictionary<string, object>();
        properties.Add ("number_pets", petCounter.ToString ());
        properties.Add ("number_slots", UserCustomData.Instance.petInventorySpace.ToString ());
        properties.Add ("name", UserCustomData.Instance.screenName);
        properties.Add ("hearts", heartCounter.ToString ());
        if (SocialService.GetSocialNetwork (SocialType.Facebook).IsLoggedIn) {
            //add total number of friends
            properties.Add ("friend_count", SocialService.GetSocialNetwork (SocialType.Facebook).GetFriends ().Count);
        }

        LORVINOR.Services.MixpanelService.Instance.SetSuperProperties(properties);
    }

    /// <summary>
    /// Reads a comma-separated list of announcement URIs from config and keeps those that are due.
    /// The kept URIs are handed to AnnouncementManager to load and display.
    /// </summary>
    void CheckAnnouncement()
    {
        String toCheckUris = ConfigDataManager.Instance.GetConfigValue("announcement_urls", null).ToString();
        String[] checkURIs = toCheckUris.Split(',');

        List<string> availableURIs= new List<string>();

        foreach (String data in checkURIs)
        {
            Dictionary<string, object> announcementOption = ConfigDataManager.Instance.GetConfigValue("announcement_options", null) as Dictionary<string, object>;
            if (announcementOption != null && announcementOption.ContainsKey(data))
            {
                Dictionary<string, object> option = announcementOption[data] as Dictionary<string, object>;

                // Both times default to the current UTC time. The window test below reads the
                // clock again, so when end_time is absent the end has already passed and the URI
                // is not added.
                DateTime startTime = DateTime.UtcNow;
                DateTime endTime = DateTime.UtcNow;
                int totalOpenCount = 0;
                int interval = 0;

                if (option.ContainsKey("start_time"))
                    startTime = DateTime.Parse(option["start_time"].ToString());
                if (option.ContainsKey("end_time"))
                    endTime = DateTime.Parse(option["end_time"].ToString());
                if (option.ContainsKey("total_open_count"))
                    totalOpenCount = int.Parse(option["total_open_count"].ToString());
                if (option.ContainsKey("interval"))
                    interval = int.Parse(option["interval"].ToString());

                // The active window is half-open, running from start_time up to but not including
                // end_time, in UTC.
                if (DateTime.UtcNow.CompareTo(startTime) >= 0 && DateTime.UtcNow.CompareTo(endTime) < 0)
                {
                    bool openPage = false;
                    if (string.IsNullOrEmpty(CustomPlayerPrefs.GetAnnouncementDisabledTime(data)))
                    {
                        openPage = true;
                    }
                    else
                    {
                        DateTime curTime = DateTime.Now;
                        DateTime disabledTime = DateTime.Parse(CustomPlayerPrefs.GetAnnouncementDisabledTime(data));
                        // An interval of 0 falls back to 24 hours. For example, if an announcement
                        // was disabled at 10:00 with an interval of 6, it is eligible again from
                        // 16:00 local time.
                        DateTime nextTime = disabledTime.AddHours(interval == 0 ? 24 : interval);

                        if (curTime.CompareTo(nextTime) >= 0) // disable interval time has passed
                        {
                            // A total_open_count of 0 places no limit on views. Otherwise the
                            // stored view count must still be below it.
                            if (totalOpenCount == 0)
                            {
                                openPage = true;
                            }
                            else
                            {
                                int viewCount = CustomPlayerPrefs.GetAnnouncementViewCount(data);
                                if (totalOpenCount > viewCount)
                                    openPage = true;
                            }
                        }
                    }

                    if (openPage)
                    {
                        availableURIs.Add(data);
                    }
                }
            }
            else
            {
                // URIs without options are shown unless they were disabled less than 24 hours ago.
                if (!string.IsNullOrEmpty(CustomPlayerPrefs.GetAnnouncementDisabledTime(data)))
                {
                    DateTime curTime = DateTime.Now;
                    DateTime disableTime = DateTime.Parse(CustomPlayerPrefs.GetAnnouncementDisabledTime(data));
                    DateTime nextTime = disableTime.AddHours(24); //hard coded

                    if (curTime.CompareTo(nextTime) < 0)
                        continue;
                }

                availableURIs.Add(data);
            }
        }

        if (availableURIs != null && availableURIs.Count > 0)
        {
            AnnouncementManager.Instance.LoadAnnouncement(availableURIs);
            AnnouncementManager.Instance.DisplayAnnouncements(false);
        }
    }


    void OnDestroy()
    {
        userNameLabel = null;
        capacityLabel = null;
        fbLoginButton = null;
        requestsButton = null;
        titleObject = null;
        aMainMenuMapCameraController =null;
        backPanelSky = null;
        debugTeamCounterLabel = null;
        cheatStoreButton = null;
        // After the inspector references are dropped, UnloadUnusedAssets can free assets that
        // nothing references any more.
        Resources.UnloadUnusedAssets();
    }
}
