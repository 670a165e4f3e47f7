using System;
using System.Collections.Generic;
using FENREREN.Core.GroupMonitorService;
using FENREREN.Core;
using FENREREN.Core.Storage;
using FENREREN.Core.Utils;
using FENREREN.Core.Configuration;
using System.Runtime.Serialization;

namespace FENREREN.Gachas
{
	/// <summary>
	/// Gacha Machine
	/// </summary>
	[Serializable]
	public class GachaMachine : FENRERENSerializableData
	{
		/// <summary>
		/// The profile passed with every purchase request. An instance rebuilt by deserialization
		/// gets it back through the reflection constructor in the base class.
		/// </summary>
		string profileId = string.Empty;

		internal GachaMachine (string profileId) : base()
		{
			this.profileId = profileId;
		}
		
		internal GachaMachine (SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}

		/// <summary>
		/// Purchase a gacha
		/// </summary>
		/// <param name="gachaId">The gacha Id.</param>
		/// <param name="gachaInputId">The gacha input Id.</param>
		/// <param name="callback">Callback.</param>
		public void Play(string gachaId, string gachaInputId, Action<List<string>, FENRERENError> callback){
			if(gachaId == null){
				throw new ArgumentNullException("gachaId");
			}
			if(gachaInputId == null){
				throw new ArgumentNullException("gachaInputId");
			}
			//First play the gacha
			GachasManager.Instance.PurchaseGacha(profileId, gachaId, gachaInputId, (resources, error) =>{
				//Keep the information up to date										
				if(error == null && resources != null && resources.Count > 0){
					// Posts the granted entitlements only on success with a non-empty result, so
					// listeners never get an empty change set.
					OnUpdateResources(resources, error);
				}
				List<string> gachaIds = null;
				if(error == null){
					// Each resource must have an "_id" dictionary holding "$oid". A missing key
					// throws KeyNotFoundException inside the callback.
					gachaIds = GetGachaProvisionedIds(resources);
				}
				if(callback != null){
					// On success the list can be empty. On error it is null.
					callback(gachaIds, error);
				}
			});
		}

		/// <summary>
		/// Gets the gacha provisioned ids:
		/// each one of them is an Id of an item purchased at the store (or from promotion, or from an item creation)
		/// </summary>
		/// <returns>The gacha provisioned ids.</returns>
		/// <param name="resources">Resources.</param>
		List<string> GetGachaProvisionedIds(List<Dictionary<string,object>> resources){
			var ret = new List<string> ();
			for(int pos = 0; resources != null && pos < resources.Count; pos++){
				var resource = resources[pos];
				var id = resource["_id"] as Dictionary<string, object>;
				ret.Add((string)id["$oid"]);
			}
			return ret;
		}
				
		/// <summary>
		/// Helper function, called when we obtain the resources from a gacha
		/// </summary>
		/// <param name="resources">The list of resources.</param>
		/// <param name="error">Error.</param>
		void OnUpdateResources(List<Dictionary<string,object>> resources, FENRERENError error){
			// Broadcast over the group monitor service as ENTITLEMENT_CHANGES, tagged with this
			// class name as the sender.
			GMSMessage message = new GMSMessage ("ENTITLEMENT_CHANGES", GetType ().Name);
			message.Info = new Dictionary<string, object> ();
			message.Info.Add ("entitlements", resources);
			GroupMonitorServiceHandler.Instance.Post (message);
		}

		/// <summary>
		/// Fields are written by the reflection walk in the base class.
		/// </summary>
		protected void GetObjectData(SerializationInfo info, StreamingContext context){
			base.GetObjectData (info, context);
		}
	}
}
