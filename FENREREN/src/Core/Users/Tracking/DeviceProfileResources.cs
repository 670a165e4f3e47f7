/*
 * Holds a device profile's client id and device id list, read from a parsed JSON dictionary.
 */
using System.Collections.Generic;

namespace FENREREN.Core.Users.Tracking {
	internal class DeviceProfileResources {		
		
		public DeviceProfileResources(){}

		public DeviceProfileResources(Dictionary<string,object> dict){
			if (dict != null) {
				// Expects _id as a nested object with an $oid key.
				clientId = ((dict ["_id"] as Dictionary<string,object>) ["$oid"]).ToString ();
				deviceIds = dict ["deviceIds"] as List<string>;
			}
		}
			
		public string clientId{ get; set; }

		public List<string> deviceIds { get; set; }
	}
}
