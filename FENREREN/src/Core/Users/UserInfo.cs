/*
 * Builds a user record from a server resource dictionary. The base model is initialized first,
 * then the identity, the optional referral code, the device ids and the profile ids listed under
 * the current app id are copied out.
 */
using System;
using System.Collections.Generic;

namespace FENREREN.Core.Users
{
    [Serializable()]
    class UserInfo : FENRERENModel
    {
        internal UserInfo(Dictionary<string, object> dictionary)
            : base(dictionary)
        {
        }

        public string IdentityId { get; private set; }

        public List<string> DeviceIds { get; private set; }

        public string ReferralCode { get; private set; }

        public List<string> Profiles { get; private set; }

        public Contact Contact { get; private set; }

        internal override void Initialize(Dictionary<string, object> resource)
        {
            base.Initialize(resource);
            if (resource != null)
            {
                // identityId, deviceIds and profiles are read without key checks, so a resource
                // missing any of them throws; only referralCode is optional.
                this.IdentityId = resource["identityId"].ToString();
                
                if(resource.ContainsKey("referralCode"))
                {
                    this.ReferralCode = resource["referralCode"].ToString();
                }

                this.DeviceIds = (resource["deviceIds"] as List<Object>).ConvertAll(x => (string)x);
                this.Profiles = ((resource["profiles"] as Dictionary<string, object>)[FENRERENMain.Settings.AppId] as List<Object>).ConvertAll(x => (string)x);
            }
        }
    }
}
