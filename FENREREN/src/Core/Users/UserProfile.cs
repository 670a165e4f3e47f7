/*
 * Holds a user's profile data read from a resource dictionary and attaches feature objects to it
 * by reflection. The dictionary constructor invokes every non-public instance method whose name
 * begins with "Construct", and ToString likewise gathers text from methods named "ToString..."
 * into the shared ToStringExtensions buffer. Initialize reads appId and userId from the resource,
 * and SyncResourceData writes them back while stripping entitlements before Save sends the profile
 * through UserManager. Refresh loads server data into the same object, and both Refresh and a
 * successful Save then update the cached current user.
 */
using FENREREN.Collections;
using FENREREN.Currency;
using FENREREN.Energy;
using FENREREN.Gachas;
using FENREREN.InAppPurchase;
using FENREREN.SocialGraph;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using UnityEngine;

namespace FENREREN.Core.Users
{
    [Serializable]
    public class UserProfile : MutableFENRERENModel
    {
        internal UserProfile(Dictionary<string, object> dictionary)
        : base(dictionary)
        {
            // init on all: UserProfile.Construct() extension methods
            foreach (MethodInfo method in GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (method.Name.StartsWith("Construct"))
                {
                    method.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// This constructor does not run the Construct methods, so the feature properties are not
        /// built here.
        /// </summary>
        internal UserProfile(SerializationInfo info, StreamingContext context)
        : base(info, context)
        {

        }

        internal string AppId { get; private set; }
        internal string IdentityId { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// Scratch buffer that CustomFeaturesToString clears and the ToString... methods append to.
        /// </summary>
        private string ToStringExtensions { get; set; }

        internal override void Initialize(Dictionary<string, object> resource)
        {
            base.Initialize(resource);

            // Both keys must be present; a missing key makes the indexer throw.
            AppId = resource["appId"].ToString();
            UserId = resource["userId"].ToString();
            
            IdentityId = IdentityId;
        }

        private void CustomFeaturesToString()
        {
            ToStringExtensions = string.Empty;

            // toString all: UserProfile.ToString() extension methods
            foreach (MethodInfo method in GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (method.Name.StartsWith("ToString") && !method.Name.Equals("ToString"))
                {
                    method.Invoke(this, null);
                    ToStringExtensions += "\n";
                }
            }
        }

        public void Refresh(bool includeCustom, Action<UserProfile, FENRERENError> callback)
        {
            // The callback runs even when the fetch fails, receiving this unchanged profile and
            // the error.
            UserManager.Instance.GetProfileInternal(IdentityId, Id, includeCustom, (serverInfo, error) =>
            {         
                // A failed or empty fetch leaves the profile as it was.
                if (serverInfo != null)
                {
                    Initialize(serverInfo.ResourceData);
                    User.SaveCurrentToCache();
                }
                if (callback != null)
                {
                    callback(this, error);
                }
            });
        }

        public void Save(Action<UserProfile, FENRERENError> callback)
        {
            // Unlike Refresh, Save requires a callback and fails before any work is done.
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            // Syncing first puts the current AppId and UserId into ResourceData before UpdateUser
            // sends it.
            SyncResourceData();

            UserManager.Instance.UpdateUser(this, (profile, error) =>
            {
                if (error == null)
                {
                    User.SaveCurrentToCache();
                }

                if (callback != null)
                {
                    callback(this, error);
                }
            });
        }

        protected internal override void SyncResourceData()
        {
            base.SyncResourceData();

            // Entitlements are held in the Entitlements cache, so they are kept out of the data
            // sent on update.
            ResourceData.Remove("entitlements");

            // Written after the base sync, so these values win over anything the base placed under
            // the same keys.
            ResourceData["appId"] = AppId;
            ResourceData["userId"] = UserId;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("USER PROFILE:\n");
            builder.AppendLine(base.ToString() + ",");
            builder.AppendFormat("UserId={0},\n", UserId);
            // The buffer is rebuilt on every call, so repeated ToString calls do not pile up old
            // text.
            CustomFeaturesToString();
            builder.Append(ToStringExtensions);

            return builder.ToString();
        }

        protected void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        // EXTENSION ONLY

        #region Currency

        public CurrencyBank CurrencyBank { get; private set; }

        private void ConstructCurrency()
        {
            CurrencyBank = new CurrencyBank(Id);
        }

        #endregion Currency

        #region Social

        public FENREREN.SocialGraph.Social Social { get; private set; }

        internal void ConstructSocial()
        {
            // Social is keyed by UserId, while the other feature objects use Id.
            Social = new FENREREN.SocialGraph.Social(UserId);
        }

        #endregion Social

        #region Entitlements

        public Entitlements Entitlements { get; private set; }

        private void ConstructCollections()
        {
            Entitlements = new Entitlements(Id);

            if (ResourceData != null && ResourceData.ContainsKey("entitlements"))
            {
                // Each list entry is cast with as, so an entry that is not a dictionary becomes
                // null before it reaches Entitlement.Create.
                List<Dictionary<string, object>> entitlementDictionaries = (ResourceData["entitlements"] as List<object>).ConvertAll<Dictionary<string, object>>(x => x as Dictionary<string, object>);

                foreach (Dictionary<string, object> entitlement in entitlementDictionaries)
                {
                    Collections.Entitlement collection = Collections.Entitlement.Create(Id, entitlement);
                    Entitlements.Cache.Add(collection.Id, collection);
                }

                // Removing the raw list after caching means a later Construct or sync does not
                // read it again.
                ResourceData.Remove("entitlements");
            }
        }

        private void ToStringEntitlements()
        {
            ToStringExtensions += Entitlements.ToString();
        }
        
        #endregion Collections


        #region Energy

        public EnergyBank EnergyBank { get; internal set; }

        private void ConstructEnergy()
        {
            EnergyBank = new EnergyBank(Id);
        }

        private void ToStringEnergyBank()
        {
            ToStringExtensions += EnergyBank.ToString();
        }

        #endregion Energy


        #region In App Purchase

        public InAppPurchaseProfile Store { get; internal set; }

        private void ConstructInAppPurchase()
        {
            Store = new InAppPurchaseProfile(Id);
        }
        
        #endregion In App Purchase


        #region Gacha

        public GachaMachine Gacha { get; private set; }

        private void ConstructGacha()
        {
            Gacha = new GachaMachine(Id);
        }

        #endregion Gacha
    }
}
