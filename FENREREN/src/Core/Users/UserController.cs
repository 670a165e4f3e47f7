using System;
using System.Collections;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Core.Network;
using FENREREN.Core.Storage;
using FENREREN.Core.Utils;

namespace FENREREN.Core.Users {
	internal class UserController {
		const string PROFILE = "profiles";
		const string USER = "users";
		const string CONTACT = "contact";

		public UserController(){ }

		private void UpdateIdentityCache(FileCacheService fc, string identityId){
			Logger.I ("UpdateIdentityCache");

			//Cache for identity
			if (!fc.HasKey("USERS_CACHE_KEY")) {
				//create a data structure to cache
				List<string> identityIds = new List<string> ();

				//add this data to the data structure
				identityIds.Add (identityId);

				//save it
				fc.SetObject ("USERS_CACHE_KEY", identityIds);

			} else {
				//we need know we have identity Ids
				//first get this list and now update this list
				List<string> identityIds = fc.GetObject ("USERS_CACHE_KEY") as List<string> ;
				// The membership check keeps the cached identity list free of duplicates, so
				// calling this twice with one id stores it once.
				if (!identityIds.Contains (identityId))
				identityIds.Add (identityId);

				//save it
				fc.SetObject ("USERS_CACHE_KEY", identityIds);
			}
		}

		/// <summary>
		/// The cache key here is the identity id itself, so identity ids and user ids share one key
		/// space in the file cache.
		/// </summary>
		private void UpdateUserCache(FileCacheService fc, string identityId, UserProfile profile){
			Logger.I ("UpdateUserCache");

			//Cache for user
			if (!fc.HasKey(identityId)) {
				//create a data structure to cache
				List<string> userIds = new List<string> ();

				//add this data to the data structure
				userIds.Add (profile.UserId);

				//save it
				fc.SetObject (identityId, userIds);

			} else {
				//we need know we have identity Ids
				//first get this list and now update this list
				List<string> userIds = fc.GetObject (identityId) as List<string> ;
				// Keeps each user id once per identity, so the list under an identity key acts as
				// a set.
				if(!userIds.Contains(profile.UserId))
				userIds.Add (profile.UserId);

				//save it
				fc.SetObject (identityId, userIds);
			}

		}

		/// <summary>
		/// Profiles are stored per user id, keyed by profile id, so a later write for the same
		/// profile replaces the earlier one.
		/// </summary>
		private void UpdateUserProfileCache(FileCacheService fc, UserProfile profile){
			Logger.I ("UpdateUserProfileCache");

			//Cache for user
			if (fc.HasKey(profile.UserId)) {
				//first get this list and now update this list
				Dictionary<string, UserProfile> profiles = fc.GetObject (profile.UserId) as Dictionary<string, UserProfile> ;

				// Replacing or adding by profile id means the newest profile object always wins
				// for that id.
				if(profiles.ContainsKey(profile.Id))
					profiles[profile.Id] = profile;
				else
					profiles.Add (profile.Id, profile);
				
				//save it
				fc.SetObject (profile.UserId, profiles);

			} else {
				//create a data structure to cache
				Dictionary<string, UserProfile> profiles = new Dictionary<string, UserProfile> ();

				//add this data to the data structure
				profiles.Add (profile.Id, profile);
				Logger.I ("save user Id: "+ profile.UserId);
				//save it
				fc.SetObject (profile.UserId, profiles);
			}
		}

		/// <summary>
		/// create my user profile.
		/// </summary>
		/// <returns>The request coroutine.</returns>
		/// <param name="extraParams">Custom fields.</param>
		internal IEnumerator CreateProfile(Dictionary<string,object> extraParams, string identityId, Action<UserProfile, string, FENRERENError> callback){
			Dictionary<string,object> requestParams = new Dictionary<string, object> ();
			requestParams.Add ("identityId", identityId);

			// A null custom block is sent as an empty object rather than omitted.
			if (extraParams == null)
				extraParams = new Dictionary<string, object> ();
			requestParams.Add ("custom", extraParams);
			// Marks the change as made by this toolkit on the server side.
			requestParams.Add ("lastUpdatedBy", "sdk");
			requestParams.Add ("appId", FENRERENMain.Settings.AppId);

			// The coroutine is only built here; nothing is sent until the caller starts it.
			return CreateProfileHelper (identityId, requestParams, callback);
		}

		private IEnumerator CreateProfileHelper(string identityId, Dictionary<string, object> requestParams, Action<UserProfile, string, FENRERENError> callback){
			string callUrl = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { PROFILE });
			return FENRERENMain.RestClient.postMethod (callUrl, ContentType.APPLICATION_JSON, null, requestParams, 
				(ResponseData responseData) => {			

					UserProfile profile = null;
					// On an empty response the callback still runs, with a null profile and
					// whatever error came back.
					if (!responseData.IsResourcesEmpty ()) {
						profile = new UserProfile(responseData.resources[0]);
					}
					if (callback != null)
						callback (profile, identityId, responseData.Error);
				});			
		}

		/// <summary>
		/// get user profile.
		/// </summary>
		/// <returns>The request coroutine.</returns>
		/// <param name="profileId">Profile identifier.</param>
		internal IEnumerator GetProfile(string identityId, string profileId, bool includeCustom, Action<UserProfile, FENRERENError> callback){			
			var requestParams = new Dictionary<string, object> ();
			// Custom fields are requested only when asked for, so a profile fetched without them
			// carries no custom data.
			if (includeCustom)
				requestParams.Add ("fields", "custom");

			return GetProfileHelper (identityId, profileId, requestParams, callback);
		}

		private IEnumerator GetProfileHelper(string identityId, string profileId, Dictionary<string, object> requestParams, Action<UserProfile, FENRERENError> callback){
			string callUrl = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { PROFILE, profileId});
			return FENRERENMain.RestClient.getMethod (callUrl, ContentType.APPLICATION_JSON, null, requestParams, 
				(ResponseData responseData) => {			


					UserProfile profile = null;
					if (!responseData.IsResourcesEmpty ()) {
						profile = new UserProfile(responseData.resources[0]);
					}
					if (callback != null)
						callback (profile, responseData.Error);
				});			
		}

		/// <summary>
		/// update my user profile.
		/// </summary>
		/// <returns>The request coroutine.</returns>
		/// <param name="profile">Profile.</param>
		internal IEnumerator UpdateProfile(UserProfile profile, Action<UserProfile, FENRERENError> callback){
			// profile.Id must be set, since it forms the last path segment of the update URL.
			string callUrl = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { PROFILE, profile.Id});

			return FENRERENMain.RestClient.putMethod (callUrl, ContentType.APPLICATION_JSON, null, profile.ResourceData, 
				(ResponseData responseData) => {			

					//can be error or not
					if (!responseData.IsResourcesEmpty ()) {
						// The caller's own profile object is refreshed in place, so the callback
						// returns the same instance it was given.
						profile.Initialize(responseData.resources[0]);
					}					

					// Unlike the other calls, this one invokes the callback without a null check,
					// so a callback is required here.
					callback (profile, responseData.Error);
				});			

		}

		/// <summary>
		/// Gets my all profiles.
		/// </summary>
		/// <returns>The user profiles.</returns>
		internal IEnumerator GetProfilesByIdentity(string identityId, int count, string last, Action<List<UserProfile>, string, FENRERENError> callback){

			var requestParams = new Dictionary<string, object> ();
			requestParams.Add ("count", count);
			requestParams.Add ("identityId", identityId);
			// An empty or null cursor asks for the first page.
			if(!string.IsNullOrEmpty(last))
				requestParams.Add ("last", last);	
			requestParams.Add ("fields", "custom");

			// Listing by identity uses the V2 endpoint, while single profile calls use V1.
			string callUrl = FENRERENMain.RestClient.GetUrl(UrlVersion.V2, new string[] { PROFILE});
			return FENRERENMain.RestClient.getMethod (callUrl, ContentType.APPLICATION_JSON, null, requestParams, 
				(ResponseData responseData) => {			

					List<UserProfile> profiles = new List<UserProfile>();
					if (!responseData.IsResourcesEmpty ()) {
						for(int i=0; i<responseData.resources.Count; i++){
							UserProfile profile = new UserProfile(responseData.resources[i]);
							profiles.Add(profile);
						}
					}
					if (callback != null)
						callback (profiles, responseData.nextPage, responseData.Error);
				});			
		}

		/// <summary>
		/// Gets the user info by identifier.
		/// </summary>
		/// <returns>The request coroutine.</returns>
		/// <param name="userId">User identifier.</param>
		internal IEnumerator GetUserById(string userId, Action<UserInfo, FENRERENError> callback){
			string callUrl = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { USER, userId });
			return FENRERENMain.RestClient.getMethod (callUrl, ContentType.APPLICATION_JSON, null, null, 
				(ResponseData responseData) => {			

					UserInfo info = null;
					if (!responseData.IsResourcesEmpty ()) {
						info = new UserInfo(responseData.resources[0]);
					}
					if (callback != null)
						callback (info, responseData.Error);
				});			
		}

		/// <summary>
		/// update my user info.
		/// </summary>
		/// <returns>The request coroutine.</returns>
		/// <param name="contact">Contact.</param>
		internal IEnumerator UpdateUserInfo(string userId, Contact contact, Action<Contact, FENRERENError> callback){
			return UpdateUserInfoHelper (userId, contact, callback);
		}

		private IEnumerator UpdateUserInfoHelper(string userId, Contact contact, Action<Contact, FENRERENError> callback){
			string callUrl = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { USER, userId , CONTACT});

			// Only these named fields are packed from the contact into the request body.
			Dictionary<string,object> package = contact.ToPackage(
				new List<string>{"emails", 
							"phones", 
					"countryCode", "number"});

			return FENRERENMain.RestClient.putMethod (callUrl, ContentType.APPLICATION_JSON, null, package, 
				(ResponseData responseData) => {			
					Contact c = null;
					if (!responseData.IsResourcesEmpty ()) {
						c = new Contact(responseData.resources[0]);
					}
					if (callback != null)
						callback (c, responseData.Error);
				});			

		}
			
	}
}
