namespace FENREREN.Core
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using FENREREN.Core.Storage;
    using FENREREN.Core.Utils;

    /// <summary>
    /// Base entity for FENREREN API.
    /// </summary>
    [Serializable]
    public abstract class FENRERENModel : FENRERENSerializableData
    {
        /// <summary>
        /// The id key.
        /// </summary>
        private static readonly string KEY_ID = "_id";

        /// <summary>
        /// The Created key.
        /// </summary>
        private static readonly string KEY_CREATED = "createdAt";

        /// <summary>
        /// The LastUpdated key.
        /// </summary>
        private static readonly string KEY_LASTUPDATED = "lastUpdatedAt";

        /// <summary>
        /// The LastUpdatedBy key.
        /// </summary>
        private static readonly string KEY_LASTUPDATEDBY = "lastUpdatedBy";

        /// <summary>
        /// The key to idenfity the custom data.
        /// </summary>
        private static readonly string KEY_CUSTOM = "custom";

        /// <summary>
        /// Initializes a new instance of the <see cref="FENRERENModel"/> class.
        /// </summary>
        /// <param name="resource">Resource.</param>
        internal FENRERENModel(Dictionary<string, object> resource)
        {
            this.Initialize(resource);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FENRERENModel"/> class.
        /// </summary>
        /// <param name="info"> Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        internal FENRERENModel(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public string Id
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the date the entity created in server.
        /// </summary>
        /// <value>The created date.</value>
        public DateTime? CreatedAt
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the date the entity was last updated in server.
        /// </summary>
        /// <value>The last updated date.</value>
        public DateTime? LastUpdatedAt
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets who performed the last update on this entity. Could be 'System' or it's a member id.
        /// </summary>
        /// <value>The last updated by.</value>
        internal string LastUpdatedBy
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the custom data on this model.
        /// <seealso cref="GetCustom"/>.
        /// </summary>
        /// <value>Teh custom data.</value>
        protected internal Dictionary<string, object> Custom
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the raw representation of this model resource.
        /// </summary>
        /// <value>The resource data.</value>
        [SkipSerialization]
        protected internal Dictionary<string, object> ResourceData
        {
            get;
            set;
        }

        /// <summary>
        /// Initialize this model with library defined properties and custom values from the server.
        /// </summary>
        /// <param name="resource">A dictionary containing the resource data.</param>
        internal virtual void Initialize(Dictionary<string, object> resource)
        {
            // The caller's dictionary is kept by reference, not copied, so SyncResourceData later
            // writes into that same dictionary.
            this.ResourceData = resource;
            if (resource != null)
            {
                // A key missing from the resource leaves the matching property as it was, which is
                // null on a fresh instance.
                if (resource.ContainsKey(KEY_ID))
                {
                    Dictionary<string, object> metadata = resource[KEY_ID] as Dictionary<string, object>;
                    // The id arrives nested as {"_id": {"$oid": ...}}, and SyncResourceData writes
                    // it back in the same shape.
                    this.Id = (string)metadata["$oid"];
                }

                if (resource.ContainsKey(KEY_CUSTOM))
                {
                    // Custom becomes the same dictionary object as resource["custom"]. A value of
                    // any other type throws InvalidCastException.
                    this.Custom = (Dictionary<string, object>)resource[KEY_CUSTOM];
                }

                if (resource.ContainsKey(KEY_CREATED))
                {
                    var created = resource[KEY_CREATED] as Dictionary<string, object>;
                    // Timestamps arrive wrapped as {"dateTime": ...}. Convert.ToDateTime parses
                    // the string using the current thread culture.
                    this.CreatedAt = Convert.ToDateTime(created["dateTime"].ToString());
                }

                if (resource.ContainsKey(KEY_LASTUPDATED))
                {
                    var lastUpdated = resource[KEY_LASTUPDATED] as Dictionary<string, object>;
                    this.LastUpdatedAt = Convert.ToDateTime(lastUpdated["dateTime"].ToString());
                }

                if (resource.ContainsKey(KEY_LASTUPDATEDBY))
                {
                    this.LastUpdatedBy = (string)resource[KEY_LASTUPDATEDBY];
                }
            }
        }

        /// <summary>
        /// Retrieves a stored value from the <see cref="Custom"/> data.
        /// </summary>
        /// <returns>The requested custom data stored on this entity, null or a defaultValue if no value is present.</returns>
        /// <param name="key">The key name to retrieve.</param>
        /// <param name="defaultValue">Default value to return if it's missing in <see cref="Custom"/>.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the key is null.</exception>
        public object GetCustom(string key, object defaultValue = null)
        {
            // An empty key is rejected as well as a null one, and both throw
            // ArgumentNullException.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            // A key that is present with a null value returns null, not defaultValue.
            object val = defaultValue;
            if (this.Custom != null && this.Custom.ContainsKey(key))
            {
                val = this.Custom[key];
            }

            return val;
        }

        /// <summary>
        /// Checks if the specified key exists on the <see cref="Custom"/> data.
        /// </summary>
        /// <returns><c>true</c>, if the key exists on the custom data, <c>false</c> otherwise.</returns>
        /// <param name="key">The key name to check for in the customer properties.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the key is null.</exception>
        public bool ContainsCustom(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            return this.Custom != null && this.Custom.ContainsKey(key);
        }

        /// <summary>
        /// Retrieves all custom values from the <see cref="Custom"/> of this entity.
        /// </summary>
        /// <returns>A dictionary with all the custom values of this entity.</returns>
        public Dictionary<string, object> GetAllCustom()
        {
            // This returns a shallow copy, so adding or removing keys on the result leaves Custom
            // unchanged, but the values themselves are shared. A null Custom gives an empty
            // dictionary, never null.
            return this.Custom == null ? new Dictionary<string, object>() : new Dictionary<string, object>(this.Custom);
        }

        /// <summary>
        /// Synchronizes the Resource data with the FENREREN defined properties.
        /// </summary>
        protected internal virtual void SyncResourceData()
        {
            // Only non-null properties are written, and existing keys are overwritten. No key is
            // ever removed, so a property that is null keeps whatever value ResourceData already
            // held for its key.
            if (this.ResourceData == null)
            {
                this.ResourceData = new Dictionary<string, object>();
            }

            if (this.Id != null)
            {
                var id = new Dictionary<string, object>();
                id["$oid"] = this.Id;
                this.ResourceData[KEY_ID] = id;
            }

            if (this.Custom != null)
            {
                // Custom is stored by reference, so later changes to Custom show up in
                // ResourceData without another sync.
                this.ResourceData[KEY_CUSTOM] = this.Custom;
            }

            if (this.CreatedAt != null)
            {
                var created = new Dictionary<string, object>();
                created["dateTime"] = CreatedAt.Print();
                this.ResourceData[KEY_CREATED] = created;
            }

            if (this.LastUpdatedAt != null)
            {
                var updatedAt = new Dictionary<string, object>();
                updatedAt["dateTime"] = LastUpdatedAt.Print();
                this.ResourceData[KEY_LASTUPDATED] = updatedAt;
            }

            if (this.LastUpdatedBy != null)
            {
                this.ResourceData[KEY_LASTUPDATEDBY] = this.LastUpdatedBy;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="FENRERENModel"/>.
        /// </summary>
        /// <returns>A System.String</returns>
        public override string ToString()
        {
            return string.Format("ID={0}, Custom={1}, CreatedAt={2}, LastUpdatedAt={3}", this.Id, this.Custom.Print(), CreatedAt.Print(), LastUpdatedAt.Print());
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">Info.</param>
        /// <param name="context">Context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
