/*
 * Keeps a process-wide current user and builds User objects from profiles fetched through
 * UserManager. Every constructor assigns Current, and the setter notifies OnLoaded subscribers on
 * each non-null assignment. Most paths then persist Current to a file cache, which
 * LoadCurrentFromCache reads back. Lookups chain asynchronous calls: login info resolves to an
 * identity id, the identity to profiles, and profiles are grouped by user id. When several users
 * share one identity, each user id is fetched in turn to learn its own identity id before Users
 * are built.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using FENREREN.Core.Storage;
using FENREREN.Core.Utils;

namespace FENREREN.Core.Users
{
    /// <summary>
    /// SaveCurrentToCache serializes the whole user into the file cache. The SerializationInfo
    /// constructor is the way back, and it makes the restored object Current.
    /// </summary>
    [Serializable]
    public class User : FENRERENSerializableData
    {
        /// <summary>
        /// On user load invoker.
        /// </summary>
        internal static OnUserLoad OnUserLoadInvoker;

        /// <summary>
        ///  On user load delegate.
        /// </summary>
        /// <param name="current"></param>
        public delegate void OnUserLoad(User current);

        /// <summary>
        /// Gets or sets the current.
        /// </summary>
        /// <value>The current.</value>
        static User sCurrent { get; set; }
        /// <summary>
        /// Gets or sets the current.
        /// </summary>
        /// <value>The current.</value>
        public static User Current
        {
            get
            {
                return sCurrent;
            }
            private set
            {
                sCurrent = value;
                // Notification runs on every non-null assignment, even when the same instance is
                // reassigned, and is skipped for null. Handlers already see the new Current.
                if (sCurrent != null && OnUserLoadInvoker != null)
                {
                    OnUserLoadInvoker(Current);
                }
            }
        }

        public class UserArgs : EventArgs
        {
            /// <summary>
            /// Gets or sets the current.
            /// </summary>
            /// <value>The current.</value>
            public User Current { get; set; }

            public UserArgs()
            {
            }
        }

        /// <summary>
        /// Raised when user updated.
        /// </summary>
        public static event OnUserLoad OnLoaded {
            // Subscribers are stored in the static OnUserLoadInvoker, so subscriptions last for
            // the process and are not tied to any User instance.
            add {
                OnUserLoadInvoker += value;
            }
            remove {
                OnUserLoadInvoker -= value;
            }
        }

        public static UserProfile CurrentProfile
        {
            get
            {
                // Null when no user is loaded; otherwise the profile the current user's Profiles
                // marks as current.
                if (IsCurrentExist())
                {
                    return Current.Profiles.Current;
                }
                return null;
            }
            private set
            {
            }
        }

        /// <summary>
        /// Gets the user id.
        /// </summary>
        /// <value>The user id.</value>
        public string UserId { get; private set; }

        public UserProfiles Profiles { get; private set; }

        /// <summary>
        /// Gets the identity id.
        /// </summary>
        /// <value>The identity id.</value>
        internal string IdentityId { get; private set; }

        /// <summary>
        /// Makes the new user Current before caching it, so OnLoaded handlers run before the cache
        /// write starts.
        /// </summary>
        internal User(UserProfile profile, string identityId)
        {
            Profiles = new UserProfiles(profile, identityId);
            UserId = profile.UserId;
            IdentityId = identityId;
            Current = this;
            SaveCurrentToCache();
        }

        /// <summary>
        /// Takes UserId from the first key, so all entries are expected to share one user id. An
        /// empty dictionary makes the helper return an empty string, and profiles[key] then throws
        /// KeyNotFoundException.
        /// </summary>
        internal User(Dictionary<string, UserProfile> profiles, string identityId, bool saveCurrent = true)
        {
            string key = GetProfileKeyFromProfile(profiles);
            UserId = profiles[key].UserId;
            IdentityId = identityId;
            // When reloading the user who is already Current, each incoming profile with a cached
            // counterpart of the same id keeps that copy's EnergyBank and Store. The rest comes
            // from the new profiles. The incoming profile objects are modified in place.
            if (IsCurrentExist() && Current.UserId.Equals(UserId))
            {
                foreach (UserProfile profile in profiles.Values)
                {
                    UserProfile cachedProfile = Current.Profiles.GetCachedProfileById(profile.Id);
                    if (cachedProfile != null)
                    {
                        profile.EnergyBank = cachedProfile.EnergyBank;
                        profile.Store = cachedProfile.Store;
                    }
                }
            }
            Profiles = new UserProfiles(profiles, identityId);
            Current = this;
            // GetUsersByLoginInfo passes false when building several users, so the cache is
            // written once after all of them.
            if (saveCurrent)
            {
                SaveCurrentToCache();
            }
        }

        /// <summary>
        /// The base restores the data, then the restored user becomes Current and fires OnLoaded,
        /// without writing the cache again.
        /// </summary>
        internal User(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Current = this;
        }

        /// <summary>
        /// Returns the first key in enumeration order, or an empty string for an empty dictionary.
        /// Dictionary order is unspecified, so no particular key is preferred.
        /// </summary>
        string GetProfileKeyFromProfile(Dictionary<string, UserProfile> profiles)
        {
            foreach (string key in profiles.Keys)
            {
                return key;
            }
            return string.Empty;
        }

        public static bool IsCurrentProfileExist()
        {
            if (CurrentProfile == null)
            {
                return false;
            }
            return true;
        }

        public static bool IsCurrentExist()
        {
            if (Current == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the current user.
        /// </summary>
        /// <param name="user">User.</param>
        public static void SetCurrent(User user)
        {
            // Rejecting null before assignment means neither OnLoaded nor the cache write ever
            // sees a null user.
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            Current = user;
            SaveCurrentToCache();
        }

        /// <summary>
        /// Create an anonymous user.
        /// </summary>
        /// <param name="custom">Custom field data of the anonymous user.</param>
        /// <param name="callback">An event triggered after creating anonymous user.</param>
        public static void CreateAnonymous(Dictionary<string, object> custom, Action<User, FENRERENError> callback)
        {
            // A User is built only for a non-null profile, and only when a callback is given.
            // Building it makes it Current and caches it before the callback runs. With a null
            // callback, Current is left unchanged. The error argument is passed through even on
            // success.
            UserManager.Instance.CreateAnonymousUser(custom, (profile, identityId, error) =>
            {
                if (callback != null)
                {
                    if (profile != null)
                    {
                        callback(new User(profile, identityId), error);
                    }
                    else
                    {
                        callback(null, error);
                    }
                }
            });
        }

        /// <summary>
        /// Create a registered user.
        /// </summary>
        /// <param name="loginInfo">UserLoginInfo of the user.</param>
        /// <param name="custom">Custom field data of the user.</param>
        /// <param name="callback">An event triggered after creating user.</param>
        public static void Create(UserLoginInfo loginInfo, Dictionary<string, object> custom, Action<User, FENRERENError> callback)
        {
            // Null login info throws ArgumentException synchronously, before any request.
            IsIdentityValid(loginInfo);
            // Called on the caller's object before the existence check, so the check and the
            // creation use the same login info.
            loginInfo.RemoveAnonyInfoForCreateRegisteredUser();
            HasUserWithLoginInfo(loginInfo, (bool userExists) =>
            {
                // Only an identity with at least one profile blocks creation. Failed lookups count
                // as no user, so creation is still attempted.
                if (userExists)
                {
                    if (callback != null)
                    {
                        callback(null, FENRERENError.USER_EXIST_WITH_IDENTITY_ERROR);
                    }
                    return;
                }
                else
                {
                    UserManager.Instance.CreateUser(custom, loginInfo, (profile, identityId, error) =>
                    {
                        if (callback != null)
                        {
                            if (profile != null)
                            {
                                callback(new User(profile, identityId), error);
                            }
                            else
                            {
                                callback(null, error);
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Reports whether any profile exists for the login info, without building users or
        /// changing Current and the cache.
        /// </summary>
        static void HasUserWithLoginInfo(UserLoginInfo loginInfo, Action<bool> callback)
        {
            UserManager.Instance.GetIdentityIdByLoginInfo(loginInfo, (identityId, error) =>
            {
                // A failed identity lookup reports false, and so does a failed or empty profile
                // lookup.
                if (error != null)
                {
                    callback(false);
                    return;
                }
                UserManager.Instance.GetAllProfilesByIdentity(identityId, (profiles, userId, profilesError) =>
                {
                    callback(profilesError == null && profiles != null && profiles.Count > 0);
                });
            });
        }

        /// <summary>
        /// Get users by login information.
        /// </summary>
        /// <param name="loginInfo">UserLoginInfo of the user.</param>
        /// <param name="callback">An event triggered after getting users.</param>
        public static void GetUsersByLoginInfo(UserLoginInfo loginInfo, Action<List<User>, FENRERENError> callback)
        {
            IsIdentityValid(loginInfo);
            UserManager.Instance.GetIdentityIdByLoginInfo(loginInfo, (identityId, error) =>
            {
                if (error == null)
                {
                    UserManager.Instance.GetAllProfilesByIdentity(identityId, (profiles, userId, allProfilesError) =>
                    {
                        if (allProfilesError == null)
                        {
                            // No profiles yields an empty list with a null error, not a null list.
                            if (profiles == null || profiles.Count < 1)
                            {
                                if (callback != null)
                                {
                                    callback(new List<User>(), allProfilesError);
                                }
                                return;
                            }
                            Dictionary<string, Dictionary<string, UserProfile>> users = DistributeProfilesByUserId(profiles);
                            // A single user id needs no extra lookup: the login identity id is
                            // reused, and the constructor makes that user Current and caches it.
                            if (users.Count == 1)
                            {
                                List<User> userList = new List<User> {
                                    new User(users.Values.First(), identityId)
                                };
                                if (callback != null)
                                {
                                    callback(userList, allProfilesError);
                                }
                            }
                            else
                            {
                                // Several user ids share this identity, so each user's own
                                // identity id is fetched. Failures collect in responseError, and
                                // users whose lookup failed are left out of the list.
                                Dictionary<string, string> userIdIdentityDict = new Dictionary<string, string>();
                                List<FENRERENError> responseError = new List<FENRERENError>();
                                GetAllUsersByUserIds(0, new List<string>(users.Keys), userIdIdentityDict, responseError, (userIdentityDict, getAllUserError) =>
                                {
                                    // When every lookup failed, the callback gets null plus all
                                    // collected errors joined.
                                    if (userIdentityDict.Count == 0)
                                    {
                                        if (callback != null)
                                        {
                                            callback(null, FENRERENError.ConcatFENRERENError(getAllUserError));
                                        }
                                        return;
                                    }
                                    List<User> userList = new List<User>();
                                    foreach (string key in users.Keys)
                                    {
                                        if (userIdentityDict.ContainsKey(key))
                                        {
                                            // Built with saveCurrent false, so each user becomes
                                            // Current in turn and fires OnLoaded. The last one
                                            // built stays Current and is cached once below.
                                            userList.Add(new User(users[key], userIdentityDict[key], false));
                                        }
                                    }
                                    if (userList.Count > 0)
                                    {
                                        SaveCurrentToCache();
                                    }
                                    if (callback != null)
                                    {
                                        callback(userList, FENRERENError.ConcatFENRERENError(getAllUserError));
                                    }
                                });
                            }
                        }
                        else if (callback != null)
                        {
                            callback(null, allProfilesError);
                        }
                    });
                }
                else if (callback != null)
                {
                    callback(null, error);
                }
            });
        }

        /// <summary>
        /// Walks userIds one request at a time, recursing from each response, so lookups never
        /// overlap. It finishes when successes plus failures equal the id count; e.g. three ids
        /// with one failure reach 2 + 1 = 3 after the third response. An index at or past the end
        /// calls back immediately, which also covers an empty list.
        /// </summary>
        static void GetAllUsersByUserIds(
            int index,
            List<string> userIds,
            Dictionary<string, string> userIdentityDict,
            List<FENRERENError> responseError,
            Action<Dictionary<string, string>, List<FENRERENError>> callback)
        {
            if (index < userIds.Count)
            {
                string userId = userIds[index];
                UserManager.Instance.GetUserById(userId, (userInfo, getUserError) =>
                {
                    if (getUserError == null && userInfo != null)
                    {
                        userIdentityDict[userInfo.Id] = userInfo.IdentityId;
                    }
                    else
                    {
                        responseError.Add(getUserError);
                    }
                    if (userIdentityDict.Count + responseError.Count == userIds.Count)
                    {
                        if (callback != null)
                        {
                            callback(userIdentityDict, responseError);
                        }
                    }
                    else
                    {
                        GetAllUsersByUserIds(++index, userIds, userIdentityDict, responseError, callback);
                    }
                });
            }
            else
            {
                if (callback != null)
                {
                    callback(userIdentityDict, responseError);
                }
            }
        }

        /// <summary>
        /// Groups profiles into user id, then profile id, then profile; e.g. A and B of u1 and C of
        /// u2 give {u1: {A, B}, u2: {C}}. Inner keys are each profile's own Id, not the input keys.
        /// Two profiles with the same Id under one user make Add throw ArgumentException.
        /// </summary>
        static Dictionary<string, Dictionary<string, UserProfile>> DistributeProfilesByUserId(Dictionary<string, UserProfile> profiles)
        {
            Dictionary<string, Dictionary<string, UserProfile>> map = new Dictionary<string, Dictionary<string, UserProfile>>();
            foreach (string key in profiles.Keys)
            {
                UserProfile profile = profiles[key];
                Dictionary<string, UserProfile> userProfiles;
                if (map.ContainsKey(profile.UserId))
                {
                    userProfiles = map[profile.UserId];
                    userProfiles.Add(profile.Id, profile);
                }
                else
                {
                    userProfiles = new Dictionary<string, UserProfile>();
                    userProfiles.Add(profile.Id, profile);
                }
                map[profile.UserId] = userProfiles;
            }
            return map;
        }

        /// <summary>
        /// Get user profile by using user Information.
        /// </summary>
        /// <param name="userId">User Id string.</param>
        /// <param name="callback">An event triggered after getting user info.</param>
        public static void GetUserById(string userId, Action<User, FENRERENError> callback)
        {
            // Null is rejected before any request. A User is built only when a callback exists and
            // every profile loads. That user becomes Current and is cached.
            if (userId == null)
            {
                throw new ArgumentNullException("userId");
            }
            UserManager.Instance.GetUserById(userId, (userInfo, error) =>
            {
                if (error == null && userInfo != null)
                {
                    GetAllProfiles(userInfo, (profileDict, error2) =>
                    {
                        if (callback != null)
                        {
                            if (error2 == null)
                            {
                                callback(new User(profileDict, userInfo.IdentityId, true), error);
                            }
                            else
                            {
                                callback(null, error2);
                            }
                        }
                    });
                }
                else if (callback != null)
                {
                    callback(null, error);
                }
            });
        }

        /// <summary>
        /// Starts one request per listed profile id without waiting, and counts responses in the
        /// shared count variable. The callback fires once, on the response that brings count up to
        /// the profile count. Successes are keyed by their Id. The first error is kept, and later
        /// errors' messages are appended to it, so one error carries them all. GetUserById then
        /// treats any error as a failure.
        /// </summary>
        static void GetAllProfiles(UserInfo userInfo, Action<Dictionary<string, UserProfile>, FENRERENError> callback)
        {
            Dictionary<string, UserProfile> profiles = new Dictionary<string, UserProfile>();
            int count = 0;
            FENRERENError errorResposne = null;
            for (int i = 0; i < userInfo.Profiles.Count; i++)
            {
                UserProfiles.GetProfileById(userInfo.Profiles[i], userInfo.IdentityId, (profileResources, error2) =>
                {
                    count++;
                    if (error2 == null)
                    {
                        profiles.Add(profileResources.Id, profileResources);
                    }
                    else if (errorResposne == null)
                    {
                        errorResposne = error2;
                    }
                    else
                    {
                        for (int j = 0; j < error2.Messages.Count; j++)
                        {
                            errorResposne.Messages.Add(error2.Messages[j]);
                        }
                    }

                    if (count == userInfo.Profiles.Count)
                    {
                        if (callback != null)
                        {
                            callback(profiles, errorResposne);
                        }
                    }
                });
            }
        }

        public void AddLoginInfo(UserLoginInfo loginInfo, Action<FENRERENError> callback)
        {
            // Null login info is rejected before the request links it to this user's identity id.
            // The callback is handed to UserManager unchanged.
            if (loginInfo == null)
            {
                throw new ArgumentNullException("loginInfo");
            }
            IsIdentityValid(loginInfo);
            UserManager.Instance.AddLoginInfo(IdentityId, loginInfo, callback);
        }

        /// <summary>
        /// Update user information.
        /// </summary>
        /// <param name="contact">Contact object containing the user information to be updated.</param>
        /// <param name="callback">An event triggered after updating userInfo.</param>
        public void UpdateUserInformation(Contact contact, Action<Contact, FENRERENError> callback)
        {
            if (contact == null)
            {
                // A null contact throws ArgumentException, not ArgumentNullException. The update
                // is keyed by this user's UserId.
                throw new ArgumentException("Contact cannot be null");
            }
            UserManager.Instance.UpdateUserInfo(UserId, contact, callback);
        }

        /// <summary>
        /// Throws if the specified loginInfo is null.
        /// </summary>
        /// <param name="loginInfo">Login info.</param>
        internal static void IsIdentityValid(UserLoginInfo loginInfo)
        {
            if (loginInfo == null)
            {
                throw new ArgumentException("identities cannot be null");
            }
        }

        /// <summary>
        /// Saves the current user to cache
        /// </summary>
        internal static void SaveCurrentToCache()
        {
            // Does nothing when no user is Current. Exceptions from SetObject or Save are caught
            // and logged, and the save outcome reaches only the log, so callers never learn
            // whether it was written.
            if (Current != null)
            {
                FileCacheService cache = StorageManager.GetFileCache("USER_PROFILE_STORAGE_KEY", true);
                try
                {
                    cache.SetObject("USERS_CACHE_KEY", Current);
                    cache.Save((success) =>
                    {
                        if (success)
                        {
                            Logger.I("Saved current user to file cache");
                        }
                        else
                        {
                            Logger.E("Error occurred while saving current user to file cache");
                        }
                    });

                }
                catch (Exception e)
                {
                    Logger.E("Failed to save current user to file cache due to exception: " + e);
                }
            }
        }

        /// <summary>
        /// Loads the current user from cache
        /// </summary>
        /// <param name="callback"></param>
        internal static void LoadCurrentFromCache(Action<User, FENRERENError> callback)
        {
            // A missing cache or a missing key calls back with (null, null) without touching
            // Current. If the key exists but the read or cast fails, the failure is logged and the
            // callback gets whatever Current already held. The error argument is null on every
            // path.
            if (StorageManager.FileCache.ContainsKey("USER_PROFILE_STORAGE_KEY"))
            {
                FileCacheService cache = StorageManager.GetFileCache("USER_PROFILE_STORAGE_KEY", false);
                if (cache.HasKey("USERS_CACHE_KEY"))
                {
                    try
                    {
                        // Assigning through the setter fires OnLoaded for the restored user.
                        Current = (User)cache.GetObject("USERS_CACHE_KEY");
                        Logger.I("Loaded current user from file cache");
                    }
                    catch (Exception)
                    {
                        Logger.W("Failed to load current user from file cache");
                    }
                    if (callback != null)
                    {
                        callback(Current, null);
                    }
                }
                else if (callback != null)
                {
                    callback(null, null);
                }
            }
            else if (callback != null)
            {
                callback(null, null);
            }
        }

        public override string ToString()
        {
            return string.Format("USER:\nUserId={0},\nProfiles={1}", UserId, Profiles);
        }

        /// <summary>
        /// Declared with new, so it hides the base method and only forwards to it. The serialized
        /// data is exactly what the base writes.
        /// </summary>
        protected new void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
