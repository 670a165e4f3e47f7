/*
 * Keeps an in-memory cache of user profiles for one identity, keyed by profile id, and tracks
 * which profile is current. The constructors fill the cache and pick the current profile. Lookups
 * and SetCurrent read only the cache. Create and GetById call UserManager.Instance, and their
 * completion delegates update the cache before handing the result to the caller's callback.
 * GetProfileById is a static path that fetches a profile without any cache.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FENREREN.Core.Utils;

namespace FENREREN.Core.Users
{
    [Serializable]
    public class UserProfiles: FENRERENSerializableData
    {
        /// <summary>
        /// Keyed by profile id; the completion delegates in Create and GetById write to it after
        /// construction.
        /// </summary>
        private Dictionary<String, UserProfile> CachedProfiles { get; set; }

        internal String IdentityId { get; set; }

        public UserProfile Current { get; internal set; }

        /// <summary>
        /// Current becomes whichever entry the dictionary enumerates first; with an empty
        /// dictionary Current stays null.
        /// </summary>
        internal UserProfiles(Dictionary<String, UserProfile> profiles, String identityId)
        {
            this.CachedProfiles = profiles;
            this.IdentityId = identityId;

            // Set the first profile as the current
            foreach( string id in profiles.Keys )
            {
                Current = profiles[ id ];
                break;
            }
        }

        /// <summary>
        /// The cache starts with just this profile, which is also made current.
        /// </summary>
        internal UserProfiles(UserProfile profile, String identityId)
        {
            this.CachedProfiles = new Dictionary<string, UserProfile>();
            this.CachedProfiles.Add(profile.Id, profile);
            this.Current = profile;
            this.IdentityId = identityId;
        }

        public UserProfiles(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        

        /// <summary>
        /// An unknown id gives null rather than an exception; only a null id throws.
        /// </summary>
        public UserProfile GetCachedProfileById(String profileId)
        {
            if (profileId == null)
            {
                throw new ArgumentNullException("profileId");
            }

            if (this.CachedProfiles.ContainsKey(profileId))
            {
                return this.CachedProfiles[profileId];
            }

            return null;
        }

        /// <summary>
        /// Copies the entries into a new dictionary, so adding to or removing from the result
        /// leaves the cache as it was; the UserProfile objects themselves are the same instances.
        /// </summary>
        public Dictionary<String, UserProfile> GetCachedProfiles()
        {
            if (this.CachedProfiles != null)
            {
                Dictionary<string, FENREREN.Core.Users.UserProfile> temp = new Dictionary<string, UserProfile>();
                foreach( string userId in this.CachedProfiles.Keys )
                {
                    temp.Add( userId, this.CachedProfiles[ userId ] );
                }

                return temp;
            }
            return null;
        }

        /// <summary>
        /// An id that isn't cached leaves Current unchanged, with no error.
        /// </summary>
        public void SetCurrent(String profileId)
        {
            if (profileId == null)
            {
                throw new ArgumentNullException("profileId");
            }

            if (this.CachedProfiles.ContainsKey(profileId))
            {
                this.Current = this.CachedProfiles[profileId];
            }
        }

        /// <summary>
        /// Only a non-null profile is cached, using Add, which throws if that id is already
        /// present; the callback gets the error in both branches.
        /// </summary>
        public void Create(Dictionary<string, Object> extraParams, Action<UserProfile, FENRERENError> callback)
        {
            UserManager.Instance.CreateProfileInternal(extraParams, this.IdentityId, delegate (UserProfile profileResources, String identityId, FENRERENError error)
            {
                if (profileResources != null)
                {

                    this.CachedProfiles.Add(profileResources.Id, profileResources);
                    if (callback != null)
                    {
                        callback(profileResources, error);
                    }
                }
                else
                {
                    if (callback != null)
                    {
                        callback(null, error);
                    }
                }
            });
        }

        /// <summary>
        /// The delegate assigns through the indexer, which adds or replaces the entry, so fetching
        /// the same id twice doesn't throw the way Add would.
        /// </summary>
        public void GetById(String profileId, Boolean includeCustom, Action<UserProfile, FENRERENError> callback)
        {
            if (profileId == null)
            {
                throw new ArgumentNullException("profileId");
            }

            UserManager.Instance.GetProfileInternal(this.IdentityId, profileId, includeCustom, delegate (UserProfile profileResources, FENRERENError error)
            {
                // Keep cached profile up to date
                this.CachedProfiles[profileId] = profileResources;
                if (callback != null)
                {
                    callback(profileResources, error);
                }
            });
        }

        /// <summary>
        /// Always asks for custom data (true) and doesn't read or write any cached profiles.
        /// </summary>
        internal static void GetProfileById(String profileId, String identityId, Action<UserProfile, FENRERENError> callback)
        {
            UserManager.Instance.GetProfileInternal( identityId, profileId, true, delegate ( UserProfile profileResources, FENRERENError error )
            {
                if( callback != null )
                {
                    callback( profileResources, error );
                }
            } );
        }

        protected void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// The current id prints as empty when no profile is current.
        /// </summary>
        public override String ToString()
        {
            String currProfId = null;
            if( this.Current != null )
            {
                currProfId = this.Current.Id;
            }
            return String.Format("USER PROFILES:\nCurrent Profile ID={0},\nCachedProfiles={1}", currProfId, Util.Print(this.CachedProfiles));
        }
    }
}
