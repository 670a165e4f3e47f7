using System;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Collections;
using UnityEngine;

public class CollectionAssetsHandler : MonoBehaviour
{
    public CollectionAssetsHandler()
    {

    }

    /// <summary>
    /// Event called when get all assets.
    /// </summary>
    public event Action<List<Asset>> OnGetAllAssets;

    /// <summary>
    /// Event called when get asset by name.
    /// </summary>
    public event Action<Asset> OnGetAssetByName;

    /// <summary>
    /// Event called when get asset by type.
    /// </summary>
    public event Action<List<Asset>> OnGetAssetsByType;

    /// <summary>
    /// Gets all assets.
    /// Callback:
    /// private void GetAllAssetsCallback(List<Asset> assets, string error)
    /// </summary>
    public void GetAllAssets()
    {
        // Requests are made only while this module is active; otherwise no event fires at all.
        if (ModuleHelpers.IsThisModuleActive(this.gameObject) == true)
        {
            Asset.GetAll((List<Asset> assets, FENRERENError error) =>
            {
                if (error == null)
                {
                    // A null result is passed on as an empty list, so subscribers never get null.
                    List<Asset> allAssets = new List<Asset>();

                    if (assets != null)
                    {
                        allAssets = assets;
                    }

                    if (OnGetAllAssets != null)
                    {
                        OnGetAllAssets(allAssets);
                    }
                }
                else
                {
                    DLog.LogError(error);
                    
                    // On error subscribers still get an empty list, so the startup chain continues
                    // and the module can still become ready.
                    List<Asset> allAssets = new List<Asset>();

                    if (OnGetAllAssets != null)
                    {
                        OnGetAllAssets(allAssets);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Gets the asset by it's name, because name is the unique in game store.
    /// Callback:
    /// private void GetAssetByNameCallback(Asset asset, string error)
    /// </summary>
    /// <param name="assetName">Asset name.</param>
    public void GetAssetByName(string assetName)
    {
        if (ModuleHelpers.IsThisModuleActive(this.gameObject) == true)
        {
            Asset.GetByName(assetName, (Asset asset, FENRERENError error) =>
            {
                if (error == null)
                {
                    if (OnGetAssetByName != null)
                    {
                        OnGetAssetByName(asset);
                    }

                }
                else
                {
                    // On error or inactive module no event fires, so callers waiting on this get
                    // nothing.
                    DLog.LogError(error);
                }
            });
        }
    }

    /// <summary>
    /// Gets the assets by type.
    /// The result will contain inactive.
    /// Callback:
    /// private void GetAssetsByTypeCallback(List<Asset> assets, string error)
    /// </summary>
    /// <param name="assetType">Asset's type.</param>
    public void GetAssetsByType(string assetType)
    {
        if (ModuleHelpers.IsThisModuleActive(this.gameObject) == true)
        {
            Asset.GetByType(assetType, (List<Asset> assets, FENRERENError error) =>
            {
                if (error == null)
                {
                    // A null result becomes an empty list; unlike GetAllAssets, an error raises no
                    // event.
                    List<Asset> allAssoets = new List<Asset>();

                    if (assets != null)
                    {
                        allAssoets = assets;
                    }

                    if (OnGetAssetsByType != null)
                    {
                        OnGetAssetsByType(allAssoets);
                    }
                }
                else
                {
                    DLog.LogError(error);
                }
            });
        }
    }


}
