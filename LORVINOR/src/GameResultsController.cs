/*
 * Shows the end-of-battle results panel and credits the battle's rewards one at a time.
 * AwardPrizes is the entry point: it picks the PvE or PvP layout, works out coin or token bonuses
 * from stars or the win streak, and fills pendingRewards with one-key dictionaries for a pet,
 * currency, gems and heart packs. AwardPending credits only the head of that queue and subscribes
 * to the matching CollectionCore or CurrencyCore event. The handlers unsubscribe, pop the head and
 * call AwardPending again, so each credit waits for the previous one to finish. A won pet is shown
 * by loading its prefab from an asset bundle, and the button handlers set level-progress flags
 * before changing scene or paying a gem to retry.
 */
using UnityEngine;
using FENREREN.Collections;
using FENREREN.Core;
using FENREREN.Core.Analytics;
using FENREREN.Currency;
using System.Collections;
using System.Collections.Generic;
using System;

using LORVINOR.Base;
using LORVINOR.Services;

/// <summary>
/// The public fields are panel parts assigned in the inspector; OnDestroy nulls them when the panel
/// goes away.
/// </summary>
public class GameResultsController : MonoBehaviour
{
	public GameObject hudObject;
	public UILabel titleLabel;
	public GameObject titleContainer;
	public GameObject woodenPanel_Pet;
	public GameObject woodenPanel_No_Pet;
	public GameObject coinRewardContainer;
	public UILabel coinRewardLabel;
	public GameObject coinIcon;
	public GameObject pvpCoinIcon;
	public UILabel bonusCoinRewardLabel;
	public GameObject heartRewardContainer;
	public UILabel heartRewardLabel;
	public UILabel playerHealthLabel;
	public UILabel enemyHealthLabel;
	public UILabel playerHealthValue;
	public UILabel enemyHealthValue;
	public UILabel ratingLabel;
	public UILabel winLabel;
	public UILabel loseLabel;
	public UILabel nameLabel;
	public UILabel winStreakLabel;
	public UILabel ratingDifferenceLabel;
	public UILabel winDifferenceLabel;
	public UILabel loseDifferenceLabel;
	public GameObject winPetRewardPivot;
	public GameObject starContainer;
	public GameObject[] starObjects;
	public GameObject[] emptyStarObjects;
	public GameObject prizeObject;
	public GameObject retryContainer;
	public Animation panelAnimation;
	public GameObject loseCharacter;
	public GameObject winCharacter;
	
	/// <summary>
	/// Total coins or tokens credited, including any star or streak bonus; the count-up stops at
	/// this value.
	/// </summary>
	private int currencyAwardAmount = 0;
	/// <summary>
	/// Base amount shown first on the coin label. BonusCoinsCountDown raises it by one per frame
	/// until it equals currencyAwardAmount, so after the count-up it no longer holds the base.
	/// </summary>
	private int startCurrencyAwardAmount = 0;
		
	/// <summary>
	/// Cleared when a pet is queued, so the stars are drawn by HandleOnAddedEntitlement once the
	/// pet arrives rather than right away.
	/// </summary>
	private bool showStars = false;
	private string currencyAwardName = string.Empty;
	private string assetAwardName = string.Empty;
	private int starIndex = 3;
	/// <summary>
	/// Each entry maps one reward name to an amount stored as a string. Only the head is being
	/// credited at any time, and the handlers remove it when its credit completes.
	/// </summary>
	private List<object> pendingRewards = new List<object>();
	private BATTLE_RESULT result;
	/// <summary>
	/// Number of surviving team pets from GetStarCount. It stays 0 on PvE losses and draws, and it
	/// sets how many entries of starObjects are switched on.
	/// </summary>
	private int obtainedStarCount = 0;
	private bool isPVP;
	
	public UILabel tapToContinueLabel;
	
	/// <summary>
	/// Removes the handlers in case a credit is still in flight. The count-up was started by name,
	/// so it can also be stopped by name.
	/// </summary>
	void OnDestroy()
	{
		Singleton<CurrencyCore>.Instance.OnRefreshOneBalance -= HandleOnRefreshOneBalance;
		Singleton<CollectionCore>.Instance.entitlementsHandler.OnAddedEntitlement -= HandleOnAddedEntitlement;
		Singleton<CurrencyCore>.Instance.OnCreditedFailed -= HandleOnCreditedFailed;
		StopCoroutine("BonusCoinsCountDown");
		
		titleLabel = null;
		hudObject = null;
		coinRewardContainer = null;
		coinIcon = null;
		pvpCoinIcon = null;
		coinRewardLabel = null;
		bonusCoinRewardLabel = null;
		heartRewardContainer = null;
		heartRewardLabel = null;
		playerHealthLabel = null;
		enemyHealthLabel = null;
		playerHealthValue = null;
		enemyHealthValue = null;
		ratingLabel = null;
		winLabel = null;
		loseLabel = null;
		nameLabel = null;
		winStreakLabel = null;
		ratingDifferenceLabel = null;
		winDifferenceLabel = null;
		loseDifferenceLabel = null;
		winPetRewardPivot = null;
		starObjects = null;
		emptyStarObjects = null;
		retryContainer = null;
		panelAnimation = null;
		winCharacter = null;
		loseCharacter = null;
		// Runs after the references are cleared, so assets held only by them can be freed.
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Call once per results screen. It clears the queue, fills it through the PvE or PvP branch
	/// and the lost-relic step, then starts crediting. A positive lostStandardAward overwrites
	/// currencyAwardName and both amounts set by a win branch, so the coin label then shows that
	/// value with no bonus.
	/// </summary>
	public void AwardPrizes(BATTLE_RESULT _result, bool _isPvP, int standardAward, int premiumAward, int heartAward, int lostStandardAward, int playerHealth, int enemyHealth, int previousPVPRating)
	{
		pendingRewards.Clear();
		
		result = _result;
		isPVP = _isPvP;
		showStars = true;
				
		// Award for Win/Lose/Draw
		if(isPVP)
		{
			AwardPrizesPvP(standardAward, premiumAward, heartAward, playerHealth, enemyHealth, previousPVPRating);
		}
		else
		{
			AwardPrizesPvE(standardAward, premiumAward, heartAward);
		}
		
		// Stars are drawn now unless a pet reward cleared showStars.
		if(showStars)
		{
			DoFirstStarAnimation();
		}
		
		// Obtained Lost Standard Relics
		if(lostStandardAward > 0)
		{
			if(isPVP)
			{
				currencyAwardName = "PVP_Token";
				pvpCoinIcon.SetActive(true);
				coinIcon.SetActive(false);
			}
			else
			{
				currencyAwardName = "Coin";
				pvpCoinIcon.SetActive(false);
				coinIcon.SetActive(true);
			}
			
			// Start and total are equal, so HandleOnRefreshOneBalance shows the plain amount and
			// starts no count-up.
			currencyAwardAmount = lostStandardAward;
			startCurrencyAwardAmount = lostStandardAward;
			
			var temp = new Dictionary<string, string>();
			temp.Add(currencyAwardName, currencyAwardAmount.ToString());
			pendingRewards.Add(temp);
		}
		else if(result != BATTLE_RESULT.WIN && result != BATTLE_RESULT.FINAL_WIN)
		{
			// A win shows its own coins; the win branches hide the container when there are none.
			coinRewardContainer.SetActive(false);
		}
		
		// Credits the first queued item; every later item is credited from the event handlers.
		if(pendingRewards.Count > 0)
		{
			AwardPending(true);
		}
	}
	
	/// <summary>
	/// Sets the title, layout and animation for the result. Only WIN queues rewards and stores a
	/// rating. A pve_stage_complete analytics event is posted for every result.
	/// </summary>
	private void AwardPrizesPvE(int standardAward, int premiumAward, int heartAward)
	{
		switch(result)
		{
			case BATTLE_RESULT.WIN:
				titleLabel.text = Language.Get("LOC_RESULT_WIN");
				obtainedStarCount = GetStarCount();
				
				var currentLevel = Singleton<LevelDataManager>.Instance.GetSubLevel(Singleton<LevelInfoContainerScript>.Instance.mainLevel, Singleton<LevelInfoContainerScript>.Instance.subLevel).resource;
				bool petAwarded = false;
				// A pet is queued only for a 3-star win on a level that has a reward pet and a
				// stored rating other than 3. It is queued before the coins, so it is credited
				// first.
				if(!string.IsNullOrEmpty(Singleton<LevelInfoContainerScript>.Instance.rewardPetName) && obtainedStarCount == 3)
				{
					if(!Singleton<UserCustomData>.Instance.ratingsDictionary.ContainsKey(currentLevel)
					|| int.Parse(Singleton<UserCustomData>.Instance.ratingsDictionary[currentLevel].ToString()) != 3)
					{
						DLog.Log("Award: " + assetAwardName);
						// The spinner stays up until the bundle callback in Apply3DPet hides it.
						Singleton<LoadingSpinner>.Instance.EnableLoadingSpinner(string.Empty, true);
						assetAwardName = Singleton<LevelInfoContainerScript>.Instance.rewardPetName;
						var temp = new Dictionary<string, string>();
						temp.Add("entitlement", assetAwardName);
						pendingRewards.Add(temp);
						// The pet layout is set up later by HandleOnAddedEntitlement, so the
						// no-pet title position and panel below are skipped.
						showStars = false;
						petAwarded = true;
					}
				}
				
				if(!petAwarded)
				{
					// The no-pet layout moves the title down to y -300; the pet layout puts it
					// back at 0.
					titleContainer.transform.localPosition = new Vector3(0, -300, titleContainer.transform.localPosition.z);
					woodenPanel_No_Pet.SetActive(true);	
					panelAnimation.Play("GameResults_WinNoPet");
				}
				
				// Runs before DoFirstStarAnimation, which reads this stored rating to decide
				// whether to show the prize icon.
				Singleton<UserCustomData>.Instance.UpdateRating(currentLevel, obtainedStarCount);
				
				if(standardAward > 0)
				{				
					currencyAwardName = "Coin";
					startCurrencyAwardAmount = standardAward;
					// The config value is cast to string and parsed as a float; a missing or
					// non-numeric star_bonus throws here.
					var starAwardValue = float.Parse((string)Singleton<ConfigDataManager>.Instance.GetConfigValue("star_bonus", null));
					// Each star past the first adds star_bonus times the base, truncated. For
					// example, base 100 with 3 stars and star_bonus 0.25 gives 100 +
					// (int)(100*2*0.25) = 150. One star gives exactly 100.
					currencyAwardAmount = standardAward + (int)(standardAward * (obtainedStarCount - 1) * starAwardValue);
					var temp = new Dictionary<string, string>();
					temp.Add(currencyAwardName, currencyAwardAmount.ToString());
					pendingRewards.Add(temp);
					
					pvpCoinIcon.SetActive(false);
					coinIcon.SetActive(true);
				}
				else
				{
					coinRewardContainer.SetActive(false);
				}
				
				if(premiumAward > 0)
				{
					// The coin label's count-up reads currencyAwardName/Amount, so the gems are queued apart.
					var temp = new Dictionary<string, string>();
					temp.Add("Gem", premiumAward.ToString());
					pendingRewards.Add(temp);
				}
				
				if(heartAward > 0)
				{
					heartRewardLabel.text = "x" + heartAward;
					// Heart packs are entitlements named by the health_pack_name config value.
					// AwardPending and HandleOnAddedEntitlement look up the same key to recognise
					// them.
					var idString = (string)Singleton<ConfigDataManager>.Instance.GetConfigValue("health_pack_name", null);
					var temp = new Dictionary<string, string>();
					temp.Add(idString, heartAward.ToString());
					pendingRewards.Add(temp);
				}
				else
				{
					heartRewardContainer.SetActive(false);
				}
				
				if(winCharacter != null)
					winCharacter.SetActive(true);
				break;
			case BATTLE_RESULT.LOSE:
				titleLabel.text = Language.Get("LOC_RESULT_LOSE");
				tapToContinueLabel.text = "Continue";
				titleContainer.transform.localPosition = new Vector3(0, -300, titleContainer.transform.localPosition.z);
				woodenPanel_No_Pet.SetActive(true);
				panelAnimation.Play("GameResults_Lose");
				
				if(loseCharacter != null)
					loseCharacter.SetActive(true);
				break;
			case BATTLE_RESULT.DRAW:
			case BATTLE_RESULT.FINAL_WIN:
			case BATTLE_RESULT.FINAL_LOSE:
			case BATTLE_RESULT.FINAL_DRAW:
				titleLabel.text = Language.Get("LOC_RESULT_DRAW");
				tapToContinueLabel.text = "Continue";
				titleContainer.transform.localPosition = new Vector3(0, -300, titleContainer.transform.localPosition.z);
				woodenPanel_No_Pet.SetActive(true);
				panelAnimation.Play("GameResults_Draw");
				break;			
		}
        // Runs after the switch, so every result is reported.
        var prop = new Dictionary<string, string>();
				prop["isPVP"] = "false";
				prop["level_played"] = Singleton<LevelInfoContainerScript>.Instance.mainLevel.ToString() +" - " + Singleton<LevelInfoContainerScript>.Instance.subLevel.ToString();
			

            List<object> list = Singleton<UserCustomData>.Instance.teamsList; 
            // selectedTeamIndex picks one team from teamsList; each team is a list of pet
            // entitlement ids.
            List<object> team = list[Singleton<LevelInfoContainerScript>.Instance.selectedTeamIndex] as List<object>;
            // Joins the asset names with ", " and trims the final separator, so a team of A and B
            // gives "A, B". An empty team leaves x null, and pets is sent as null.
            string x = null;
            for (int i = 0; i < team.Count; i++)
            {
                var petId = team[i].ToString();
                var petData = Singleton<CollectionCore>.Instance.GetEntitlementById(petId);
                x = x + petData.AssetName + ", ";
            }
            if (x != null)
                x = x.Substring(0, x.Length - 2);
            prop["pets"] = x;
            
            prop["result"] = result.ToString();
            prop["stars"] = obtainedStarCount.ToString();

            AnalyticsManager.Instance.PostEvent("pve_stage_complete", prop);
	}
	
	/// <summary>
	/// Only WIN and FINAL_WIN queue rewards. Every result then fills the rating, record and streak
	/// labels from playerPVPStats, and the rating is compared against previousPVPRating to show
	/// this match's change.
	/// </summary>
	private void AwardPrizesPvP(int standardAward, int premiumAward, int heartAward, int playerHealth, int enemyHealth, int previousPVPRating)
	{
		switch(result)
		{
			case BATTLE_RESULT.WIN:
			case BATTLE_RESULT.FINAL_WIN:
				titleLabel.text = Language.Get("LOC_RESULT_WIN");
				obtainedStarCount = GetStarCount();
				panelAnimation.Play("GameResults_PVP");
				
				if(standardAward > 0)
				{
					currencyAwardName = "PVP_Token";
					// The streak bonus is pvp_standard_currency_streak_reward for each win past
					// the first, capped at pvp_standard_currency_streak_cap. For example, base 10,
					// reward 5, cap 20 and streak 4 give 10 + min(20, 15) = 25; a streak of 1 adds
					// 0.
					currencyAwardAmount = standardAward + Mathf.Min(int.Parse((Singleton<ConfigDataManager>.Instance.GetConfigValue("pvp_standard_currency_streak_cap", null)).ToString()), int.Parse((Singleton<ConfigDataManager>.Instance.GetConfigValue("pvp_standard_currency_streak_reward", null)).ToString()) * (Singleton<UserCustomData>.Instance.playerPVPStats.winStreak - 1));
					startCurrencyAwardAmount = standardAward;
					var temp = new Dictionary<string, string>();
					temp.Add(currencyAwardName, currencyAwardAmount.ToString());
					pendingRewards.Add(temp);
					
					pvpCoinIcon.SetActive(true);
					coinIcon.SetActive(false);
				}
				else
				{
					coinRewardContainer.SetActive(false);
				}
				
				if(premiumAward > 0)
				{
					// The token label's count-up reads currencyAwardName/Amount, so the gems are queued apart.
					var temp = new Dictionary<string, string>();
					temp.Add("Gem", premiumAward.ToString());
					pendingRewards.Add(temp);
				}
				
				if(heartAward > 0)
				{
					heartRewardLabel.text = "x" + heartAward;
					var idString = (string)Singleton<ConfigDataManager>.Instance.GetConfigValue("health_pack_name", null);
			
					var temp = new Dictionary<string, string>();
					temp.Add(idString, heartAward.ToString());
					pendingRewards.Add(temp);
				}
				else
				{
					heartRewardContainer.SetActive(false);
				}
				break;
			case BATTLE_RESULT.LOSE:
			case BATTLE_RESULT.FINAL_LOSE:
				tapToContinueLabel.text = "Continue";
				panelAnimation.Play("GameResults_PVP");
				titleLabel.text = Language.Get("LOC_RESULT_LOSE");
				break;
			case BATTLE_RESULT.DRAW:
			case BATTLE_RESULT.FINAL_DRAW:
				tapToContinueLabel.text = "Continue";
				panelAnimation.Play("GameResults_PVP");
				titleLabel.text = Language.Get("LOC_RESULT_DRAW");
				break;
		}
		
		// Only FINAL results show the health percentages; otherwise those labels stay as they are.
		if(result == BATTLE_RESULT.FINAL_DRAW || result == BATTLE_RESULT.FINAL_LOSE || result == BATTLE_RESULT.FINAL_WIN)
		{
			playerHealthLabel.enabled = true;
			enemyHealthLabel.enabled = true;
			playerHealthValue.enabled = true;
			enemyHealthValue.enabled = true;
			
			playerHealthValue.text = playerHealth + "%";
			enemyHealthValue.text = enemyHealth + "%";
		}
		
		var playerRating = Singleton<UserCustomData>.Instance.playerPVPStats.rating;
		string ratingDifference = (playerRating - previousPVPRating).ToString();
		// Zero and gains get a green "+" prefix, so 1200 against 1185 shows "+15". A drop already
		// carries its minus sign from ToString and is shown in red.
		if(playerRating - previousPVPRating >= 0)
		{
			ratingDifferenceLabel.color = new Color(130f/255, 209f/255, 6f/255);
			ratingDifference = "+" + ratingDifference;
		}
		else
		{
			ratingDifferenceLabel.color = Color.red;
			ratingDifference = "" + ratingDifference;
		}
		ratingDifferenceLabel.text = ratingDifference;
		ratingLabel.text = playerRating.ToString();
		
		winDifferenceLabel.gameObject.SetActive(false);
		loseDifferenceLabel.gameObject.SetActive(false);
		// Only plain WIN and LOSE show a "+1" beside the counts; FINAL results and draws show
		// neither.
		if(result == BATTLE_RESULT.WIN)
		{
			winDifferenceLabel.gameObject.SetActive(true);
			winDifferenceLabel.text = "+1";
		}
		else if(result == BATTLE_RESULT.LOSE)
		{
			loseDifferenceLabel.gameObject.SetActive(true);
			loseDifferenceLabel.text = "+1";
		}
		
		// The streak line appears only from the second consecutive win onward.
		if(Singleton<UserCustomData>.Instance.playerPVPStats.winStreak > 1)
		{
			winStreakLabel.text = Language.Get("LOC_RESULT_WIN_STREAK") + " " + Singleton<UserCustomData>.Instance.playerPVPStats.winStreak.ToString();
		}
		else
		{
			winStreakLabel.text = string.Empty;
		}
		
		nameLabel.text = Singleton<UserCustomData>.Instance.screenName;
		winLabel.text = Singleton<UserCustomData>.Instance.playerPVPStats.wins.ToString();
		loseLabel.text = Singleton<UserCustomData>.Instance.playerPVPStats.losses.ToString();
		
		woodenPanel_No_Pet.SetActive(true);
				var prop = new Dictionary<string, string>();
				prop["isPVP"] = "true";
				prop["level_played"] = Singleton<LevelInfoContainerScript>.Instance.mainLevel.ToString() +" - " + Singleton<LevelInfoContainerScript>.Instance.subLevel.ToString();

                // Builds the same joined pet list as the PvE event.
                List<object> list = Singleton<UserCustomData>.Instance.teamsList; 
                List<object> team = list[Singleton<LevelInfoContainerScript>.Instance.selectedTeamIndex] as List<object>;      
                string x = null;
                for (int i = 0; i < team.Count; i++)
                {
                    var petId = team[i].ToString();
                    var petData = Singleton<CollectionCore>.Instance.GetEntitlementById(petId);
                    x = x + petData.AssetName + ", ";
                }
                if (x != null)
                    x = x.Substring(0, x.Length - 2);
                prop["pets"] = x;

                prop["result"] = result.ToString();
                prop["stars"] = obtainedStarCount.ToString();
                prop["screenName"] = Singleton<UserCustomData>.Instance.screenName;
                prop["rank"] = Singleton<UserCustomData>.Instance.playerPVPStats.rank.ToString();
                prop["rating"] = Singleton<UserCustomData>.Instance.playerPVPStats.rating.ToString();
                prop["win"] = Singleton<UserCustomData>.Instance.playerPVPStats.wins.ToString();
                prop["lose"] = Singleton<UserCustomData>.Instance.playerPVPStats.losses.ToString();
                prop["ties"] = Singleton<UserCustomData>.Instance.playerPVPStats.ties.ToString();
                prop["pvp_streak"] = Singleton<UserCustomData>.Instance.playerPVPStats.winStreak.ToString();
				// Unlike the PvE event, this one also carries the profile and user ids.
				prop["pid"] = Singleton<UserCore>.Instance.mUser.Profiles.Current.Id; 
				prop["uid"] = Singleton<UserCore>.Instance.mUser.UserId; 

		if(isPVP)
        	AnalyticsManager.Instance.PostEvent("pvp_stage_complete", prop);
		else
			AnalyticsManager.Instance.PostEvent("pve_stage_complete", prop);
	}
	
	/// <summary>
	/// Counts the pets in the selected team whose health is nonzero, after building each Pet from
	/// its collection asset info and entitlement. Ids with no entitlement are skipped. The result
	/// ranges from 0 to the team size, and DoFirstStarAnimation indexes starObjects with it.
	/// </summary>
	private int GetStarCount()
	{
		int starCount = 0;
        
        List<object> list = Singleton<UserCustomData>.Instance.teamsList; 
        List<object> team = list[Singleton<LevelInfoContainerScript>.Instance.selectedTeamIndex] as List<object>;
        
        for (int i = 0; i < team.Count; i++)
        {
            var petId = team[i].ToString();
            var petData = Singleton<CollectionCore>.Instance.GetEntitlementById(petId);
            if(petData != null)
            {
				var assetInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(petData.AssetName);
				Pet pet = new Pet(assetInfo, petData);	
				if(pet.currentHealth != 0)
				{
					++starCount;
				}
			}
        }
		
		return starCount;	
	}
	
	//
	// CurrencyCredit & EntitlementAdd
	// 
	
	private void AwardPending(bool flag)
	{		
		// ShowRetry names this method as the confirm alert's callback, so the head reward is
		// credited again from there. A false flag or an empty queue does nothing. Each branch
		// subscribes before it starts the credit.
		if(flag && pendingRewards.Count > 0)
		{
			Dictionary<string, string> temp = pendingRewards[0] as Dictionary<string, string>;
			// Keys are checked in the order entitlement, heart pack, Coin, Gem, PVP_Token.
			var healthPackName = (string)Singleton<ConfigDataManager>.Instance.GetConfigValue("health_pack_name", null);
			// Credit entitlement
			if(temp.ContainsKey("entitlement"))
			{
				Singleton<CollectionCore>.Instance.entitlementsHandler.OnAddedEntitlement += HandleOnAddedEntitlement;
				var extentions = new Dictionary<string, object>();
				Singleton<CollectionCore>.Instance.entitlementsHandler.AddEntitlement(temp["entitlement"], extentions);
			}
			// Credit Heart
			else if(temp.ContainsKey(healthPackName))
			{
				Singleton<CollectionCore>.Instance.entitlementsHandler.OnAddedEntitlement += HandleOnAddedEntitlement;
				var extentions = new Dictionary<string, object>();
				// Adds one pack per call whatever count is stored. HandleOnAddedEntitlement counts
				// the stored number down and calls back here for the next pack.
				Singleton<CollectionCore>.Instance.entitlementsHandler.AddEntitlement(healthPackName, extentions);
			}
			// Credit Coin
			else if(temp.ContainsKey("Coin"))
			{
				Singleton<CurrencyCore>.Instance.OnRefreshOneBalance += HandleOnRefreshOneBalance;
				Singleton<CurrencyCore>.Instance.OnCreditedFailed += HandleOnCreditedFailed;
				Singleton<CurrencyCore>.Instance.CreditCurrency("Coin", int.Parse(temp["Coin"]));
			}
			// Credit Gem
			else if(temp.ContainsKey("Gem"))
			{
				Singleton<CurrencyCore>.Instance.OnRefreshOneBalance += HandleOnRefreshOneBalance;
				Singleton<CurrencyCore>.Instance.OnCreditedFailed += HandleOnCreditedFailed;
				Singleton<CurrencyCore>.Instance.CreditCurrency("Gem", int.Parse(temp["Gem"]));
			}
			// Credit PVP Tokens
			else if(temp.ContainsKey("PVP_Token"))
			{
				Singleton<CurrencyCore>.Instance.OnRefreshOneBalance += HandleOnRefreshOneBalance;
				Singleton<CurrencyCore>.Instance.OnCreditedFailed += HandleOnCreditedFailed;
				Singleton<CurrencyCore>.Instance.CreditCurrency("PVP_Token", int.Parse(temp["PVP_Token"]));
			}
		}
	}
	
	private GameObject downloadingPivot;
	private AssetInfo downloadingAssetInfo;
	
	/// <summary>
	/// Saves the pivot and asset so RetryDownloading can restart after a failed download, then
	/// waits until the end of the frame before loading.
	/// </summary>
	private IEnumerator Apply3DPet(GameObject pivot, AssetInfo aInfo)
	{
		downloadingPivot = pivot;
		downloadingAssetInfo = aInfo;
	
		yield return new WaitForEndOfFrame();
		
		// The asset's Resource value is a path, and the part after the first slash names both the
		// prefab and its bundle: "Pets/Tiger" gives "Tiger". With no slash, IndexOf returns -1 and
		// the whole string is kept.
		var resourceName = (aInfo.asset.GetCustom("Resource", null)).ToString();
		var slashIndex = resourceName.IndexOf('/');
		var filename = resourceName.Substring(slashIndex + 1, resourceName.Length - slashIndex - 1);
		var bundleName = BundleManager.GetBundleName(filename);
		var bundlePath = BundleManager.GetBundlePath(filename);

		// Get Asset Bundle Info
		if(Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict.ContainsKey(bundleName))
		{
			AssetBundleDataInfo dataInfo = Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict[bundleName];
			// The bundle's md5 is passed to LoadAssetBundle as its version string.
			string versionText = dataInfo.md5;
			
			Singleton<BundleManager>.Instance.LoadAssetBundle(bundlePath, versionText, delegate(string error, AssetBundle _assetBundle)
				{											
					if(string.IsNullOrEmpty(error))
			        {
						var prefab = _assetBundle.Load(filename, typeof(GameObject)) as GameObject;
						
						if(prefab != null)
						{
							prefab = (GameObject) GameObject.Instantiate(prefab);
							
							if(prefab != null)
							{
								prefab.transform.parent = pivot.transform;
								// Offsets the model to z -600, turns it 180 degrees about y and
								// scales it by 800 relative to the pivot.
								prefab.transform.localPosition = new Vector3(0, 0, -600);
								prefab.transform.Rotate(new Vector3(0, 180, 0));
								prefab.transform.localScale = new Vector3(800, 800, 800);
								prefab.layer = pivot.layer;
								// The layer is copied to every child, including inactive ones, so
								// the whole model renders on the pivot's layer.
								Transform[] children = prefab.GetComponentsInChildren<Transform>(true); 
								Debug.LogError(children.Length + " : " + prefab.name);
								foreach(Transform child in children) 
					            { 
									child.gameObject.layer = pivot.layer; 
								} 
							}
	
							// Cleared only when a prefab was found, so RetryDownloading still has
							// its arguments otherwise.
							downloadingPivot = null;
							downloadingAssetInfo = null;
						}
						
						// The bundle is released once the load attempt has finished, whether or
						// not the prefab was in it.
						Singleton<BundleManager>.Instance.RemoveBundle(bundlePath);
					}
					else
					{
						// The alert calls RetryDownloading on this object, which reuses the stored
						// pivot and asset.
						Singleton<AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"), gameObject, "RetryDownloading");
					}							
					
					// Hides the spinner raised when the pet was queued, after both success and
					// error.
					Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
				});
		}	
	}

	/// <summary>
	/// Callback for the download-error alert. It restarts Apply3DPet with the arguments saved on
	/// the earlier attempt.
	/// </summary>
	public void RetryDownloading()
	{
		StartCoroutine(Apply3DPet(downloadingPivot, downloadingAssetInfo));
	}
	
	//
	// Event Handlers
	//
	
	private void HandleOnRefreshOneBalance(string currencyName, int balance)
	{
		// Each credit subscribes anew in AwardPending, so the handlers go once the credit is done.
		Singleton<CurrencyCore>.Instance.OnRefreshOneBalance -= HandleOnRefreshOneBalance;
		Singleton<CurrencyCore>.Instance.OnCreditedFailed -= HandleOnCreditedFailed;
		// Every successful credit, gems included, refreshes all balances before the queue moves
		// on.
		Singleton<CurrencyCore>.Instance.RefreshAllBalances(0);
		
		// Gem credits only advance the queue. Coin and token credits show the base, and when a
		// bonus exists they count up to the total: base 100 and total 150 show "x100" and " +50",
		// then reach "x150" after two seconds plus 50 frames.
		if(currencyName == "Coin" || currencyName == "PVP_Token")
		{
			coinRewardLabel.text = "x" + startCurrencyAwardAmount;
			if(startCurrencyAwardAmount > 0 && startCurrencyAwardAmount < currencyAwardAmount)
			{
				bonusCoinRewardLabel.text = " +" + (currencyAwardAmount - startCurrencyAwardAmount);
				StartCoroutine("BonusCoinsCountDown");
			}
		}
		
		if(pendingRewards.Count > 0)
		{
			// The credited head is removed before the next item is started.
			pendingRewards.RemoveAt(0);
		}
		
		if(pendingRewards.Count > 0)
		{
			AwardPending(true);
		}
	}
	
	/// <summary>
	/// Handles both pet and heart-pack additions. A null entitlement is treated as a failure: it
	/// offers a retry and leaves the head queued.
	/// </summary>
	private void HandleOnAddedEntitlement(Entitlement obj)
	{
		Debug.Log("HandleOnAddedEntitlement");
		
		Singleton<CollectionCore>.Instance.entitlementsHandler.OnAddedEntitlement -= HandleOnAddedEntitlement;	
		
		if(obj != null)
		{
			var healthPackName = (string)Singleton<ConfigDataManager>.Instance.GetConfigValue("health_pack_name", null);
			var ai = Singleton<CollectionCore>.Instance.GetAssetInfoByName(obj.AssetName);
			// Any entitlement with asset info other than the heart pack is treated as the won pet
			// and switches the panel to the pet layout.
			if(ai != null && obj.AssetName != healthPackName)
			{
				// Award Win RTU Pet
				titleContainer.transform.localPosition = new Vector3(0, 0, titleContainer.transform.localPosition.z);
				// The star container is moved up to y 406 only when it is assigned.
				if(starContainer)
					starContainer.transform.localPosition = new Vector3(0, 406, 0);
				woodenPanel_Pet.SetActive(true);
				if(SlingGameManager.instance.isTutorialOn)
				{
					panelAnimation.Play("GameResults_Win_Tutorial");
				}
				else{
					panelAnimation.Play("GameResults_Win");
				}
				// Draws the stars now, because AwardPrizes skipped them when the pet was queued.
				DoFirstStarAnimation();
				
				StartCoroutine(Apply3DPet(winPetRewardPivot, ai));
			}
			
			// A heart reward of n packs stays queued until its n-th pack is added.
			var head = pendingRewards.Count > 0 ? pendingRewards[0] as Dictionary<string, string> : null;
			// With three packs, "3" becomes "2" and then "1", and the third addition removes the
			// entry, so exactly three AddEntitlement calls are made.
			if(head != null && head.ContainsKey(healthPackName) && int.Parse(head[healthPackName]) > 1)
			{
				head[healthPackName] = (int.Parse(head[healthPackName]) - 1).ToString();
			}
			else if(pendingRewards.Count > 0)
			{
				pendingRewards.RemoveAt(0);
			}
			
			if(pendingRewards.Count > 0)
			{
				AwardPending(true);
			}
		}
		else
		{
			ShowRetry();
		}
	}
		
	/// <summary>
	/// Removes both currency handlers so that a retry subscribes again without doubling them. The
	/// failed head stays in the queue for AwardPending to credit again. A null error shows no retry
	/// prompt.
	/// </summary>
	private void HandleOnCreditedFailed(FENRERENError error)
	{
		Debug.Log("HandleOnCreditedFailed");
		
		Singleton<CurrencyCore>.Instance.OnRefreshOneBalance -= HandleOnRefreshOneBalance;
		Singleton<CurrencyCore>.Instance.OnCreditedFailed -= HandleOnCreditedFailed;
		
		if(error != null)
		{
			ShowRetry();
			
			DLog.LogError(error);
		}
	}
	
	private void ShowRetry()
	{
		// A confirm alert whose callback is AwardPending on this object.
		Singleton<AlertService>.Instance.ShowConfirmAlertBox(Language.Get("LOC_ALERT_OK"), Language.Get("LOC_ALERT_CANCEL_BUTTON"),  Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"), gameObject, "AwardPending");
	}
	
	//
	// Button actions
	//
	
	private void OnOKClick()
	{	
		// Loads the main scene directly, without the transition or the level-progress flags set by
		// the other buttons.
		Application.LoadLevel("MainScene");
	}
	
	private void OnToMapClick()
	{	
		// Only a PvE WIN marks the level to advance; every other result clears the flag.
		if (result == BATTLE_RESULT.WIN && !isPVP)
		{
			Singleton<LevelInfoContainerScript>.Instance.SetShouldProceedNextLevel(true);
			Singleton<LevelInfoContainerScript>.Instance.isComingFromPreviousGame = true;
		}
		else
		{
			Singleton<LevelInfoContainerScript>.Instance.SetShouldProceedNextLevel(false);
		}
		
		SceneTransitionController.Instance.LoadLevel("MainScene", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
	}
	
	private void OnToNextLevelClick()
	{
		if (result == BATTLE_RESULT.WIN && !isPVP)
		{
			// Same as the map button except for the extra second argument to
			// SetShouldProceedNextLevel.
			Singleton<LevelInfoContainerScript>.Instance.SetShouldProceedNextLevel(true, true);
			Singleton<LevelInfoContainerScript>.Instance.isComingFromPreviousGame = true;
		}
		else
		{
			Singleton<LevelInfoContainerScript>.Instance.SetShouldProceedNextLevel(false);
		}
		
		SceneTransitionController.Instance.LoadLevel("MainScene", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
	}	
	
	private void OnToSameLevelClick()
	{
		//return to new pvp
		if (isPVP)
		{
			// A PvP replay goes back to matchmaking for a new match.
			SceneTransitionController.Instance.LoadLevel("Matchmaking", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
		}
		else
		{
			if(result == BATTLE_RESULT.WIN)
			{
				// A PvE win reloads the main scene with all three progress arguments set. Any
				// other result opens the paid retry prompt and stays on this screen.
				Singleton<LevelInfoContainerScript>.Instance.SetShouldProceedNextLevel(true, true, true);
				SceneTransitionController.Instance.LoadLevel("MainScene", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
			}
			else
			{
				retryContainer.SetActive(true);
			}
			
			Singleton<LevelInfoContainerScript>.Instance.isComingFromPreviousGame = true;
		}
	}
	
	private void OnRetryNoButtonClick()
	{
		retryContainer.SetActive(false);
	}
	
	/// <summary>
	/// Retrying costs one gem. The local balance is checked before the debit, and with no gems the
	/// premium store opens instead.
	/// </summary>
	private void OnRetryYesButtonClick()
	{
		if(Singleton<CurrencyCore>.Instance.balanceDict["Gem"] > 0)
		{
			Singleton<LoadingSpinner>.Instance.EnableLoadingSpinner(string.Empty, true);
			
			Singleton<UserCore>.Instance.mUser.Profiles.Current.CurrencyBank.Debit("Gem", 1, (receipt, error) =>
			{
				if(error == null)
				{
					SlingGameManager.instance.RetryBattle();
					
					Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();

	                AnalyticsManager.Instance.PostEvent("pay_continue", null);
					// Destroyed only after the battle restarts, which runs OnDestroy's cleanup.
					Destroy(gameObject);
				}
				else
				{
					DLog.LogError(error, null);
				}
			});
		}
		else
		{
			GameStore.ShowStore(GameStore.STORE_TYPE.PREMIUM);
		}
	}
	
	/// <summary>
	/// Turns on filled stars 0 to obtainedStarCount-1. A PvE result with at least one star also
	/// turns on the empty stars for the remaining slots, and shows prizeObject while the level's
	/// stored rating is below 3. PvP shows filled stars only. For example, 2 stars with three empty
	/// slots turn on empty slot 2.
	/// </summary>
	private void DoFirstStarAnimation()
	{		
		for(int i=0; i<obtainedStarCount; i++)
		{							
			starObjects[i].SetActive(true);			
		}
		
		if(!isPVP && obtainedStarCount > 0)
		{
			for(int i=obtainedStarCount; i<emptyStarObjects.Length; i++)
			{							
				emptyStarObjects[i].SetActive(true);			
			}
			
			var currentLevel = Singleton<LevelDataManager>.Instance.GetSubLevel(Singleton<LevelInfoContainerScript>.Instance.mainLevel, Singleton<LevelInfoContainerScript>.Instance.subLevel).resource;
			if(!Singleton<UserCustomData>.Instance.ratingsDictionary.ContainsKey(currentLevel)
			|| int.Parse(Singleton<UserCustomData>.Instance.ratingsDictionary[currentLevel].ToString()) < 3)
			{
				prizeObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// After two seconds, raises the shown amount by one per frame while the bonus label falls to
	/// zero, so 100 to 150 takes 50 frames. It ends showing the total with the bonus label cleared.
	/// </summary>
	IEnumerator BonusCoinsCountDown()
    {
		yield return new WaitForSeconds(2);
		
        while(startCurrencyAwardAmount < currencyAwardAmount)
        {          
            startCurrencyAwardAmount++;
			coinRewardLabel.text = "x" + startCurrencyAwardAmount;
            bonusCoinRewardLabel.text = " +" + (currencyAwardAmount - startCurrencyAwardAmount);
            yield return 0;
        }
		
		coinRewardLabel.text = "x" + currencyAwardAmount;
		bonusCoinRewardLabel.text = string.Empty;
	}
}
