/*
 * Wraps an Android billing agent behind one service object. On Awake it creates a child object
 * carrying Store_Android, initializes billing with the configured public key, and subscribes its
 * private handlers to the agent's events. Callers request a product list or a purchase and pass
 * callbacks. These callbacks are stored in multicast events, invoked once when the matching agent
 * event arrives, and then cleared. The SKU details from the last successful query are kept in
 * productList.
 */
using UnityEngine;
using System.Collections.Generic;
using LORVINOR.Base;

namespace LORVINOR.Services
{
	public class StoreService : Singleton<StoreService> 
	{
		/// <summary>
		/// Created in InitStoreAgent and parented under this service's object, so it moves and is
		/// destroyed along with it in the hierarchy.
		/// </summary>
		private GameObject storeAgentObject;
		public Store_Android storeAgent;

		/// <summary>
		/// Replaced wholesale on each successful inventory query; it is null until the first one
		/// and can be null if the agent forwards no SKU list.
		/// </summary>
		public List<GoogleSkuInfo> productList;

		// ------------------------------------------------------------------------
		public event System.Action OnGetProductListSuccessed = null;
		public event System.Action<string> OnGetProductListFail = null;

		/// <summary>
		/// Holds the purchase callers' callbacks between PurchaseProduct and the agent's success or
		/// failure event.
		/// </summary>
		public event System.Action<string, string, string> PurchaseProductCallback = null;

		// ------------------------------------------------------------------------
		void Awake() 
		{
			// Runs from Awake, so the agent exists before any caller in a later Start or frame can
			// query or purchase.
			InitStoreAgent();
		}
		
		private void InitStoreAgent() 
		{
			storeAgentObject = new GameObject("StoreAgent");
			storeAgentObject.transform.parent = this.gameObject.transform;
			storeAgent = storeAgentObject.AddComponent<Store_Android>();

			// Init runs only with a non-empty key; with an empty key the agent is still created
			// and its events still wired, but billing is not initialized here.
			string base64PublicKey = StoreConfig.Instance.AndroidIABAppKey;
			if (!string.IsNullOrEmpty(base64PublicKey))
			{
				Debug.LogError("StoreService -> initializing IAP");
				storeAgent.Init(base64PublicKey);
			}
			else
			{
				Debug.LogError("StoreService -> Error: missing android IAB App key.");
			}

			storeAgent.OnBillingSupportedEvent += OnBillingSupportedEvent;
			storeAgent.OnBillingNotSupportedEvent += OnBillingNotSupportedEvent;
			storeAgent.OnQueryInventorySucceededEvent += OnQueryInventorySucceededEvent;
			storeAgent.OnQueryInventoryFailedEvent += OnQueryInventoryFailedEvent;
			storeAgent.OnPurchaseCompleteAwaitingVerificationEvent += OnPurchaseCompleteAwaitingVerificationEvent;
			storeAgent.OnPurchaseSucceededEvent += OnPurchaseSucceededEvent;
			storeAgent.OnPurchaseFailedEvent += OnPurchaseFailedEvent;
			storeAgent.OnConsumePurchaseSucceededEvent += OnConsumePurchaseSucceededEvent;
			storeAgent.OnConsumePurchaseFailedEvent += OnConsumePurchaseFailedEvent;
		}

		/// <summary>
		/// Callbacks are added after the query starts and they accumulate, so two calls made before
		/// any result both run on the next outcome. A success clears only the success handlers, so
		/// failure handlers from that request stay attached until a later failure.
		/// </summary>
		public void GetProductsFromStore(string[] skuList, System.Action _onGetProductListSuccessed, System.Action<string> _onGetProductListFail)
		{
			Debug.Log("StoreService -> GetProductsFromStore: " + skuList.Length);

			storeAgent.QueryInventory(skuList);

			OnGetProductListSuccessed += _onGetProductListSuccessed;
			OnGetProductListFail += _onGetProductListFail;
		}

		/// <summary>
		/// The callback gets order id, product id and the original JSON on success, or three nulls
		/// on failure, and is removed after it runs once.
		/// </summary>
		public void PurchaseProduct(string sku, System.Action<string, string, string> _purchaseProductCallback)
		{
			storeAgent.PurchaseProduct(sku);

			PurchaseProductCallback += _purchaseProductCallback;
		}

		#region Store Event Handlers
		private void OnQueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			productList = skus;

			// Invokes every accumulated caller once, then drops them so the next query starts with
			// no leftover success handlers.
			if(OnGetProductListSuccessed != null)
			{
				OnGetProductListSuccessed();
				OnGetProductListSuccessed = null;
			}
		}

		private void OnQueryInventoryFailedEvent(string error)
		{
			if(OnGetProductListFail != null)
			{
				OnGetProductListFail(error);
				OnGetProductListFail = null;
			}
		}

		private void OnBillingSupportedEvent()
		{
			DLog.Log("StoreService -> BillingSupportedEvent");
		}
	
		private void OnBillingNotSupportedEvent(string error)
		{
			DLog.Log("StoreService -> BillingNotSupportedEvent: " + error);
		}
		
		
		private void OnPurchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
		{
			DLog.Log("StoreService -> PurchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);
		}
	
	
		/// <summary>
		/// Purchase events without a pending callback are ignored beyond what the agent logs.
		/// </summary>
		private void OnPurchaseSucceededEvent(GooglePurchase purchase)
		{
			if(PurchaseProductCallback != null)
			{
				PurchaseProductCallback(purchase.orderId, purchase.productId, purchase.originalJson);
				PurchaseProductCallback = null;
			}
		}
	
	
		private void OnPurchaseFailedEvent(string error)
		{
			DLog.Log("StoreService -> PurchaseFailedEvent: " + error);
			if(PurchaseProductCallback != null)
			{
				PurchaseProductCallback(null, null, null);
				PurchaseProductCallback = null;
			}
		}
	
	
		private void OnConsumePurchaseSucceededEvent(GooglePurchase purchase)
		{
			DLog.Log("StoreService -> ConsumePurchaseSucceededEvent: " + purchase);
		}
	
	
		private void OnConsumePurchaseFailedEvent(string error)
		{
			DLog.Log("StoreService -> ConsumePurchaseFailedEvent: " + error);
		}
		#endregion

	}
}
