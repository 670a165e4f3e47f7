/*
 * Extends the base device identity for iOS by putting the advertising and vendor ids inside the
 * device ids map. It also adds the user agent and an ad-tracking limit flag at the top level.
 */
using UnityEngine;
using System.Collections.Generic;
using FENREREN.Core.Network;
using FENREREN.Core.Utils;

namespace FENREREN.Core.Users.Tracking
{
	public class IOSDeviceProfile : DeviceProfile
	{
		private const string IDFA 					= "idfa";
		private const string IDFV 					= "idfv";
		private const string limitAdTracking        = "limitAdTracking";

		public IOSDeviceProfile() : base () {}

		/// <summary>
		/// Fails only when all three arguments are null; otherwise any null argument is stored as a
		/// null value. limitAdTracking is the negation of advertisingTrackingEnabled, so true means
		/// tracking is off.
		/// </summary>
		public bool SetiOSDeviceInfo(string idfa, string idfv, string userAgent) {
			if (idfa == null && idfv == null && userAgent == null) {
				return false;
			}
			Logger.I("idfa: " + idfa);
			Logger.I("idfv: " + idfv);
			Logger.I("userAgent: " + userAgent);

			Dictionary<string, object> mDeviceIds;
			if (deviceIdentity.ContainsKey(IDKEY_DEVICEIDS)) {
				mDeviceIds = deviceIdentity[IDKEY_DEVICEIDS] as Dictionary<string, object>;
				mDeviceIds.Add(IDFA, idfa);
				mDeviceIds.Add(IDFV, idfv);
			} else {
				mDeviceIds = new Dictionary<string, object>();
				mDeviceIds.Add(IDFA, idfa);
				mDeviceIds.Add(IDFV, idfv);
				deviceIdentity.Add(IDKEY_DEVICEIDS, mDeviceIds);
			}
			deviceIdentity.Add("userAgent", userAgent);
			deviceIdentity.Add(limitAdTracking, !UnityEngine.iPhone.advertisingTrackingEnabled);
			return true;
		}
	}
}
