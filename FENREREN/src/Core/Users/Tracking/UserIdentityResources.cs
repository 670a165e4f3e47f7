/*
 * Maps a parsed identity record onto fields: the $oid inside _id, the optional anonymous id, the
 * provider sub-objects and the app id list.
 */
using System.Collections.Generic;
using FENREREN.Core;

namespace FENREREN.Core.Users.Tracking {
	internal class UserIdentityResources : FENRERENModel {

		internal Dictionary<string,object> facebook;
		internal Dictionary<string,object> google;
		internal Dictionary<string,object> custom;

		internal UserIdentityResources (Dictionary<string, object> dictionary) : base (dictionary) {}

		public string identityId{ get; set; }
		public string anonymousId { get; set; }

		public List<string> appIds { get; set; }
		
		internal override void Initialize(Dictionary<string, object> resource){
			base.Initialize (resource);

			// _id must be present as an object holding $oid; anonymous, facebook, google and
			// custom are read only when their keys exist.
			identityId = ((resource ["_id"] as Dictionary<string,object>) ["$oid"]).ToString ();
			if (resource.ContainsKey("anonymous"))
				anonymousId = ((resource ["anonymous"] as Dictionary<string,object>) ["id"]).ToString ();
			if (resource.ContainsKey("facebook"))
				facebook = resource ["facebook"] as Dictionary<string,object>;
			if (resource.ContainsKey("google"))
				google = resource ["google"] as Dictionary<string,object>;
			if (resource.ContainsKey("custom"))
				custom = resource ["custom"] as Dictionary<string,object>;
			// The as cast leaves appIds null when the value is not a List<string>, for example a
			// List<object>.
			appIds = resource ["appIds"] as List<string>;
		}
	}
}
