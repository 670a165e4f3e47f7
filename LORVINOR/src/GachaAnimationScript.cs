/*
 * Reveals gacha prizes one at a time. DownloadGachaItems loads each prize's asset bundle in turn,
 * then hands over to GachaGotEntitlement, which loads the bundle of the prize at
 * currentEntitlementIndex again. It places that model under petPivot and fills in the name, the
 * stats or currency amount, the rarity title and the rarity crystals. The first prize waits for
 * EggButtonPressed, whose spin animation brings up the info panel and close button. Each later
 * prize is shown straight away when CloseGachaAnimation loads it, and the GameObject is destroyed
 * once the index passes the last prize. Currency items are credited through CurrencyCore events,
 * which are subscribed before each credit and removed on success or failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Gachas;
using FENREREN.Collections;
using UnityEngine;
using LORVINOR.Services;

public class GachaAnimationScript : MonoBehaviour {
    
    /// <summary>
    /// The close button container.
    /// </summary>
    public GameObject closeButtonContainer;

    /// <summary>
    /// The pet info container.
    /// </summary>
    public GameObject petInfoContainer;

    /// <summary>
    /// The item info container.
    /// </summary>
    public GameObject itemInfoContainer;


    /// <summary>
    /// The egg cristal objects.
    /// </summary>
    public GameObject[] eggCristalObjects;

    /// <summary>
    /// The egg cristal break objects.
    /// </summary>
    public GameObject[] eggCristalBreakObjects;

    /// <summary>
    /// The egg cristal object.
    /// </summary>
    public GameObject eggCristalObject;

    /// <summary>
    ///  The egg cristal break object.
    /// </summary>
    public GameObject eggCristalBreakObject;

    /// <summary>
    /// The pet pivot.
    /// </summary>
    public GameObject petPivot;

    /// <summary>
    /// The egg open animation.
    /// </summary>
    public Animation eggOpenAnimation;

    /// <summary>
    /// The rarity title.
    /// </summary>
    public UILabel rarityTitle;

    /// <summary>
    /// The attack label container.
    /// </summary>
    public GameObject attackLabelContainer;

    /// <summary>
    /// The health label container.
    /// </summary>
    public GameObject healthLabelContainer;


    /// <summary>
    /// The affinity sprite.
    /// </summary>
    public UISprite affinitySprite;

    /// <summary>
    /// The name label.
    /// </summary>
    public UILabel nameLabel;

    /// <summary>
    /// The attack counter.
    /// </summary>
    public UILabel attackCounter;

    /// <summary>
    /// The health counter.
    /// </summary>
    public UILabel HealthCounter;

    /// <summary>
    /// The currency sprite icon.
    /// </summary>
    public UISprite currencyIcon;

    /// <summary>
    /// The currenty amount label.
    /// </summary>
    public UILabel currentyAmountLabel;

    /// <summary>
    /// The pet 3D object.
    /// </summary>
    GameObject petObj3D;

    /// <summary>
    /// The rarity crystal and its break effect shown for the current prize.
    /// </summary>
    GameObject eggCristalObj, eggCristalBreakObj;
    
    /// <summary>
    /// Stays null on the tutorial path, so there DownloadGachaItems and GachaGotEntitlement
    /// overwrite the list and the time strings on every call; once a non-null gacha is stored,
    /// later calls keep the first list and times.
    /// </summary>
    Gacha gacha;

    /// <summary>
    /// The entitlement list.
    /// </summary>
    List<Entitlement> entitlementList;

    /// <summary>
    /// The gacah time spent.
    /// </summary>
    string gacahTimeSpent;

    /// <summary>
    /// The entitlement time spent.
    /// </summary>
    string entitlementTimeSpent;

    /// <summary>
    /// The current entitlement index.
    /// </summary>
    int currentEntitlementIndex;

    /// <summary>
    /// The egg button container.
    /// </summary>
    public GameObject eggButtonContainer;

    /// <summary>
    /// The gacha info animation.
    /// </summary>
    public Animation gachaInfoAnimation;

    /// <summary>
    /// The pet scale of multiplier.
    /// </summary>
    public float petscaleMultiplier = 0.25f;

    /// <summary>
    /// Index of the next bundle in the DownloadGachaItems chain. It is nonzero only between the
    /// first load finishing and the chain ending, and it is set back to 0 when the chain completes
    /// or stops on missing data.
    /// </summary>
    int downloadCount;

    /// <summary>
    /// Name and amount of the last credit request, kept so RetryCredit can send the same request
    /// again.
    /// </summary>
    string currency_name;
    int currency_amount;

    void Update()
    {
        // Turns the spinner back on every frame while the download chain is past its first bundle,
        // so anything that hides it mid-chain is undone within a frame.
        if (downloadCount != 0)
        {
            LORVINOR.Base.Singleton<LoadingSpinner>.Instance.EnableLoadingSpinner (string.Empty, true);
        }
    }
    /// <summary>
    /// The close button starts hidden. If an object tagged Tutorial exists, the tutorial is
    /// advanced and only the first entitlement whose asset is BirdLevel1 is revealed, with no gacha
    /// and zero time strings; without that object, this method starts no download.
    /// </summary>
    void Start () {
        closeButtonContainer.SetActive (false);

        GameObject tutorialObj = GameObject.FindWithTag("Tutorial");

        if (tutorialObj != null)
        {
            tutorialObj.GetComponent<LoadedTutorialManager>().NextButtonPressed();
            var entitlements = LORVINOR.Base.Singleton<CollectionCore>.Instance.GetAllEntitlements();
            var eggListEntitlement = new List<Entitlement>();
            foreach (var entitlement in entitlements)
            {
                if (entitlement.Value.AssetName == "BirdLevel1")
                {
                    eggListEntitlement.Add(entitlement.Value);
                    break;
                }
            }
            if(eggListEntitlement != null && eggListEntitlement.Count>0)
            {
                DownloadGachaItems(eggListEntitlement, null, "0.0","0.0f");

            }
        }

    }


    /// <summary>
    /// Downloads entitlementList[downloadCount] and calls itself from the load callback until all
    /// are loaded, then starts the reveal at the current index. If an entry's bundle has no data
    /// record, the chain stops there and an error alert is shown.
    /// </summary>
    public void DownloadGachaItems(List<Entitlement> _entitlementList, Gacha _gacha, string _gacahTimeSpent, string _entitlementTimeSpent){
        // The spinner is turned off again by GachaGotEntitlement's load callback, or below when
        // the bundle has no data record.
        LORVINOR.Base.Singleton<LoadingSpinner>.Instance.EnableLoadingSpinner (string.Empty, true);
        if(gacha==null){
            gacha = _gacha;
            entitlementList = _entitlementList;
            gacahTimeSpent = _gacahTimeSpent;
            entitlementTimeSpent = _entitlementTimeSpent;
        }

        // downloadCount doubles as the list index, so the chain walks the entries from 0 to Count
        // - 1.
        Entitlement entitlement = entitlementList[downloadCount];
        AssetInfo aInfo = LORVINOR.Base.Singleton<CollectionCore>.Instance.GetAssetInfoByName (entitlement.AssetName);

        DLog.Log (" entitlement: " + entitlement.AssetName, DLogColor.LIME);
        DLog.Log (" ainfo: " + aInfo.asset.GetCustom ("Resource"), DLogColor.LIME);
        string resource = aInfo.asset.GetCustom ("Resource").ToString ();
        int slashIndex = resource.IndexOf ('/');

        // Only the part after the first '/' of the Resource value is kept: "Folder/Model" gives
        // "Model". With no '/', IndexOf returns -1 and the whole string is kept.
        string filename = resource.Substring (slashIndex + 1, resource.Length - slashIndex - 1);
        // The bundle name is the key for the data record and its md5 checksum; the bundle path is
        // what gets loaded and later released.
        string bundleName = BundleManager.GetBundleName (filename);
        string bundlePath = BundleManager.GetBundlePath (filename);

        if (LORVINOR.Base.Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict.ContainsKey (bundleName)) {
            AssetBundleDataInfo assetBundleDataInfo = LORVINOR.Base.Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict [bundleName];

            string checkSum = assetBundleDataInfo.md5;

            DateTime timerStart = DateTime.Now;
            // The callback only counts the load and does not look at error. It recurses with the
            // parameters rather than the fields. With 3 entitlements, loads finish at counts 1, 2
            // and 3; at 3 the counter returns to 0 and the reveal starts.
            LORVINOR.Base.Singleton<BundleManager>.Instance.LoadAssetBundle(bundlePath, checkSum, delegate(string error, AssetBundle _assetBundle) {
                downloadCount++;
                if(downloadCount == _entitlementList.Count){
                    downloadCount = 0;
                    GachaGotEntitlement(_entitlementList, _gacha, _gacahTimeSpent, _entitlementTimeSpent);

                }else{
                    DownloadGachaItems(_entitlementList, _gacha, _gacahTimeSpent, _entitlementTimeSpent);
                }
            }); 
        }
        else {
            // Resetting the counter stops Update from re-enabling the spinner and lets a later
            // call start again from the first entry.
            downloadCount = 0;
            LORVINOR.Base.Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner ();
            ShowMissingBundleData(bundleName);
        }
    }

    /// <summary>
    /// Builds the prize at currentEntitlementIndex from its freshly loaded bundle and then releases
    /// the bundle. For the first prize the info panel and close button are left for
    /// EggButtonPressed to show.
    /// </summary>
    public void GachaGotEntitlement (List<Entitlement> _entitlementList, Gacha _gacha, string _gacahTimeSpent, string _entitlementTimeSpent) {

        if(gacha==null){
            gacha = _gacha;
            entitlementList = _entitlementList;
            gacahTimeSpent = _gacahTimeSpent;
            entitlementTimeSpent = _entitlementTimeSpent;
        }

        Entitlement entitlement = entitlementList[currentEntitlementIndex];
        AssetInfo aInfo = LORVINOR.Base.Singleton<CollectionCore>.Instance.GetAssetInfoByName (entitlement.AssetName);

        DLog.Log (" entitlement: " + entitlement.AssetName, DLogColor.LIME);
        DLog.Log (" ainfo: " + aInfo.asset.GetCustom ("Resource"), DLogColor.LIME);
        string resource = aInfo.asset.GetCustom ("Resource").ToString ();
        int slashIndex = resource.IndexOf ('/');

        // Same split of the Resource value as in DownloadGachaItems.
        string filename = resource.Substring (slashIndex + 1, resource.Length - slashIndex - 1);
        string bundleName = BundleManager.GetBundleName (filename);
        string bundlePath = BundleManager.GetBundlePath (filename);

        if (LORVINOR.Base.Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict.ContainsKey (bundleName)) {
            AssetBundleDataInfo assetBundleDataInfo = LORVINOR.Base.Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict [bundleName];

            string checkSum = assetBundleDataInfo.md5;
            
            DateTime timerStart = DateTime.Now;
            LORVINOR.Base.Singleton<BundleManager>.Instance.LoadAssetBundle(bundlePath, checkSum, delegate(string error, AssetBundle _assetBundle) {
                // On a load error no model is placed, but the labels, crystals and rarity title
                // below are still set up.
                if(string.IsNullOrEmpty(error)){
                    var model = _assetBundle.Load(filename, typeof(GameObject)) as GameObject;
                    if(model!=null){
                        petObj3D = (GameObject)Instantiate(model);

                        petObj3D.transform.parent = petPivot.transform;
                        
                        petObj3D.transform.localPosition = Vector3.zero;
                        petObj3D.transform.localEulerAngles = Vector3.zero;
                        // The clone takes the prefab's own scale times petscaleMultiplier: a
                        // prefab scale of (2, 2, 2) with the default 0.25 gives (0.5, 0.5, 0.5).
                        petObj3D.transform.localScale = model.transform.localScale;
                        petObj3D.transform.localScale = petObj3D.transform.localScale * petscaleMultiplier;

                        // The root and every child, inactive ones included, are moved to the
                        // pivot's layer, so the whole model is culled and rendered on the same
                        // layer as the pivot.
                        petObj3D.layer = petPivot.layer;
                        foreach (Transform child in petObj3D.GetComponentsInChildren<Transform>(true)) {
                            child.gameObject.layer = petPivot.layer;
                        }
                        model = null;
                    }
                }
                LORVINOR.Base.Singleton<UserCore>.Instance.UpdateCustomData(true);

                // rarity is stored 1-based. Subtracting 1 gives the index into both crystal arrays
                // and the switch below, so rarity 3 picks element 2 and the RARE title.
                int rarityIndex = int.Parse(aInfo.asset.GetCustom("rarity").ToString()) - 1;
                nameLabel.text = aInfo.asset.GetCustom("displayTitle").ToString();
                if(aInfo.assetCategory.Equals("Pets")){

                    affinitySprite.gameObject.SetActive(true);
                    // An affinity other than these four leaves whatever sprite name the sprite
                    // already had.
                    if(aInfo.asset.GetCustom("affinity").Equals("Fire")){
                        affinitySprite.spriteName = "icon_fireSymbol";
                    }else if(aInfo.asset.GetCustom("affinity").Equals("Water")){
                        affinitySprite.spriteName = "icon_waterSymbol";
                    }else if(aInfo.asset.GetCustom("affinity").Equals("Earth")){
                        affinitySprite.spriteName = "icon_plantSymbol";
                    }else if(aInfo.asset.GetCustom("affinity").Equals("Air")){
                        affinitySprite.spriteName = "icon_windSymbol";
                    }
                    // Rescaled after the sprite name is chosen, since the helper is given the
                    // sprite in its new state.
                    affinitySprite.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(affinitySprite, affinitySprite.transform.localScale);
                    attackCounter.text = aInfo.asset.GetCustom("attack").ToString();

                    HealthCounter.text = aInfo.asset.GetCustom("maxHealth").ToString();


                }else if(aInfo.assetCategory.Equals("Items")){

                    affinitySprite.gameObject.SetActive(false);

                    // Only the first positive amount, in the order coin, gem, health, is shown and
                    // credited. For example, coin_count 0 and gem_count 5 give the label "5" and a
                    // credit of 5 Gem. If all three are 0, nothing is credited and the label keeps
                    // its old text.
                    int coin = int.Parse(aInfo.asset.GetCustom("coin_count").ToString());
                    int gem = int.Parse(aInfo.asset.GetCustom("gem_count").ToString());
                    int health = int.Parse(aInfo.asset.GetCustom("health_count").ToString());

                    currencyIcon.gameObject.SetActive(false);
                    if(coin > 0){
                        currentyAmountLabel.text = coin.ToString();
                        ConvertItemsToCurrency("Coin", coin);
                    }else if(gem > 0){
                        currentyAmountLabel.text = gem.ToString();
                        ConvertItemsToCurrency("Gem", gem);
                    }else if(health > 0){
                        currentyAmountLabel.text = health.ToString();
                        ConvertItemsToCurrency("Heart", health);
                    }

                }

                // One crystal and one break effect are cloned per prize under their holders;
                // CloseGachaAnimation destroys both before the next prize is built.
                eggCristalObj = (GameObject)Instantiate (eggCristalObjects [rarityIndex]);
                eggCristalObj.transform.parent = eggCristalObject.transform;
                eggCristalObj.transform.localPosition = Vector3.zero;
                eggCristalObj.transform.localEulerAngles = Vector3.zero;

                eggCristalBreakObj = (GameObject)Instantiate (eggCristalBreakObjects [rarityIndex]);
                eggCristalBreakObj.transform.parent = eggCristalBreakObject.transform;
                eggCristalBreakObj.transform.localPosition = Vector3.zero;
                eggCristalBreakObj.transform.localEulerAngles = Vector3.zero;
                
                // Only prizes after the first show their info panel and close button at once; at
                // index 0 this happens when the egg spin animation finishes.
                if(currentEntitlementIndex > 0){
                    closeButtonContainer.SetActive (true);
                    if(aInfo.assetCategory.Equals("Pets")){

                        if(closeButtonContainer.activeSelf){
                            petInfoContainer.SetActive(true);
                            itemInfoContainer.SetActive(false);
                            attackLabelContainer.SetActive(true);
                            attackCounter.transform.parent.gameObject.SetActive(true);
                            healthLabelContainer.SetActive(true);
                            HealthCounter.transform.parent.gameObject.SetActive(true);
                            gachaInfoAnimation.Play("gachainfo_anim_pet");
                        }

                        
                    }else if(aInfo.assetCategory.Equals("Items")){
                        if(closeButtonContainer.activeSelf){
                            itemInfoContainer.SetActive(true);
                            attackLabelContainer.SetActive(false);
                            attackCounter.transform.parent.gameObject.SetActive(false);
                            healthLabelContainer.SetActive(false);
                            HealthCounter.transform.parent.gameObject.SetActive(false);
                            gachaInfoAnimation.Play("gachainfo_anim_item");
                        }
                    }
                }
                
                rarityTitle.gameObject.SetActive (true);
                // The colour components are divided by 255 because Color takes values from 0 to 1;
                // any index outside 0 to 3 falls back to the common title and colour.
                switch (rarityIndex) {
                case 0:
                    rarityTitle.text = Language.Get("LOC_RARITY_COMMON");
                    rarityTitle.color = new Color(134f/255f, 152f/255f, 178f/255f);
                    break;
                case 1:
                    rarityTitle.text = Language.Get("LOC_RARITY_UNCOMMON");
                    rarityTitle.color = new Color(90f/255f, 133f/255f, 218f/255f);
                    break;
                case 2:
                    rarityTitle.text = Language.Get("LOC_RARITY_RARE");
                    rarityTitle.color = new Color(189f/255f, 90f/255f, 218f/255f);
                    break;
                case 3:
                    rarityTitle.text = Language.Get("LOC_RARITY_SUPERRARE");
                    rarityTitle.color = new Color(221f/255f, 213f/255f, 104f/255f);
                    break;
                default:
                    rarityTitle.text = Language.Get("LOC_RARITY_COMMON");
                    rarityTitle.color = new Color(134f/255f, 152f/255f, 178f/255f);
                    break;

                }

                // Prizes after the first advance the index here, as EggButtonPressed does for the
                // first. After prize 0 the egg press moves the index to 1, and loading prize 1
                // moves it to 2, so CloseGachaAnimation always compares the index of the next
                // prize with Count.
                if(currentEntitlementIndex > 0){
                
                    currentEntitlementIndex ++;
                }
                
                // The bundle is released once the model has been cloned; the next prize loads its
                // own bundle again.
                LORVINOR.Base.Singleton<BundleManager>.Instance.RemoveBundle(bundlePath);

                LORVINOR.Base.Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner ();
                
            }); 
            

        }
        else {
            ShowMissingBundleData(bundleName);
        }

    }

    /// <summary>
    /// Tells the player that a bundle has no data record, and logs its name.
    /// </summary>
    void ShowMissingBundleData(string bundleName) {
        LORVINOR.Base.Singleton<AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), 
                Language.Get("LOC_ALERT_ERROR_TITLE"), 
                Language.Get("LOC_ALERT_ERROR_DATA_MISSING_DETAIL"),
                AlertSizeType.MID);

        DLog.Log("missing bundle data: " + bundleName, DLogColor.LIME);
    }

    /// <summary>
    /// While prizes remain, clears the current model, crystals and rarity title and loads the prize
    /// at currentEntitlementIndex; after the last one the whole GameObject is destroyed. With 2
    /// prizes, the first close sees index 1 &lt; 2 and loads prize 1, which moves the index to 2;
    /// the next close sees 2 and destroys.
    /// </summary>
    void CloseGachaAnimation () {
        if (currentEntitlementIndex < entitlementList.Count) {
            // The spinner stays on until GachaGotEntitlement's load callback turns it off.
            LORVINOR.Base.Singleton<LoadingSpinner>.Instance.EnableLoadingSpinner (string.Empty, true);
            closeButtonContainer.SetActive (false);
            Destroy (petObj3D);
            petObj3D = null;
            Destroy (eggCristalObj);
            Destroy (eggCristalBreakObj);
            rarityTitle.gameObject.SetActive (false);
            GachaGotEntitlement (entitlementList, gacha, gacahTimeSpent, entitlementTimeSpent);
        } else {
            Destroy (gameObject);
        }
    }



    /// <summary>
    /// Plays the clip once on this object's own Animation component, checks at the end of each
    /// frame until it stops, then runs the callback if one was given.
    /// </summary>
    IEnumerator TriggerAnimation(string animationName, Callback callback){
        GetComponent<Animation>().wrapMode = WrapMode.Once;
        GetComponent<Animation>().Play(animationName);
        while(GetComponent<Animation>().IsPlaying(animationName)) {
            yield return new WaitForEndOfFrame();
        }
        if(callback!=null){
            callback.Invoke();
        }
    }

    /// <summary>
    /// Both handlers are subscribed before the credit is requested, and each handler removes both,
    /// so a retry subscribes afresh after the earlier pair has been taken off.
    /// </summary>
    void ConvertItemsToCurrency(string _currency_name, int amount){
        LORVINOR.Base.Singleton<LoadingSpinner>.Instance.EnableLoadingSpinner (string.Empty, true);
        currency_name = _currency_name;
        currency_amount = amount;
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.OnRefreshOneBalance += HandleOnRefreshOneBalance;
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.OnCreditedFailed += HandleOnCreditedFailed;
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.CreditCurrency(currency_name, currency_amount);
    }

    /// <summary>
    /// Balances are refreshed whatever currency was credited.
    /// </summary>
    void HandleOnRefreshOneBalance (string currencyName, int balance)
    {
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.OnRefreshOneBalance -= HandleOnRefreshOneBalance;
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.OnCreditedFailed -= HandleOnCreditedFailed;

        if (currencyName.Equals ("Heart")) {
            string healthPackId = (string)LORVINOR.Base.Singleton<ConfigDataManager>.Instance.GetConfigValue("health_pack_name");
            Dictionary<string, object> customData = new Dictionary<string, object>();
            // For Heart, the amount is read back from the label set in GachaGotEntitlement, and
            // one health pack entitlement is added per unit: a label of 3 adds three, all sharing
            // one empty custom data dictionary.
            int iv = int.Parse(currentyAmountLabel.text);
            for (int i = 0; i <iv; i++) {
                LORVINOR.Base.Singleton<CollectionCore>.Instance.entitlementsHandler.AddEntitlement(healthPackId, customData, OnAddHealthPackFailure);
            }

        } else {
            LORVINOR.Base.Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
        }
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.RefreshAllBalances(0);
    }

    void HandleOnCreditedFailed (FENRERENError error)
    {
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.OnRefreshOneBalance -= HandleOnRefreshOneBalance;
        LORVINOR.Base.Singleton<CurrencyCore>.Instance.OnCreditedFailed -= HandleOnCreditedFailed;
        // A failed credit is tried again with the same name and amount when the player confirms,
        // so a server that keeps failing is not flooded and the spinner does not stay on.
        LORVINOR.Base.Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
        LORVINOR.Base.Singleton<AlertService>.Instance.ShowConfirmAlertBox(Language.Get("LOC_ALERT_OK"), Language.Get("LOC_ALERT_CANCEL_BUTTON"), Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"), gameObject, "RetryCredit");

    }

    /// <summary>
    /// The confirm alert in HandleOnCreditedFailed names this method and passes this GameObject.
    /// Only a true answer repeats the stored name and amount.
    /// </summary>
    void RetryCredit(bool flag)
    {
        if (flag)
        {
            ConvertItemsToCurrency(currency_name, currency_amount);
        }
    }

    /// <summary>
    /// Runs for each health pack that fails to be added, turning the spinner off and showing a
    /// purchase error each time.
    /// </summary>
    void OnAddHealthPackFailure(FENRERENError error) {
        LORVINOR.Base.Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
        LORVINOR.Base.Singleton<AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"),
            Language.Get("LOC_ALERT_ERROR_PURCHASE_TITLE"),
            Language.Get("LOC_ALERT_ERROR_PURCHASE_DETAIL"),
            AlertSizeType.MID);
    }

    /// <summary>
    /// Hides the egg buttons. Only for the first prize does it play the spin clip named from the
    /// button's first parameter, so a parameter of 2 gives gacha_spin02_anim, together with the
    /// egg-open animation. When the spin ends, the panel matching the category and the close button
    /// appear. The index moves past the current prize in every case.
    /// </summary>
    void EggButtonPressed(ButtonFunctionCallOption option){

        DisableEggButtonContainer();
        Entitlement entitlement = entitlementList[currentEntitlementIndex];
        AssetInfo aInfo = LORVINOR.Base.Singleton<CollectionCore>.Instance.GetAssetInfoByName (entitlement.AssetName);
        
        if(currentEntitlementIndex == 0){

            
            string animation_name = "gacha_spin0" + option.param[0] + "_anim";
            
            StartCoroutine(TriggerAnimation (animation_name, delegate {
                if(aInfo.assetCategory.Equals("Pets")){
                    petInfoContainer.SetActive(true);
                    itemInfoContainer.SetActive(false);
                    gachaInfoAnimation.Play("gachainfo_anim_pet");
                }else if(aInfo.assetCategory.Equals("Items")){
                    petInfoContainer.SetActive(false);
                    itemInfoContainer.SetActive(true);
                    gachaInfoAnimation.Play("gachainfo_anim_item");
                }
                
                closeButtonContainer.SetActive (true);
                int rarityIndex = int.Parse(aInfo.asset.GetCustom("rarity").ToString()) - 1;
            })); 
            eggOpenAnimation.Play ();
            
        }
        currentEntitlementIndex ++;


    }

    void EnableEggButtonContainer(){
        eggButtonContainer.SetActive (true);
        // The selection animation plays on this object's own Animation component, the same one
        // TriggerAnimation uses.
        GetComponent<Animation> ().Play ("gacha_select_anim");

    }
    void DisableEggButtonContainer(){
        eggButtonContainer.SetActive (false);
    }
    void OnDestroy () {
        
        closeButtonContainer = null;
        eggCristalObjects = null;
        eggCristalBreakObjects = null;
        eggCristalObject = null;
        eggCristalBreakObject = null;
        petPivot = null;
        eggOpenAnimation = null;
        attackLabelContainer = null;
        healthLabelContainer = null;
        
        
        affinitySprite = null;
        nameLabel = null;
        attackCounter = null;
        HealthCounter = null;
        
    }
}
