/*
 * Sends identity and device data to the REST service and turns each reply into a flat parameter
 * dictionary for a result callback. SendDeviceProfile stores the client id returned by the clients
 * endpoint on UserTrackingManager. GetRequestParamsPackage then adds that id to each identity
 * request, and the request goes without it while the id is null. Each method returns the REST
 * client's enumerator without running it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FENREREN.Core.Network;
using FENREREN.Core.Analytics;
using FENREREN.Core.Utils;
using FENREREN.Core.Users;

namespace FENREREN.Core.Users.Tracking
{
	internal class TrackingController {
		private const string userIdKey = "id";
		private const string CLIENTS = "clients";
		private const string IDENTITIES = "identities";

		private const string IDENTITY_ID = "identityId";
		private const string CLIENT_ID = "clientId";

		/// <summary>
		/// Copy of the last profile passed to SendDeviceProfile, taken before its request is made.
		/// </summary>
		internal DeviceProfile trackDeviceProfile;

		internal TrackingController() {}

		/// <summary>
		/// Each call creates a new GUID, so the body sent is {"anonymous": {"id": &lt;new
		/// guid&gt;}}, plus the client id when one is known.
		/// </summary>
		internal IEnumerator TrackAnonymousUserInfo(HttpResultResponse response) {

			string mUniqTextId = CreateUniqAnonymousId();

			Dictionary<string, object> user = new Dictionary<string, object>() {
				{userIdKey, mUniqTextId}
			};

			Dictionary<string, object> mActionData = new Dictionary<string, object>() { { "anonymous", user }};

			return SendIdentitiesHelper(GetRequestParamsPackage(mActionData), response);
		}

		private string CreateUniqAnonymousId() 
		{
			return Guid.NewGuid().ToString();
		}

		internal IEnumerator Track(UserLoginInfo loginInfo, HttpResultResponse response) 
		{
			return SendIdentitiesHelper(GetRequestParamsPackage(loginInfo.packageInfo), response);
		}

		/// <summary>
		/// The callback runs on failure too, and the standard response data is always appended.
		/// Identity fields come only from the first resource, and a returned identityId also
		/// becomes the analytics user id.
		/// </summary>
		private IEnumerator SendIdentitiesHelper(Dictionary<string, object> requestParams, HttpResultResponse response) {

			string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, IDENTITIES);
			return FENRERENMain.RestClient.postMethod(url, ContentType.APPLICATION_JSON, null, requestParams, delegate(ResponseData responseData) {
				Dictionary<string, object> responseParams = new Dictionary<string, object>();
				ResponseData.AppendStandardResponseData(responseParams, responseData);
				if (!responseData.IsResourcesEmpty()) {
					UserIdentityResources param = new UserIdentityResources(responseData.resources[0]);
					if (param.identityId != null) {
                        AnalyticsManager.Instance.mFENRERENAnalyticsService.SetUserId(param.identityId);
						responseParams.Add(IDENTITY_ID, param.identityId);
					}
					if (!String.IsNullOrEmpty(param.anonymousId)) {
						responseParams.Add("anonymousId", param.anonymousId);
					}
					if (param.custom != null)
						responseParams.Add("custom", param.custom);
					if (param.facebook != null)
						responseParams.Add("facebook", param.facebook);
					if (param.google != null)
						responseParams.Add("google", param.google);
				}
                response?.Invoke(responseParams);
			});
		}

		/// <summary>
		/// Handles the reply the same way as SendIdentitiesHelper, but sends a PUT to the given
		/// identity and does not set the analytics user id.
		/// </summary>
		internal IEnumerator AddLoginInfo(string identityId, UserLoginInfo loginInfo, HttpResultResponse response) 
		{
			string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, IDENTITIES, identityId);
			return FENRERENMain.RestClient.putMethod(url, ContentType.APPLICATION_JSON, null, loginInfo.packageInfo, delegate(ResponseData responseData) {
				Dictionary<string, object> responseParams = new Dictionary<string, object>();
				ResponseData.AppendStandardResponseData(responseParams, responseData);
				if (!responseData.IsResourcesEmpty()) {
					UserIdentityResources param = new UserIdentityResources(responseData.resources[0]);
					if (param.identityId != null) {
						responseParams.Add(IDENTITY_ID, param.identityId);
					}
					if (!String.IsNullOrEmpty(param.anonymousId)) {
						responseParams.Add("anonymousId", param.anonymousId);
					}
					if (param.custom != null)
						responseParams.Add("custom", param.custom);
					if (param.facebook != null)
						responseParams.Add("facebook", param.facebook);
					if (param.google != null)
						responseParams.Add("google", param.google);
				}
                response?.Invoke(responseParams);
			});
		}

		public IEnumerator SendDeviceProfile(DeviceProfile devProfile, HttpResultResponse response) 
		{
			Logger.I("Sending Device Profile...");
			// Cloned before sending, so later changes to devProfile's nested dictionaries do not
			// reach the stored copy.
			trackDeviceProfile = devProfile.Clone();
			string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, CLIENTS);
			return FENRERENMain.RestClient.postMethod(url, ContentType.APPLICATION_JSON, null, devProfile.deviceIdentity, delegate(ResponseData responseData) {
				Dictionary<string, object> responseParams = new Dictionary<string, object>();
				ResponseData.AppendStandardResponseData(responseParams, responseData);
				if (!responseData.IsResourcesEmpty()) {
					DeviceProfileResources param = new DeviceProfileResources(responseData.resources[0]);
					if (param.clientId != null) {
						// A resource without clientId stores the marker text, which later requests
						// then send as their client id.
						UserTrackingManager.Instance.zendatix_client_id = param.clientId;
					} else {
						UserTrackingManager.Instance.zendatix_client_id = "GET_CLIENT_ID_FAILED";
					}
				}
				if (UserTrackingManager.Instance.zendatix_client_id != null) {
					responseParams[CLIENT_ID] = UserTrackingManager.Instance.zendatix_client_id;
				}
				// Example: an error reply with no earlier id leaves clientId out of this
				// callback's params, yet sets the marker afterwards for later requests.
				if (responseData.Error != null) {
					responseParams["responseError"] = responseData.Error;
					if (UserTrackingManager.Instance.zendatix_client_id == null) {
						UserTrackingManager.Instance.zendatix_client_id = "GET_CLIENT_ID_FAILED";
					}
				}
                response?.Invoke(responseParams);
			});
		}

		/// <summary>
		/// Writes the client id into the caller's own dictionary, so a login package keeps it
		/// afterwards, then returns a shallow copy. A null package becomes one holding only the
		/// client id, or an empty one if no id is known.
		/// </summary>
		private Dictionary<string, object> GetRequestParamsPackage(Dictionary<string, object> userProfilePackage) 
		{
			if (userProfilePackage == null) {
				userProfilePackage = new Dictionary<string, object>();
			}
			if (UserTrackingManager.Instance.zendatix_client_id != null) {
				userProfilePackage[CLIENT_ID] = UserTrackingManager.Instance.zendatix_client_id;
			} else {
				Logger.E("client id is not available");
			}
			Dictionary<string, object> mPackage = new Dictionary<string, object>(userProfilePackage);
			return mPackage;
		}
	}
}
