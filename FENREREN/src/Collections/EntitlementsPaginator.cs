/*
 * Fetches one page of a profile's entitlements for a PageIterable consumer. The profile and the
 * custom-field choice are fixed at construction, and each page request is delegated to
 * CollectionManager.
 */
using System;
using System.Collections.Generic;
using FENREREN.Core;

namespace FENREREN.Collections {
	internal class EntitlementsPaginator : PageIterable<Entitlement>
	{
		internal string profileId;
		internal bool includeCustom;
		/// <summary>
		/// Both fields are read on every page request, so changing them between pages switches the
		/// profile or field set mid-iteration.
		/// </summary>
		public EntitlementsPaginator (string profileId, bool includeCustom)
		{
			this.profileId = profileId;
			this.includeCustom = includeCustom;
		}

		/// <summary>
		/// GetPaginatedData
		/// </summary>
		/// <param name="itemsPerPage">Items per page.</param>
		/// <param name="last">Last visible entry.</param>
		public void GetPaginatedData(int itemsPerPage, string last, Action<List<Entitlement>, string, FENRERENError> callback)
		{	
			CollectionManager.Instance.GetAllEntitlements(profileId, includeCustom, itemsPerPage, last, (List<Entitlement> entitlementData, string nextPage, FENRERENError error) => {			
				if(callback != null)
					callback(entitlementData, nextPage, error);
			});
			
		}
	}
}
