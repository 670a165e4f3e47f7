/*
 * Runs the store actions: crediting five Coin or Gem, or debiting Coin at config prices to raise
 * the pet inventory limit by five or to buy a health pack. A health pack purchase debits first,
 * then adds an entitlement whose name comes from config. OnHealthPackAdded is subscribed just
 * before the add and unsubscribes once a matching entitlement arrives. The failure callback
 * unsubscribes and credits the cost back.
 */
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;
using FENREREN;
using FENREREN.Core;
using FENREREN.Collections;
using System.Collections.Generic;

public class StoreController : MonoBehaviour {

	void Start ()
	{
	
	}
	
	private void GiveStandard()
	{
		LORVINOR.Base.Singleton<CurrencyCore>.Instance.CreditCurrency("Coin", 5);
		LORVINOR.Base.Singleton<LORVINOR.Services.AlertService>.Instance.ShowAlertBox("OK", "Success", "+5 Standard", AlertSizeType.MID);
	}
	
	private void GivePremium()
	{
		LORVINOR.Base.Singleton<CurrencyCore>.Instance.CreditCurrency("Gem", 5);
		LORVINOR.Base.Singleton<LORVINOR.Services.AlertService>.Instance.ShowAlertBox("OK", "Success", "+5 Premium", AlertSizeType.MID);
	}
	
	private void GiveSpace()
	{
		int standardCost = int.Parse((string)Singleton<ConfigDataManager>.Instance.GetConfigValue("pet_limit_increase_5_standard_cost", null));
		// The limit rises only in the callback after a successful debit; on error the failure is
		// only logged.
		Singleton<UserCore>.Instance.mUser.Profiles.Current.CurrencyBank.Debit("Coin", standardCost, (receipt, error) =>
		{
			if(error == null)
			{
				Singleton<UserCustomData>.Instance.IncreasePetInventoryLimit(5, true);
				LORVINOR.Base.Singleton<LORVINOR.Services.AlertService>.Instance.ShowAlertBox("OK", "Success", "+5 Limit", AlertSizeType.MID);
			}
			else
			{
				DLog.LogError(error);
			}
		});
	}
	
	private void BuyHealthPack()
	{
		int healthPackStandardCost = int.Parse((string)Singleton<ConfigDataManager>.Instance.GetConfigValue("pet_heal_standard_cost", null));
		Singleton<UserCore>.Instance.mUser.Profiles.Current.CurrencyBank.Debit("Coin", healthPackStandardCost, (receipt, error) =>
		{
			if(error == null)
			{
				string healthPackName = (string)Singleton<ConfigDataManager>.Instance.GetConfigValue("health_pack_name", null);
				Dictionary<string, object> customData = new Dictionary<string, object>();

				// Subscribed before AddEntitlement so the added event cannot be missed; whichever
				// handler runs first removes it.
				Singleton<CollectionCore>.Instance.entitlementsHandler.OnAddedEntitlement += OnHealthPackAdded;
				Singleton<CollectionCore>.Instance.entitlementsHandler.AddEntitlement(healthPackName, customData, (errorCallback) => OnAddHealthPackFailure(errorCallback));
			}
			else
			{
				DLog.LogError(error);
			}
		});
	}
	
	void OnHealthPackAdded(Entitlement ent)
	{
		string healthPackName = (string)Singleton<ConfigDataManager>.Instance.GetConfigValue("health_pack_name", null);
		// Other entitlements added in the meantime leave the handler subscribed until the health
		// pack arrives.
		if (ent.AssetName == healthPackName)
		{
			Singleton<CollectionCore>.Instance.entitlementsHandler.OnAddedEntitlement -= OnHealthPackAdded;
		
			LORVINOR.Base.Singleton<CollectionCore>.Instance.RefreshEntitlements();
			LORVINOR.Base.Singleton<LORVINOR.Services.AlertService>.Instance.ShowAlertBox("OK", "Success", "+1 HealthPack", AlertSizeType.MID);
		}
	}
	
	void OnAddHealthPackFailure(FENRERENError error)
	{
		Singleton<CollectionCore>.Instance.entitlementsHandler.OnAddedEntitlement -= OnHealthPackAdded;
		
		// Reads the price from config again to refund the configured health pack cost.
		int healthPackStandardCost = int.Parse((string)Singleton<ConfigDataManager>.Instance.GetConfigValue("pet_heal_standard_cost", null));
		LORVINOR.Base.Singleton<CurrencyCore>.Instance.CreditCurrency("Coin", healthPackStandardCost);
		LORVINOR.Base.Singleton<LORVINOR.Services.AlertService>.Instance.ShowAlertBox("OK", "Failed", "Could not purchase healh pack", AlertSizeType.MID);
	}
}
