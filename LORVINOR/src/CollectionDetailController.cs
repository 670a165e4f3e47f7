/*
 * Fills a pet detail popup from a Pet and its catalog asset record, loads the pet's 3D model from
 * an asset bundle, and offers sell, heal and fuse actions through the CollectionCore handlers.
 * SetUpPetInfo is the entry point. It turns off the collection's scroll and filter cameras and
 * hides the close, zoom and sell controls until the bundle load callback turns them back on.
 * Update runs the health regen countdown and the fades of the zoom background. Sell, heal and fuse
 * subscribe to handler events before sending their request and unsubscribe in their completion or
 * failure paths. OnDestroy gives back the cameras and back button unless a fusion succeeded and
 * passed them to the fusion animation.
 */
using UnityEngine;
using FENREREN;
using FENREREN.Collections;
using FENREREN.Core;
using FENREREN.Core.Analytics;
using LORVINOR.Base;
using LORVINOR.Services;
using System.Collections.Generic;

public class CollectionDetailController : MonoBehaviour
{
	/// <summary>
	/// Zero-based rarity: the asset's 1-based "rarity" custom minus one. It is also the index of
	/// the last star to light.
	/// </summary>
	private PET_RARITY petRarity;
	public GameObject currentPetPivot;
	
	//Pet Info Labels
	public UILabel hpValue;
	public UILabel hpValueMax;
	public UILabel atkValue;
	public UILabel defenseValue;
	public UILabel nameLabel;
	public UILabel levleLabel;
	public GameObject TimerObject;
	public UILabel timeLeftLabel;
	public UILabel rarityLabel;
	/// <summary>
	/// The first petRarity + 1 entries are activated, so the array needs an entry for every index
	/// up to the highest rarity value.
	/// </summary>
	public GameObject[] rarityStarts;
	public UILabel petDescription;
	
	//Button & Components
	private Entitlement entitlement;
	public UIButton healButton;
	public UIButton sellButton;
	public UIButton fuseButton;
	public UILabel sellLabel;
	
	//Evolve and Converse
	public GameObject evolveConatiner;
	public GameObject rechedMaxLabel;
	public UISprite ingredientIcon1;
	public UISprite ingredientIcon2;
	public UISprite ingredientIcon3;
	public UISprite ingredientIcon4;
	public UISprite outcomeIcon;
	public GameObject fusionArrow;
	/// <summary>
	/// Set only when the asset has a "fusionFormulaName" custom; while it is null FusePet does
	/// nothing.
	/// </summary>
	private ConversionFormula fusionFormula;
	/// <summary>
	/// Created in FusePet. On failure it is destroyed; on success it gets the pet, formula and
	/// cameras.
	/// </summary>
	private GameObject fusionAnimationGameObj;
	public GameObject fusionAnimationPrefab;
	/// <summary>
	/// Filled by SetUpPetInfo; OnDestroy reactivates each entry, so SetUpPetInfo has to have run
	/// before the view is destroyed.
	/// </summary>
	private GameObject[] scrollCamera;
	private GameObject filterCamera;
	public GameObject closeButton;
	private Pet aPet;
	/// <summary>
	/// While true, Update calls UpdateRegenTimer every frame; it is cleared once the pet's health
	/// reaches its maximum.
	/// </summary>
	private bool shouldUpdateTimer;
	
	//Pet Zoom
	public GameObject petZoomButton;
	public GameObject petZoomBackButton;
	public UISprite petZoomBG;
	private bool shouldFadeInZoomPetBG;
	private bool shouldFadeOutZoomPetBG;
	/// <summary>
	/// World position saved at zoom-in; zoom-out moves the pivot back here.
	/// </summary>
	private Vector3 petPivotOriginalPosition;
	public float petscaleMultiplier = 0.25f;
	/// <summary>
	/// Hidden in Start while this popup is open and shown again in OnDestroy.
	/// </summary>
	private GameObject pet3DObjContainer;
	
	//Affinity Icon
	public UISprite bigAffinityIcon;
	public UISprite smallAffinityIcon;
	
	/// <summary>
	/// Seconds between now and targetTime, always non-negative because of Mathf.Abs.
	/// </summary>
	private float leftSecond;
	/// <summary>
	/// Last value drawn; labels are rebuilt only when leftSecond changes.
	/// </summary>
	private float previousLeftSecond;
	/// <summary>
	/// False until the first UpdateRegenTimer pass has fixed targetTime.
	/// </summary>
	private bool timerStarted;
	private System.DateTime targetTime;

	/// <summary>
	/// Set in SellConfirmed so OnRemovedEntitlement knows it owns the spinner it must hide.
	/// </summary>
	private bool shouldDisableLoadingSpinner;
	
	/// <summary>
	/// Starts true. Formula, ingredient and ownership checks can only clear it, and when it is
	/// false the fuse button is disabled.
	/// </summary>
	private bool canFuseNow = true;
	/// <summary>
	/// Cleared only after a successful fusion, so OnDestroy does not reactivate cameras the fusion
	/// animation now holds.
	/// </summary>
	private bool shouldEnableScrollCamera = true;

	// Use this for initialization
	void Start () 
	{    
		//enable Android backbutton
		Singleton<AndroidBackButton>.Instance.SetPopupObject(gameObject);
		
		// GameObject.Find returns only active objects, so this must run while the container is
		// still active.
		pet3DObjContainer = GameObject.Find("3DPetContainer");
		if(pet3DObjContainer != null)
		{
			pet3DObjContainer.SetActive(false);
		}
	}
	
	/// <summary>
	/// Fills every label from the asset record, starts the model bundle load, and sets the heal,
	/// fuse and affinity controls. Must be called once right after the popup is created.
	/// </summary>
	public void SetUpPetInfo(Pet _aPet)
	{
		// These controls stay hidden until the model bundle load ends; the load callback turns
		// them back on, and with no bundle data the close and back buttons come back at once.
		closeButton.SetActive(false);
		petZoomButton.SetActive(false);
		sellButton.gameObject.SetActive(false);
		Singleton<AndroidBackButton>.Instance.gameObject.SetActive(false);
		
		//disable scroll camera so user cannot drag the collection and tap an icon
		scrollCamera = GameObject.FindGameObjectsWithTag("scrollCamera");
		foreach (GameObject item in scrollCamera)
		{
			item.SetActive(false);
		}
		
		//disable filter camera to prevent clicking the filter button
		filterCamera = GameObject.Find("Camera - FilterButtonContainer");
		if(filterCamera != null)
		{
			filterCamera.SetActive(false);
		}
		
		// An owned pet is looked up by its entitlement's asset name; one without an entitlement
		// uses its own asset name.
		AssetInfo assetInfo = null;
		
		entitlement = _aPet.GetEntitlement();
		if (entitlement != null)
		{
		    assetInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(entitlement.AssetName);
		}
		else
		{
		    assetInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(_aPet.GetAssetInfo().asset.Name);
		}
		
		aPet = _aPet;
		
		// The "Resource" custom holds the model path; the part after its first '/' names the
		// bundle and the prefab.
		string currentPetResourceName = (assetInfo.asset.GetCustom("Resource")).ToString();
		
		
		// Orange below full health, green at full.
		if(aPet.currentHealth < aPet.maxHealth)
		{
			hpValue.color = new Color(227f/255f, 80f/255f, 0f);
		}
		else
		{
			hpValue.color = new Color(65f/255f, 136f/255f, 43f/255f);
		}
		
		hpValue.text = aPet.currentHealth.ToString();
		// Puts "/max" right after the current value: its x is hpValue's x plus relative width
		// times scale. For example, a relative width of 2.5 at scale 24 moves it 60 units to the
		// right.
		Vector2 relatSize = hpValue.relativeSize;
		float relativeScale = hpValue.transform.localScale.x;
		float currenHPValueToLength = relatSize.x * relativeScale;
		hpValueMax.transform.localPosition = new Vector3(hpValue.transform.localPosition.x + currenHPValueToLength, hpValueMax.transform.localPosition.y, hpValueMax.transform.localPosition.z);
		hpValueMax.text = "/" + aPet.maxHealth.ToString();
		
		// Compares string forms of current health and the asset's "maxHealth" custom, not
		// aPet.maxHealth, to decide whether the countdown runs.
		if(!aPet.currentHealth.ToString().Equals(assetInfo.asset.GetCustom("maxHealth").ToString()))
		{
			shouldUpdateTimer = true;
		}
		
		atkValue.text = aPet.attack.ToString();
		nameLabel.text = (assetInfo.asset.GetCustom("displayTitle")).ToString();
		levleLabel.text = (assetInfo.asset.GetCustom("evolveStage")).ToString();
		
		petDescription.text = assetInfo.asset.Description;
		
		// Int32.Parse throws on a non-numeric value. A stored 1 becomes enum value 0.
		petRarity = (PET_RARITY)(System.Int32.Parse(assetInfo.asset.GetCustom ("rarity").ToString()) - 1);	
		
		switch (petRarity) {
		case PET_RARITY.COMMON:
			rarityLabel.text = "Common";
			break;
		case PET_RARITY.UNCOMMON:
			rarityLabel.text = "UnCommon";
			break;
		case PET_RARITY.RARE:
			rarityLabel.text = "Rare";
			break;
		case PET_RARITY.SUPERRARE:
			rarityLabel.text = "Super Rare";
			break;
		default:
			break;
		}
		
		// Lights stars 0 through petRarity; for example, index 2 lights three stars.
		for (int i = 0; i <= (int)petRarity; i++) 
		{
			rarityStarts[i].SetActive(true);
		}
		
		sellLabel.text = (assetInfo.asset.GetCustom("standardValue")).ToString();
		
		// "Pets/dragon" gives "dragon". With no '/' IndexOf returns -1, so the whole string is
		// kept.
		var splitv = currentPetResourceName.IndexOf('/');
		var resourceName = currentPetResourceName.Substring(splitv + 1, currentPetResourceName.Length - splitv - 1);
		var bundleLName = BundleManager.GetBundleName(resourceName);
		var bundlePath = BundleManager.GetBundlePath(resourceName);
		
		// Only bundles listed in the bundle data dictionary are loaded, with their stored md5. Any
		// other name takes the error branch.
		if(AssetBundleDataHandler.Instance.assetBundleDataDict.ContainsKey(bundleLName))
		{
			AssetBundleDataInfo dataInfo = (AssetBundleDataInfo)AssetBundleDataHandler.Instance.assetBundleDataDict[bundleLName];
			string md5 = dataInfo.md5;
			LoadingSpinner.Instance.EnableLoadingSpinner (string.Empty, true);
			// Runs later, when the load finishes, and may run after the popup is gone.
			BundleManager.Instance.LoadAssetBundle (bundlePath, md5, delegate (string error, AssetBundle assetBundle) {
				if (string.IsNullOrEmpty (error) && assetBundle != null) {
					GameObject actualPet = assetBundle.Load (resourceName, typeof(GameObject)) as GameObject;
					if (actualPet != null && currentPetPivot != null) {
						actualPet = (GameObject)Instantiate (actualPet);
						if (actualPet != null) {
							// The model is parented to the pivot at its origin, turned 180 degrees
							// about Y, and scaled by petscaleMultiplier.
							actualPet.transform.parent = currentPetPivot.transform;
							actualPet.transform.localPosition = Vector3.zero;
							actualPet.transform.Rotate (new Vector3 (0.0f, 180.0f, 0.0f));
							actualPet.transform.localScale = actualPet.transform.localScale * petscaleMultiplier;
							actualPet.layer = currentPetPivot.layer;
							// The layer is copied to every child transform so the whole model
							// shares the pivot's layer, not just the root.
							Transform[] childTransform = actualPet.GetComponentsInChildren<Transform>();
							foreach (Transform child in childTransform) 
							{
								child.gameObject.layer = currentPetPivot.layer;	
							}	
							
							UIPositionHelpUtil.ResetShader(actualPet);
						}
					}
					
					// The bundle is released only on a successful load, after the prefab is
					// instantiated.
					BundleManager.Instance.RemoveBundle (bundlePath);
				}
				// The view may already be destroyed when the callback runs, and OnDestroy
				// nulls these fields. The buttons come back on a failed load too, so the view
				// can be left.
				if(closeButton != null)
				{
					closeButton.SetActive(true);
					petZoomButton.SetActive(true);
					CheckSellButton();
					Singleton<AndroidBackButton>.Instance.gameObject.SetActive(true);
				}
				// Runs on success and failure alike, so the spinner turned on above is always
				// turned off.
				LoadingSpinner.Instance.DisableLoadingSpinner ();
			}, null);
		}
		else
		{ 
			// With no bundle data, only close and back come back; zoom and sell stay hidden.
			AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_DATA_MISSING_DETAIL"), AlertSizeType.MID);
			DLog.Log("missing bundle data: " + bundleLName, DLogColor.LIME);
			closeButton.SetActive(true);
			Singleton<AndroidBackButton>.Instance.gameObject.SetActive(true);
		}
		
		// An owned pet at full health keeps the heal button visible but takes away its collider; a
		// pet with no entitlement gets the button disabled.
		if((entitlement) != null)
		{
			if(aPet.currentHealth == aPet.maxHealth)
			{
				healButton.gameObject.GetComponent<Collider>().enabled = false;
			}
		}
		else
		{
			healButton.isEnabled = false;
		}
		
		// An empty formula name clears canFuseNow, but the lookup and SetFormulaInfo still run
		// with it.
		if (assetInfo.asset.ContainsCustom ("fusionFormulaName")) 
		{
			string currentFusionFormulaName = assetInfo.asset.GetCustom ("fusionFormulaName").ToString ();
			
			if (string.IsNullOrEmpty(currentFusionFormulaName)) 
			{
				canFuseNow = false;
			}
			
			fusionFormula = Singleton<CollectionCore>.Instance.GetFormulaByName (currentFusionFormulaName);
			SetFormulaInfo (fusionFormula);
		}
		
		// Any other affinity leaves both icons with the sprite they already had.
		if(aPet.affinity == Affinity.Fire)
		{
			bigAffinityIcon.spriteName = "icon_fireSymbol";
			smallAffinityIcon.spriteName = "icon_fireSymbol";
		}
		else if(aPet.affinity == Affinity.Water)
		{
			bigAffinityIcon.spriteName = "icon_waterSymbol";
			smallAffinityIcon.spriteName = "icon_waterSymbol";
		}
		else if(aPet.affinity == Affinity.Earth)
		{
			bigAffinityIcon.spriteName = "icon_plantSymbol";
			smallAffinityIcon.spriteName = "icon_plantSymbol";
		}
		else if(aPet.affinity == Affinity.Air)
		{
			bigAffinityIcon.spriteName = "icon_windSymbol";
			smallAffinityIcon.spriteName = "icon_windSymbol";
		}
		
		// Rescales both icons after the sprite change so each keeps its sprite's proportions.
		bigAffinityIcon.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(bigAffinityIcon, bigAffinityIcon.transform.localScale);
		smallAffinityIcon.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(smallAffinityIcon, smallAffinityIcon.transform.localScale);
	}
	
	void Update()
	{
		if(shouldUpdateTimer)
		{
			UpdateRegenTimer();
		}
		
		if(shouldFadeInZoomPetBG)
		{
			if(!petZoomBG.gameObject.activeSelf)
			{
				petZoomBG.gameObject.SetActive(true);
			}
			
			// Alpha rises 7 per second, about 0.14 s from 0 to 1. The step that goes past 1 is
			// clamped on the next frame, which also shows the back button.
			if(petZoomBG.alpha <= 1)
			{	
				petZoomBG.alpha += Time.deltaTime * 7;
			}
			else
			{
				petZoomBG.alpha = 1;
				shouldFadeInZoomPetBG = false;
				petZoomBackButton.SetActive(true);
			}
		}
		
		if(shouldFadeOutZoomPetBG)
		{
			// Mirrors the fade-in. Once alpha drops below 0 the background is hidden and the pivot
			// tweens back via PetZoomOut.
			if(petZoomBG.alpha >= 0)
			{	
				petZoomBG.alpha -= Time.deltaTime * 7;
			}
			else
			{
				petZoomBG.alpha = 0;
				shouldFadeOutZoomPetBG = false;
				
				if(petZoomBG.gameObject.activeSelf)
				{
					petZoomBG.gameObject.SetActive(false);
				}
				PetZoomOut();
			}
		}
	}
	
	
	
	/// <summary>
	/// The first pass computes targetTime. Every later pass only measures the distance to it and
	/// redraws the label and health when the whole second changes.
	/// </summary>
	private void UpdateRegenTimer()
	{
		System.DateTime currentTime = Singleton<AppController>.Instance.GetAppTime().GetDateTime();
		if(!timerStarted)
		{
			// One more than the missing health. For example, max 10 and current 7 give 4.
			int healthLeft = (aPet.maxHealth - aPet.currentHealth) + 1;
			int regenRate = int.Parse((string)ConfigDataManager.Instance.GetConfigValue("health_regen_rate"));
			// Seconds for healthLeft at the pet's rate scaled by the config rate. Example: floor(4
			// / 2 * 60) = 120.
			float totalSecondsNeeded = Mathf.Floor((float)healthLeft / (float)aPet.regenRate * regenRate);
		
			// lastHealthUpdate is read as DateTime ticks; this is the number of whole seconds
			// since then, taken in UTC.
			int currentSecond = (int)currentTime.ToUniversalTime().Subtract(new System.DateTime(aPet.lastHealthUpdate)).TotalSeconds;	
			
			// Any count that is not a multiple of 10 is raised by one, so 37 becomes 38 and 40
			// stays 40.
			if(currentSecond % 10 != 0)
			{
				currentSecond += 1;
			}
			// Target is now plus the seconds still needed. Example: 120 - 38 puts it 82 seconds
			// ahead.
			targetTime = currentTime.ToUniversalTime().Add(new System.TimeSpan(0,0,((int)totalSecondsNeeded) - currentSecond));
		}
		leftSecond = Mathf.Abs((int)currentTime.ToUniversalTime().Subtract(targetTime).TotalSeconds);
		
		if(previousLeftSecond != leftSecond)
		{
			int day = 0;
			int hour =0;
			int min = 0;
			int second = 0;
			
			// 3725 seconds give 1 h 2 m 5 s and show "1h 2m)". 90000 seconds give 25 h, which
			// turns into 1 d 1 h.
			hour = ((int)leftSecond / 3600);
			min = (((int)leftSecond % 3600) / 60);
			second = (((int)leftSecond % 3600) % 60);
			
			if(hour > 0)
			{
				if(hour < 24)
				{
					timeLeftLabel.text = hour.ToString() + "h " + min.ToString() + "m)";		
				}
				else 
				{
					day = hour/24;
					hour %= 24;
					timeLeftLabel.text = day.ToString() + "d " + hour.ToString() + "h)";
				}
			}
			
			else if(min > 0)
			{
				timeLeftLabel.text = min.ToString() + "m " + second.ToString() + "s)";	
			}
			
			else if(second >= 0)
			{
				timeLeftLabel.text = second.ToString() + "s)";	
			} 
			
			// Health is read from aPet, which this method does not change; the timer stops only
			// when that value equals maxHealth.
			int currentHealth = aPet.currentHealth;
			hpValue.text = currentHealth.ToString();
			
			Vector2 relatSize = hpValue.relativeSize;
			float relativeScale = hpValue.transform.localScale.x;
			float currenHPValueToLength = relatSize.x * relativeScale;
			hpValueMax.transform.localPosition = new Vector3(hpValue.transform.localPosition.x + currenHPValueToLength, hpValueMax.transform.localPosition.y, hpValueMax.transform.localPosition.z);
			hpValueMax.text = "/" + aPet.maxHealth.ToString();
			
			if(currentHealth == aPet.maxHealth)
			{
				shouldUpdateTimer = false;
				TimerObject.SetActive(false);
				
				// Saves the full health and resets timer state, so any later countdown recomputes
				// targetTime.
				aPet.SetHealth(aPet.maxHealth);
				aPet.SaveData();
				
				previousLeftSecond = 0;
				timerStarted = false;
				return;
			}
		}
		
		// From here on the target stays fixed until health is full.
		timerStarted = true;
		previousLeftSecond = leftSecond;
		
		if(!TimerObject.activeSelf)
		{
			TimerObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Fills the ingredient and outcome icons, then decides whether the fuse button stays enabled.
	/// It works through canFuseNow, which SetIngredientIcon can also clear.
	/// </summary>
	private void SetFormulaInfo(ConversionFormula formula)
	{
		ConversionAsset usedConversionAsset = null;
		int sameConversionAssetCounter = 0;
		
		if(formula != null)
		{
			// ingredients info
			foreach (ConversionAsset cAsset in formula.AssetIngredients) 
			{
				// The asset name is the text between the first pair of double quotes in Criteria;
				// a criteria with no quote throws IndexOutOfRangeException.
				string[] ingredientCharSplit = cAsset.Criteria.Split('"');
				AssetInfo assetInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(ingredientCharSplit[1]);
				
				// Each unit of an ingredient takes the first slot still showing "ui_xsymbol".
				// Units beyond the four slots get no icon.
				for (int i = 0; i < cAsset.Count; i++)
				{
					if(ingredientIcon1.spriteName == "ui_xsymbol")
					{
						SetIngredientIcon(ingredientIcon1, assetInfo, cAsset, ref usedConversionAsset, ref sameConversionAssetCounter);
					}
					else if(ingredientIcon2.spriteName == "ui_xsymbol")
					{
						SetIngredientIcon(ingredientIcon2, assetInfo, cAsset, ref usedConversionAsset, ref sameConversionAssetCounter);
					}
					else if(ingredientIcon3.spriteName == "ui_xsymbol")
					{
						SetIngredientIcon(ingredientIcon3, assetInfo, cAsset, ref usedConversionAsset, ref sameConversionAssetCounter);
					}
					else if(ingredientIcon4.spriteName == "ui_xsymbol")
					{
						SetIngredientIcon(ingredientIcon4, assetInfo, cAsset, ref usedConversionAsset, ref sameConversionAssetCounter);
						
						// The fourth slot resets the same-ingredient tracking after it is filled.
						usedConversionAsset = null;
						sameConversionAssetCounter = 0;
					}
				}
			}
			
			// output info
			foreach (ConversionOutcome cOutcome in formula.Outcomes) 
			{
				foreach (ConversionOutcome.AddedEntitlement addedAssetName in cOutcome.Added) 
				{ 
					AssetInfo assetInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(addedAssetName.AssetName);
					
					UIAtlas atlas = BundleManager.Instance.LoadResourceFromBundle<UIAtlas>("Sprite", (string)assetInfo.asset.GetCustom("icon_sprite_atlas"));
					outcomeIcon.atlas = atlas;
					outcomeIcon.spriteName = (string)assetInfo.asset.GetCustom("icon_sprite_index");
					outcomeIcon.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(outcomeIcon, outcomeIcon.transform.localScale);
					
					// An outcome the player has never unlocked is drawn black.
					if(!Singleton<UserCustomData>.Instance.unlockedAssetInfoNames.Contains(assetInfo.asset.Name))
					{
						outcomeIcon.color = Color.black;
					}
				}
			}
		}
		else
		{
			// With no formula nothing can be fused, so the evolve panel gives way to the max-stage
			// label.
			canFuseNow = false;
			evolveConatiner.SetActive(false);
			rechedMaxLabel.SetActive(true);
		}
		
		//check if the player has enough ingredients
		Dictionary<string, Entitlement> playerEntitlements = Singleton<CollectionCore>.Instance.GetAllEntitlements();
		List<Entitlement>  playerEtlmList = new List<Entitlement>();
		foreach (Entitlement etlm in playerEntitlements.Values) 
		{
			playerEtlmList.Add(etlm);
		}
		
		if(fusionFormula != null)
		{
			// For each ingredient, counts the player's entitlements whose asset name matches the
			// quoted name. Any count below the required Count disables fusing.
			for (int i = 0; i < fusionFormula.AssetIngredients.Count; i++) 
			{
				string[] criteriaSplit = fusionFormula.AssetIngredients[i].Criteria.Split('"');
				int count = (int)fusionFormula.AssetIngredients[i].Count;
				List<Entitlement> filteredEtlmList = playerEtlmList.FindAll(delegate(Entitlement item) {
					return item.AssetName.Equals(criteriaSplit[1]);
				});
				
				if(filteredEtlmList.Count < count)
				{
					canFuseNow = false;
				}
			}
		}
		
		// If the viewed pet had no entitlement but fusion is possible, the first entitlement of
		// its asset is used. CheckSellButton, sell and fuse then work on it.
		if(canFuseNow && (entitlement==null))
		{
			foreach (Entitlement value in aPet.GetAssetInfo().entitlementDict.Values) 
			{
				entitlement = value;
				break;
			}
		}
		
		if(!canFuseNow)
		{
			fuseButton.isEnabled = false;
		}
	}
	
	
	/// <summary>
	/// Called from the bundle callback. Shows the sell button and takes away its collider when the
	/// pet is in a team, when the player owns three or fewer pets, or when there is no entitlement.
	/// </summary>
	private void CheckSellButton()
	{
		if(entitlement != null)
		{
			sellButton.gameObject.SetActive(true);
			
			if(Singleton<UserCustomData>.Instance.teamsList != null && Singleton<UserCustomData>.Instance.teamsList.Count > 0)
			{
				for (int i = 0; i < Singleton<UserCustomData>.Instance.teamsList.Count; i++) 
				{
					List<object> team = Singleton<UserCustomData>.Instance.teamsList[i] as List<object>;
					
					foreach (object teamMember in team) 
					{
						// The break leaves only the current team's loop; later teams are still
						// checked.
						if(entitlement.Id.Equals((string)teamMember))
						{
							sellButton.gameObject.GetComponent<Collider>().enabled = false;
							break;
						}
					}
				}
			}
			
			//enough assets
			Dictionary<string, Entitlement> playerEntitlements = Singleton<CollectionCore>.Instance.GetAllEntitlements();
			List<Entitlement>  playerEtlmList = new List<Entitlement>();
			foreach (Entitlement etlm in playerEntitlements.Values) 
			{
				AssetInfo etlmAsset = Singleton<CollectionCore>.Instance.GetAssetInfoByName(etlm.AssetName);
				
				// Counts only entitlements whose asset is in category "Pets".
				if(etlmAsset != null && etlmAsset.assetCategory.Equals("Pets"))
				{
					playerEtlmList.Add(etlm);
				}
			}
			
			// For example, with exactly 3 pets owned none can be sold.
			if(playerEntitlements != null && playerEtlmList.Count <= 3)
			{
				sellButton.gameObject.GetComponent<Collider>().enabled = false;
			}
		}
		else
		{
			sellButton.gameObject.GetComponent<Collider>().enabled = false;
		}
	}
	
	/// <summary>
	/// Draws one ingredient slot and marks it black when the player cannot cover it. The ref pair
	/// tracks how many slots in a row used the same ingredient. Example: a recipe needs 2 of X and
	/// the player owns 1. The first slot sees null, then count 1. The second sees the same asset
	/// with 1 &lt;= 1, so it is blackened and fusing is disabled.
	/// </summary>
	private void SetIngredientIcon(UISprite spriteIcon, AssetInfo aInfo, ConversionAsset currentCAsset, ref ConversionAsset usedCAsset, ref int sameConversionAssetCounter)
	{
		UIAtlas atlas = BundleManager.Instance.LoadResourceFromBundle<UIAtlas>("Sprite", (string)aInfo.asset.GetCustom("icon_sprite_atlas"));
		spriteIcon.atlas = atlas;
		spriteIcon.spriteName = (string)aInfo.asset.GetCustom("icon_sprite_index");
		spriteIcon.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(spriteIcon, spriteIcon.transform.localScale);
		
		if (usedCAsset == null) 
		{
			//first icon loop
			if(aInfo.entitlementDict.Count == 0 && !Singleton<UserCustomData>.Instance.unlockedAssetInfoNames.Contains(aInfo.asset.Name))
			{
				spriteIcon.color = Color.black;
				canFuseNow = false;
			}
		}
		else if(usedCAsset == currentCAsset)
		{
			if(aInfo.entitlementDict.Count <= sameConversionAssetCounter)
			{
				spriteIcon.color = Color.black;	
				canFuseNow = false;
			}
		}
		else
		{
			//new conversionAsset assigned
			if(aInfo.entitlementDict.Count == 0)
			{
				spriteIcon.color = Color.black;
				canFuseNow = false;
			}
			
			// A new ingredient restarts the count, which becomes 1 below.
			sameConversionAssetCounter = 0;
		}
		
		usedCAsset = currentCAsset;
		
		sameConversionAssetCounter += 1;
	}
	
	/// <summary>
	/// Builds a Pet from the current entitlement, sets its health to 0 and saves it.
	/// </summary>
	public void KillPet()
	{
		AssetInfo aInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(entitlement.AssetName);	
		Pet damagedPet = new Pet(aInfo, entitlement);
		damagedPet.SetHealth(0);
		damagedPet.SaveData();
	}
	
	//Sell Pet
	public void SellPet()
	{
		// Reads both sale values and opens a confirmation that names SellConfirmed as the method
		// to call on this gameObject.
		AssetInfo aInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(entitlement.AssetName);
		
		string standardValue = (aInfo.asset.GetCustom("standardValue")).ToString();
		string premiumValue = (aInfo.asset.GetCustom("premiumValue")).ToString();
		string valuesString = "Standard : " + standardValue + "\nPremium : " + premiumValue;
		
		string currencyFriendlyName = string.Empty;
		string currencySymbol = string.Empty;
		string currencySpriteName = string.Empty;
		
		// Coins win when the standard value is positive. If both are zero, empty currency strings
		// are passed.
		if(int.Parse(standardValue) > 0)
		{
			currencyFriendlyName = "Coin";
			currencySymbol = standardValue;
			currencySpriteName = "icon_coin";
		}
		else if(int.Parse(premiumValue) > 0)
		{
			currencyFriendlyName = "Gem";
			currencySymbol = premiumValue;
			currencySpriteName = "icon_gem";
		}
		
		StoreConfirmController.ShowSellConfirmation((string)aInfo.asset.GetCustom("icon_sprite_atlas"), (string)aInfo.asset.GetCustom("icon_sprite_index"), 
															(aInfo.asset.GetCustom("displayTitle")).ToString(), "1", null, currencySpriteName, currencyFriendlyName, currencySymbol, 
															gameObject, "SellConfirmed");
	}
	
	/// <summary>
	/// Shows the spinner and asks the handler to remove the entitlement. Crediting and closing
	/// happen in OnRemovedEntitlement.
	/// </summary>
	private void SellConfirmed()
	{
		shouldDisableLoadingSpinner = true;
		LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
		// The handler is subscribed before the removal request so that the completion event is not
		// missed, and detached if the removal fails.
		Singleton<CollectionCore>.Instance.entitlementsHandler.OnRemovedEntitlement += OnRemovedEntitlement;
		Singleton<CollectionCore>.Instance.entitlementsHandler.RemoveEntitlement(entitlement, delegate(FENRERENError error) {
			Singleton<CollectionCore>.Instance.entitlementsHandler.OnRemovedEntitlement -= OnRemovedEntitlement;
			LoadingSpinner.Instance.DisableLoadingSpinner();
		});
	}
	
	/// <summary>
	/// Credits gems and coins from the sold asset's values, drops the pet from every team and
	/// closes the view. Values come from the stored entitlement, not the event argument.
	/// </summary>
	private void OnRemovedEntitlement(Entitlement aEntitlement)
	{
		//give the player coin&gem
		AssetInfo aInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(entitlement.AssetName);	
		int standardValue = System.Convert.ToInt32(aInfo.asset.GetCustom("standardValue"));
		int premiumValue = System.Convert.ToInt32(aInfo.asset.GetCustom("premiumValue"));
		
		// Unsubscribes first, so a later removal event does not credit the player again.
		Singleton<CollectionCore>.Instance.entitlementsHandler.OnRemovedEntitlement -= OnRemovedEntitlement;
		
		if(premiumValue > 0)
		{
			Singleton<CurrencyCore>.Instance.CreditCurrency("Gem", premiumValue);
		}
		if(standardValue > 0)
		{ 
			Singleton<CurrencyCore>.Instance.CreditCurrency("Coin", standardValue);
		}
		
		Messenger.Broadcast("OnRemovedEntitlement");
		
		//Removed the pet from Team config
		for (int i = 0; i < Singleton<UserCustomData>.Instance.teamsList.Count; i++) 
		{
			List<object> team = Singleton<UserCustomData>.Instance.teamsList[i] as List<object>;
			
			// Only the first match in each team is removed.
			object foundEntilement = team.Find(item => aEntitlement.Id.Equals((string)item));
			
			if(foundEntilement != null)
			{
				team.Remove(foundEntilement);
			}
		}
		
		if(shouldDisableLoadingSpinner)
		{
			LoadingSpinner.Instance.DisableLoadingSpinner();
			shouldDisableLoadingSpinner = false;
		}
		// Destroying the view runs OnDestroy, which turns the cameras back on.
		CloseView();
	}
	
	/// <summary>
	/// With no health pack owned it opens the heart store. Otherwise it removes one pack and waits
	/// for OnHealthPackUsed or OnHealError.
	/// </summary>
	public void HealPet()
	{
		string healthPackAssetName = (string)ConfigDataManager.Instance.GetConfigValue("health_pack_name");
		
		AssetInfo healthPackAssetInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(healthPackAssetName);
		
		//no health available. show Heart purchase option
		if(healthPackAssetInfo.GetPossessionCount() == 0)
		{
			LoadingSpinner.Instance.DisableLoadingSpinner();
			GameStore.ShowStore(GameStore.STORE_TYPE.HEART);
			Debug.LogError("No health packs available");
		}
		else
		{
			LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
			// Subscribed before the removal request so the completion event is not missed;
			// OnHealError detaches it again.
			Singleton<CollectionCore>.Instance.entitlementsHandler.OnRemovedEntitlement += OnHealthPackUsed;
			//Grab first entitlement available and use it.
			foreach (Entitlement value in healthPackAssetInfo.entitlementDict.Values) 
			{
				// Only the first pack found is removed.
				Singleton<CollectionCore>.Instance.entitlementsHandler.RemoveEntitlement(value, OnHealError);		
				break;
			}
			// Stays disabled unless OnHealError re-enables it.
			healButton.isEnabled = false;
		}
	}
	
	/// <summary>
	/// The removal event fires for any entitlement, so this reacts only to the health pack asset.
	/// The spinner is hidden on every event, though.
	/// </summary>
	private void OnHealthPackUsed(Entitlement ent)
	{
		LoadingSpinner.Instance.DisableLoadingSpinner();
		string healthPackAssetName = (string)ConfigDataManager.Instance.GetConfigValue("health_pack_name");
		
		if(ent.AssetName == healthPackAssetName)
		{
			Singleton<CollectionCore>.Instance.entitlementsHandler.OnRemovedEntitlement -= OnHealthPackUsed;
			AssetInfo aInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(entitlement.AssetName);
			
			// Sends the pet's entitlement id and current health; listeners are optional.
			Messenger<string, int>.Broadcast("PetFullyHealed", entitlement.Id, aPet.currentHealth, MessengerMode.DONT_REQUIRE_LISTENER);
			
			Dictionary<string, string> parms = new Dictionary<string, string>();
			parms["pet"] = ent.AssetName;
			AnalyticsManager.Instance.PostEvent("pet_heal", parms);
		}
	}
	
	private void OnHealError(FENRERENError error)
	{
		Singleton<CollectionCore>.Instance.entitlementsHandler.OnRemovedEntitlement -= OnHealthPackUsed;
		healButton.isEnabled = true;
	}
	
	// fuse pet with selected ingredients 
	public void FusePet()
	{
		// start fusion
		if(fusionFormula != null)
		{
			// Both handlers are attached before ApplyConversion, and each result path detaches
			// both.
			LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
			Singleton<CollectionCore>.Instance.conversionsHandler.OnApplyConversion += OnConversionSucceed;
			Singleton<CollectionCore>.Instance.conversionsHandler.OnApplyConversionFailed += OnConversionFailed;
			Singleton<CollectionCore>.Instance.conversionsHandler.ApplyConversion(fusionFormula.Id);
			
			// The spark animation is placed under the object named "Panel" at the prefab's own
			// local position.
			Transform panelTransform = GameObject.Find("Panel").transform;
			
			//instantiate spark movie
			fusionAnimationGameObj = (GameObject) Instantiate(fusionAnimationPrefab);
			fusionAnimationGameObj.transform.parent = panelTransform;
			fusionAnimationGameObj.transform.localScale = Vector3.one;
			fusionAnimationGameObj.transform.localPosition = fusionAnimationPrefab.transform.localPosition;		
		}
	}
	
	/// <summary>
	/// Hands the result to the fusion animation, records analytics and swaps consumed pets in every
	/// team for the new one. Then it reloads the collection and closes.
	/// </summary>
	private void OnConversionSucceed(ConversionResult result)
	{
		fusionAnimationGameObj.GetComponent<FusionAnimationScript>().SetupPetInfo(entitlement, fusionFormula, result, scrollCamera, filterCamera);
		
		Singleton<CollectionCore>.Instance.conversionsHandler.OnApplyConversion -= OnConversionSucceed;
		Singleton<CollectionCore>.Instance.conversionsHandler.OnApplyConversionFailed -= OnConversionFailed;
		
		// The fusion animation now holds the cameras, so OnDestroy leaves them off.
		shouldEnableScrollCamera = false;
		
		Dictionary<string, string> parms = new Dictionary<string, string>();
		parms["pet"] = entitlement.AssetName;
		parms["result"] = result.Added[0].AssetName;
		AnalyticsManager.Instance.PostEvent("fuse_pet", parms);
		
		bool hasReplaced = false;
		for (int i = 0; i < Singleton<UserCustomData>.Instance.teamsList.Count; i++) 
		{
			List<object> team = Singleton<UserCustomData>.Instance.teamsList[i] as List<object>;
			
			for (int j = 0; j < team.Count; j++) 
			{
				string member = team[j].ToString();
				// For each team, the first consumed member becomes the new pet's id; any other
				// consumed member becomes "yet". Slots already holding "yet" are skipped. Example:
				// [a, b, c] with a and c consumed gives [new, b, "yet"].
				if(member != "yet" && result.Consumed.Find(item => item.Id.Equals(member)) != null)
				{
					string newEntID = "yet";
					Entitlement newEnt = null;
					if(!hasReplaced)
					{
						hasReplaced = true;
						
						newEntID = result.Added[0].Id;
						newEnt = result.Added[0];
					}
				
					Singleton<UserCustomData>.Instance.UpdateTeamsList(i, j, newEntID);
					Messenger<int, int, Entitlement>.Broadcast("TeamMemberUpdate", i, j, newEnt, MessengerMode.DONT_REQUIRE_LISTENER);
				}
			}
			
			// Resets per team, so the new pet can replace a member in several teams.
			hasReplaced = false;
		}
		
		Singleton<CurrencyCore>.Instance.RefreshAllBalances();
		Messenger.Broadcast ("ReloadCollectionData");
		CloseView();
	}
	
	/// <summary>
	/// Detaches both handlers, hides the spinner, removes the animation and shows the fusion error.
	/// </summary>
	private void OnConversionFailed(FENRERENError error)
	{
		Singleton<CollectionCore>.Instance.conversionsHandler.OnApplyConversion -= OnConversionSucceed;
		Singleton<CollectionCore>.Instance.conversionsHandler.OnApplyConversionFailed -= OnConversionFailed;
		LoadingSpinner.Instance.DisableLoadingSpinner();
		Destroy(fusionAnimationGameObj);
		
		AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), Language.Get("LOC_ALERT_ERROR_FUSION_TITLE"), Language.Get("LOC_ALERT_ERROR_FUSION_DETAIL"), AlertSizeType.MID);
	}
	
	/// <summary>
	/// Saves the pivot's position, then scales it to 2.5 and moves it over 0.3 s; PetZoomedIn runs
	/// on completion and starts the fade-in.
	/// </summary>
	private void petZoominButtonPressed()
	{
		petPivotOriginalPosition = currentPetPivot.transform.position;
		
		iTween.ScaleTo(currentPetPivot, iTween.Hash("scale",new Vector3(2.5f,2.5f,2.5f),"easetype",iTween.EaseType.easeInOutSine,"time",0.3f));
		iTween.MoveTo(currentPetPivot, iTween.Hash("position",new Vector3(0,0.12f,-2.3f),"easetype",iTween.EaseType.easeInOutSine,"time",0.3f, "oncompletetarget", gameObject, "oncomplete", "PetZoomedIn"));
	}
	
	/// <summary>
	/// Hides the back button and starts the fade-out; Update calls PetZoomOut when it ends.
	/// </summary>
	private void petZoomOutButtonPressed()
	{
		shouldFadeOutZoomPetBG = true;
		petZoomBackButton.SetActive(false);
	}
	
	private void PetZoomedIn()
	{
		shouldFadeInZoomPetBG = true;
	}
	
	/// <summary>
	/// Tweens the pivot back to unit scale and the saved position over 0.3 s.
	/// </summary>
	private void PetZoomOut()
	{
		iTween.ScaleTo(currentPetPivot, iTween.Hash("scale",new Vector3(1,1,1),"easetype",iTween.EaseType.easeInOutSine,"time",0.3f));
		iTween.MoveTo(currentPetPivot, iTween.Hash("position",petPivotOriginalPosition,"easetype",iTween.EaseType.easeInOutSine,"time",0.3f));
	}
	
	public void CloseView()
	{
		Destroy(this.gameObject);
	}
	
	/// <summary>
	/// Clears the serialized references, which also lets the pending bundle callback see that the
	/// view is gone. Reactivates the cameras and pops the back-button entry unless a fusion
	/// succeeded, then shows the 3D container again.
	/// </summary>
	public void OnDestroy()
	{
		currentPetPivot = null;
		hpValue = null;
		hpValueMax  = null;
		atkValue = null;
		defenseValue = null;
		nameLabel = null;
		levleLabel = null;
		TimerObject = null;
		timeLeftLabel = null;
		rarityLabel = null;
		rarityStarts = null;
		petDescription = null;
		healButton = null;
		sellButton = null;
		fuseButton = null;
		sellLabel = null;
		evolveConatiner = null;
		rechedMaxLabel = null;
		ingredientIcon1 = null;
		ingredientIcon2 = null;
		ingredientIcon3 = null;
		ingredientIcon4 = null;
		outcomeIcon = null;
		fusionArrow = null;
		fusionAnimationPrefab = null;
		closeButton = null;
		petZoomButton = null;
		petZoomBackButton = null;
		petZoomBG = null;
		
		if(shouldEnableScrollCamera)
		{
			foreach (GameObject item in scrollCamera)
			{
				item.SetActive(true);
			}
			
			if(filterCamera != null)
			{
				filterCamera.SetActive(true);
			}
			
			Singleton<AndroidBackButton>.Instance.PopObject();
		}
		
		if(pet3DObjContainer != null)
		{
			pet3DObjContainer.SetActive(true);
		}
	}
}
