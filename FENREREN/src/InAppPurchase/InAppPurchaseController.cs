/*
 * Builds the REST requests for store configuration and per-profile purchases, and turns their
 * responses into model objects. Each method composes a V1 URL from the path constants and hands a
 * response delegate to the shared RestClient. It then returns the resulting IEnumerator without
 * running it, so the caller must start it as a coroutine before any request happens. Each delegate
 * converts the response resources into Store or InAppPurchase objects. It passes them, with the
 * response's error, to the optional callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Core.Network;

namespace FENREREN.InAppPurchase
{
	internal class InAppPurchaseController
  	{
    	private const string STORE = "config/stores";  
    	private const string PROFILE = "profiles";  
		private const string PURCHASE = "purchases";  

		public InAppPurchaseController()
    	{
    	}

    	internal IEnumerator GetAllStores(Action<Dictionary<string, Store>, FENRERENError> callback)
    	{
      		string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, STORE);
			return FENRERENMain.RestClient.getMethod (url, ContentType.APPLICATION_JSON, null, null, delegate(ResponseData responseData) {
        		Dictionary<string, Store> stores = null;
        		if (!responseData.IsResourcesEmpty ()) {
          			stores = new Dictionary<string, Store> ();
          			for (int i = 0; i < responseData.resources.Count; i++) {
            			Store store = new Store (responseData.resources [i]);
            			// Stores are keyed by Name, so two resources with the same name make
            			// Dictionary.Add throw.
            			stores.Add (store.Name, store);
          			}
        		}

				if (callback != null) {
          			// An error-free response with no resources yields an empty dictionary, so the
          			// callback receives null stores only together with an error.
          			if (stores == null && responseData.Error == null) {
            			stores = new Dictionary<string, Store> ();
          			}
          			callback (stores, responseData.Error);
        		}
			});
		}

		internal IEnumerator AddPurchase (string profileId, AppStoreReceipt receipt, Action<InAppPurchase, FENRERENError> callback)
    	{
      		// The receipt's dictionary gets the device IP address from the settings before
      		// posting; if it already holds an "ipAddress" key, Add throws.
      		Dictionary<string, object> package = receipt.ToDictionary ();
      		package.Add ("ipAddress", FENRERENMain.Settings.DeviceProfile.IpAddress);

      		// Segments are passed in path order: profiles, the profile id, then purchases.
      		string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, PROFILE, profileId, PURCHASE);
			return FENRERENMain.RestClient.postMethod (url, ContentType.APPLICATION_JSON, null, package, delegate(ResponseData responseData) {
        		InAppPurchase purchase = null;
				// Only the first resource is used, and an empty response leaves purchase null even
				// when there is no error.
				if (!responseData.IsResourcesEmpty ()) {
          			purchase = new InAppPurchase (responseData.resources [0]);
				}
				if (callback != null) {
					callback (purchase, responseData.Error);
				}
      		});
		}

    	internal IEnumerator GetPurchase (string profileId, string purchaseId, Action<InAppPurchase, FENRERENError> callback)
    	{
			// Same path as AddPurchase with the purchase id appended, read with GET instead of
			// POST.
			string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, PROFILE, profileId, PURCHASE, purchaseId);
			return FENRERENMain.RestClient.getMethod (url, ContentType.APPLICATION_JSON, null, null, delegate(ResponseData responseData) {
        		InAppPurchase purchase = null; 
        		if (!responseData.IsResourcesEmpty ()) {
          			purchase = new InAppPurchase (responseData.resources [0]);
				}
				if (callback != null) {
					callback (purchase, responseData.Error);
				}
			});
		}

		internal IEnumerator GetAllPurchases (string profileId, Action<List<InAppPurchase>, FENRERENError> callback)
    	{
      		string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, PROFILE, profileId, PURCHASE);
			return FENRERENMain.RestClient.getMethod (url, ContentType.APPLICATION_JSON, null, null, delegate(ResponseData responseData) {
				List<InAppPurchase> purchase = null;
        		if (!responseData.IsResourcesEmpty ()) {
          			purchase = new List<InAppPurchase> ();
          			for (int i = 0; i < responseData.resources.Count; i++) {
            			purchase.Add (new InAppPurchase (responseData.resources[i]));
          			}
        		}

				if (callback != null) {
          			// As in GetAllStores, an error-free empty response becomes an empty list
          			// rather than null.
          			if (purchase == null && responseData.Error == null) {
            			purchase = new List<InAppPurchase> ();
          			}
          			callback (purchase, responseData.Error);
        		}
			});      
		}
	}
}
