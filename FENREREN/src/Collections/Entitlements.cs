using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FENREREN.Core;
using FENREREN.Core.GroupMonitorService;

namespace FENREREN.Collections
{
	/// <summary>
	/// Local mirror of one profile's entitlements, keyed by entitlement Id. It is filled by
	/// fetches, grants and conversions and by ENTITLEMENT_CHANGES notices, and pruned by revokes
	/// and consumed items.
	/// </summary>
	[Serializable]
	public class Entitlements : FENRERENSerializableData
	{
		private string mProfileId;

		internal Entitlements(string profileId)
		{
			this.mProfileId = profileId;
			this.Cache = new Dictionary<string, Entitlement>();
			// Every instance subscribes to change notices on construction, so the cache can be
			// updated by the server even when no request is in flight.
			GroupMonitorServiceHandler.Instance.Subscribe("ENTITLEMENT_CHANGES", new MonitorServiceCallback(EntitlementUpdate));
		}

		/// <summary>
		/// This constructor restores state from serialized data. It sets neither mProfileId nor
		/// Cache here, so they hold whatever the base class restores.
		/// </summary>
		internal Entitlements(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			GroupMonitorServiceHandler.Instance.Subscribe("ENTITLEMENT_CHANGES", new MonitorServiceCallback(EntitlementUpdate));
		}

		internal Dictionary<string, Entitlement> Cache { get; private set; }

		/// <summary>
		/// Each notice entry is upserted by Id, so ADDED and UPDATED both overwrite. A REMOVED
		/// notice also upserts rather than deleting the cached entry. A notice without an
		/// "entitlements" list throws on Count.
		/// </summary>
		private void EntitlementUpdate(GMSMessage value)
		{
			// We don't really care about the type ("ADDED, REMOVED, UPDATED") because we just update our local cache
			var entitlements = value.Info["entitlements"] as List<Dictionary<string, object>>;
			for (int i = 0; i < entitlements.Count; i++)
			{
				Entitlement entitlement = Entitlement.Create(this.mProfileId, entitlements[i]);
				this.Cache[entitlement.Id] = entitlement;
			}
		}

		/// <summary>
		///  This method sends a request to the server to return all the project's Entitlements for given User profile
		/// </summary>
		/// <param name="callback">Method to be run when request return, a dictionary containing entitlement Ids mapped to all user's Entitlements.</param>
		public void GetAll(Action<Dictionary<string, Entitlement>, FENRERENError> callback)
		{
			GetAll (true, callback);
		}

		/// <summary>
		///  This method sends a request to the server to return all the project's Entitlements for given User profile. 
		/// </summary>
		/// <param name="includeCustom">A boolean whether or not to include custom information. </param>
		/// <param name="callback">Method to be run when request return, a dictionary containing Entitlements mapped to entitlement Ids, may be empty.</param>
		public void GetAll(bool includeCustom, Action<Dictionary<string, Entitlement>, FENRERENError> callback)
		{
			// Pages of 1000 are pulled until the iterator reports an error, and all pages are
			// merged into one dictionary.
			PageIterator<Entitlement> iterator = GetPageIterator(includeCustom, 1000);
			Dictionary<string, Entitlement> entitlements = new Dictionary<string, Entitlement>();
			IteratorHelper(includeCustom, iterator, entitlements, callback);
		}

		/// <summary>
		/// This recurses once per page and keeps going only on success. Any error ends the walk.
		/// Add throws if the same Id arrives on two pages.
		/// </summary>
		private void IteratorHelper(bool includeCustom, PageIterator<Entitlement> iterator, Dictionary<string, Entitlement> entitlements, Action<Dictionary<string, Entitlement>, FENRERENError> callback)
		{
			iterator.MoveNext(delegate(List<Entitlement> entitlementData, FENRERENError error)
			{
				if (error == null)
				{
					foreach (Entitlement data in entitlementData)
					{
						entitlements.Add(data.Id, data);
					}
					IteratorHelper(includeCustom, iterator, entitlements, callback);
				}
				else
				{
					// MAX_NUMBER_OF_ITEMS_REACHED is how the iterator signals the end of the data,
					// so it is reported to the caller as success.
					if (error.Messages != null && error.Messages.Count > 0 && error.Messages[0].Equals(FENRERENError.MAX_NUMBER_OF_ITEMS_REACHED))
					{
						error = null;
					}
					// The whole cache is replaced even when the walk stopped on a real error. In
					// that case the cache holds only the pages read so far, and entries added
					// locally since the walk began are dropped.
					this.Cache = entitlements;

					if (callback != null)
					{
						callback(entitlements, error);
					}
				}
			});
		}

		/// <summary>
		/// Each user may have multiple entitlements. As a result, a paginator has been implemented to iterate through the projects Entitlements with no risk of missing records.
		/// Iterate along the dataset asynchronously starting with the most recently created data.
		/// </summary>
		/// <param name="itemsPerPage">Items per page. Count of Entitlements to retrieve per iteration</param>
		/// <returns>Paginated list</returns>
		public PageIterator<Entitlement> GetPageIterator(int itemsPerPage)
		{
			return new PageIterator<Entitlement>(itemsPerPage, new EntitlementsPaginator(this.mProfileId, true));
		}

		/// <summary>
		/// Each user may have multiple entitlements. As a result, a paginator has been implemented to iterate through the projects Entitlements with no risk of missing records.
		/// Iterate along the dataset asynchronously starting with the most recently created data.
		/// </summary>
		/// <param name="itemsPerPage">Items per page. Count of Entitlements to retrieve per iteration</param>
		/// <param name="includeCustom">A boolean whether or not to include custom information.</param>
		/// <returns>Paginated list</returns>
		public PageIterator<Entitlement> GetPageIterator(bool includeCustom, int itemsPerPage)
		{
			return new PageIterator<Entitlement>(itemsPerPage, new EntitlementsPaginator(this.mProfileId, includeCustom));
		}

		/// <summary>
		/// Retrieve an Entitlement entry.
		/// </summary>
		/// <param name="entitlementId">Entitlement identifier.</param>
		/// <param name="callback"> 
		/// entitlement - user Entitlement that entitlementId represents
		/// error - gets most recent error
		/// </param>
		public void GetById(string entitlementId, Action<Entitlement, FENRERENError> callback)
		{
			GetById (entitlementId, true, callback);
		}

		/// <summary>
		/// Retrieve an Entitlement entry.
		/// </summary>
		/// <param name="entitlementId">Entitlement identifier.</param>
		/// <param name="includeCustom">A boolean whether or not to include custom information.</param>
		/// <param name="callback"> 
		/// entitlement - user Entitlement that entitlementId represents
		/// error - gets most recent error
		/// </param>
		public void GetById(string entitlementId, bool includeCustom, Action<Entitlement, FENRERENError> callback)
		{
			CollectionManager.Instance.GetEntitlement(this.mProfileId, entitlementId, includeCustom, delegate(Entitlement entitlement, FENRERENError error)
			{
				if (entitlement != null) {
					this.Cache[entitlement.Id] = entitlement;
				}
				if (callback != null)
				{
					callback(entitlement, error);
				}
			});
		}

		/// <summary>
		/// Retrieve all Entitlements that were already retrieved.
		/// </summary>
		/// <returns>
		/// result - Dictionary containing all locally saved Entitlements/error message if operation failed.
		/// </returns>
		public Dictionary<string, Entitlement> GetAllCached()
		{
			// This returns a shallow copy, so callers can change the dictionary without touching
			// the cache. The Entitlement objects themselves are shared.
			Dictionary<string, Entitlement> copy = new Dictionary<string, Entitlement> (this.Cache);
			return copy;
		}

		/// <summary>
		/// Retrieve an Entitlement that was previously retrieved.
		/// </summary>
		/// <param name="entitlementId">Entitlement identifier.</param>
		/// <returns>
		/// result - locally saved Entitlement/null if an Entitlement with entitlementId is not found.
		/// </returns>
		public Entitlement GetCached(string entitlementId)
		{
			if (this.Cache.ContainsKey (entitlementId)) {
				return this.Cache [entitlementId];
			}
			return null;
		}

		/// <summary>
		/// Add a new entitlement to this user.
		/// This method should be used only in the rare case where your game grants users a free item (a level-up reward, first time login bonus, etc.). 
		/// Developer can grant users a one time or create a recurring schedule to periodically scan users entitlements and top up if needed.
		/// </summary>
		/// <param name="assetName">Asset name against which an entitlement should be created.</param>
		/// <param name="custom">Customer designed JSON object data to include with the entitlement.</param>
		/// <param name="callback">
		/// user - Entitlement created.
		/// error - gets most recent error.
		/// </param>
		public void Add(string assetName, Dictionary<string, object> custom, Action<Entitlement, FENRERENError> callback)
		{
			// An empty name is rejected with ArgumentNullException as well, not only null.
			if (string.IsNullOrEmpty(assetName)) 
			{
				throw new ArgumentNullException ("assetName");
			}

			CollectionManager.Instance.AddEntitlement (this.mProfileId, assetName, custom, delegate(Entitlement entitlement, FENRERENError error) {
				if (entitlement != null) {
					this.Cache[entitlement.Id] = entitlement;
				}
				if (callback != null) {
					callback(entitlement, error);
				}
			});
		}


		/// <summary>
		/// Revoke an entitlement from a user. 
		/// </summary>
		/// <param name="entitlementId">Entitlement identifier to remove.</param>
		/// <param name="callback">
		/// user - Entitlement that got removed
		/// error - gets most recent error.
		/// </param>
		public void Remove(string entitlementId, Action<Entitlement, FENRERENError> callback) 
		{
			// An empty Id is not rejected here; it fails at lookup instead.
			if (entitlementId == null)
			{
				throw new ArgumentNullException ("entitlementId");
			}

			// A cached entry skips the fetch. Otherwise the entitlement is fetched first, because
			// RemoveEntitlement needs the object, not just the Id.
			Entitlement entitlement = this.GetCached (entitlementId);
			if (entitlement != null)
			{
				CollectionManager.Instance.RemoveEntitlement (entitlement, delegate(Entitlement removed, FENRERENError error) {
					if (removed != null) {
						this.Cache.Remove (entitlement.Id);
					}
					if (callback != null) {
						callback (removed, error);
					}
				});
			}
			else
			{
				this.GetById (entitlementId, delegate(Entitlement obtained, FENRERENError obtainingError) {
					// If the fetch fails, the callback gets the fetch error.
					if (obtained != null) {
						CollectionManager.Instance.RemoveEntitlement (obtained, delegate(Entitlement removed, FENRERENError error) {
							if (removed != null) {
								this.Cache.Remove (obtained.Id);
							}
							if (callback != null) {
								callback (removed, error);
							}
						});	
					} else if (callback != null) {
						callback (null, obtainingError);
					}
				});
			}
		}

		/// <summary>
		/// Apply a conversion formula for this entitlements profile.
		/// Per profile, a given formula can only be applied a limited number of times per day.
		/// </summary>
		/// <param name="formulaId">Formula identifier.</param>
		/// <param name="callback">
		/// user - The older and newer entitlement objects.
		/// error - gets most recent error.
		/// </param>
		public void ApplyConversion(string formulaId, Action<ConversionResult, FENRERENError> callback)
		{
			this.ApplyConversion(formulaId, 0, null, callback);
		}

		/// <summary>
		/// Apply a conversion formula for this entitlements profile. 
		/// Per profile a given formula can only be applied a limited number of times per day.
		/// </summary>
		/// <param name="formulaId">Formula identifier.</param>
		/// <param name="options"> Conversion option may include Customer designed JSON data for entitlements and currencies.</param>
		/// <param name="callback">
		/// user - The older and newer entitlement objects.
		/// error - gets most recent error.
		/// </param>
		public void ApplyConversion(string formulaId, ConversionOptions options, Action<ConversionResult, FENRERENError> callback)
		{
			this.ApplyConversion(formulaId, 0, options, callback);
		}

		/// <summary>
		/// Call this method to save the modified entitlements via a batch API call to the server.
		/// <param name="callback">
		/// entitlements - All the entitlements that updated in this batch.
		/// error - gets most recent error.
		/// </param>
		/// </summary>
		public void Save(Action<List<Entitlement>, FENRERENError> callback)
		{
			// This fans out one Save call per modified entry and calls back once, after the last
			// reply arrives. For example, with 3 modified entries and 1 failure, the callback gets
			// 2 saved entries and one error carrying that failure's messages.
			int saveCount = 0;
			FENRERENError listError = null;
			List<Entitlement> entitlementsToSave = new List<Entitlement>();
			List<Entitlement> savedEntitlements = new List<Entitlement>();

			Action<Entitlement, FENRERENError> saveCallback = (Entitlement entitlement, FENRERENError error) =>
			{
				// Completion is counted regardless of outcome, so a failed save still lets the
				// callback fire.
				saveCount++;
				if (error == null) {
					savedEntitlements.Add (entitlement);
					// Only successful saves clear the modified flag, so failed entries are retried
					// by the next Save.
					entitlement.IsModified = false;
				} else if (listError == null) {
					// The first failure creates the combined error, and later failures append
					// their messages to it.
					listError = new FENRERENError(FENRERENError.Code.OTHER_ERROR_CODE, error.Messages, null);
				} else {
					listError.Messages.AddRange(error.Messages);
				}

				if (saveCount == entitlementsToSave.Count && callback != null) {
					callback(savedEntitlements, listError);
				}
			};

			// Every save is collected before any is issued. Otherwise a synchronous reply could
			// reach saveCount == Count early and fire the callback more than once.
			foreach(var entry in this.Cache)
			{
				if(entry.Value.IsModified)
				{
					entitlementsToSave.Add(entry.Value);
				}
			}

			if(entitlementsToSave.Count > 0)
			{
				entitlementsToSave.ForEach((Entitlement e) =>
				{
					e.Save(saveCallback);
				});
			}
			else
			{
				// With nothing modified, the callback fires at once with an empty list and a null
				// error.
				if (callback != null) {
					callback (savedEntitlements, listError);
				}
			}
		}

		/// <summary>
		/// Apply a conversion formula for this entitlements profile.
		/// </summary>
		/// <param name="formulaId">Formula identifier.</param>
		/// <param name="currencyRuleIndex">Index of the currency rule in play. Defaults to 0.</param>
		/// <param name="options"> Conversion option may include Customer designed JSON data for entitlements and currencies.</param>
		/// <param name="callback">
		/// user - The older and newer entitlement objects.
		/// error - gets most recent error.
		/// </param>
		private void ApplyConversion(string formulaId, int currencyRuleIndex, ConversionOptions options, Action<ConversionResult, FENRERENError> callback)
		{
			if (formulaId == null)
			{
				throw new ArgumentNullException ("formulaId");
			}

			// The public overloads always pass currency rule index 0.
			ConversionResult proposal = ConversionResult.Create (this.mProfileId, currencyRuleIndex, formulaId);

			CollectionManager.Instance.ApplyConversion (proposal, options, delegate (ConversionResult reaction, FENRERENError error) {
				// The cache changes only when the server accepts the conversion; on error it is
				// left as it was.
				if (error == null) {
					this.UpdateCache (reaction);
				}

				if (callback != null) {
					callback (reaction, error);
				}
			});
		}

		/// <summary>
		/// Changes are applied in this order: added, then consumed removed, then updated
		/// overwritten. An Id in both Consumed and Updated ends up cached.
		/// </summary>
		private void UpdateCache(ConversionResult conversion)
		{
			if (conversion.Added != null)
			{
				foreach (Entitlement entitlement in conversion.Added)
				{
					this.Cache[entitlement.Id] = entitlement;
				}
			}

			if (conversion.Consumed != null)
			{
				foreach (Entitlement entitlement in conversion.Consumed)
				{
					this.Cache.Remove(entitlement.Id);
				}
			}

			if (conversion.Updated != null)
			{
				foreach (Entitlement entitlement in conversion.Updated)
				{
					this.Cache[entitlement.Id] = entitlement;
				}
			}

		}

		public override string ToString()
		{
			return string.Format("ENTITLEMENTS:\nCache={0}", FENREREN.Core.Utils.Util.Print(this.Cache));
		}

		#region Serialization for Unity device

		protected void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
		}

		#endregion
	}
}
