/*
 * Wraps the FENREREN gacha queries and republishes each result through a C# event. Each method
 * does nothing unless ModuleHelpers.IsThisModuleActive reports the owning object as active.
 * Otherwise it starts an asynchronous call whose callback raises the matching event, but only when
 * someone has subscribed. The two GetAll methods turn an error into an empty list so waiting
 * subscribers are still called, while the GetById methods only log the error and raise nothing.
 */
using FENREREN.Gachas;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GachaDataHandler : MonoBehaviour
{
    public event Action<List<Gacha>> OnGetAllGachaData;
    public event Action<Gacha> OnGetGachaById;
    public event Action<List<GachaInput>> OnGetAllGachaInputData;
    public event Action<GachaInput> OnGetGachaInputById;

    /// <summary>
    /// Raises OnGetAllGachaInputData once per completed request when subscribed, with the fetched
    /// list or, on error, an empty one.
    /// </summary>
    public void GetAllGachaInputData()
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            GachaInput.GetAll((List<GachaInput> gachaInputDataList, FENREREN.Core.FENRERENError error) =>
            {
                if (error == null)
                {
                    if (OnGetAllGachaInputData != null)
                    {
                        OnGetAllGachaInputData(gachaInputDataList);
                    }
                }
                else
                {
                    DLog.LogError(error);

                    // A fresh empty list rather than null, so handlers such as
                    // GachaCore.OnDoneGetAllData can store it and continue without null checks.
                    List<GachaInput> gachaInputDataListError = new List<GachaInput>();
                    if (OnGetAllGachaInputData != null)
                    {
                        OnGetAllGachaInputData(gachaInputDataListError);
                    }
                }
            });
        }
    }

    public void GetGachaInputById(string gachaInputId)
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            // On error no event is raised, so a caller waiting on OnGetGachaInputById gets no
            // reply for that id.
            GachaInput.GetById(gachaInputId, (GachaInput gachaInputData, FENREREN.Core.FENRERENError error) =>
            {
                if (error == null)
                {
                    if (OnGetGachaInputById != null)
                    {
                        OnGetGachaInputById(gachaInputData);
                    }
                }
                else
                {
                    DLog.LogError(error);
                }
            }
            );
        }
    }

    public void GetAllGachaData()
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            Gacha.GetAll((List<Gacha> gachaDataList, FENREREN.Core.FENRERENError error) =>
            {
                if (error == null)
                {
                    if (OnGetAllGachaData != null)
                    {
                        OnGetAllGachaData(gachaDataList);
                    }
                }
                else
                {
                    DLog.LogError(error);

                    // Same empty-list fallback as for inputs; GachaCore relies on this event
                    // firing to move on to the input fetch.
                    List<Gacha> gachaDataListError = new List<Gacha>();
                    if (OnGetAllGachaData != null)
                    {
                        OnGetAllGachaData(gachaDataListError);
                    }

                }
            });
        }
    }

    public void GetGachaById(string gachaId)
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            Gacha.GetById(gachaId, (Gacha gachaData, FENREREN.Core.FENRERENError error) =>
            {
                if (error == null)
                {
                    if (OnGetGachaById != null)
                    {
                        OnGetGachaById(gachaData);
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
