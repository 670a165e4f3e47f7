/*
 * Loads the store catalog when the module starts and exposes it as IAPStoresDict. StartModule
 * subscribes to the data handler and requests all stores. When the dictionary arrives it replaces
 * the cached one and the module is marked ready. The data handler passes an empty dictionary on
 * error, so readiness is still reached.
 */
using FENREREN.InAppPurchase;
using LORVINOR.Base;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(IAPActionHandler))]
[RequireComponent(typeof(IAPDataHandler))]
[RequireComponent(typeof(ModuleStatus))]

[Prefab("IAPCore")]
public class IAPCore : Singleton<IAPCore>, IModule
{
    private ModuleStatus moduleStatus;
    private IAPDataHandler iapDataHandler;

    public IAPActionHandler iapActionHandler;
    public Dictionary<string, Store> IAPStoresDict;

    void Awake()
    {
        moduleStatus = GetComponent<ModuleStatus>();
        iapDataHandler = GetComponent<IAPDataHandler>();
        iapActionHandler = GetComponent<IAPActionHandler>();

        // Starts empty so readers never see null before the catalog arrives.
        IAPStoresDict = new Dictionary<string, Store>();
    }

    void OnDestroy()
    {
        SetStop();
    }

    public void StartModule()
    {
        iapDataHandler.OnGetAllStores += ProcessAllIAPStores;
        iapDataHandler.GetAllStores();
    }

    public void SetReady()
    {
        moduleStatus.SetStatusReady();
    }

    public void SetStop()
    {
        moduleStatus.SetStatusStop();
    }

    private void ProcessAllIAPStores(Dictionary<string, Store> storesDict)
    {
        IAPStoresDict = storesDict;

        SetReady();
    }
}
