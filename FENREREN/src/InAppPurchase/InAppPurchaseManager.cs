/*
 * A lazily created singleton that wraps the controller. It starts each controller request
 * enumerator on FENRERENMain's coroutine runner and passes the callbacks through. It also caches
 * the store map from the last successful fetch, along with a timestamp that callers set
 * explicitly.
 */
using System;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Core.Utils;

namespace FENREREN.InAppPurchase
{
	internal class InAppPurchaseManager
	{
		private static InAppPurchaseManager sInstance;

		private InAppPurchaseController mController;

		private InAppPurchaseManager ()
		{
			Logger.I ("InAppPurchase is on");

			this.mController = new InAppPurchaseController ();
			// Starts as an empty map, so StoreMap is usable before any fetch completes.
			this.StoreMap = new Dictionary<string, Store> ();
		}

		public static InAppPurchaseManager Instance 
		{
			get {
				if (sInstance == null) {
					sInstance = new InAppPurchaseManager ();
				}
				return sInstance;
			}
		}

		#region properties

		internal Dictionary<string, Store> StoreMap { get; set; }

		/// <summary>
		/// Null until UpdateLastUpdatedTime is called; nothing here sets it on a fetch.
		/// </summary>
		internal DateTime? LastUpdatedTime { get; private set; }

		#endregion

		internal void UpdateLastUpdatedTime (DateTime? time)
		{
			LastUpdatedTime = time;
		}

		internal void GetAllStores (Action<Dictionary<string, Store>, FENRERENError> callback)
    	{
			FENRERENMain.StartCoroutine (mController.GetAllStores (delegate(Dictionary<string, Store> stores, FENRERENError error) {
        		if (error == null) {
          			// The cache is replaced only on success; after an error it keeps its previous
          			// contents.
          			StoreMap = stores;
        		}
        		if (callback != null) {
          			callback (stores, error);
        		}
      		}));
    	}

    	internal void AddPurchase(string profileId, AppStoreReceipt receipt, Action<InAppPurchase, FENRERENError> callback)
    	{
      		// These calls only start the controller coroutines; results arrive later through the
      		// untouched callback.
      		FENRERENMain.StartCoroutine(mController.AddPurchase(profileId, receipt, callback));
    	}

    	internal void GetPurchase(string profileId, string purchaseId, Action<InAppPurchase, FENRERENError> callback)
    	{
      		FENRERENMain.StartCoroutine(mController.GetPurchase(profileId, purchaseId, callback));
    	}

    	internal void GetAllPurchases(string profileId, Action<List<InAppPurchase>, FENRERENError> callback)
    	{
      		FENRERENMain.StartCoroutine(mController.GetAllPurchases(profileId, callback));
    	}

	}
}
