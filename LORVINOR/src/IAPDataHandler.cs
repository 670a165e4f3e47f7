/*
 * Fetches all store definitions and publishes them through OnGetAllStores, which IAPCore uses to
 * become ready. Nothing happens while the module is inactive. On error the error is logged and an
 * empty dictionary is raised instead, so a subscriber still gets an answer once the request
 * completes.
 */
using FENREREN.InAppPurchase;
using LORVINOR.Base;
using System;
using System.Collections.Generic;
using UnityEngine;

public class IAPDataHandler : MonoBehaviour
{
    public event Action<Dictionary<string, Store>> OnGetAllStores;

    public void GetAllStores()
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            Store.GetAll((Dictionary<string, Store> storesDict, FENREREN.Core.FENRERENError error) =>
            {
                if (error == null)
                {
                    if (OnGetAllStores != null)
                    {
                        OnGetAllStores(storesDict);
                    }
                }
                else
                {
                    DLog.LogError(error);

                    Dictionary<string, Store> storesDictError = new Dictionary<string, Store>();
                    if (OnGetAllStores != null)
                    {
                        OnGetAllStores(storesDictError);
                    }
                }
            });
        }
    }

}
