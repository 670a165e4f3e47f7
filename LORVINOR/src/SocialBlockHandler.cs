/*
 * Reads and changes the current profile's block list and reports the resulting list through
 * OnBlockListChanged. Each call is skipped while the module is inactive, and on error it only logs
 * and raises no event. The update type tells listeners how the list arrived: GET for a plain
 * fetch, REFRESH after a block or unblock, which SocialCore uses to reload friends as well.
 */
using FENREREN.SocialGraph;
using LORVINOR.Base;
using System;
using System.Collections.Generic;

using UnityEngine;

public class SocialBlockHandler : MonoBehaviour
{
    /// <summary>
    /// Carries the full block list returned by the service, not just the changed id, so listeners
    /// can replace their copy.
    /// </summary>
    public event Action<List<String>, BlockListUpdateType> OnBlockListChanged;

    public void GetAllBlocks()
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            UserCore.Instance.mUser.Profiles.Current.Social.GetAllBlocks((List<string> blockList, FENREREN.Core.FENRERENError error) =>
            {
                if (error == null)
                {
                    if (OnBlockListChanged != null)
                    {
                        OnBlockListChanged(blockList, BlockListUpdateType.GET);
                    }
                }
                else
                {
                    DLog.LogError(error);
                }
            });
        }
    }

    public void BlockUser(string blockUserId)
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            // The service answers with the updated list, so no separate fetch is needed after
            // blocking.
            UserCore.Instance.mUser.Profiles.Current.Social.Block(blockUserId, (List<string> blockList, FENREREN.Core.FENRERENError error) =>
            {
                if (error == null)
                {
                    if (OnBlockListChanged != null)
                    {
                        OnBlockListChanged(blockList, BlockListUpdateType.REFRESH);
                    }
                }
                else
                {
                    DLog.LogError(error);
                }
            });
        }
    }

    public void Unblock(string unblockUserId)
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            UserCore.Instance.mUser.Profiles.Current.Social.Unblock(unblockUserId, (List<string> blockList, FENREREN.Core.FENRERENError error) =>
            {
                if (error == null)
                {
                    if (OnBlockListChanged != null)
                    {
                        OnBlockListChanged(blockList, BlockListUpdateType.REFRESH);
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
