/*
 * Extends the base device identity for Android by adding the user agent at the top level. It also
 * stores the value of SystemInfo.deviceUniqueIdentifier under "imei" in the device ids map.
 */
using System.Collections.Generic;
using FENREREN.Core.Network;
using FENREREN.Core.Utils;

namespace FENREREN.Core.Users.Tracking
{
	public class AndroidDeviceProfile : DeviceProfile
	{
		public AndroidDeviceProfile() : base () {}

		/// <summary>
		/// A null user agent returns false and changes nothing. A second successful call throws,
		/// because both keys already exist.
		/// </summary>
		public bool SetAndroidDeviceInfo(string userAgent) {
			if (userAgent == null) {
				return false;
			}
			deviceIdentity.Add("userAgent", userAgent);
			Logger.I("userAgent: " + userAgent);

			Dictionary<string,object> mDeviceIds;
			if (deviceIdentity.ContainsKey(IDKEY_DEVICEIDS)) {
				mDeviceIds = deviceIdentity[IDKEY_DEVICEIDS] as Dictionary<string, object>;
				mDeviceIds.Add("imei", UnityEngine.SystemInfo.deviceUniqueIdentifier);
			} else {
				mDeviceIds = new Dictionary<string, object>();
				mDeviceIds.Add("imei", UnityEngine.SystemInfo.deviceUniqueIdentifier);
				deviceIdentity.Add(IDKEY_DEVICEIDS, mDeviceIds);
			}
			return true;
		}
	}
}
