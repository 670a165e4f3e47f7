using System.Collections.Generic;
using FENREREN.Collections;
using LORVINOR.Base;
using UnityEngine;

//Custom data structure accross the game logic
//To store the all info of an asset
public class AssetInfo
{
    //Info from server data base
    public Asset asset;

    public string assetCategory;

    //Status in this user, convinient for UI panel display
    public Dictionary<string, Entitlement> entitlementDict;

    public AssetInfo(Asset _asset)
    {
        asset = _asset;

        entitlementDict = new Dictionary<string, Entitlement>();

        // The custom "category" field wins over AssetType; an asset without one is grouped by its
        // type.
        if (asset.ContainsCustom("category"))
        {
            assetCategory = (string)asset.GetCustom("category", string.Empty);
        }
        else
        {
            assetCategory = asset.AssetType;
        }
    }

    public void AddEntitlement(Entitlement entitlement)
    {
        // Entitlements are keyed by Id, so adding the same one twice is a no-op and the count
        // stays correct.
        if (!entitlementDict.ContainsKey(entitlement.Id))
        {
            entitlementDict[entitlement.Id] = entitlement;
        }
    }

    public void RemoveEntitlement(Entitlement entitlement)
    {
        if (entitlementDict.ContainsKey(entitlement.Id))
        {
            entitlementDict.Remove(entitlement.Id);
        }
        else
        {
            DLog.LogError("AssetInfo -> RemoveEntitlement Error: Cannot remove inexisted entitlement.");
        }
    }

    //spicial data field
    public long GetPossessionCount()
    {
        // The owned count is the number of distinct entitlement Ids held for this asset.
        return (long)entitlementDict.Count;
    }
}
