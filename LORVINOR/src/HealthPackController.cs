/*
 * Shows how many health packs the player holds in countLabel. Start takes an initial count and
 * then subscribes to entitlement add, remove and full-reload events. Add and remove adjust the
 * count by one when the asset name matches the configured health pack. A full reload recounts from
 * the asset's possession count, and OnDestroy unsubscribes.
 */
using UnityEngine;
using FENREREN.Collections;
using LORVINOR.Services;
using LORVINOR.Base;

public class HealthPackController : MonoBehaviour 
{
	public UILabel countLabel;

	private string healthPackName;
	private int packCount;

	public int PackCount
	{
		get
		{
			return packCount;
		}
		set
		{
			// The clamp keeps the count at zero or above. Example: removing a pack at 0 gives -1,
			// which is stored as 0.
			packCount = Mathf.Clamp(value, 0, int.MaxValue);
			if(countLabel != null)
			{
				countLabel.text = packCount.ToString();
			}
		}
	}

	void Start()
	{
		// Runs before subscribing so healthPackName is set before the handlers compare names
		// against it.
		RefreshHealthPacks();
		Singleton<CollectionCore>.Instance.entitlementsHandler.OnAddedEntitlement += HandleOnEntitlementAdded;
		Singleton<CollectionCore>.Instance.entitlementsHandler.OnRemovedEntitlement += HandleOnEntitlementRemoved;
		Singleton<CollectionCore>.Instance.OnLoadAllEntitlements += RefreshHealthPacks;
	}

	private void RefreshHealthPacks()
	{
		// Only the backing field is reset here. The label updates when PackCount is assigned
		// below.
		packCount = 0;
		healthPackName = (string)Singleton<ConfigDataManager>.Instance.GetConfigValue("health_pack_name", null);

		AssetInfo tHealthPackInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(healthPackName);
		PackCount = (int)tHealthPackInfo.GetPossessionCount();
	}

	void HandleOnEntitlementAdded(Entitlement ent)
	{
		if(ent.AssetName == healthPackName)
		{
			PackCount++;
		}
	}

	void HandleOnEntitlementRemoved(Entitlement ent)
	{
		if(ent.AssetName == healthPackName)
		{
			PackCount--;
		}
	}

	private void OnDestroy()
	{
		if(Singleton<CollectionCore>.Instance != null)
		{
			Singleton<CollectionCore>.Instance.entitlementsHandler.OnAddedEntitlement -= HandleOnEntitlementAdded;
			Singleton<CollectionCore>.Instance.entitlementsHandler.OnRemovedEntitlement -= HandleOnEntitlementRemoved;
			Singleton<CollectionCore>.Instance.OnLoadAllEntitlements -= RefreshHealthPacks;
		}
		countLabel=null;
	}
}
