/*
 * Builds a login package in which packageInfo maps a provider key (facebook, google, anonymous or
 * custom) to a small dictionary of that provider's identifiers and tokens. Public Add...Info
 * methods build those dictionaries from caller arguments and throw on missing input. Internal Add
 * methods take prebuilt dictionaries and keep whichever entry for a provider arrived first. Each
 * provider key holds at most one entry, so the public adders throw ArgumentException when their
 * key is already present. The anonymous entry can be dropped before a registered user is created
 * from the package.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace FENREREN.Core.Users
{
    [Serializable]
    public class UserLoginInfo : FENRERENSerializableData
    {

		/// <summary>
		/// Keys used inside each provider's own dictionary.
		/// </summary>
		private const string userIdKey = "id";
		private const string thirdPartyIdKey = "thirdPartyId";
		private const string accessTokenKey = "accessToken";
		private const string refreshTokenKey = "refreshToken";
		/// <summary>
		/// Top-level provider keys in packageInfo.
		/// </summary>
		private const string fbLogin = "facebook";
		private const string gpLogin = "google";
		private const string guestLogin = "anonymous";
		private const string customLogin = "custom";

		private const string customLoginUserId = "userId";
		private const string customLoginInfo = "info";

		private const string customDeveloperId = "developerId";
		private const string customAuthId = "authenticationProviderId";
		private const string fbIdKey = "facebookId";
		private const string googleIdKey = "googleId";

        /// <summary>
        /// Values are Dictionary&lt;string, string&gt; from the Facebook, Google and anonymous
        /// adders, but Dictionary&lt;string, object&gt; from AddCustomInfo and from whatever the
        /// internal adders are given, so readers must not assume one value type.
        /// </summary>
        internal Dictionary<string, object> packageInfo;

        public UserLoginInfo() : base()
        {
            this.packageInfo = new Dictionary<string, object>();
        }

        /// <summary>
        /// Restores only through the base constructor and leaves packageInfo unassigned, so it may
        /// be null afterwards, which is the case validate reports as false.
        /// </summary>
        internal UserLoginInfo(SerializationInfo info, StreamingContext context) : base(info, context) {}

        internal Boolean validate()
        {
            if (this.packageInfo == null)
            {
                return false;
            }
            return true;
        }

        internal void RemoveAnonyInfoForCreateRegisteredUser()
        {
            if(this.packageInfo.ContainsKey(UserLoginInfo.guestLogin))
            {
                this.packageInfo.Remove(UserLoginInfo.guestLogin);
            }
        }

        internal void AddFacebook(Dictionary<string, object> dict)
        {
            // The first entry wins: an existing facebook entry, whether from an earlier
            // AddFacebook or AddFacebookInfo call, is kept and the new dict is silently dropped.
            if (this.packageInfo.ContainsKey(UserLoginInfo.fbLogin))
            {
                return;
            }

            this.packageInfo.Add(UserLoginInfo.fbLogin, dict);
        }

        internal void AddGoogle(Dictionary<string, object> dict)
        {
            if(this.packageInfo.ContainsKey(UserLoginInfo.gpLogin))
            {
                return;
            }

            this.packageInfo.Add(UserLoginInfo.gpLogin, dict);
        }

        internal void AddCustom(Dictionary<string, object> dict)
        {
            if (this.packageInfo.ContainsKey(UserLoginInfo.customLogin))
            {
                return;
            }

            this.packageInfo.Add(UserLoginInfo.customLogin, dict);
            
        }

        internal void AddAnonyInfo(string anonymousId)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
	        dict.Add(UserLoginInfo.userIdKey, anonymousId);
	        // There is no duplicate check, so a second anonymous id throws ArgumentException from
	        // Dictionary.Add.
	        this.packageInfo.Add(UserLoginInfo.guestLogin, dict);
        }

        public void AddCustomInfo(string userId, string authenticationProviderId)
        {
            // Both values are required; an empty string is rejected the same way as null.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(authenticationProviderId))
            {
                throw new ArgumentNullException(UserLoginInfo.customLoginUserId);
            }

            Dictionary<string, object> info = new Dictionary<string, object>();
            info.Add(UserLoginInfo.customLoginUserId, userId);
            info.Add(UserLoginInfo.customAuthId, authenticationProviderId);

            // A custom entry already added through AddCustom makes this Add throw
            // ArgumentException.
            this.packageInfo.Add(UserLoginInfo.customLogin, info);
        }

        public void AddFacebookInfo(string thirdPartyId)
        {
            if (string.IsNullOrEmpty(thirdPartyId))
            {
                throw new ArgumentNullException(UserLoginInfo.thirdPartyIdKey);
            }

            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add(UserLoginInfo.thirdPartyIdKey, thirdPartyId);

            this.packageInfo.Add(UserLoginInfo.fbLogin, dict);
        }

        public void AddFacebookInfo(string userId, string thirdPartyId, OAuthTokens tokens)
        {
            if (String.IsNullOrEmpty(userId) || String.IsNullOrEmpty(thirdPartyId) || tokens == null)
            {
                throw new ArgumentException("Missing Parameter(s)");
            }

            Dictionary<string, string> dict = new Dictionary<string, string>();
            // The user id is stored under facebookId, and only the access token is taken from
            // tokens, unlike the one-argument overload that stores thirdPartyId alone.
            dict.Add(UserLoginInfo.fbIdKey, userId);
            dict.Add(UserLoginInfo.thirdPartyIdKey, thirdPartyId);
            dict.Add(UserLoginInfo.accessTokenKey, tokens.AccessToken);

            this.packageInfo.Add(UserLoginInfo.fbLogin, dict);
        }

        public void AddGooglePlusInfo(string userId, OAuthTokens tokens)
        {
            if(String.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException(UserLoginInfo.customLoginUserId);
            }

            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add(UserLoginInfo.googleIdKey, userId);

            // Tokens are optional: with null tokens the entry carries only googleId, otherwise
            // both the access and refresh tokens are added.
            if (tokens != null)
            {
                dict.Add(UserLoginInfo.accessTokenKey, tokens.AccessToken);
                dict.Add(UserLoginInfo.refreshTokenKey, tokens.RefreshToken);
            }

            this.packageInfo.Add(UserLoginInfo.gpLogin, dict);
        }

        /// <summary>
        /// Adds nothing beyond the base data; packageInfo is not written here.
        /// </summary>
        protected void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }




    }
}
