/*
 * Stores the bridge plugin passed at construction, plus a device profile that only code in the
 * same assembly can set.
 */
using UnityEngine;
using FENREREN.Core.Users.Tracking;

namespace FENREREN
{
	public class UserTrackingController : IUserTrackingController {
		public UnityBridgePlugin bridgeObj;
		public UserTrackingController (UnityBridgePlugin bridge) {
			bridgeObj = bridge;
		}
		public DeviceProfile DeviceProfile {
			get;
			internal set;
		}
	}

}
