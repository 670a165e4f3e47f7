using System;
using System.Collections.Generic;
using UnityEngine;
using LORVINOR.Base;

/// <summary>
/// Starts every core module and fires OnAllCoreModuleLoaded once all of them
/// report READY.
/// </summary>
public class CoreManager : Singleton<CoreManager>
{
    public event Action OnAllCoreModuleLoaded;

    private List<MonoBehaviour> modules = new List<MonoBehaviour>();
    private bool checkUpdate;

    public void LoadAllCoreModules()
    {
        modules = new List<MonoBehaviour> { UserCore.Instance, CollectionCore.Instance, GachaCore.Instance, IAPCore.Instance, SocialCore.Instance, ChatCore.Instance, CurrencyCore.Instance };
        foreach (MonoBehaviour module in modules)
        {
            ((IModule)module).StartModule();
        }
        checkUpdate = true;
    }

    void Update()
    {
        // Polled every frame until all modules are ready, then the event fires once.
        if (checkUpdate && modules.TrueForAll(module => module.GetComponent<ModuleStatus>().status == ModuleStatusType.READY))
        {
            checkUpdate = false;
            DLog.Log("OnAllCoreModuleLoaded", DLogColor.GREEN);
            if (OnAllCoreModuleLoaded != null)
            {
                OnAllCoreModuleLoaded();
            }
        }
    }
}
