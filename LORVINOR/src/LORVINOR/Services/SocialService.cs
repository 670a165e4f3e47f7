/*
 * Wraps the FB and GPlus plug-ins behind the SocialNetwork model. SocialStart initialises both
 * networks and SocialLogin signs in to one, and each answers through onInitComplete or
 * onLoginComplete with the network type. Whenever Facebook ends up signed in, ReadFacebookProfile
 * fills the shared FacebookNetwork object with names and friends before the event fires, so
 * listeners can read them straight away. The two network objects are created once with the
 * singleton, and the static methods reach them through Instance.
 */
using System;
using System.Collections.Generic;
using FENREREN.Lib.JsonUtil;
using LORVINOR.Base;

namespace LORVINOR.Services
{
    /// <summary>
    /// Signs the player in to Facebook and Google+ and keeps each network's account: ids, token,
    /// names and (Facebook) the friend list.
    /// </summary>
    public class SocialService : Singleton<SocialService>
    {
        /// <summary>
        /// Fires once per network, with no fixed order between Facebook and Google+. The Google+
        /// init status is ignored.
        /// </summary>
        public event Action<SocialType> onInitComplete;
        public event Action<SocialType, bool> onLoginComplete;

        private Dictionary<SocialType, SocialNetwork> networks = new Dictionary<SocialType, SocialNetwork> {
            { SocialType.Facebook, new FacebookNetwork() }, { SocialType.GooglePlus, new GooglePlusNetwork() } };

        /// <summary>
        /// Throws KeyNotFoundException for any SocialType other than Facebook and GooglePlus.
        /// </summary>
        public static SocialNetwork GetSocialNetwork(SocialType socialType)
        {
            return Instance.networks[socialType];
        }

        /// <summary>
        /// Initialises both networks; a player still signed in to Facebook has the profile read before
        /// Facebook reports its init.
        /// </summary>
        public static void SocialStart()
        {
            FB.Init(delegate {
                if (FB.IsLoggedIn)
                {
                    Instance.ReadFacebookProfile(delegate { Instance.InitComplete(SocialType.Facebook); });
                }
                else
                {
                    Instance.InitComplete(SocialType.Facebook);
                }
            });
            // Does not wait for Facebook, so the two init events can arrive in either order.
            GPlus.Init(delegate(bool status) { Instance.InitComplete(SocialType.GooglePlus); });
        }

        public static void SocialLogin(SocialType socialType)
        {
            // Every type other than Facebook goes to Google+.
            if (socialType == SocialType.Facebook)
            {
                // Success is judged by FB.IsLoggedIn after the call, not by the contents of the
                // FBResult.
                FB.Login("public_profile,user_friends", delegate(FBResult result) {
                    if (FB.IsLoggedIn)
                    {
                        Instance.ReadFacebookProfile(delegate { Instance.LoginComplete(socialType, true); });
                    }
                    else
                    {
                        Instance.LoginComplete(socialType, false);
                    }
                });
            }
            else
            {
                GPlus.Login(delegate(bool status) { Instance.LoginComplete(socialType, status); });
            }
        }

        private void InitComplete(SocialType socialType)
        {
            if (onInitComplete != null)
            {
                onInitComplete(socialType);
            }
        }

        private void LoginComplete(SocialType socialType, bool success)
        {
            if (onLoginComplete != null)
            {
                onLoginComplete(socialType, success);
            }
        }

        /// <summary>
        /// Reads the player's names and third-party id, then the friends; done runs even if a
        /// request fails.
        /// </summary>
        private void ReadFacebookProfile(Action done)
        {
            SocialNetwork facebook = networks[SocialType.Facebook];
            FB.API("/me?fields=id,name,first_name,last_name,third_party_id", Facebook.HttpMethod.GET, delegate(FBResult me) {
                // A failed or empty reply leaves any names read earlier in place rather than
                // clearing them.
                if (string.IsNullOrEmpty(me.Error) && !string.IsNullOrEmpty(me.Text))
                {
                    Dictionary<string, object> profile = JsonUtil.Deserialize(me.Text);
                    // A missing key becomes null. A key whose value is not a string throws
                    // InvalidCastException.
                    facebook.UserName = profile.ContainsKey("name") ? (string)profile["name"] : null;
                    facebook.FirstName = profile.ContainsKey("first_name") ? (string)profile["first_name"] : null;
                    facebook.LastName = profile.ContainsKey("last_name") ? (string)profile["last_name"] : null;
                    facebook.ThirdPartyId = profile.ContainsKey("third_party_id") ? (string)profile["third_party_id"] : null;
                }
                // Nested inside the profile reply, so the friends request starts only once that
                // reply has arrived, whether or not it succeeded.
                FB.API("/me/friends", Facebook.HttpMethod.GET, delegate(FBResult friends) {
                    if (string.IsNullOrEmpty(friends.Error) && !string.IsNullOrEmpty(friends.Text))
                    {
                        // A reply without "data" throws KeyNotFoundException. If "data" is not a
                        // list, friends becomes null and GetFriends then returns null.
                        facebook.friends = JsonUtil.Deserialize(friends.Text)["data"] as List<object>;
                    }
                    done();
                });
            });
        }
    }

    /// <summary>
    /// A player's account on one social network. Friends are dictionaries with "id" and "name".
    /// </summary>
    public abstract class SocialNetwork
    {
        public abstract bool IsLoggedIn { get; }
        public abstract string UserId { get; }
        public abstract string AccessToken { get; }
        /// <summary>
        /// Only ReadFacebookProfile sets these, so for Google+ they stay null.
        /// </summary>
        public string ThirdPartyId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// ReadFacebookProfile replaces this list wholesale, and GetFriends hands out the list
        /// itself rather than a copy.
        /// </summary>
        internal List<object> friends = new List<object>();

        public List<object> GetFriends()
        {
            return friends;
        }
    }

    public class FacebookNetwork : SocialNetwork
    {
        /// <summary>
        /// Read live from the plug-in on every access rather than stored.
        /// </summary>
        public override bool IsLoggedIn { get { return FB.IsLoggedIn; } }
        public override string UserId { get { return FB.UserId; } }
        public override string AccessToken { get { return FB.AccessToken; } }
    }

    public class GooglePlusNetwork : SocialNetwork
    {
        public override bool IsLoggedIn { get { return GPlus.IsLoggedIn; } }
        public override string UserId { get { return GPlus.UserId; } }
        public override string AccessToken { get { return GPlus.AccessToken; } }
    }
}
