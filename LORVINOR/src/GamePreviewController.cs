/*
 * Runs the pre-battle preview screen. SetLevelInfo resolves the chosen main and sub level, loads
 * the background bundle, rolls a weighted spawn pool, picks a reward pet and lists the enemy pets.
 * RequestBattle then checks the selected team and the pet inventory, hands the level data to
 * LevelInfoContainerScript, and downloads the battle bundles while CheckNetwork polls
 * connectivity. When the download succeeds, the callback only stores the scene parameters and
 * raises isReadyToMoveToFeeding, and Update performs the scene load on a later frame. The tutorial
 * flag changes the target scene and decides whether the back button and main HUD stay active.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using FENREREN.Collections;
using LORVINOR.Base;
using LORVINOR.Services;

public class GamePreviewController : MonoBehaviour {
    
    public GameObject container;
    public UILabel stageLabel;
    public MyPetScrollPanel aMyPetScrollPanel;
    public MainHudController mainHud;
    
    /// <summary>
    /// Kept so RetryDownloading can resend the same request; it is cleared only after a successful
    /// bundle load.
    /// </summary>
    private ButtonFunctionCallOption option;
    private string[] param;

    private string sceneName;
    private float fadeInTime;
    private float fadeoutTime;
    /// <summary>
    /// Derived from transitionTypeString by its setter and passed to LoadLevel in Update.
    /// </summary>
    private SCENE_TRANSITION_TYPE aSceneTransitionType;
    private string aTransitionTypeString;
    /// <summary>
    /// Maps the exact enum name to aSceneTransitionType. A string that matches none of the names
    /// still updates the string field but keeps the previous enum value. The value must not be
    /// null, because Equals is called on it.
    /// </summary>
    public string transitionTypeString{
        get{return aTransitionTypeString;}
        set{
            aTransitionTypeString = value;
            if(value.Equals("HOLE_IN_CENTER")){
                aSceneTransitionType = SCENE_TRANSITION_TYPE.HOLE_IN_CENTER;
            }
            else if(value.Equals("SWIPE_FROM_TOP")){
                aSceneTransitionType = SCENE_TRANSITION_TYPE.SWIPE_FROM_TOP;
            }
            else if(value.Equals("SWIPE_FROM_BOTTOM")){
                aSceneTransitionType = SCENE_TRANSITION_TYPE.SWIPE_FROM_BOTTOM;
            }
            else if(value.Equals("SWIPE_FROM_LEFT")){
                aSceneTransitionType = SCENE_TRANSITION_TYPE.SWIPE_FROM_LEFT;
            }
            else if(value.Equals("SWIPE_FROM_RIGHT")){
                aSceneTransitionType = SCENE_TRANSITION_TYPE.SWIPE_FROM_RIGHT;
            }
            else if(value.Equals("CURTAIN_VERTICAL")){
                aSceneTransitionType = SCENE_TRANSITION_TYPE.CURTAIN_VERTICAL;
            }
            else if(value.Equals("CURTAIN_HORIZONTAL")){
                aSceneTransitionType = SCENE_TRANSITION_TYPE.CURTAIN_HORIZONTAL;
            }
            else if(value.Equals("RANDOM")){
                aSceneTransitionType = SCENE_TRANSITION_TYPE.RANDOM;
            }
            else if(value.Equals("NONE")){
                aSceneTransitionType = SCENE_TRANSITION_TYPE.NONE;
            }
        }
    }

    private MainLevel mainLevel;
    private SubLevel subLevel;
    private Vector3 levelButtonPosition = Vector3.zero;
    /// <summary>
    /// Filled by SetLevelInfo and passed both to the enemy display and to FeedingPreparation; each
    /// SetLevelInfo call appends to it and does not reset it.
    /// </summary>
    private List<Pet> enemyPets = new List<Pet>();
    public GameObject otherPetContainer;

    private int selectedTeamIndex;
    /// <summary>
    /// Spawn pool rolled by SetLevelInfo; its pets supply the reward and its enemies supply the
    /// opponent list.
    /// </summary>
    private SpawnPool pool;
    private string rewardAssetName;

    public GameObject startButton;
    private GameObject mapObject;
    public GameObject backgroundParent;
    public Animation gamePreviewAnimation;
    /// <summary>
    /// Selects the tutorial battle scene and disables the main HUD; Start and
    /// StartGamePreviewAnimation both assign it, so whichever runs later decides its value.
    /// </summary>
    public bool isTutorialOn = false;
    /// <summary>
    /// Keeps the CheckNetwork coroutine looping; either the bundle-load callback or the coroutine
    /// itself clears it on disconnect.
    /// </summary>
    bool checkNetwork = false;
    /// <summary>
    /// Set by the bundle-load callback so Update starts the scene load; it is reset before loading
    /// so the load is requested once.
    /// </summary>
    bool isReadyToMoveToFeeding = false;

    void Start() {
        // The map stays hidden while the preview is open and is reactivated in OnDestroy.
        mapObject = GameObject.Find("Map");
        if (mapObject != null)
            mapObject.SetActive(false);
        // Tutorial mode needs main progress 0, a non-PVP level and main level 0 at once; for
        // example, progress 0 with main level 1 leaves it false.
        isTutorialOn = UserCustomData.Instance.GetMainProgressLevel() == 0 && !LevelInfoContainerScript.Instance.isPVP && LevelInfoContainerScript.Instance.mainLevel == 0 ? true : false;
        // Registers the preview with the back-button handler; OnCloseGamePreview and tutorial mode
        // pop it again.
        AndroidBackButton.Instance.SetPopupObject(this.gameObject);
    }
    
    void Update() {
        if (isReadyToMoveToFeeding)
        {
            isReadyToMoveToFeeding = false;
            SceneTransitionController.Instance.LoadLevel(sceneName, fadeInTime, fadeoutTime, aSceneTransitionType);
        }
    }
    #region BG
    /// <summary>
    /// Loads the sub level's background from its asset bundle, using the md5 recorded for that
    /// bundle. On success it shows the start button and starts the versus animation. The bundle
    /// name must be a key in assetBundleDataDict, or the dictionary indexer throws before any load
    /// starts.
    /// </summary>
    private void SetUpBackground() {
        //BG setup
        string bgName = subLevel.background;
        //Load the asset bundle
        string assetBundleName = LORVINOR.Services.BundleManager.GetBundleName(bgName); //bundleName
        string assetBundlePath = LORVINOR.Services.BundleManager.GetBundlePath(bgName); // Path to Asset Bundle on Device

        AssetBundleDataInfo assetBundleDataInfo = AssetBundleDataHandler.Instance.assetBundleDataDict[assetBundleName];
        string md5 = assetBundleDataInfo.md5;

        LORVINOR.Services.BundleManager.Instance.LoadAssetBundle(assetBundlePath, md5, (string error, AssetBundle _assetBundle)=>{
            // The callback runs later, so the UI work happens only while this.gameObject still
            // compares non-null.
            if (this.gameObject != null) { 
                if(string.IsNullOrEmpty(error)) {
                    //show the start button
                    startButton.SetActive(true);

                    // The loaded prefab is instantiated under backgroundParent at its local
                    // origin.
                    GameObject asset = _assetBundle.Load(bgName, typeof(GameObject)) as GameObject;
                    GameObject bg = (GameObject)GameObject.Instantiate(asset);
                    UIPositionHelpUtil.ResetShader(bg);
                    bg.transform.parent = backgroundParent.transform;
                    bg.transform.localPosition = new Vector3(0f, 0f, 0f);
                    
                    //Adjust layer
                    bg.layer = backgroundParent.layer;
                    // GetComponentsInChildren returns the root and its active descendants, so each
                    // of them is moved onto backgroundParent's layer.
                    var children = bg.GetComponentsInChildren<Transform>();
                    foreach (var child in children)
                    {
                        child.gameObject.layer = backgroundParent.layer;
                    }
                    LoadingSpinner.Instance.DisableLoadingSpinner();
                    StartCoroutine(TriggerAnimation("GamePreview_versuspart1_animation", false, false, null));
                }
                else {
                    // On a load error, the alert's close callback OnCloseGamePreview destroys the
                    // preview.
                    AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"), this.gameObject, "OnCloseGamePreview", AlertSizeType.MID);
                }
            }
        }, null);
    }
    #endregion BG

    #region Requesting To Battle
    /// <summary>
    /// Checks the player's state before starting a battle and then begins the bundle download.
    /// Alerts follow a fixed priority: an incomplete team first, then a fainted team member, then
    /// too many pets. The battle is set up only when none of these applies.
    /// </summary>
    public void RequestBattle(ButtonFunctionCallOption _option) {
        // When a tutorial object is present, it is advanced on every press, before any check.
        var theTutorialGameObject = GameObject.FindWithTag("Tutorial");
        if (theTutorialGameObject != null) theTutorialGameObject.GetComponent<LoadedTutorialManager>().NextButtonPressed();
        option = _option;

        //Check if the user has the total amount of pets allowed or more...
        Dictionary<string, Entitlement> petEntitlements = CollectionCore.Instance.GetAllEntitlements();
        int petCount = 0;
        
        Debug.Log("total slot -> " + UserCustomData.Instance.petInventorySpace);
        // Pets allowed before a battle equal the inventory space minus the configured open slots;
        // for example, 30 space and 5 required slots give 25, so owning a 26th pet counts as over
        // the limit.
        int slotLimit = UserCustomData.Instance.petInventorySpace - (int.Parse((string)ConfigDataManager.Instance.GetConfigValue("required_open_slots_battle")));
        Debug.Log("slot limit -> " + slotLimit);

        bool isOver = false;
        bool isPetDead = false;

        foreach(KeyValuePair<string, Entitlement> pair in petEntitlements)
        {
            Entitlement entitlement = pair.Value;
            AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByEntitlementId(entitlement.Id);
            if (assetInfo != null && assetInfo.asset.AssetType == "Pets")
            {
                petCount++;
                Pet pet = new Pet(assetInfo, entitlement);
                Debug.Log("pet count -> " + petCount);
                // Counting stops at the first pet beyond the limit, since only the flag is used.
                if(petCount > slotLimit)
                {
                    isOver = true;
                    break;
                }
            }
        }

        //NOW check if they have their team set or not
        bool isTeamFull = true;
        selectedTeamIndex = aMyPetScrollPanel.selectedTeamIndex;
        var allTeams = UserCustomData.Instance.teamsList;
        // The team list is indexed by the team chosen in the scroll panel; the loop below reads
        // its entries as pet entitlement id strings.
        List<object> selectedTeam = allTeams[selectedTeamIndex] as List<object>;
        // A full team has exactly three entries and none of them equal to the string "yet".
        if (selectedTeam.Count != 3 || selectedTeam.Contains("yet")){
            isTeamFull = false;
        }

        //NOW also check their health to see if they have fainted pets on their team
        foreach (string petId in selectedTeam)
        {
            // Ids without an entitlement are skipped; any member with health 0 or below marks the
            // team as having a fainted pet.
            Entitlement petEntitlement = CollectionCore.Instance.GetEntitlementById(petId);

            if (petEntitlement != null)
            {
                AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName(petEntitlement.AssetName);
                Pet pet = new Pet(assetInfo, petEntitlement);
                if (pet.currentHealth <= 0)
                {
                    isPetDead = true;
                }
            }
        }

        //NOW decide what to do last...
        // first decide if their team is full or not...
        if (!isTeamFull)
        {
            AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_GO_TO_COLLECTION"), Language.Get("LOC_ALERT_NOT_FULL_TEAM_TITLE"), Language.Get("LOC_ALERT_NOT_FULL_TEAM_DETAIL"), this.gameObject, "GoToCollectionFinformCallback", AlertSizeType.MID);
        }
        else if (isPetDead)
        {
            AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), Language.Get("LOC_ALERT_DEAD_PET_TITLE"), Language.Get("LOC_ALERT_DEAD_PET_DETAIL"), AlertSizeType.MID);
        }
        else if(isOver)
        {
            AlertService.Instance.ShowConfirmAlertBox(Language.Get("LOC_ALERT_GO_TO_COLLECTION"), Language.Get("LOC_ALERT_CLOSE_BUTTON"), Language.Get("LOC_ALERT_OVER_LIMIT_TITLE"), Language.Get("LOC_ALERT_OVER_LIMIT_DETAIL"), this.gameObject, "GoToCollectionFinformCallback", AlertSizeType.MID);
        }
        else{
            //Request battle
            LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
            // The level data and the prepared enemies, reward and pool go to
            // LevelInfoContainerScript before the bundles load.
            LevelInfoContainerScript.Instance.SetLevelInfo(mainLevel.requirement, subLevel.requirement, false, null, 0);
            LevelInfoContainerScript.Instance.FeedingPreparation(enemyPets, rewardAssetName, pool, selectedTeamIndex);

            checkNetwork = true;
            // Connectivity is polled alongside the download and stops once the download callback
            // clears checkNetwork.
            StartCoroutine(CheckNetwork());
            LevelInfoContainerScript.Instance.LoadBattleBundles(true, true, true, (bool success) =>
            {
                //Hide Loading Spinner
                LoadingSpinner.Instance.DisableLoadingSpinner();
                
                checkNetwork = false;
                // A success after the preview is gone matches neither branch and does nothing.
                if (success && this.gameObject != null)
                {
                    //Get params and fading out effect
                    this.param = _option.param;
                    
                    // The option params are read by index: 0 is the scene name, 1 the fade-in
                    // seconds, 2 the fade-out seconds and 4 the transition name; index 3 is not
                    // read, and tutorial mode ignores index 0. Parsing throws if one of these is
                    // missing or not a number.
                    sceneName = isTutorialOn ? "TutorialBattleScene" : this.param[0];
                    fadeInTime = float.Parse(this.param[1]);
                    fadeoutTime = float.Parse(this.param[2]);
                    transitionTypeString = this.param[4];
                    
                    option = null;
                    isReadyToMoveToFeeding = true;
                }
                else if (!success)
                {
                    //inform user to re-check connection
                    //Pop open confrim message to ask if they want to try re-downloading the battle bundle
                    AlertService.Instance.ShowConfirmAlertBox(Language.Get("LOC_ALERT_YES_BUTTON"), Language.Get("LOC_ALERT_NO_BUTTON"), Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_TRY_AGAIN_DETAIL"), this.gameObject, "RetryDownloading", AlertSizeType.MID);
                }
            });
        }
    }
    #endregion
    /// <summary>
    /// Checks connectivity once per second while checkNetwork is set. On disconnect it stops
    /// polling, hides the spinner and shows an alert whose close callback destroys the preview.
    /// </summary>
    IEnumerator CheckNetwork()
    {
        while (checkNetwork)
        {
            if(!AppController.Instance.IsConnected()){
                checkNetwork = false;
                
                LoadingSpinner.Instance.DisableLoadingSpinner();
                
                AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_PVP_RESUME_DETAIL"), this.gameObject, "OnCloseGamePreview", AlertSizeType.MID);
            }
            yield return new WaitForSeconds(1);
        }
    }
    
    #region Enemy
    /// <summary>
    /// Resolves the main level by its requirement, then the sub level inside it, and builds
    /// everything the preview shows. If no team at all is complete, it stops after the background
    /// setup with a collection alert, so no pool, reward or enemies are chosen.
    /// </summary>
    public void SetLevelInfo(int _mainLevel, int _subLevel) {
        foreach (MainLevel aMainLevel in LevelDataManager.Instance.mainLevels) {
            if (aMainLevel.requirement == _mainLevel) {
                mainLevel = aMainLevel;
                break;
            }
        }
        
        if (mainLevel != null) {
            foreach (SubLevel aSubLevel in mainLevel.subLevels) {
                if (aSubLevel.requirement == _subLevel) {
                    subLevel = aSubLevel;
                    break;
                }
            }
        }
        
        DLog.Log("------------", DLogColor.CYAN);
        DLog.Log("MainLevel Info : ", DLogColor.CYAN);
        DLog.Log("name : " + mainLevel.name, DLogColor.CYAN);
        DLog.Log("requirement : " + mainLevel.requirement, DLogColor.CYAN);
        DLog.Log("subLevels : " + mainLevel.subLevels, DLogColor.CYAN);
        DLog.Log("SubLevel Info : ", DLogColor.YELLOW);
        DLog.Log("name : " + subLevel.name, DLogColor.YELLOW);
        DLog.Log("requirement : " + subLevel.requirement, DLogColor.YELLOW);
        DLog.Log("resource : " + subLevel.resource, DLogColor.YELLOW);
        DLog.Log("standardCurrencyReward : " + subLevel.standardCurrencyReward, DLogColor.YELLOW);
        DLog.Log("premiumCurrencyReward : " + subLevel.premiumCurrencyReward, DLogColor.YELLOW);
        DLog.Log("------------", DLogColor.YELLOW);
        stageLabel.text = subLevel.name;
        SetUpBackground();
        
        //Check if team is set...
        var allTeams = UserCustomData.Instance.teamsList;
        // Any complete team is enough here, whereas RequestBattle checks only the selected one.
        bool isTeamFull = false;
        for(int i = 0; i < allTeams.Count; i++){
            List<object> teamToCheck = allTeams[i] as List<object>;
            if (teamToCheck.Count == 3 && !teamToCheck.Contains("yet"))
            {
                isTeamFull = true;
                break;
            }
        }
        if (!isTeamFull)
        {
            // ask user to set their teams now
            AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_GO_TO_COLLECTION"), Language.Get("LOC_ALERT_NOT_FULL_TEAM_TITLE"), Language.Get("LOC_ALERT_NOT_FULL_TEAM_DETAIL"), this.gameObject, "GoToCollectionFinformCallback", AlertSizeType.MID);
         
            return;
        }
        
        //Get spawn pool
        float chance = UnityEngine.Random.Range(0f, subLevel.totalPoolChance);
        float minDist = 0f;
        for (int i = 0; i < subLevel.pools.Count; i++) {
            minDist += subLevel.pools[i].poolChance;
            if (minDist >= chance) {
                pool = subLevel.pools[i];
                break;
            }
        }
        
        //Get reward asset
        AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName(pool.pets[UnityEngine.Random.Range(0, pool.pets.Length)]);
        rewardAssetName = assetInfo.asset.Name;
        
        //Enemy Pets
        foreach (string petName in pool.enemies) {
            assetInfo = CollectionCore.Instance.GetAssetInfoByName(petName);
            // Enemy pets have no entitlement, so they are built from asset data only.
            enemyPets.Add(new Pet(assetInfo, null));
        }
        
        // Passes the whole enemyPets list to the display script on otherPetContainer.
        otherPetContainer.GetComponent<GamePreviewMyPetScript>().SetupPets(enemyPets);
    }
    #endregion
    
    public void SetParentButtonPosition(Vector3 _levelButtonPosition) {
        levelButtonPosition = _levelButtonPosition;
    }
    
    //Animations
    #region Animation
    IEnumerator TriggerAnimation(string animationName, bool isReversedAnimation, bool isShowEndofFrameOnly, Callback callback) {

        // Plays the clip once, either forward from its start or, when reversed, backward from its
        // end at speed -1. isShowEndofFrameOnly jumps a forward clip to its last frame and waits
        // one frame first. The coroutine then waits frame by frame until the clip stops and calls
        // callback if one was given.
        container.animation.wrapMode = WrapMode.Once;
        if (isReversedAnimation) {
            container.animation[animationName].speed = -1;
            container.animation[animationName].time = container.animation[animationName].length;
        }
        else {
            container.animation[animationName].speed = 1;
            container.animation[animationName].time = 0;
            if (isShowEndofFrameOnly) {
                container.animation[animationName].time = container.animation[animationName].length;
                yield return null;
            }
        }
        
        container.animation.Play(animationName);
        
        while(container.animation.IsPlaying(animationName)) {
            yield return new WaitForEndOfFrame();
        }
        
        if (callback != null){
            callback();
        }
    }
    #endregion
    
    /// <summary>
    /// Pops the back-button entry before destroying the preview, matching the registration in
    /// Start; OnDestroy then restores the map.
    /// </summary>
    public void OnCloseGamePreview() {
        AndroidBackButton.Instance.PopObject();
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Overrides the flag computed in Start. The spinner shown here is hidden by SetUpBackground
    /// once the background bundle has loaded.
    /// </summary>
    public void StartGamePreviewAnimation(bool _isTutorialOn = false) {
        isTutorialOn = _isTutorialOn;
        if (isTutorialOn) //disable back button
        {
            AndroidBackButton.Instance.PopObject();
        }
        LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
    }

    /// <summary>
    /// Callback of the download-failure alert; a true flag reruns RequestBattle with the stored
    /// option, including all the checks.
    /// </summary>
    public void RetryDownloading(bool flag)
    {
        if(flag)
        {
            RequestBattle(option);
        }
    }

    /// <summary>
    /// Alert callback; a confirmed choice moves to the Collections scene with a half-second fade
    /// each way.
    /// </summary>
    void GoToCollectionFinformCallback(bool confirmed)
    {
        if(confirmed)
        {
            SceneTransitionController.Instance.LoadLevel("Collections", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
        }
    }

    /// <summary>
    /// The main HUD is disabled during the tutorial and enabled otherwise.
    /// </summary>
    public void CheckTutorialStatusForCloseButton()
    {
        if(isTutorialOn){
            mainHud.enabled = false;
        }else{
            mainHud.enabled = true;
        }
    }

    /// <summary>
    /// Reactivates the map only if it is still inactive, drops the serialized references and asks
    /// Unity to unload assets that are no longer referenced.
    /// </summary>
    void OnDestroy()
    {
        if (mapObject != null && !mapObject.activeSelf)
                mapObject.SetActive(true);

        stageLabel = null;
        aMyPetScrollPanel = null;
        container = null;
        otherPetContainer = null;
        startButton = null;
        backgroundParent = null;
        gamePreviewAnimation = null;
        Resources.UnloadUnusedAssets();
    }
}
