/*
 * Drives a heal button for one pet, which is enabled only while the pet is below full health.
 * Pressing it opens the heart store when no health pack is owned; otherwise it removes one health
 * pack entitlement and waits for the removal event. On that event it broadcasts PetFullyHealed
 * with the pet's entitlement id and its health before healing, and on error it re-enables the
 * button.
 */
using UnityEngine;
using LORVINOR.Base;
using FENREREN.Collections;
using LORVINOR.Services;

public class GamePreviewHealButtonScript : MonoBehaviour {
	Pet aPet;
	int currentHealth;

	public void SetEntitlement(Entitlement entitlement) {
		AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName(entitlement.AssetName);
		aPet = new Pet(assetInfo, entitlement);

		if (aPet.currentHealth == aPet.maxHealth){
			this.GetComponent<UIButton>().isEnabled = false;
		}else{
			this.GetComponent<UIButton>().isEnabled = true;
		}
	}

	public void SetEntitlement(Pet _aPet){
		// Builds a separate Pet from the given pet's asset info and entitlement.
		aPet = new Pet(_aPet.GetAssetInfo(), _aPet.GetEntitlement());
		
		if (aPet.currentHealth == aPet.maxHealth){
			this.GetComponent<UIButton>().isEnabled = false;
		}else{
			this.GetComponent<UIButton>().isEnabled = true;
		}
	}


	void HealButtonPressed(){
		LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
		string healPackItemName = (string)ConfigDataManager.Instance.GetConfigValue("health_pack_name");
		AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName(healPackItemName);
		if (assetInfo.GetPossessionCount() == 0){
			LoadingSpinner.Instance.DisableLoadingSpinner();
			GameStore.ShowStore(GameStore.STORE_TYPE.HEART);
			Debug.LogError("No health packs available");
		} else {
			// Health is captured before the removal so listeners receive the pre-heal value.
			currentHealth = aPet.currentHealth;
			this.GetComponent<UIButton>().isEnabled = false;
			// Subscribed before the removal call; the success and error paths both unsubscribe.
			CollectionCore.Instance.entitlementsHandler.OnRemovedEntitlement += OnHealthPackUsed;
			// Only the first entitlement of the pack is removed.
			foreach (Entitlement entitlement in assetInfo.entitlementDict.Values){
				CollectionCore.Instance.entitlementsHandler.RemoveEntitlement(entitlement, OnHealError);
				break;
			}
		}
	}

	void OnHealthPackUsed(Entitlement ent){
		string healPackItemName = (string)ConfigDataManager.Instance.GetConfigValue("health_pack_name");
		// Removal events for other assets are ignored and leave the subscription in place.
		if (ent.AssetName == healPackItemName){
			CollectionCore.Instance.entitlementsHandler.OnRemovedEntitlement -= OnHealthPackUsed;
			Entitlement petEntitlement = aPet.GetEntitlement();
			Messenger<string, int>.Broadcast("PetFullyHealed", petEntitlement.Id, currentHealth, MessengerMode.DONT_REQUIRE_LISTENER);
			this.GetComponent<UIButton>().isEnabled = false;
			LoadingSpinner.Instance.DisableLoadingSpinner();
		}
	}
	
	void OnHealError(FENREREN.Core.FENRERENError error){
		LoadingSpinner.Instance.DisableLoadingSpinner();
		CollectionCore.Instance.entitlementsHandler.OnRemovedEntitlement -= OnHealthPackUsed;
		this.GetComponent<UIButton>().isEnabled = true;
	}
}
