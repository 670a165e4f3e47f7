/*
 * Redeems Google Play purchases for the current profile and turns the resulting purchase status
 * into success or failure events. A redeem or retry callback only stores the purchase and sets a
 * flag; Update then checks the status on the next frame. Delivered purchases raise OnRedeemed.
 * Pending or queued ones subscribe to the store's retry event, so a later retry re-enters the same
 * path. Every other status raises OnRedeemedFailed. FindPurchase and FindAllPurchases are plain
 * lookups that raise their events only on success.
 */
using FENREREN.InAppPurchase;
using LORVINOR.Base;
using System;
using System.Collections.Generic;

using UnityEngine;

public class IAPActionHandler : MonoBehaviour
{
    public event Action<InAppPurchase> OnRedeemed;
    public event Action<InAppPurchase> OnRedeemedFailed;
    public event Action<InAppPurchase> OnFoundPurchase;
    public event Action<List<InAppPurchase>> OnFoundAllPurchases;

    /// <summary>
    /// Set by the redeem and retry callbacks and cleared by Update after one status check.
    /// </summary>
    private bool shouldCheckPurchaseStatus;
    /// <summary>
    /// Latest purchase waiting for the status check; it is overwritten if a second result arrives
    /// before Update runs.
    /// </summary>
    private InAppPurchase purchase;

    public void RedeemPurchase(string transactionId, string sku, string encodedReceipt)
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            GooglePlayReceipt googlePlayReceipt = new GooglePlayReceipt(transactionId, sku, encodedReceipt);

            // On error nothing is stored and no event fires, so callers waiting on OnRedeemed or
            // OnRedeemedFailed get no reply.
            UserCore.Instance.mUser.Profiles.Current.Store.Redeem(googlePlayReceipt, (InAppPurchase _purchase, FENREREN.Core.FENRERENError error) =>
            {
                if (error == null)
                {
                    Debug.LogError("Redeem done - 1");
                    // Purchase is successfully redeemed.
                    // Its delivery status is checked on the next frame.
                    purchase = _purchase;
                    shouldCheckPurchaseStatus = true;
                }
                else
                {
                    Debug.LogError("Redeem error -");
                    DLog.LogError(error);
                }
            });
        }
    }

    /// <summary>
    /// Handler for the store's retry event. A successful retry feeds its receipt back through the
    /// same flag, so the status is checked again in Update.
    /// </summary>
    private void HandleOnIAPRetry(System.Object sender, InAppPurchaseArgs IAPArgs)
    {
        if (IAPArgs.error == null)
        {
            purchase = IAPArgs.receipt;
            shouldCheckPurchaseStatus = true;
        }
        else
        {
            DLog.LogError(IAPArgs.error);
        }
    }

    void Update()
    {
        if (shouldCheckPurchaseStatus)
        {
            Debug.LogError("Redeem done - 2");
            CheckPurchaseStatus(purchase);
            // Cleared after the check so each stored result is examined once.
            shouldCheckPurchaseStatus = false;
        }
    }

    private void CheckPurchaseStatus(InAppPurchase purchase)
    {
        Debug.LogError("Redeem done - 3 " + purchase.Status);
        // Removing the handler first keeps at most one retry subscription from this handler, since
        // PENDING and QUEUED add it back.
        UserCore.Instance.mUser.Profiles.Current.Store.OnIAPInquiryRetry -= HandleOnIAPRetry;

        switch (purchase.Status)
        {
            case InAppPurchaseStatus.DELIVERED:
                if (OnRedeemed != null)
                {
                    OnRedeemed(purchase);
                }
                break;
            // Neither event fires yet; the outcome is reported only after a retry delivers a new
            // status.
            case InAppPurchaseStatus.PENDING:
                UserCore.Instance.mUser.Profiles.Current.Store.OnIAPInquiryRetry += HandleOnIAPRetry;
                break;
            case InAppPurchaseStatus.QUEUED:
                UserCore.Instance.mUser.Profiles.Current.Store.OnIAPInquiryRetry += HandleOnIAPRetry;
                break;
            case InAppPurchaseStatus.REJECTED:
                if (OnRedeemedFailed != null)
                {
                    OnRedeemedFailed(purchase);
                }
                break;
            case InAppPurchaseStatus.CANCELLED:
                if (OnRedeemedFailed != null)
                {
                    OnRedeemedFailed(purchase);
                }
                break;
            case InAppPurchaseStatus.ERROR:
                if (OnRedeemedFailed != null)
                {
                    OnRedeemedFailed(purchase);
                }
                break;
            // Any status not listed above counts as a failure.
            default:
                if (OnRedeemedFailed != null)
                {
                    OnRedeemedFailed(purchase);
                }
                break;
        }
    }

    public void FindPurchase(string purchaseId)
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            UserCore.Instance.mUser.Profiles.Current.Store.GetById(purchaseId, (InAppPurchase purchase, FENREREN.Core.FENRERENError error) =>
            {
                if (error == null)
                {
                    if (OnFoundPurchase != null)
                    {
                        OnFoundPurchase(purchase);
                    }
                }
                else
                {
                    DLog.LogError(error);
                }
            });
        }
    }

    public void FindAllPurchases()
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            UserCore.Instance.mUser.Profiles.Current.Store.GetAll((List<InAppPurchase> purchaseList, FENREREN.Core.FENRERENError error) =>
            {
                if (error == null)
                {
                    if (OnFoundAllPurchases != null)
                    {
                        OnFoundAllPurchases(purchaseList);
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
