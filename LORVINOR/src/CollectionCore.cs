using System;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Collections;
using LORVINOR.Base;
using UnityEngine;

[Prefab("CollectionCore")]
[RequireComponent(typeof(CollectionAssetsHandler))]
[RequireComponent(typeof(EntitlementsHandler))]
[RequireComponent(typeof(ModuleStatus))]
[RequireComponent(typeof(ConversionsHandler))]
public sealed class CollectionCore : Singleton<CollectionCore>, IModule
{
    private ModuleStatus moduleStatus;
    private CollectionAssetsHandler collectionAssetsHandler;
    public EntitlementsHandler entitlementsHandler;
    public ConversionsHandler conversionsHandler;

    //All assets of this game
    //AssetName : AssetInfo
    private Dictionary<string, AssetInfo> assetInfoDict = new Dictionary<string, AssetInfo>();

    //Entitlement social Id: Entitlement
    //The entitlement of this user
	private Dictionary<string, Entitlement> entitlementsDictionary = new Dictionary<string, Entitlement>();

    //Signal

	/// <summary>
	/// Handler that is called when [load all entitlements].
	/// </summary>
	public event Action OnLoadAllEntitlements;

	/// <summary>
	/// Handler that is called when [update entitlement].
	/// Notice, updated entitlement couldn't be correctly recognized, so maybe you need to update entire entitlements
	/// </summary>
	public event Action OnUpdatedEntitlement;

	#region Monobehavior
    void Awake()
    {
        moduleStatus = GetComponent<ModuleStatus>();
        collectionAssetsHandler = GetComponent<CollectionAssetsHandler>();
        entitlementsHandler = GetComponent<EntitlementsHandler>();
        conversionsHandler = GetComponent<ConversionsHandler>();

		// Entitlements added elsewhere are linked to their asset as soon as they arrive.
		entitlementsHandler.OnAddedEntitlement += OnAddedEntitlement;
    }
	#endregion

	#region Module Implementation
	public void StartModule()
    {
        // Startup chain: assets, then conversion formulas, then SetReady. Entitlements are not
        // part of it and load only through RefreshEntitlements.
        GetAllAssetsFromServer();
    }

    public void SetReady()
    {
        moduleStatus.SetStatusReady();
    }

    public void SetStop()
    {
        moduleStatus.SetStatusStop();
    }
    #endregion

    #region Function

	public void GetAllAssetsFromServer()
    {
        // Removing before adding keeps exactly one subscription however often this is called.
        collectionAssetsHandler.OnGetAllAssets -= SetAssetsInDict;
        collectionAssetsHandler.OnGetAllAssets += SetAssetsInDict;

        collectionAssetsHandler.GetAllAssets();
    }

    void SetAssetsInDict(List<Asset> assets)
    {
        // The dictionary is rebuilt from scratch, so any entitlements linked to the old AssetInfo
        // objects are lost until the next refresh.
        CleanAssetInfoDict();

        foreach (Asset asset in assets)
        {
            AssetInfo assetInfo = new AssetInfo(asset);

            //Store in the asset info list
            assetInfoDict[asset.Name] = assetInfo;
        } //foreach

        // Formulas are loaded only after assets are in place, and their callback marks the module
        // ready even if that load failed.
        GetAllConversionFormulasFromServer();
    }

    public void CleanAssetInfoDict()
    {
        assetInfoDict.Clear();
    }

    void GetAllConversionFormulasFromServer()
    {
        conversionsHandler.OnGetAllFormulas -= SetReady;
        conversionsHandler.OnGetAllFormulas += SetReady;

        conversionsHandler.GetAllConversionFormulas();
    }

	/// <summary>
	/// Loads all entitlement data from server.
	/// FYI: you cannot expect entitlements order.
	/// </summary>
	public void RefreshEntitlements()
    {
        // Old links are cleared first so entitlements removed on the server disappear locally.
        foreach (var item in assetInfoDict)
        {
            AssetInfo assetInfo = item.Value;

            assetInfo.entitlementDict.Clear();
        }

        entitlementsHandler.OnLoadAllEntitlements -= SetEntitlementsInInfo;
        entitlementsHandler.OnLoadAllEntitlements += SetEntitlementsInInfo;

        entitlementsHandler.LoadAllEntitlements();
	}

	/// <summary>
	/// Updates the entitlement.
	/// </summary>
	/// <param name="entitlement">Entitlement.</param>
	public void UpdateEntitlement(Entitlement entitlement)
    {
        // Same remove-then-add pattern, so repeated saves do not stack handlers.
        entitlementsHandler.OnUpdatedEntitlement -= HandleOnUpdatedEntitlement;
        entitlementsHandler.OnUpdatedEntitlement += HandleOnUpdatedEntitlement;

        entitlementsHandler.SaveEntitlement(entitlement);
    }
		
	void HandleOnUpdatedEntitlement(Entitlement entitlement)
    {
        if (assetInfoDict.ContainsKey(entitlement.AssetName))
        {
            AssetInfo assetInfo = assetInfoDict[entitlement.AssetName];

            assetInfo.AddEntitlement(entitlement);

            // AssetInfo is a class, so this reassignment stores the same reference again.
            assetInfoDict[entitlement.AssetName] = assetInfo;
        }

		// Raised even when the asset is unknown; listeners should re-read state rather than trust
		// a single item.
		if (OnUpdatedEntitlement != null)
		{
			OnUpdatedEntitlement();
		}
    }

    //Main function!

    void SetEntitlementsInInfo(Dictionary<string, Entitlement> entitlements)
    {
        // The handler's dictionary is kept by reference, not copied.
        entitlementsDictionary = entitlements;

        //Go throurgh all entitlement list, and set them into AssetInfo
        foreach (var item in entitlements)
        {
            Entitlement dEntitlement = item.Value;

            //According to the entitlement info, set the correct AssetInfo
            //This entitlement means this user has this asset
            if (assetInfoDict.ContainsKey(dEntitlement.AssetName))
            {
                AssetInfo assetInfo = assetInfoDict[dEntitlement.AssetName];

                assetInfo.AddEntitlement(dEntitlement);

                assetInfoDict[dEntitlement.AssetName] = assetInfo;
            }
            else
            {
                // An entitlement for an asset missing from the catalog is logged and skipped, but
                // it stays in entitlementsDictionary.
                DLog.LogError("CollectionCore -> SetEntitlementsInInfo Error: Cannot find corresponded Asset Info for thie entitlement, Id: " + dEntitlement.Id);
            }
        } //foreach

		if (OnLoadAllEntitlements != null)
		{
			OnLoadAllEntitlements();
		}
    }


    /// <summary>
    /// get the dictionary of AssetName-AssetInfo
    /// </summary>
    public Dictionary<string, AssetInfo> GetAssetInfoDict()
    {
        // Returns the live dictionary; changes by callers affect this module.
        return assetInfoDict;
    }

    /// <summary>
    /// Usually call this after AssetInfo is ready
    /// Get a list of AssetInfo of a specific assetType (Class?)
    /// </summary>
    /// <returns>The asset info list by type.</returns>
    /// <param name="assetType">Asset type.</param>
    public List<AssetInfo> GetAssetInfosByType(string assetType)
    {
        List<AssetInfo> assetInfoList = new List<AssetInfo>();

        //Go throurgh all asset info list
        foreach (var mPair in assetInfoDict)
        {
            AssetInfo mAssetInfo = mPair.Value;

            // Matches on AssetType, not on the custom category stored in AssetInfo.
            if ( string.Equals(assetType, mAssetInfo.asset.AssetType) )
            {
                assetInfoList.Add(mAssetInfo);
            }
        } //foreach

        return assetInfoList;
    }

    //Attention the name could be duplicated!
    public AssetInfo GetAssetInfoByName(string assetName)
    {
        AssetInfo assetInfo = null;

        if (assetInfoDict.ContainsKey(assetName))
        {
            assetInfo = assetInfoDict[assetName];
        }

        return assetInfo;
    }

    /// <summary>
    /// Returns null for an unknown id or before entitlements have been loaded.
    /// </summary>
    public Entitlement GetEntitlementById(string id)
    {
        if (entitlementsDictionary.ContainsKey(id))
        {
            return entitlementsDictionary[id];
        }

        return null;
    }

    public Dictionary<string, Entitlement> GetAllEntitlements()
    {
        return entitlementsDictionary;
    }

    public AssetInfo GetAssetInfoByEntitlementId(string id)
    {
        // Linear scan across all assets; returns null when no asset holds the id.
        foreach (var item in assetInfoDict)
        {
            AssetInfo assetInfo = item.Value;

            if ( assetInfo.entitlementDict.ContainsKey(id) )
            {
                return assetInfo;
            }
        }

        return null;
    }
    #endregion

    void OnAddedEntitlement(Entitlement addedEnt)
    {
        // EntitlementsHandler reports a failed add with null.
        if (addedEnt == null) return;
        if (assetInfoDict.ContainsKey(addedEnt.AssetName))
        {
            AssetInfo assetInfo = assetInfoDict[addedEnt.AssetName];

            assetInfo.AddEntitlement(addedEnt);

            assetInfoDict[addedEnt.AssetName] = assetInfo;
        }
        else
        {
            DLog.LogError("CollectionCore -> SetEntitlementsInInfo Error: Cannot find corresponded Asset Info for thie entitlement, Id: " + addedEnt.Id);
        }
    }

    public ConversionFormula GetFormulaByName(string formulaName)
    {
        ConversionFormula conversionFormula = null;

        // Linear scan by Name; the dictionary is keyed by Id. The first match wins and null means
        // no match.
        foreach (var item in conversionsHandler.conversionsDict)
        {
            ConversionFormula formula = item.Value;

            if (string.Equals(formulaName, formula.Name))
            {
                conversionFormula = formula;
                break;
            }
        }

        return conversionFormula;
    }
}
