/*
 * Keeps a local copy of the current profile's entitlements in step with the SDK's profile
 * entitlements and reports each change through an event. LoadAllEntitlements refills the cache
 * from GetAll. AddEntitlement and RemoveEntitlement send the change and then edit that same
 * dictionary in place. SaveEntitlement only reports the saved entitlement. Every method does
 * nothing unless ModuleHelpers finds this object's module active, and every outcome is handled
 * inside an SDK callback. The dictionary instance is created once and never replaced.
 */
using System;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Collections;
using UnityEngine;

/// <summary>
/// The current profile's entitlements. The dictionary handed out by OnLoadAllEntitlements is kept
/// up to date on add and remove, since CollectionCore holds it by reference.
/// </summary>
public class EntitlementsHandler : MonoBehaviour
{
    // Entitlement Id : Entitlement
    private Dictionary<string, Entitlement> entitlements = new Dictionary<string, Entitlement>();

    /// <summary>
    /// Listeners receive the handler's own dictionary, not a copy, so later adds and removes show
    /// up in it. The event also fires after a failed load.
    /// </summary>
    public event Action<Dictionary<string, Entitlement>> OnLoadAllEntitlements;

    /// <summary>
    /// Raised with the new entitlement, or with null when an add without a failure callback failed.
    /// </summary>
    public event Action<Entitlement> OnAddedEntitlement;

    /// <summary>
    /// Raised with the entitlement that was asked to be removed.
    /// </summary>
    public event Action<Entitlement> OnRemovedEntitlement;

    /// <summary>
    /// Raised only after a successful save. It carries the entitlement that was passed in, not the
    /// one the callback returned.
    /// </summary>
    public event Action<Entitlement> OnUpdatedEntitlement;

    /// <summary>
    /// Resolved anew on every use, so each call works on whichever profile is current at that
    /// moment.
    /// </summary>
    private Entitlements ProfileEntitlements
    {
        get { return UserCore.Instance.mUser.Profiles.Current.Entitlements; }
    }

    public void LoadAllEntitlements()
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            ProfileEntitlements.GetAll(true, (Dictionary<string, Entitlement> loaded, FENRERENError error) =>
            {
                // On error the last known entitlements are kept, and the event still fires so the
                // callers' chains go on.
                if (error == null && loaded != null)
                {
                    // Cleared and refilled rather than reassigned, so holders of the reference see
                    // the new set. For example, loading {a, b} over {a, c} leaves exactly {a, b}.
                    entitlements.Clear();
                    foreach (var item in loaded)
                    {
                        entitlements[item.Key] = item.Value;
                    }
                }
                else
                {
                    DLog.LogError(error);
                }
                if (OnLoadAllEntitlements != null)
                {
                    OnLoadAllEntitlements(entitlements);
                }
            });
        }
    }

    public void AddEntitlement(string assetName, Dictionary<string, object> custom, Action<FENRERENError> onFailure = null)
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            ProfileEntitlements.Add(assetName, custom, (Entitlement entitlement, FENRERENError error) =>
            {
                if (error == null && entitlement != null)
                {
                    // Keyed by Id, so an add that returns an Id already held replaces that entry
                    // instead of duplicating it.
                    entitlements[entitlement.Id] = entitlement;
                }
                else
                {
                    DLog.LogError(error);
                    if (onFailure != null)
                    {
                        onFailure(error);
                        // When a failure callback is given, the event is skipped entirely. Without
                        // one, listeners get null and must check for it.
                        return;
                    }
                    entitlement = null;
                }
                if (OnAddedEntitlement != null)
                {
                    OnAddedEntitlement(entitlement);
                }
            });
        }
    }

    public void RemoveEntitlement(Entitlement entitlement, Action<FENRERENError> onFailure)
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            // entitlement must be non-null, since its Id is read before any request is made.
            ProfileEntitlements.Remove(entitlement.Id, (Entitlement removed, FENRERENError error) =>
            {
                if (error == null)
                {
                    // Dictionary.Remove on an absent Id does nothing, so removing an entitlement
                    // that was never loaded still succeeds locally.
                    entitlements.Remove(entitlement.Id);
                    // The entitlement is also dropped from the asset catalogue entry found by its
                    // asset name, when that entry exists.
                    AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName(entitlement.AssetName);
                    if (assetInfo != null)
                    {
                        assetInfo.RemoveEntitlement(entitlement);
                    }
                    if (OnRemovedEntitlement != null)
                    {
                        OnRemovedEntitlement(entitlement);
                    }
                }
                else
                {
                    DLog.LogError(error);
                    if (onFailure != null)
                    {
                        onFailure(error);
                    }
                }
            });
        }
    }

    public void SaveEntitlement(Entitlement entitlement)
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            entitlement.Save((Entitlement saved, FENRERENError error) =>
            {
                if (error == null)
                {
                    if (OnUpdatedEntitlement != null)
                    {
                        OnUpdatedEntitlement(entitlement);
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
