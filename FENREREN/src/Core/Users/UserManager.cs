/*
 * Routes user and identity calls through one shared instance created on first use. Identity calls
 * go through UserTrackingManager, and GetIdentityError checks their reply dictionaries; user and
 * profile calls pass a UserController coroutine to FENRERENMain.StartCoroutine. Creating a user
 * chains the two: it tracks the identity first, then creates a profile under the returned
 * identityId. Profile listing follows next-page links recursively until none is left.
 */
using System;
using System.Collections.Generic;
using FENREREN.Core.Users.Tracking;
using FENREREN.Lib.HttpUtility;

namespace FENREREN.Core.Users
{
    /// <summary>
    /// Joins identities (UserTrackingManager) and users and profiles (UserController); each
    /// request runs as a platform coroutine.
    /// </summary>
    internal class UserManager
    {
        /// <summary>
        /// Page size asked for on each profile listing request; requests continue until a reply has
        /// no next page.
        /// </summary>
        private const int PROFILES_PER_PAGE = 500;
        private const string IDENTITY_ID = "identityId";

        private static UserManager sInstance;
        private UserController mController = new UserController();

        internal static UserManager Instance
        {
            get { return sInstance ?? (sInstance = new UserManager()); }
        }

        internal void CreateAnonymousUser(Dictionary<string, object> custom, Action<UserProfile, string, FENRERENError> callback)
        {
            // This differs from CreateUser only in the tracking call; both end in
            // CreateProfileForIdentity with the same custom data and callback.
            UserTrackingManager.Instance.TrackAnonymous(response => CreateProfileForIdentity(custom, response, callback));
        }

        internal void CreateUser(Dictionary<string, object> custom, UserLoginInfo loginInfo, Action<UserProfile, string, FENRERENError> callback)
        {
            UserTrackingManager.Instance.Track(loginInfo, response => CreateProfileForIdentity(custom, response, callback));
        }

        /// <summary>
        /// The identities call finds the identity that owns the login, or makes one.
        /// </summary>
        internal void GetIdentityIdByLoginInfo(UserLoginInfo loginInfo, Action<string, FENRERENError> callback)
        {
            UserTrackingManager.Instance.Track(loginInfo, response =>
            {
                FENRERENError error = GetIdentityError(response);
                // The callback is called with no null check; it gets the identityId only when
                // GetIdentityError found nothing, and otherwise null and the error.
                callback(error == null ? (string)response[IDENTITY_ID] : null, error);
            });
        }

        /// <summary>
        /// Reads every page of the identity's profiles; the user id passed on is that of the last
        /// profile read.
        /// </summary>
        internal void GetAllProfilesByIdentity(string identityId, Action<Dictionary<string, UserProfile>, string, FENRERENError> callback)
        {
            GetProfilesFromPage(identityId, null, new Dictionary<string, UserProfile>(), null, callback);
        }

        private void GetProfilesFromPage(string identityId, string last, Dictionary<string, UserProfile> profiles, string userId, Action<Dictionary<string, UserProfile>, string, FENRERENError> callback)
        {
            FENRERENMain.StartCoroutine(mController.GetProfilesByIdentity(identityId, PROFILES_PER_PAGE, last, (page, nextPage, error) =>
            {
                if (error != null)
                {
                    // An error on any page drops the profiles gathered so far, and the callback
                    // gets only the error.
                    callback(null, null, error);
                    return;
                }
                foreach (UserProfile profile in page)
                {
                    // Profiles are keyed by Id, so a profile returned again on a later page
                    // replaces the earlier copy.
                    profiles[profile.Id] = profile;
                    userId = profile.UserId;
                }
                // For the link "profiles?limit=500&last=abc", the text after '?' is
                // "limit=500&last=abc" and last is "abc"; with no '?', IndexOf gives -1 and the
                // whole link is parsed.
                string nextLast = string.IsNullOrEmpty(nextPage) ? null : HttpUtility.ParseQueryString(nextPage.Substring(nextPage.IndexOf("?") + 1)).Get("last");
                if (string.IsNullOrEmpty(nextLast))
                {
                    callback(profiles, userId, null);
                }
                else
                {
                    // Each page starts a new coroutine from inside the previous page's callback
                    // and passes along the same dictionary and the latest userId.
                    GetProfilesFromPage(identityId, nextLast, profiles, userId, callback);
                }
            }));
        }

        internal void GetUserById(string userId, Action<UserInfo, FENRERENError> callback)
        {
            FENRERENMain.StartCoroutine(mController.GetUserById(userId, callback));
        }

        internal void AddLoginInfo(string identityId, UserLoginInfo loginInfo, Action<FENRERENError> callback)
        {
            UserTrackingManager.Instance.AddLoginInfo(identityId, loginInfo, response =>
            {
                // Unlike the other identity calls, a null callback is allowed here, and the reply
                // is then ignored.
                if (callback != null)
                {
                    callback(GetIdentityError(response));
                }
            });
        }

        internal void UpdateUserInfo(string userId, Contact contact, Action<Contact, FENRERENError> callback)
        {
            FENRERENMain.StartCoroutine(mController.UpdateUserInfo(userId, contact, callback));
        }

        internal void GetProfileInternal(string identityId, string profileId, bool includeCustom, Action<UserProfile, FENRERENError> callback)
        {
            FENRERENMain.StartCoroutine(mController.GetProfile(identityId, profileId, includeCustom, callback));
        }

        internal void UpdateUser(UserProfile profile, Action<UserProfile, FENRERENError> callback)
        {
            FENRERENMain.StartCoroutine(mController.UpdateProfile(profile, callback));
        }

        internal void CreateProfileInternal(Dictionary<string, object> extraParams, string identityId, Action<UserProfile, string, FENRERENError> callback)
        {
            FENRERENMain.StartCoroutine(mController.CreateProfile(extraParams, identityId, callback));
        }

        private void CreateProfileForIdentity(Dictionary<string, object> custom, Dictionary<string, object> response, Action<UserProfile, string, FENRERENError> callback)
        {
            FENRERENError error = GetIdentityError(response);
            if (error != null)
            {
                if (callback != null)
                {
                    callback(null, null, error);
                }
                return;
            }
            // This line runs only when GetIdentityError found an identityId key, so the lookup
            // reads a key that is present.
            CreateProfileInternal(custom, (string)response[IDENTITY_ID], callback);
        }

        /// <summary>
        /// The reply's error messages or exception; else MISSING_USERID_ERROR when the reply
        /// named no identity.
        /// </summary>
        private static FENRERENError GetIdentityError(Dictionary<string, object> response)
        {
            // The error entry counts only if it is a List<string>; an empty list with no exception
            // is not an error, and errors take priority over a present identityId.
            List<string> messages = response.ContainsKey("error") ? response["error"] as List<string> : null;
            string exception = response.ContainsKey("exception") ? response["exception"] as string : null;
            if ((messages != null && messages.Count > 0) || exception != null)
            {
                return new FENRERENError(FENRERENError.Code.OTHER_ERROR_CODE, messages, exception);
            }
            // With no errors, a missing identityId key alone yields MISSING_USERID_ERROR; the
            // key's value is not checked.
            return response.ContainsKey(IDENTITY_ID) ? null : FENRERENError.MISSING_USERID_ERROR;
        }
    }
}
