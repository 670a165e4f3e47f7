/*
 * Loads gacha data when the module starts and marks the module ready once it has that data.
 * StartModule asks the data handler for all Gacha records. When that list arrives it is not used;
 * instead a second request fetches all GachaInput records, which are stored in gachaInputList
 * before SetReady is called. Both requests report errors as empty lists, so the chain still
 * reaches SetReady when a fetch fails.
 */
using FENREREN.Gachas;
using LORVINOR.Base;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(GachaMachineHandler))]
[RequireComponent(typeof(GachaDataHandler))]
[RequireComponent(typeof(ModuleStatus))]

[Prefab("GachaCore")]
public class GachaCore : Singleton<GachaCore>, IModule
{
    private ModuleStatus moduleStatus;
    public GachaDataHandler gachaDataHandler;
    public GachaMachineHandler gachaMachineHandler;
    /// <summary>
    /// Null until the input list arrives, and empty if the input fetch failed.
    /// </summary>
    public List<GachaInput> gachaInputList;

    void Awake()
    {
        moduleStatus = GetComponent<ModuleStatus>();
        gachaDataHandler = GetComponent<GachaDataHandler>();
        gachaMachineHandler = GetComponent<GachaMachineHandler>();
    }

    void OnDestroy()
    {
        SetStop();
    }

    public void StartModule()
    {
        gachaDataHandler.OnGetAllGachaData += GetAllGachaInputData;
        gachaDataHandler.GetAllGachaData();
    }

    public void SetReady()
    {
        moduleStatus.SetStatusReady();
    }

    public void SetStop()
    {
        moduleStatus.SetStatusStop();
    }

    private void GetAllGachaInputData(List<Gacha> gachaDataList)
    {
        gachaDataHandler.OnGetAllGachaInputData += OnDoneGetAllData;
        gachaDataHandler.GetAllGachaInputData();
    }

    private void OnDoneGetAllData(List<GachaInput> _gachaInputList)
    {
        gachaInputList = _gachaInputList;
        gachaDataHandler.OnGetAllGachaInputData -= OnDoneGetAllData;
        SetReady();
    }
}
