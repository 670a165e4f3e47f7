/*
 * Adapts the static GoogleIABManager billing callbacks into instance events and forwards commands
 * to the static GoogleIAB calls. Start subscribes one private handler per manager event. Each
 * handler logs the payload and raises the matching public event only if it has subscribers.
 * Manager events raised before Start reach nothing here, and those raised with no listener are
 * only logged. The public methods log and pass their arguments straight to GoogleIAB, and this
 * component keeps no state of its own.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LORVINOR.Services
{
	public class Store_Android : MonoBehaviour 
	{
		#region Subscription
		/// <summary>
		/// These mirror the manager events one-to-one, except the purchase failure event, which
		/// carries only the error text.
		/// </summary>
		public event System.Action OnBillingSupportedEvent = null;
		public event System.Action<string> OnBillingNotSupportedEvent;
		public event System.Action<List<GooglePurchase>, List<GoogleSkuInfo>> OnQueryInventorySucceededEvent;
		public event System.Action<string> OnQueryInventoryFailedEvent;
		public event System.Action<string, string> OnPurchaseCompleteAwaitingVerificationEvent;
		public event System.Action<GooglePurchase> OnPurchaseSucceededEvent;
		public event System.Action<string> OnPurchaseFailedEvent;
		public event System.Action<GooglePurchase> OnConsumePurchaseSucceededEvent;
		public event System.Action<string> OnConsumePurchaseFailedEvent;
		#endregion

		/// <summary>
		/// Subscribing happens in Start, which Unity runs after the code that adds this component
		/// has finished; until then manager events are not relayed.
		/// </summary>
		void Start()
		{
			EnableEventListeners();
		}

		/// <summary>
		/// Each of the nine manager events gets its own relay handler below, in the same order as
		/// the public events.
		/// </summary>
		void EnableEventListeners()
		{
			GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent += BillingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += PurchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent += PurchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent += ConsumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent += ConsumePurchaseFailedEvent;
		}

		#region Event handlers
		void BillingSupportedEvent() 
		{
			Debug.Log("Store_Android -> BillingSupportedEvent");
			if (OnBillingSupportedEvent != null) {
				OnBillingSupportedEvent();
			}
		}
		
		void BillingNotSupportedEvent(string error) 
		{
			Debug.Log("Store_Android -> BillingNotSupportedEvent: " + error);
			if (OnBillingNotSupportedEvent != null) {
				OnBillingNotSupportedEvent(error);
			}
		}
		
		void QueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) 
		{
			// Only skus is null-guarded for the count: a null list logs as zero SKUs and is still
			// forwarded unchanged as null.
			int totalSkus = 0;
			if(skus != null)
			{
				totalSkus = skus.Count;
			}
			Debug.Log(string.Format("Store_Android -> QueryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, totalSkus));
			if (OnQueryInventorySucceededEvent != null)
			{
				OnQueryInventorySucceededEvent(purchases, skus);
			}
		}
		
		void QueryInventoryFailedEvent(string error) 
		{
			Debug.Log("Store_Android -> QueryInventoryFailedEvent: " + error);
			if (OnQueryInventoryFailedEvent != null) {
				OnQueryInventoryFailedEvent(error);
			}
		}
		
		void PurchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature) 
		{
			Debug.Log("Store_Android -> PurchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);
			if (OnPurchaseCompleteAwaitingVerificationEvent != null) {
				OnPurchaseCompleteAwaitingVerificationEvent(purchaseData, signature);
			}
		}
		
		void PurchaseSucceededEvent(GooglePurchase purchase) 
		{
			Debug.Log("Store_Android -> PurchaseSucceededEvent: " + purchase);
			if (OnPurchaseSucceededEvent != null) {
				OnPurchaseSucceededEvent(purchase);
			}
		}
		
		/// <summary>
		/// The numeric response code is logged but dropped from the forwarded event, so subscribers
		/// see only the error string.
		/// </summary>
		void PurchaseFailedEvent(string error, int response) 
		{
			Debug.Log("Store_Android -> PurchaseFailedEvent: " + error + (" : ") + response);
			if (OnPurchaseFailedEvent != null) {
				OnPurchaseFailedEvent(error);
			}
		}
		
		void ConsumePurchaseSucceededEvent(GooglePurchase purchase) 
		{
			Debug.Log("Store_Android -> ConsumePurchaseSucceededEvent: " + purchase);
			if (OnConsumePurchaseSucceededEvent != null) {
				OnConsumePurchaseSucceededEvent(purchase);
			}
		}
		
		void ConsumePurchaseFailedEvent(string error) 
		{
			Debug.Log("Store_Android -> ConsumePurchaseFailedEvent: " + error);
			if (OnConsumePurchaseFailedEvent != null) {
				OnConsumePurchaseFailedEvent(error);
			}
		}
		#endregion

		/// <summary>
		/// Forwards the flag straight to GoogleIAB after logging it; nothing here stores it.
		/// </summary>
		public void EnableLogging(bool shouldEnable) 
		{
			Debug.Log("Store_Android -> EnableLogging: " + shouldEnable);
			GoogleIAB.enableLogging(shouldEnable);
		}
		
		/// <summary>
		/// Same pass-through pattern: the flag is logged and handed to GoogleIAB, and no copy is
		/// kept on this component.
		/// </summary>
		public void SetAutoVerifySignatures(bool shouldVerify) 
		{
			Debug.Log("Store_Android -> SetAutoVerifySignatures: " + shouldVerify);
			GoogleIAB.setAutoVerifySignatures(shouldVerify);
		}
		
		
		//! Unbinds from billing service (could be useful in OnDestroy)
		public void UnbindService() 
		{
			Debug.Log("Store_Android -> UnbindService");
			GoogleIAB.unbindService();
		}
		
		//! Initializes the billing system. Call this after creating the GoogleIABManager and attaching your listener.
		public void Init(string base64PublicKey) 
		{
			Debug.Log("Store_Android -> Initializes the billing system with key: " + base64PublicKey);
			GoogleIAB.init(base64PublicKey);
		}
		
		/// <summary>
		/// Returns whatever GoogleIAB reports on each call; the answer is not cached here.
		/// </summary>
		public bool AreSubscriptionsSupported() 
		{
			Debug.Log("Store_Android -> AreSubscriptionsSupported");
			return GoogleIAB.areSubscriptionsSupported();
		}
		
		/// <summary>
		/// Returns nothing; inventory outcomes reach callers only through the query success and
		/// failure relays above.
		/// </summary>
		public void QueryInventory(string[] skus) 
		{
			Debug.Log("Store_Android -> QueryInventory");
			GoogleIAB.queryInventory(skus);
		}
		
		//! Fire a purchase event. Listen for the purchaseSucceededEvent and purchaseFailedEvent events
		public void PurchaseProduct(string sku) 
		{
			Debug.Log("Store_Android -> PurchaseProduct: " + sku);
			GoogleIAB.purchaseProduct(sku);
		}
		
		/// <summary>
		/// Overload that also hands a developer payload string to GoogleIAB; StoreService calls
		/// only the single-argument form.
		/// </summary>
		public void PurchaseProduct(string sku, string developerPayload) 
		{
			Debug.Log("Store_Android -> PurchaseProduct: " + sku + ", dev payload: " + developerPayload);
			GoogleIAB.purchaseProduct(sku, developerPayload);
		}
		
		/// <summary>
		/// Consume outcomes arrive only through the consume success and failure relays, which
		/// StoreService just logs.
		/// </summary>
		public void ConsumeProduct(string sku) 
		{
			Debug.Log("Store_Android -> ConsumeProduct: " + sku);
			GoogleIAB.consumeProduct(sku);
		}
		
		/// <summary>
		/// Batch form of ConsumeProduct; results come back through the same consume relays.
		/// </summary>
		public void ConsumeProducts(string[] skus) 
		{
			Debug.Log("Store_Android -> ConsumeProducts");
			GoogleIAB.consumeProducts(skus);
		}

	}
}
