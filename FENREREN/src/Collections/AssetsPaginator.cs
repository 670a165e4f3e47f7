/*
 * Fetches one page of assets for a PageIterable consumer by delegating to the shared
 * CollectionManager, which caches each returned asset by name before this callback runs.
 */
using System;
using System.Collections.Generic;
using FENREREN.Core;

namespace FENREREN.Collections {
	internal class AssetsPaginator : PageIterable<Asset>
	{
		public AssetsPaginator ()
		{
			
		}
			
		/// <summary>
		/// GetPaginatedData
		/// </summary>
		/// <param name="itemsPerPage">Items per page.</param>
		/// <param name="last">Last visible entry.</param>
		public void GetPaginatedData(int itemsPerPage, string last, Action<List<Asset>, string, FENRERENError> callback)
		{	
			// The manager's page token and error reach the caller unchanged.
			CollectionManager.Instance.GetAllAssets(itemsPerPage, last, (List<Asset> assetData, string nextPage, FENRERENError error) => {			
				if(callback != null)
					callback(assetData, nextPage, error);
			});
			
		}
	}
}
