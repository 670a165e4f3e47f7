/*
 * Holds one entitlement record for a profile by wrapping the raw resource dictionary from a server
 * response and exposing its asset name. Responses become instances through CreateSingle or
 * CreateMultiple, both of which go through Create and the private constructor. Save writes the
 * asset name back into the resource dictionary and then sends it through CollectionManager. Save
 * and Refresh both re-initialize this same instance from the object the server returns, then hand
 * this instance to the caller.
 */
namespace FENREREN.Collections
{
    using System;
    using System.Collections.Generic;
    using FENREREN.Core;
    using FENREREN.Core.Network;
    using FENREREN.Core.Utils;

    [Serializable]
    public class Entitlement : MutableFENRERENModel
    {
        private const string KEY_ASSETNAME = "assetName";

        private string mAssetName;

        private Entitlement(string profileId, Dictionary<string, object> resourceData)
            : base(resourceData)
        {
            this.ProfileId = profileId;
        }

        internal Entitlement(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Set only by the private constructor; Refresh sends it to GetEntitlement along with Id.
        /// </summary>
        internal string ProfileId { get; set; }

        public string AssetName
        {
            get
            {
                return this.mAssetName;
            }
            // Every assignment flags IsModified, including the one in Initialize, so loading
            // server values also marks the entitlement as modified.
            private set
            {
                this.mAssetName = value;
                this.IsModified = true;
            }
        }

        internal override void Initialize(Dictionary<string, object> resource)
        {
            base.Initialize(resource);
            // The Dictionary indexer throws KeyNotFoundException if the resource has no assetName
            // entry; a null value is stored as null.
            this.AssetName = (string)resource[KEY_ASSETNAME];
        }

        internal static Entitlement CreateSingle(string profileId, ResponseData responseData)
        {
            // Stays null when the response has no resources. Otherwise only the first resource is
            // used and any others are ignored.
            Entitlement entitlement = null;

            if (!responseData.IsResourcesEmpty())
            {
                Dictionary<string, object> resourceData = responseData.resources[0];
                entitlement = Entitlement.Create(profileId, resourceData);
            }

            return entitlement;
        }

        internal static List<Entitlement> CreateMultiple(string profileId, ResponseData responseData)
        {
            // A response with no resources yields an empty list, not null.
            List<Entitlement> entitlements = new List<Entitlement>();
            if (!responseData.IsResourcesEmpty())
            {
                foreach (var info in responseData.resources)
                {
                    Entitlement entitlement = Entitlement.Create(profileId, info);
                    entitlements.Add(entitlement);
                }
            }

            return entitlements;
        }

        internal static Entitlement Create(string profileId, Dictionary<string, object> resultInfo)
        {
            return new Entitlement(profileId, resultInfo);
        }

        public void Save(Action<Entitlement, FENRERENError> callback)
        {
            // Syncing first copies AssetName into ResourceData, so the dictionary sent with the
            // update carries the current value.
            this.SyncResourceData();
            CollectionManager.Instance.UpdateEntitlement(this, (Entitlement entitlement, FENRERENError error) =>
            {
                // UpdateValues ignores a null result, so this instance keeps its current values.
                // The caller always gets this instance back, not the object built from the
                // response.
                this.UpdateValues(entitlement);
                if (callback != null)
                {
                    callback(this, error);
                }
            });
        }

        /**
         * Refreshes the entitlement with the latest data from the server.
         * @param includeCustom Whether or not to include customized data.
         * @param callback A Callback containing a reference to this entitlement, updated with the
         * latest data from the server, and a FENRERENError if there was any error updating.
         */
        public void Refresh(bool includeCustom, Action<Entitlement, FENRERENError> callback)
        {
            // Looks the entitlement up again by its profile and Id, then reloads this instance in
            // place rather than returning a new one.
            CollectionManager.Instance.GetEntitlement(this.ProfileId, this.Id, includeCustom, (Entitlement entitlement, FENRERENError error) =>
            {
                this.UpdateValues(entitlement);
                if (callback != null)
                {
                    callback(this, error);
                }
            });
        }

        /// <summary>
        /// Re-runs Initialize on the updated object's resource dictionary, so AssetName and base
        /// fields are overwritten.
        /// </summary>
        private void UpdateValues(Entitlement updated)
        {
            if (updated != null)
            {
                this.Initialize(updated.ResourceData);
            }
        }

        protected internal override void SyncResourceData()
        {
            base.SyncResourceData();
            // A null AssetName leaves any existing assetName entry in ResourceData unchanged
            // rather than removing it.
            if (this.AssetName != null)
            {
                this.ResourceData[KEY_ASSETNAME] = this.AssetName;
            }
        }

        override public string ToString()
        {
            return string.Format("ENTITLEMENT:\n{0},\nAssetName={1},\nProfileId={2}", base.ToString(), this.AssetName, this.ProfileId);
        }

        /// <summary>
        /// Adds no fields of its own; only what the base class writes is stored.
        /// </summary>
        protected void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

    }
}
