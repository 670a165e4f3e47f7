/*
 * A game version's configuration model, filled from a resource dictionary by Initialize. Static
 * helpers fetch the current version through VersionManager, using
 * FENRERENMain.Settings.AppVersion, and read per-key cache timestamps from it. CreateSingle and
 * CreateMultiple turn server resources into instances.
 */
using System;
using System.Collections.Generic;
using FENREREN.Core.Network;
using FENREREN.Lib.MiniJSON;

namespace FENREREN.Core.Configuration {
	public class Version : FENRERENModel {
		private static readonly string KEY_CLIENT_VERSION = "clientVersion";
		private static readonly string KEY_APPID = "appId";
		private static readonly string KEY_JOURNALINDEX = "journalIndex";
		private static readonly string KEY_CACHE_DIRTY_AT = "cacheDirtyAt";
		// cacheDirtyAt for per-key stale data checks {keyname: TimeStamp}

		public string ClientVersion {get; internal set;}
		public string AppId {get; internal set;}
		internal int journalIndex {get; set;}
		internal Dictionary<string, object> CacheDirtyAt {get; set;}

		internal Version(Dictionary<string, object> resultInfo) : base(resultInfo) {}

		/// <summary>
		/// Each field is set only when its key is present, so absent keys leave the defaults (null
		/// or 0). A null resource leaves every field unchanged.
		/// </summary>
		internal override void Initialize(Dictionary<string, object> resource) {
			base.Initialize(resource);
			if (resource != null) {
				if (resource.ContainsKey(KEY_CLIENT_VERSION)) {
					ClientVersion = (string)resource[KEY_CLIENT_VERSION];
				}
				
				if (resource.ContainsKey(KEY_APPID)) {
					AppId = (string)resource[KEY_APPID];
				}
				
				if (resource.ContainsKey(KEY_JOURNALINDEX)) {
					// Convert.ToInt32 accepts whatever numeric type the JSON parser produced, so
					// 7L becomes 7. A value outside the Int32 range throws OverflowException.
					journalIndex = Convert.ToInt32(resource[KEY_JOURNALINDEX]);
				}
				
				if (resource.ContainsKey(KEY_CACHE_DIRTY_AT)) {
					// With "as", a value that is not a dictionary leaves CacheDirtyAt null instead
					// of throwing.
					CacheDirtyAt = resource[KEY_CACHE_DIRTY_AT] as Dictionary<string, object>;
				}
			}
		}

		/// <summary>
		/// Fetches without custom fields. Each CacheDirtyAt entry must be a dictionary with a
		/// "dateTime" value, parsed by Convert.ToDateTime under the current culture. A missing key
		/// gives a new error. When callback is null, nothing is reported.
		/// </summary>
		internal static void GetLastUpdatedTime(string key, Action<DateTime?, FENRERENError> callback) {
			Get(false, (versionData, error) => {
				if (callback != null) {
					if (error == null) {
						if (versionData.CacheDirtyAt != null && versionData.CacheDirtyAt.ContainsKey(key)) {
							// convert stored string into datetime
							callback(Convert.ToDateTime((versionData.CacheDirtyAt[key] as Dictionary<string, object>)["dateTime"].ToString()), error);
						}
						else {
							callback(null, new FENRERENError("Last updated time not available"));
						}
					}
					else {
						callback(null, error);
					}
				}
			});
		}

		/** Gets the game version data.
		* @param {Action<Version, FENRERENError>} callback - Callback to be called with a FENRERENError and
		* returned Version object.
		*/
		public static void Get(Action<Version, FENRERENError> callback) {
			// The one-argument overload always asks for custom fields, the same as Get(true,
			// callback).
			VersionManager.Instance.GetVersionById(FENRERENMain.Settings.AppVersion, true, (versionData, error) => {
				if (callback != null) {
					callback(versionData, error);
				}
			});
		}

		/** Gets the game version data.
		* @param {bool} includeCustom - Flag to indicate including custom fields or not.
		* @param {Action<Version, FENRERENError>} callback - Callback to be called with a FENRERENError and
		* returned Version object.
		*/
		public static void Get(bool includeCustom, Action<Version, FENRERENError> callback) {
			VersionManager.Instance.GetVersionById(FENRERENMain.Settings.AppVersion, includeCustom, (versionData, error) => {
				if (callback != null) {
					callback(versionData, error);
				}
			});
		}

		/// <summary>
		/// Calls MoveNext again after every successful page until an error arrives.
		/// MAX_NUMBER_OF_ITEMS_REACHED as the first message is treated as a normal end, and the
		/// error is cleared. The list is created lazily, so an error on the first page yields null.
		/// </summary>
		private static void GetAllHelper(PageIterator<Version> iterator, List<Version> versions, Action<List<Version>, FENRERENError> callback) {
			iterator.MoveNext((versionData, error) => {
				if (error == null) {
					if (versions == null) {
						versions = new List<Version>();
					}

					foreach (Version version in versionData) {
						versions.Add(version);
					}

					GetAllHelper(iterator, versions, callback);
				}
				else {
					if (error.Messages != null && error.Messages.Count > 0 && error.Messages[0].Equals(FENRERENError.MAX_NUMBER_OF_ITEMS_REACHED)) {
						error = null;
					}
					if (callback != null) {
						callback.Invoke(versions, error);
					}

					return;
				}
			});
		}

		internal static Version CreateSingle(Dictionary<string, object> resultInfo) {
			return new Version(resultInfo);
		}

		/// <summary>
		/// Keeps the input order. A null resources list throws in the foreach.
		/// </summary>
		internal static List<Version> CreateMultiple(List<Dictionary<string, object>> resources) {
			List<Version> list = new List<Version>();
			
			foreach (Dictionary<string, object> jsonValue in resources) {
				list.Add(CreateSingle(jsonValue));
			}
			
			return list;
		}
	}
}
