/*
 * Builds and holds a device identity as a nested string-keyed dictionary. The constructor fills in
 * the model, the OS, the first IPv4 address and a device ids map, which the platform subclasses
 * later extend. Clone makes a copy whose nested dictionaries are rebuilt. IsTheSameAs compares two
 * identities key by key, recursing into nested maps and comparing other values by their text.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System;
using FENREREN.Core.Utils;
using FENREREN.Core.Network;
using FENREREN.Core.Storage;

namespace FENREREN.Core.Users.Tracking
{
	public class DeviceProfile
	{
		public const string IDKEY_MODEL                  = "model";
		public const string IDKEY_IPADDRESS              = "ipAddress";
		public const string IDKEY_OS                     = "os";
		public const string IDKEY_DEVICEIDS              = "deviceIds";

		public Dictionary<string, object> deviceIdentity;

		public DeviceProfile() {
			deviceIdentity = new Dictionary<string, object>();
			SetDeviceBaseIdentity();
		}

		/// <summary>
		/// Throws KeyNotFoundException if the IP key has been removed. After construction it holds
		/// the LocalIPAddress result, which may be an empty string.
		/// </summary>
		internal string IpAddress
		{
			get {
				if (deviceIdentity != null) {
					return (string)deviceIdentity [IDKEY_IPADDRESS];
				} else {
					return null;
				}
			}
		}

		/// <summary>
		/// The new profile's constructor gathers a fresh base identity, but it is dropped and
		/// replaced by an empty dictionary filled from this one.
		/// </summary>
		internal DeviceProfile Clone() {
			DeviceProfile profile = new DeviceProfile();
			profile.deviceIdentity = new Dictionary<string, object>();
			this.CloneDeviceIdentity(this.deviceIdentity, profile.deviceIdentity);
			return profile;
		}

		/// <summary>
		/// Nested dictionaries get new instances at every depth, so adding ids to the clone leaves
		/// the original alone. Any other value, including a list, is the same reference in both.
		/// </summary>
		private void CloneDeviceIdentity(Dictionary<string, object> original, Dictionary<string, object> clone) {
			if (original != null && clone != null) {
				foreach (var key in original.Keys) {
					if (original[key] is Dictionary<string, object>) {
						clone.Add(key, new Dictionary<string, object>());
						CloneDeviceIdentity(original[key] as Dictionary<string,object>, clone[key] as Dictionary<string,object>);
					} else {
						clone.Add(key, original[key]);
					}
				}
			} else {
				Logger.C("Device Profile Backup fails");
			}
		}

		internal bool IsTheSameAs(DeviceProfile profile) 
		{
            return IsDictionaryTheSame(this.deviceIdentity, profile.deviceIdentity);
		}

        /// <summary>
        /// Key counts must match. A null value matches only null, and nested dictionaries recurse;
        /// a non-dictionary in dict2 becomes null there and fails. All other values compare by
        /// ToString, so int 5 and string "5" count as equal.
        /// </summary>
        private bool IsDictionaryTheSame(Dictionary<string, object> dict1, Dictionary<string, object> dict2) 
        {
            if(dict1 == null) {
                if(dict2 != null) {
                    return false;
                }
            } else {
                if (dict2 == null) {
                    return false;
                }
            }
            if (dict1.Keys.Count == dict2.Keys.Count)
            {
                foreach (string key in dict1.Keys)
                {
                    // A key missing from dict2 throws here rather than returning
                    // false.
                    if (dict1[key] == null || dict2[key] == null)
                    {
                        if (dict1[key] != dict2[key])
                        {
                            return false;
                        }
                    }
                    else if (dict1[key].GetType() == typeof(Dictionary<string, object>))
                    {
                        if (!IsDictionaryTheSame(dict1[key] as Dictionary<string, object>, dict2[key] as Dictionary<string, object>))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (dict1[key].ToString() != dict2[key].ToString())
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
			return false;
		}

		private void SetDeviceBaseIdentity() 
		{
			string model = UnityEngine.SystemInfo.deviceModel;
			string os = UnityEngine.SystemInfo.operatingSystem;
			string ipAddr = LocalIPAddress();

			Dictionary<string, object> mDeviceIds = new Dictionary<string, object>();

			// The push notification id is included only when that file cache is already loaded and
			// holds the key; otherwise the ids map starts empty.
			if (StorageManager.FileCache.ContainsKey("FENREREN_PushNotifications")) {
				FileCacheService fileCache = StorageManager.GetFileCache ("FENREREN_PushNotifications", false);
				if (fileCache.HasKey ("notificationId")) {
					mDeviceIds.Add ("notificationId", fileCache.GetString ("notificationId"));
				}
			}

			deviceIdentity.Add(IDKEY_MODEL, model);
			deviceIdentity.Add(IDKEY_OS, os);
			deviceIdentity.Add(IDKEY_IPADDRESS, ipAddr);
			deviceIdentity.Add(IDKEY_DEVICEIDS, mDeviceIds);
		}

		/// <summary>
		/// Returns the first IPv4 address of this host. If the host lookup raises SocketException
		/// it resolves "localhost" instead, and it returns an empty string when no IPv4 address is
		/// found.
		/// </summary>
		private string LocalIPAddress()
		{
			IPHostEntry host = null;
			IPAddress[] ipaddr = null;
			string ret = string.Empty;

			try {
				host = Dns.GetHostEntry (Dns.GetHostName ());
				ipaddr = host.AddressList;
			} catch (SocketException) {
				ipaddr = Dns.GetHostAddresses ("localhost");
			}
			foreach (IPAddress ip in ipaddr) {
				if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
					ret = ip.ToString ();
					break;
				}
			}
			return ret;
		}
	}
}
