/*
 * Admin operations for one app: creating, updating, deleting and listing assets, listing versions,
 * and checking app and admin credentials against the platform's "oauth/token" endpoint. The
 * constructor builds two REST clients and publishes the app settings, the SDK client and the queue
 * to FENRERENMain's statics. When admin settings are given, the admin client carries both the app
 * token and the admin token, and the SDK client carries only the app token. Each asynchronous call
 * runs either on a MonoBehaviour context or on a CoroutineQueue, whichever the manager was created
 * with, and StartCoroutine picks the runner. Paged listings call themselves once per page, and
 * credential checks move through a small state machine held in verifyState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FENREREN.Lib.HttpUtility;
using FENREREN.Lib.MiniJSON;
using FENREREN.Core;
using FENREREN.Core.Configuration;
using FENREREN.Collections;
using FENREREN.Core.Network;
using FENREREN.Core.Storage;
using FENREREN.Core.Utils;
using Version = FENREREN.Core.Configuration.Version;

namespace FENREREN.Admin{
	public class AdminManager {
		/// <summary>
		/// Tells a VerifyAppSettings callback which check it is reporting on. Each verification
		/// reports AppSettings, then AdminSettings, then VersionSettings.
		/// </summary>
		public enum SettingsType {
			AppSettings,
			AdminSettings,
			VersionSettings,
		}
		/// <summary>
		/// Phases of VerifyAppSettings. NOT_VERIFYING is the enum's zero value, so a new manager
		/// starts idle. A second verification waits until the state returns to NOT_VERIFYING.
		/// </summary>
		private enum VerifyState {
			NOT_VERIFYING,
			VERIFYING_APP_KEYS,
			VERIFYING_ADMIN_KEYS,
		}

		/// <summary>
		/// Shared by every running VerifyAppSettings coroutine on this instance. The response
		/// handlers advance it, and the waiting loops poll it once per frame.
		/// </summary>
		private VerifyState verifyState;

		/// <summary>
		/// Asset path scoped to one app version, used by create, update and delete with the admin
		/// client. UpdateEndpoints sets it.
		/// </summary>
		internal string ENDPOINT_ASSETS_ADMIN;
		/// <summary>
		/// App-side asset path, used only for reading assets with the SDK client.
		/// </summary>
		internal string ENDPOINT_ASSETS;
		/// <summary>
		/// Version list path. It contains only the app id, so changing the version does not change
		/// it.
		/// </summary>
		internal string ENDPOINT_VERSION;

		/// <summary>
		/// Points StorageManager at Unity's persistentDataPath, so file caches such as
		/// "validAppProfiles" are stored there.
		/// </summary>
		private class StorageSettings : IStorageSettings {
			public string storagePath {
				get { return UnityEngine.Application.persistentDataPath; }
			}
		}

		/// <summary>
		/// Used for asset writes and for listing versions. It sends the admin token when admin
		/// settings were supplied.
		/// </summary>
		internal FENRERENRestClient mAdminClient;
		/// <summary>
		/// Used for reading assets, and also published as FENRERENMain.RestClient for the rest of
		/// the SDK.
		/// </summary>
		internal FENRERENRestClient mSdkClient;
		internal AppProfile mAppProfile;
		internal string mUser;
		/// <summary>
		/// The Create overloads set exactly one of mContext and mQueue. When mContext is set, it
		/// takes precedence everywhere.
		/// </summary>
		internal MonoBehaviour mContext;
		internal CoroutineQueue mQueue;

		/// <summary>
		/// appSettings is dereferenced without a check and must be non-null. When adminSettings is
		/// null, as with CreateTest, no token providers are registered, so both clients send
		/// requests without tokens.
		/// </summary>
		protected internal AdminManager(
			string platformServer, 
			IAdminSettings adminSettings,
			INPNFSettings appSettings, 
			string user, MonoBehaviour context,
			CoroutineQueue queue) {
			mContext = context;
			mQueue = queue;
			mUser = user;
			
			// Keys are the names the clients use for each token, "access_token" and
			// "admin_access_token".
			Dictionary<string, ITokenProvider> sdkTokenProviders = new Dictionary<string, ITokenProvider>();
			Dictionary<string, ITokenProvider> adminTokenProviders = new Dictionary<string, ITokenProvider>();

			if (mContext != null) {
				if (adminSettings != null) {
					// Each client gets its own Auth for the app credentials, so the two clients do
					// not share one token provider object.
					sdkTokenProviders.Add("access_token", new Auth(appSettings.AppId, appSettings.AppSecret, platformServer, mContext));
					adminTokenProviders.Add("access_token", new Auth(appSettings.AppId, appSettings.AppSecret, platformServer, mContext));
					adminTokenProviders.Add("admin_access_token", new Auth(adminSettings.AdminId, adminSettings.AdminSecret, platformServer, mContext));
				}
				mSdkClient = new FENRERENRestClient(appSettings.AppId, appSettings.AppVersion, platformServer, sdkTokenProviders, mContext);
				mAdminClient = new FENRERENRestClient(appSettings.AppId, appSettings.AppVersion, platformServer, adminTokenProviders, mContext);
			}
			else {
				// Same setup as the context branch, except that the Auth objects and the clients
				// run on the queue.
				if (adminSettings != null) {
					sdkTokenProviders.Add("access_token", new Auth(appSettings.AppId, appSettings.AppSecret, platformServer, mQueue));
					adminTokenProviders.Add("access_token", new Auth(appSettings.AppId, appSettings.AppSecret, platformServer, mQueue));
					adminTokenProviders.Add("admin_access_token", new Auth(adminSettings.AdminId, adminSettings.AdminSecret, platformServer, mQueue));
				}
				mSdkClient = new FENRERENRestClient(appSettings.AppId, appSettings.AppVersion, platformServer, sdkTokenProviders, mQueue);
				mAdminClient = new FENRERENRestClient(appSettings.AppId, appSettings.AppVersion, platformServer, adminTokenProviders, mQueue);
			}

			// These statics are global, so constructing a second AdminManager replaces the
			// settings, client and queue seen by every other FENRERENMain user.
			FENRERENMain.Settings = appSettings;
			FENRERENMain.RestClient = mSdkClient;
			FENRERENMain.Queue = queue;

			// StorageManager.Settings is also static, so the last constructed manager decides the
			// storage path for everyone.
			StorageManager.Settings = new StorageSettings();

			// Keeps the app and admin credentials together. VerifyAppSettings checks this profile,
			// and it is the object stored in the "validAppProfiles" cache.
			mAppProfile = new AppProfile(appSettings, adminSettings);

			// Example: appId "a1" and version "2" give "/v1/admin/apps/a1/versions/2/assets",
			// "/v1/admin/apps/a1/versions" and "/v1/app/a1/apps/versions/2/assets".
			UpdateEndpoints(appSettings.AppId, appSettings.AppVersion);

			// Only context mode calls Init. A queue-based manager skips it.
			if (mContext != null) {
				FENRERENMain.Init();
			}
		}

		/// <summary>
		/// Passes a null context, so every coroutine and Auth object runs on the queue.
		/// </summary>
		public static AdminManager Create(IAdminSettings adminSettings, INPNFSettings appSettings, string user, CoroutineQueue queue) {
			return new AdminManager(FENRERENMain.PlatformServer, adminSettings, appSettings, user, null, queue);
		}
		/// <summary>
		/// Passes a null queue, so work goes through FENRERENMain's coroutines.
		/// </summary>
		public static AdminManager Create(IAdminSettings adminSettings, INPNFSettings appSettings, string user, MonoBehaviour context) {
			return new AdminManager(FENRERENMain.PlatformServer, adminSettings, appSettings, user, context, null);
		}

		/// <summary>
		/// setup and callback are ignored. Admin settings are null, so neither client gets token
		/// providers.
		/// </summary>
		public static AdminManager CreateTest(bool setup, INPNFSettings appSettings, string user, MonoBehaviour context, Action<Dictionary<string,object>> callback) {
			return Create(null, appSettings, user, context);
		}

		/// <summary>
		/// Rebuilds all three paths from the given app id and version. Virtual, so a subclass can
		/// replace the paths.
		/// </summary>
		protected internal virtual void UpdateEndpoints(string appId, string version) {
			ENDPOINT_ASSETS_ADMIN = string.Format("/v1/admin/apps/{0}/versions/{1}/assets", appId, version);
			ENDPOINT_VERSION = string.Format("/v1/admin/apps/{0}/versions", appId);
			ENDPOINT_ASSETS = string.Format("/v1/app/{0}/apps/versions/{1}/assets", appId, version);
		}

		/// <summary>
		/// Changes only the endpoints and CollectionManager. mAppProfile keeps its original
		/// AppVersion, which VerifyAppSettings still checks.
		/// </summary>
		public void UpdateVersions(string version) {
			UpdateEndpoints(mAppProfile.AppId, version);
			CollectionManager.Instance.UpdateVersions(version);
		}

		// Assets

		public void CreateAsset(UpdatableAsset newAsset, Action<Asset, FENRERENError> callback) {
			// Returns at once. The callback runs later, when the POST response arrives.
			StartCoroutine(CreateAssetInternal(newAsset, callback));
		}

		internal IEnumerator CreateAssetInternal(UpdatableAsset newAsset, Action<Asset, FENRERENError> callback) {
			// Seeds lastUpdatedBy with mUser. A null description is sent as an empty string here,
			// but UpdateAsset sends Description unchanged.
			Dictionary<string, object> requestParams = CreateRequestParams();
			requestParams["name"] = newAsset.Name;
			requestParams["assetType"] = newAsset.AssetType;
			requestParams["description"] = newAsset.Description != null ? newAsset.Description : string.Empty;
			requestParams["custom"] = newAsset.Custom;

			// Only the first returned resource becomes the Asset. If there are no resources, the
			// callback gets null together with the response's error.
			return mAdminClient.postMethod(ENDPOINT_ASSETS_ADMIN, ContentType.APPLICATION_JSON, null, requestParams,
				new HttpResponseHandler((response) => {
					Debug.Log("Create asset response: Status=" + response.Status + ", Text=" + response.Text);
					ResponseData data = new ResponseData(response);

					Asset asset = null;
					if (!data.IsResourcesEmpty()) {
						asset = new Asset(data.resources[0]);
					}

					callback.Invoke(asset, data.Error);
				})
			);
		}

		public void UpdateAsset(UpdatableAsset updatedAsset, Action<Asset, FENRERENError> callback) {
			Dictionary<string, object> requestParams = CreateRequestParams();
			// The server finds the asset by its "_id", taken from the backing asset's resource
			// data, so BackingAsset must be non-null.
			requestParams["_id"] = updatedAsset.BackingAsset.ResourceData["_id"];
			requestParams["name"] = updatedAsset.Name;
			requestParams["assetType"] = updatedAsset.AssetType;
			requestParams["description"] = updatedAsset.Description;
			requestParams["custom"] = updatedAsset.Custom;

			StartCoroutine(mAdminClient.putMethod(ENDPOINT_ASSETS_ADMIN, ContentType.APPLICATION_JSON, null, requestParams,
				new HttpResponseHandler((response) => {
					Debug.Log("Update asset response: Status=" + response.Status + ", Text=" + response.Text);
					ResponseData data = new ResponseData(response);

					Asset asset = null;
					if (!data.IsResourcesEmpty()) {
						asset = new Asset(data.resources[0]);
					}

					callback.Invoke(asset, data.Error);
				})
			));
		}

		public void DeleteAsset(UpdatableAsset deletedAsset, Action<Asset, FENRERENError> callback) {
			// Deletion is addressed by asset name appended to the path. The callback gets the
			// local backing asset, not anything parsed from the response.
			StartCoroutine(mAdminClient.deleteMethod(ENDPOINT_ASSETS_ADMIN + "/" + deletedAsset.Name, ContentType.APPLICATION_JSON, null, null,
				new HttpResponseHandler((response) => {
					Debug.Log("Delete asset response: Status=" + response.Status + ", Text=" + response.Text);
					ResponseData data = new ResponseData(response);

					callback.Invoke(deletedAsset.BackingAsset, data.Error);
				})
			));
		}

		public void GetAllAssets(Action<List<Asset>, FENRERENError> callback) {
			// Starts paging with an empty list and no cursor. The wrapper lambda only forwards the
			// result.
			GetAllAssets(new List<Asset>(), string.Empty, (assets, error) => {
				callback.Invoke(assets, error);
				return;
			});
		}

		/// <summary>
		/// The same allAssets list builds up across recursive calls. An error on any page drops
		/// what was collected and reports a null list.
		/// </summary>
		private void GetAllAssets(List<Asset> allAssets, string lastPage, Action<List<Asset>, FENRERENError> callback) {
			StartCoroutine(GetAllAssets(500, lastPage, (assets, nextPage, error) => {
				if (error == null) {
					foreach (Asset asset in assets) {
						allAssets.Add(asset);
					}
					if (!String.IsNullOrEmpty(nextPage)) {
						// nextPage is parsed as a URL, and its query is read for "last". Example:
						// "…/assets?count=500&last=abc" gives lastKey "abc", which the next
						// request sends. Without a '?', IndexOf returns -1 and the whole string is
						// parsed.
						string lastKey = HttpUtility.ParseQueryString(nextPage.Substring(nextPage.IndexOf("?")+1)).Get("last");
						if (String.IsNullOrEmpty(lastKey)) {
							//we are on the last page
							callback(allAssets, error);
						}
						else {
							GetAllAssets(allAssets, lastKey, callback);
						}
					}
					else {
						//we are on the last page
						callback(allAssets, error);
					}
				}
				else {
					callback(null, error);
				}
			}));
		}

		/// <summary>
		/// Requests one page of at most count items. The first page leaves out "last". A response
		/// with no resources gives an empty list, never null.
		/// </summary>
		private IEnumerator GetAllAssets(int count, string last, Action<List<Asset>, string, FENRERENError> callback) {
			Dictionary<string, object> requestParams = new Dictionary<string, object>();
			requestParams.Add("count", count);

			if (!String.IsNullOrEmpty(last)) {
				requestParams.Add("last", last);
			}


			return mSdkClient.getMethod(ENDPOINT_ASSETS, ContentType.APPLICATION_JSON, null, requestParams,
				new HttpResponseHandler((response) => {
					Debug.Log("Get all assets response: Status=" + response.Status + ", Text=" + response.Text);
					ResponseData data = new ResponseData(response);
					List<Asset> responseAssets = new List<Asset>();
					
					if (data.resources != null) {
						foreach (Dictionary<string, object> item in data.resources) {
							Asset asset = new Asset(item);
							responseAssets.Add(asset);
						}
					}

					callback.Invoke(responseAssets, data.nextPage, data.Error);
				})
			);
		}

		public void GetAllVersions(Action<List<Version>, FENRERENError> callback) {
			// Same paging scheme as GetAllAssets, but through the admin client and the version
			// endpoint.
			GetAllVersions(new List<Version>(), string.Empty, (versions, error) => {
				callback.Invoke(versions, error);
				return;
			});
		}

		private void GetAllVersions(List<Version> allVersions, string lastPage, Action<List<Version>, FENRERENError> callback) {
			StartCoroutine(GetAllVersions(500, lastPage, (versions, nextPage, error) => {
				if (error == null) {
					foreach (Version version in versions) {
						allVersions.Add(version);
					}
					if (!String.IsNullOrEmpty(nextPage)) {
						string lastKey = HttpUtility.ParseQueryString(nextPage.Substring(nextPage.IndexOf("?")+1)).Get("last");
						if (String.IsNullOrEmpty(lastKey)) {
							//we are on the last page
							callback(allVersions, error);
						}
						else {
							GetAllVersions(allVersions, lastKey, callback);
						}
					}
					else {
						//we are on the last page
						callback(allVersions, error);
					}
				}
				else {
					callback(null, error);
				}
			}));
		}

		/// <summary>
		/// Besides returning a page, a successful response marks the current credentials as
		/// known-valid.
		/// </summary>
		private IEnumerator GetAllVersions(int count, string last, Action<List<Version>, string, FENRERENError> callback) {
			Dictionary<string, object> requestParams = new Dictionary<string, object>();
			requestParams.Add("count", count);

			if (!String.IsNullOrEmpty(last)) {
				requestParams.Add("last", last);
			}

			return mAdminClient.getMethod(ENDPOINT_VERSION, ContentType.APPLICATION_JSON, null, requestParams,
				new HttpResponseHandler((response) => {
					ResponseData data = new ResponseData(response);
					List<Version> responseVersions = new List<Version>();
					
					if (data.resources != null) {
						foreach (Dictionary<string, object> item in data.resources) {
							Version version = new Version(item);
							responseVersions.Add(version);
						}
						// if verification succeeds, store these credentials
						FileCacheService validProfiles = StorageManager.GetFileCache("validAppProfiles", true);
						if (!validProfiles.HasKey(mAppProfile.AppId)) {
							validProfiles.SetObject(mAppProfile.AppId, mAppProfile);
							validProfiles.Save(null);
						}
					}
					
					callback.Invoke(responseVersions, data.nextPage, data.Error);
				})
			);
		}

		public void VerifyAppSettings(Action<SettingsType, bool> callback) {
			StartCoroutine(VerifyAppSettings(mAppProfile, callback));
		}

		/// <summary>
		/// The cached path compares secrets with the stored profile and makes no request. Otherwise
		/// app keys and then admin keys are checked with token requests, one after the other.
		/// keysPass is captured by both handlers, and the profile is cached only if both succeed.
		/// </summary>
		private IEnumerator VerifyAppSettings(AppProfile appProfile, Action<SettingsType, bool> callback) {
			// Waits for any earlier verification on this instance to finish, so two checks never
			// interleave.
			while (verifyState != VerifyState.NOT_VERIFYING) {
				yield return null;
			}
			
			FileCacheService knownValid = StorageManager.GetFileCache("validAppProfiles", true);
			if (knownValid.HasKey(appProfile.AppId)) {
				// check that keys match
				AppProfile validProfile = (AppProfile)knownValid.GetObject(appProfile.AppId);
				
				// The cached profile came from the same AppId, so only the secrets and admin id
				// need to match. verifyState stays NOT_VERIFYING, so the final wait passes at
				// once.
				callback.Invoke(SettingsType.AppSettings, validProfile.AppSecret == appProfile.AppSecret);
				callback.Invoke(SettingsType.AdminSettings, validProfile.AdminId == appProfile.AdminId && validProfile.AdminSecret == appProfile.AdminSecret);
			}
			else {
				// Set before any request, so a verification started meanwhile blocks in the first
				// loop.
				verifyState = VerifyState.VERIFYING_APP_KEYS;
				bool keysPass = true;

				// A separate RestClient with no token providers is used, so these requests do not
				// depend on the credentials being checked. It runs on the context or the queue,
				// whichever this manager was made with.
				RestClient mRestClient = mContext != null ? new RestClient(FENRERENMain.PlatformServer, mContext) : new RestClient(FENRERENMain.PlatformServer, mQueue);

				// A missing id or secret reports failure without contacting the server.
				if (!String.IsNullOrEmpty(appProfile.AppId) && !String.IsNullOrEmpty(appProfile.AppSecret)) {
					Dictionary<string, object> requestParams = new Dictionary<string, object>();
					requestParams.Add("client_id", appProfile.AppId);
					requestParams.Add("client_secret", appProfile.AppSecret);
					requestParams.Add("grant_type", "client_credentials");
					StartCoroutine(mRestClient.postMethod(
						"oauth/token",
						ContentType.APPLICATION_X_WWW_FORM_URLENCODED,
						null,
						requestParams,
						new HttpResponseHandler(response => {
							// Keys count as valid only if there is no exception and the JSON body
							// has an "access_token" entry.
							if (response != null && response.Exception == null) {
								Dictionary<string, object> dataDict = Json.Deserialize(response.Text) as Dictionary<string, object>;
								bool hasAccessToken = dataDict != null && dataDict.ContainsKey("access_token");
								callback.Invoke(SettingsType.AppSettings, hasAccessToken);
								// The &= keeps a failure: once false, keysPass stays false.
								keysPass &= hasAccessToken;
							}
							else {
								callback.Invoke(SettingsType.AppSettings, false);
								keysPass = false;
							}
							// Moving the state forward is what releases the wait loop below and
							// lets the admin check start.
							verifyState = VerifyState.VERIFYING_ADMIN_KEYS;
						})
					));
				}
				else {
					callback.Invoke(SettingsType.AppSettings, false);
					keysPass = false;
					verifyState = VerifyState.VERIFYING_ADMIN_KEYS;
				}

				// Keeps the admin request from starting until the app response has been handled.
				while (verifyState != VerifyState.VERIFYING_ADMIN_KEYS) {
					yield return null;
				}

				if (!String.IsNullOrEmpty(appProfile.AdminId) && !String.IsNullOrEmpty(appProfile.AdminSecret)) {
					Dictionary<string, object> requestParams = new Dictionary<string, object>();
					requestParams.Add("client_id", appProfile.AdminId);
					requestParams.Add("client_secret", appProfile.AdminSecret);
					requestParams.Add("grant_type", "client_credentials");
					StartCoroutine(mRestClient.postMethod(
						"oauth/token",
						ContentType.APPLICATION_X_WWW_FORM_URLENCODED,
						null,
						requestParams,
						new HttpResponseHandler(response => {
							if (response != null && response.Exception == null) {
								Dictionary<string, object> dataDict = Json.Deserialize(response.Text) as Dictionary<string, object>;
								bool hasAccessToken = dataDict != null && dataDict.ContainsKey("access_token");
								callback.Invoke(SettingsType.AdminSettings, hasAccessToken);
								keysPass &= hasAccessToken;
							}
							else {
								callback.Invoke(SettingsType.AdminSettings, false);
								keysPass = false;
							}
							
							// The profile is saved only when both the app and the admin checks
							// passed.
							if (keysPass) {
								knownValid.SetObject(appProfile.AppId, appProfile);
								knownValid.Save(null);
							}
							// Returning to NOT_VERIFYING releases the final wait and any
							// verification queued behind this one.
							verifyState = VerifyState.NOT_VERIFYING;
						})
					));
				}
				else {
					callback.Invoke(SettingsType.AdminSettings, false);
					keysPass = false;
					verifyState = VerifyState.NOT_VERIFYING;
				}
			}

			while (verifyState != VerifyState.NOT_VERIFYING) {
				yield return null;
			}

			// For future development the Verify module is expecting a boolean but there is no verification on void at this time
			callback.Invoke(SettingsType.VersionSettings, !String.IsNullOrEmpty(appProfile.AppVersion));
		}
		
		/**
		* Helper method to verify key id-secret pair via oauth token request
		*/
		public static void VerifyKeys(string id, string secret, bool isProduction, CoroutineQueue queue, Action<FENRERENError> callback) {
			// Missing keys call back synchronously and send no request.
			if (String.IsNullOrEmpty(id) || String.IsNullOrEmpty(secret)) {
				// everything is invalid, simply callback with error
				callback.Invoke(FENRERENError.MISSING_KEYS_ERROR);
				return;
			}

			string platformServer = FENRERENMain.PlatformServer;
			// This client has no token providers, so the request does not need a token.
			RestClient mRestClient = new RestClient(platformServer, queue);

			Dictionary<string, object> requestParams = new Dictionary<string, object>();
			requestParams.Add("client_id", id);
			requestParams.Add("client_secret", secret);
			requestParams.Add("grant_type", "client_credentials");
			// Runs directly on the queue argument, which must therefore be non-null.
			queue.StartCoroutine(mRestClient.postMethod(
				"oauth/token",
				ContentType.APPLICATION_X_WWW_FORM_URLENCODED, 
				null, 
				requestParams,
				new HttpResponseHandler(response => {
					FENRERENError error = null;

					if ( response != null ) {
						if ( response.Exception != null ) {
							// Known exception messages map to predefined errors by string
							// equality. Any other exception is wrapped in a new error.
							if ( response.Exception.Equals(FENRERENError.AUTHENTICATION_EXCEPTION_MESSAGE) ) {
								error = FENRERENError.AUTHENTICATION_EXCEPTION_ERROR;
							}
							else if ( response.Exception.Equals(FENRERENError.CROSS_DOMAIN_EXCEPTION_MESSAGE) ) {
								error = FENRERENError.CROSS_DOMAIN_EXCEPTION_ERROR;
							}
							else {
								error = new FENRERENError(response.Exception);
							}
						}
						else {
							Dictionary<string, object> dataDict = Json.Deserialize(response.Text) as Dictionary<string, object>;

							// A reply without "access_token", or a body that is not a JSON object,
							// means the keys were rejected.
							if ( dataDict == null || !dataDict.ContainsKey("access_token") ) {
								error = FENRERENError.INVALID_KEYS_ERROR;
							}
						}
					}
					else {
						error = FENRERENError.INVALID_KEYS_ERROR;
					}
					// A null error means the server issued a token for these keys.
					callback.Invoke(error);
				})
			));
		}

		/// <summary>
		/// Returns a new dictionary on each call. Only create and update use it, so listing
		/// requests do not send lastUpdatedBy.
		/// </summary>
		protected internal Dictionary<string, object> CreateRequestParams() {
			Dictionary<string, object> requestParams = new Dictionary<string, object>();
			requestParams["lastUpdatedBy"] = mUser;
			return requestParams;
		}

		/// <summary>
		/// In context mode this goes through FENRERENMain.StartCoroutine and returns its handle. In
		/// queue mode it returns null, so callers cannot yield on the result.
		/// </summary>
		protected internal Coroutine StartCoroutine(IEnumerator e) {
			if (mContext != null) {
				return FENRERENMain.StartCoroutine(e);
			}
			else {
				mQueue.StartCoroutine(e); //don't return it
				return null;
			}
		}
	}
}
