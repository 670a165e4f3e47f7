/*
 * Store model filled from a resource dictionary, with static access to the stores cached by
 * InAppPurchaseManager. Initialize reads the name and the enabled flag, then turns each catalog
 * key into a Sku built from that key's nested dictionary. GetAll asks for the last update time of
 * "stores" and returns a copy of the cache when that time is not newer than the manager's recorded
 * time. Otherwise it refetches through the manager, records the new time only if the fetch
 * succeeds, and still returns the cache.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FENREREN.InAppPurchase
{
	[Serializable()]
	public class Store : Core.FENRERENModel
	{
		internal Store(Dictionary<string, object> dictionary) : base(dictionary)
		{
		}

		internal Store(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public string Name { get; set; }

		public bool Enabled { get; set; }

		public Dictionary<string, Sku> Catalog { get; private set; }

		internal override void Initialize(Dictionary<string, object> resource)
		{
			base.Initialize(resource);

			Name = (string)resource["name"];
			Enabled = Convert.ToBoolean(resource["enabled"]);

			var catalog = resource["catalog"] as Dictionary<string, object>;
			this.Catalog = new Dictionary<string, Sku>();

			foreach(var k in catalog.Keys)
			{
				this.Catalog.Add(k, new Sku(k, catalog[k] as Dictionary<string, object>));
			}
		}


		public static void GetLastUpdatedTime(Action<DateTime?, Core.FENRERENError> callback)
		{
			Core.Configuration.Version.GetLastUpdatedTime("stores", callback);
		}

		/// <summary>
		/// Get all available store objects the app can access
		/// </summary>
		public static void GetAll(Action<Dictionary<string, Store>, Core.FENRERENError> callback)
		{
			GetLastUpdatedTime((date, error) =>
				{
					var lastUpdatedTime = InAppPurchaseManager.Instance.LastUpdatedTime;
					// A server time of 10:05 against a cached 10:00 compares greater than zero and
					// triggers a refetch, while equal times keep the cache. An error, a missing
					// time or an empty StoreMap also forces a fetch.
					var cacheIsInvalid = error != null ||
						lastUpdatedTime.HasValue == false ||
						InAppPurchaseManager.Instance.StoreMap.Count == 0 ||
						date.HasValue == false ||
						DateTime.Compare(date.Value, lastUpdatedTime.Value) > 0;

					if (cacheIsInvalid == false)
					{
						if (callback != null)
							callback(Store.GetAllCached(), error);
					}
					else
					{
						InAppPurchaseManager.Instance.GetAllStores((stores, getAllError) =>
						{
							// only update the last updated time when the stores were fetched
							if (getAllError == null)
								InAppPurchaseManager.Instance.UpdateLastUpdatedTime(date);

							// The cache is read whether or not the fetch succeeded; a failed fetch
							// passes its error along.
							var result = Store.GetAllCached();
							if (callback != null)
								callback(result, getAllError);
						});
					}
				});
		}


		/// <summary>
		/// Get all available store objects the app can access that have already been cached.
		/// </summary>
		internal static Dictionary<string, Store> GetAllCached()
		{
			// Copies the map so that callers can add or remove entries without altering the
			// manager's map, though the Store objects themselves are shared.
			var clone = new Dictionary<string, Store>(InAppPurchaseManager.Instance.StoreMap);
			return clone;
		}

		protected void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		public override string ToString()
		{
			return string.Format("[Store: \n\t\t\tName={0}, \n\t\t\tEnabled={1}, \n\t\t\tCatalog={2}]",
				Name, Enabled.ToString(), PrintCatalog());
		}

		private string PrintCatalog()
		{
			var printString = string.Empty;
			foreach (var item in Catalog.Values)
			{
				printString += "\n\t\t\t\t{" + item.ToString() + "\n\t\t\t\t}";
			}
			return printString;
		}
	}
}
