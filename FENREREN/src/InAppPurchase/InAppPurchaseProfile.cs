/*
 * Tracks one profile's in-app purchases and keeps polling the server for purchases that are not
 * finished. Redeem sends a receipt through AddPurchase. A Created or Confirmed result stores the
 * receipt under its purchase id and arms a one-second timer; when it fires, the timer moves to the
 * main thread, rereads the purchase, and either rearms or drops it. Every Fulfilled result posts
 * entitlement and currency changes to the group monitor, and each retry check raises
 * OnIAPInquiryRetry. The receipt map is the state shared by the timers, the retries and
 * FinishPendingPurchases.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Timers;
using FENREREN.Core;
using FENREREN.Lib.Loom;
using FENREREN.Core.GroupMonitorService;

namespace FENREREN.InAppPurchase
{
    [Serializable()]
    public class InAppPurchaseProfile : FENRERENSerializableData
    {
        const string ENTITLEMENT_CHANGES = "ENTITLEMENT_CHANGES";
        const string IAP_REDEEM_CURRENCIES = "IAP_REDEEM_CURRENCIES";
		
        private string ProfileId = string.Empty;
        /// <summary>
        /// Pending receipts keyed by purchase id. An entry lives from the first Created or
        /// Confirmed result until a retry sees Rejected, Fulfilled or Failed.
        /// </summary>
        private Dictionary<string, AppStoreReceipt> ReceiptDict { get; set; }
        /// <summary>
        /// When false, StartRedeemRetry does nothing, and pending receipts wait for an explicit
        /// FinishPendingPurchases call.
        /// </summary>
        public bool AutoFinishPendingPurchases { get; set; }

        internal EventHandler<InAppPurchaseArgs> IAPInquiryRetryInvoker;

        internal InAppPurchaseProfile(string profileId)
        {
            ProfileId = profileId;

            ReceiptDict = new Dictionary<string, AppStoreReceipt>();
            AutoFinishPendingPurchases = true;
        }

        /// <summary>
        /// Runs StartRedeemRetry right after base deserialization, so pending receipts present at
        /// that point are polled again.
        /// </summary>
        internal InAppPurchaseProfile(SerializationInfo info, StreamingContext context) : base(info, context)
        {
			//Start to process incompleted redeem
            StartRedeemRetry();
        }

        public event EventHandler<InAppPurchaseArgs> OnIAPInquiryRetry
        {
            add { this.IAPInquiryRetryInvoker += value; }
            remove { this.IAPInquiryRetryInvoker -= value; }
        }

        public void GetById(string purchaseId, Action<InAppPurchase, FENRERENError> callback)
        {
            if (purchaseId == null) throw new ArgumentNullException("purchaseId");

            InAppPurchaseManager.Instance.GetPurchase(ProfileId, purchaseId, callback);
        }

        public void GetAll(Action<List<InAppPurchase>, FENRERENError> callback)
        {
            InAppPurchaseManager.Instance.GetAllPurchases(ProfileId, callback);
        }

        public void Redeem(AppStoreReceipt receipt, Action<InAppPurchase, FENRERENError> callback)
        {
            if (receipt == null) throw new ArgumentNullException("receipt");
            
            RedeemHelper(receipt, callback);
        }

        void RedeemHelper(AppStoreReceipt receipt, Action<InAppPurchase, FENRERENError> callback)
        {
            InAppPurchaseManager.Instance.AddPurchase(ProfileId, receipt, delegate(InAppPurchase purchase, FENRERENError error)
            {
                if (error == null)
                {
                    // Only Created and Confirmed start polling here; Unknown does not, although it
                    // keeps polling during retries.
                    switch (purchase.Status)
                    {
                        case InAppPurchaseStatus.Created:
                        case InAppPurchaseStatus.Confirmed:
                            RedeemRetry(receipt, purchase.PurchaseId);
                            break;
                        case InAppPurchaseStatus.Rejected:
                            break;
                        case InAppPurchaseStatus.Failed:
                            break;
                        case InAppPurchaseStatus.Fulfilled:
                            break;
                        case InAppPurchaseStatus.Unknown:
                            break;
                        default:
                            break;
                    }
                }
                // The caller's callback runs whether or not AddPurchase reported an error.
                RedeemResponseHelper(purchase, error, callback);
            });
        }

        void RedeemResponseHelper(InAppPurchase purchase, FENRERENError error, Action<InAppPurchase, FENRERENError> callback)
        {
            OnUpdateResources(purchase, error);
            
            if (callback != null)
            {
                callback(purchase, error);  
            }
        }

        void RedeemRetry(AppStoreReceipt receipt, string purchaseId)
        {
            // Overwrites any stored receipt for the id, so repeated retries keep one entry.
            ReceiptDict[purchaseId] = receipt;

            // Each call creates a new 1000 ms timer; the handler disables it after its first tick,
            // and the next attempt makes a fresh one.
            SetTimer(purchaseId, 1000);
        }

        void RedeemRetryCompleted(string purchaseId)
        {
            ReceiptDict.Remove(purchaseId);
        }

        void RedeemRetryHelper(string purchaseId, AppStoreReceipt receipt)
        {
            // System.Timers events arrive on a thread-pool thread, so the request is queued onto
            // the main thread through Loom.
            Loom.QueueOnMainThread(delegate()
                {
                    InAppPurchaseManager.Instance.GetPurchase(ProfileId, purchaseId, delegate(InAppPurchase purchase, FENRERENError error)
                    {
                        // On error, or for an unlisted status, the receipt stays in the map but no
                        // new timer is armed, so polling stops until FinishPendingPurchases runs.
                        if (error == null)
                        {
                            switch (purchase.Status)
                            {
                                case InAppPurchaseStatus.Created:
                                case InAppPurchaseStatus.Confirmed:
                                case InAppPurchaseStatus.Unknown:
                                    RedeemRetry(receipt, purchase.PurchaseId);
                                    break;
                                case InAppPurchaseStatus.Rejected:
                                    RedeemRetryCompleted(purchase.PurchaseId);
                                    break;
                                case InAppPurchaseStatus.Fulfilled:
                                    RedeemRetryCompleted(purchase.PurchaseId);
                                    break;
                                case InAppPurchaseStatus.Failed:
                                    RedeemRetryCompleted(purchase.PurchaseId);
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Listeners see every check, including errors and intermediate statuses.
                        OnUpdateResources(purchase, error);
					
                        IAPInquiryRetryEvent(purchase, error);
                    });
            });
        }

        internal void SetTimer (string purchaseId, int time)
        {
            FENRERENTaggedTimer aTimer = new FENRERENTaggedTimer(time);
            aTimer.Elapsed += OnTimedEvent;
            aTimer.Tag = purchaseId;
            aTimer.Enabled = true;
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // The tag carries the purchase id, which lets one handler serve all timers.
            var taggedTimer = (FENRERENTaggedTimer) source;

            string purchaseId = taggedTimer.Tag;
            // The receipt must still be in the map when the timer fires; the indexer throws
            // otherwise.
            AppStoreReceipt receipt = ReceiptDict[purchaseId];

            RedeemRetryHelper(purchaseId, receipt);

            // Disabling the timer after the retry is queued stops it from repeating.
            taggedTimer.Enabled = false;
        }

        void OnUpdateResources(InAppPurchase purchase, FENRERENError error)
        {
            // Only Fulfilled purchases with a sku notify listeners. Each non-null provisioned
            // collection becomes its own message, entitlements first, then currencies.
            if (error == null && purchase.Status == InAppPurchaseStatus.Fulfilled && purchase.Sku != null)
            {
                if (purchase.Provisioned.Entitlements != null)
                {
                    // The sender is the runtime type name, so a subclass reports its own name.
                    var msg = new GMSMessage(ENTITLEMENT_CHANGES, GetType().Name);
                    msg.Info = new Dictionary<string, object>();
                    msg.Info.Add("entitlements", purchase.Provisioned.Entitlements);
                    GroupMonitorServiceHandler.Instance.Post(msg);
                }

                if (purchase.Provisioned.Currencies != null)
                {
                    var msg = new GMSMessage(IAP_REDEEM_CURRENCIES, GetType().Name);
                    msg.Info = new Dictionary<string, object>();
                    msg.Info.Add("currencies", purchase.Provisioned.Currencies);
                    GroupMonitorServiceHandler.Instance.Post(msg);
                }
            }
        }

        void IAPInquiryRetryEvent(InAppPurchase purchase, FENRERENError error)
        {
            InAppPurchaseArgs e = new InAppPurchaseArgs();
            e.receipt = purchase;
            e.error = error;

            if (IAPInquiryRetryInvoker != null)
            {
                IAPInquiryRetryInvoker(this, e);
            }
        }

        internal void StartRedeemRetry()
        {
            if (AutoFinishPendingPurchases)
            {
                FinishPendingPurchases();
            }
        }

        public void FinishPendingPurchases()
        {
            // Keys are copied first because RedeemRetry writes to the dictionary, which would
            // break a live enumeration.
            foreach(string key in new List<string>(ReceiptDict.Keys))
            {
                // Each pending purchase gets its own new timer, so calling this while timers are
                // already armed schedules extra checks for the same ids.
                RedeemRetry(ReceiptDict[key], key);
            }
        }

        protected void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
