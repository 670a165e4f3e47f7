/*
 * Plays a gacha for the current user's profile and reports the ids returned by the service through
 * OnPlayed. The call is skipped while the module is inactive, and errors are only logged, so
 * OnPlayed fires only on success.
 */
using FENREREN.Gachas;
using LORVINOR.Base;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GachaMachineHandler : MonoBehaviour
{
    public event Action<List<string>> OnPlayed;

    public void Play(Gacha gacha, GachaInput gachaInput)
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            UserCore.Instance.mUser.Profiles.Current.Gacha.Play(gacha.Id, gachaInput.Id, (List<String> provisionedIds, FENREREN.Core.FENRERENError error) =>
            {
                if (error == null)
                {
                    if (OnPlayed != null)
                    {
                        OnPlayed(provisionedIds);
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
