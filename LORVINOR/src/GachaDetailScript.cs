using System;
using System.Collections.Generic;
using UnityEngine;
using FENREREN.Gachas;
using FENREREN.Collections;
using LORVINOR.Services;

/// <summary>
/// The detail of one gacha machine: one page per prize and the play button. A play goes through
/// GachaCore's GachaMachineHandler; the won entitlements are then reloaded and handed to the reveal
/// animation, the standard one for coin machines and the premium one for gem machines.
/// </summary>
public class GachaDetailScript : MonoBehaviour {

	public GachaDetailPetScroll aGachaDetailPetScroll;
	public UILabel titleLabel;

	private Gacha gacha;
	private GachaInput gachaInput;
	private List<string> provisionedIds;
	private DateTime requestTime;
	private string gachaTimeSpent;

	public void ShowDetail(Gacha _gacha) {
		gacha = _gacha;
		gachaInput = GachaCore.Instance.gachaInputList.Find(item => item.Id == gacha.GachaInputIds[0]);
		gameObject.SetActive(true);
		titleLabel.text = gacha.Name;

		// A bucket names its prizes as the quoted tokens of its criteria, as formulas do,
		// e.g. assetName == "PigLevel1" or assetName in ["PigLevel1","FoxLevel1"].
		List<string> assetNames = new List<string>();
		foreach (Bucket bucket in gacha.Buckets) {
			string[] tokens = bucket.Criteria.Split('"');
			for (int i = 1; i < tokens.Length; i += 2) {
				if (!assetNames.Contains(tokens[i])) {
					assetNames.Add(tokens[i]);
				}
			}
		}
		aGachaDetailPetScroll.StartScrollView(assetNames);
	}

	void CloseButtonPressed() {
		gameObject.SetActive(false);
	}

	void PlayButtonPressed() {
		// In the tutorial the reveal shows the pet the tutorial already gave, with no play.
		if (GameObject.FindWithTag("Tutorial") != null) {
			OpenAnimation();
			return;
		}
		Dictionary<string, int> balances = CurrencyCore.Instance.balanceDict;
		if (!balances.ContainsKey(gachaInput.Price.Name) || balances[gachaInput.Price.Name] < gachaInput.Price.Count) {
			AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_GACHA_NEED_GEMS"), AlertSizeType.MID);
			return;
		}
		LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
		requestTime = DateTime.Now;
		// A failed play raises nothing, so its handler may still be there.
		GachaCore.Instance.gachaMachineHandler.OnPlayed -= OnPlayed;
		GachaCore.Instance.gachaMachineHandler.OnPlayed += OnPlayed;
		GachaCore.Instance.gachaMachineHandler.Play(gacha, gachaInput);
		FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("gacha_spin", new Dictionary<string, string> { { "gacha", gacha.Name } });
	}

	void OnPlayed(List<string> ids) {
		GachaCore.Instance.gachaMachineHandler.OnPlayed -= OnPlayed;
		provisionedIds = ids;
		gachaTimeSpent = (DateTime.Now - requestTime).TotalSeconds.ToString();
		requestTime = DateTime.Now;
		// The won entitlements reach CollectionCore only by a reload; the price by a balance refresh.
		CollectionCore.Instance.OnLoadAllEntitlements += OnEntitlementsLoaded;
		CollectionCore.Instance.RefreshEntitlements();
		CurrencyCore.Instance.RefreshAllBalances(0);
	}

	void OnEntitlementsLoaded() {
		CollectionCore.Instance.OnLoadAllEntitlements -= OnEntitlementsLoaded;
		List<Entitlement> won = new List<Entitlement>();
		foreach (string id in provisionedIds) {
			Entitlement entitlement = CollectionCore.Instance.GetEntitlementById(id);
			if (entitlement != null) {
				won.Add(entitlement);
			}
		}
		if (won.Count == 0) {
			LoadingSpinner.Instance.DisableLoadingSpinner();
			AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"), Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"), AlertSizeType.MID);
			return;
		}
		OpenAnimation().DownloadGachaItems(won, gacha, gachaTimeSpent, (DateTime.Now - requestTime).TotalSeconds.ToString());
	}

	/// <summary>
	/// UserCore finds the open reveal by these prefab names.
	/// </summary>
	GachaAnimationScript OpenAnimation() {
		string prefabName = gachaInput.Price.Name == "Gem" ? "PremiumGachaAnimationv2" : "StandardGachaAnimationv2";
		GameObject animation = (GameObject)Instantiate(Resources.Load(prefabName));
		return animation.GetComponent<GachaAnimationScript>();
	}
}
