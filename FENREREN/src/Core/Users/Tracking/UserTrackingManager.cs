/*
 * Decides whether each tracking request (device profile, logged-in user or anonymous user) runs
 * now or waits in a queue, and starts the matching TrackingController coroutine when it runs.
 * Requests are wrapped in typed packages. Process sends a device package as soon as
 * FENRERENMain.RestClient exists, but holds user and anonymous packages until zendatix_client_id
 * is set. Each device profile reply calls Process(null), which drains the queue once the id is
 * known. A lifecycle listener sends the first queued device package on platform start, resends the
 * profile on resume if it changed, and saves the current user on pause and quit.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using FENREREN.Core.Users;
using FENREREN.Core.Utils;
using FENREREN.Core.Network;

namespace FENREREN.Core.Users.Tracking
{

    /// <summary>
    /// Reached only through Instance, so the queue, the controller and the client id live on one
    /// shared object for all callers.
    /// </summary>
    internal class UserTrackingManager
    {
        private const string FENRERENResponseGameName = "FENREREN_Game_Object";

        private static UserTrackingManager sInstance;
        private TrackingController mController;
        private DeviceProfile mDeviceProfile;
        /// <summary>
        /// Message text for a missing identity id.
        /// </summary>
        private const string MISSING_FENREREN_IDENTITY_ID = "Missing fenreren user id. Please get user id by using UserTrackingManager";

        /// <summary>
        /// StartProcess reads this tag to choose the cast and the handler; each package constructor
        /// sets it to match its own class.
        /// </summary>
        public enum PackageType : int
        {
            DeviceProfile
            , UserProfile
            , AnonProfile
        }

        /// <summary>
        /// While this is null, user and anonymous packages are queued; Process and IsClientIdReady
        /// treat any non-null value as ready.
        /// </summary>
        internal string zendatix_client_id;

        internal static UserTrackingManager Instance
        {
            get {
                // Lazily created; the constructor throws if settings are not ready, so first
                // access must follow platform init.
                if (sInstance == null) {
                    sInstance = new UserTrackingManager();
                }
                return sInstance;
            }
        }

        //--------------------LIFE CYCLE-------------------
        [LifecycleListener]
        internal class Lifecycle : ILifecycleListener
        {
            UserTrackingManager userService;

            /// <summary>
            /// Resolving Instance here means the listener itself throws if it is constructed before
            /// FENRERENMain.Settings holds a device profile.
            /// </summary>
            public Lifecycle()
            {
                userService = UserTrackingManager.Instance;
            }

            #region ILifecycleListener implementation

            public void OnAwake()
            {}

            public void OnStart()
            {}

            public void OnPlatformStart()
            {
                // Sends the device profile queued before the platform started, so the client id
                // can arrive.
                userService.StartDeviceProfileTrack();
            }

            public void OnApplicationPause()
            {
                FENREREN.Core.Users.User.SaveCurrentToCache();
            }

            public void OnApplicationResume()
            {
                // On resume the profile is resent only if it changed since the last send.
                UserTrackingManager.Instance.SendDeviceProfile(delegate(FENRERENError error) {
                    if(error == null) {
                        EventArgs args = new EventArgs ();
                        if(FENRERENMain.InitProfileInvoker != null) {
                            // The invoker is raised only after a resume send that succeeded or was
                            // skipped as unchanged, with this listener as sender.
                            FENRERENMain.InitProfileInvoker (this, args);
                        }
                    } else {
                        Logger.C("FENRERENMain: Failed to send Device Profile");
                    }
                });
            }

            public void OnApplicationQuit()
            {
                FENREREN.Core.Users.User.SaveCurrentToCache();
            }

            #endregion

        }
        #region Package handling

        /// <summary>
        /// Common base for queued requests; timestamp is the local time the package was built, and
        /// type drives dispatch.
        /// </summary>
        internal class BasePackage {
            internal BasePackage() {
                this.timestamp = DateTime.Now;
            }
            internal DateTime timestamp { get; set; }
            internal PackageType type { get; set; }
        }

        internal class AnonymousInfoPackage : BasePackage {
            internal AnonymousInfoPackage(HttpResultResponse resultResponse) 
            {
                this.resultResponse = resultResponse;
                this.type = PackageType.AnonProfile;
            }
            internal HttpResultResponse resultResponse { get; set; }
        }

        internal class UserInfoPackage : BasePackage
        {
            internal UserInfoPackage(UserLoginInfo loginInfo, HttpResultResponse resultResponse)
            {
                this.LoginInfo = loginInfo;
                this.resultResponse = resultResponse;
                this.type = PackageType.UserProfile;
            }
            internal UserLoginInfo LoginInfo { get; set; }

            internal HttpResultResponse resultResponse { get; set; }
        }

        internal class DeviceInfoPackage : BasePackage
        {
            internal DeviceInfoPackage(Action<FENRERENError> callback)
            {
                this.callback = callback;
                this.type = PackageType.DeviceProfile;
            }
            internal Action<FENRERENError> callback { get; set; }
        }

        /// <summary>
        /// Holds requests that arrived before the client id or the REST client was available.
        /// </summary>
        List<BasePackage> packageQueue { get; set; }

        #endregion

        /// <summary>
        /// Throws before the queue is created when Settings or its DeviceProfile is null, so a
        /// failed construction leaves sInstance null and the next Instance access tries again.
        /// </summary>
        private UserTrackingManager()
        {
            mController = new TrackingController();
            mDeviceProfile = FENRERENMain.Settings != null ? FENRERENMain.Settings.DeviceProfile : null;
            if (mDeviceProfile == null) {
                throw new Exception("Platform init fail or API is called before Platform init finishes");
            }
            packageQueue = new List<BasePackage>();
        }

        internal void StartDeviceProfileTrack()
        {
            // Example: for a queue of User, Device A, Anon, Device B, the scan sets index to 3 and
            // then to 1, so Device A is removed and sent while Device B stays queued.
            int count = packageQueue.Count;
            int index = -1;
            // The scan runs backwards, so index ends on the earliest queued device package; others
            // stay queued.
            for (int i = count - 1; i >= 0; i--)
            {
                BasePackage package = packageQueue[i];
                if (package.type == PackageType.DeviceProfile)
                {
                    index = i;
                }
            }
            if(index != -1 && index >= 0) {
                BasePackage package = packageQueue[index];
                packageQueue.RemoveAt(index);
                StartProcess(package);
            }
        }

        /// <summary>
        /// A null package means flush the queue; a non-null one is either dispatched at once or
        /// appended to packageQueue.
        /// </summary>
        internal void Process(BasePackage package)
        {
            if (package == null)
            {
                if (IsClientIdReady()) {
                    int count = packageQueue.Count;
                    // Counting down from the end lets RemoveAt(i) leave lower indices intact; it
                    // also dispatches the newest package first, each going straight to
                    // StartProcess with no RestClient check.
                    for (int i = count - 1; i >= 0; i--)
                    {
                        BasePackage pack = packageQueue[i];
                        packageQueue.RemoveAt(i);
                        StartProcess(pack);
                    }
                }
            }
            else
            {
                // Device packages may go before the client id exists because they are what obtain
                // it.
                if(zendatix_client_id != null || IsClientIdReady() || package.type == PackageType.DeviceProfile) {
                    // Example: with the id still null, a Track call is appended, while a device
                    // package is sent only if the REST client already exists and otherwise waits
                    // for StartDeviceProfileTrack or a flush.
                    if(FENRERENMain.RestClient != null)
                        StartProcess(package);
                    else {
                        packageQueue.Add(package);
                    }
                }
                else {
                    packageQueue.Add(package);
                }
            }
        }

        internal bool IsClientIdReady()
        {
            // Any non-null id, including the failure marker, counts as ready.
            if (zendatix_client_id != null || (zendatix_client_id != null && zendatix_client_id.Equals("GET_CLIENT_ID_FAILED"))) {
                return true;
            }
            return false;
        }

        internal void StartProcess(BasePackage package)
        {
            // The casts hold because each package constructor sets type for its own class, so a
            // package built through those constructors matches its case.
            PackageType pType = package.type;
            switch (pType)
            {
                case PackageType.AnonProfile:
                    AnonymousInfoPackage pAnon = (AnonymousInfoPackage)package;
                    TrackAnonymousInternal(pAnon.resultResponse);
                    break;
                case PackageType.UserProfile:
                    UserInfoPackage pUser = (UserInfoPackage)package;
                    TrackInternal(pUser.LoginInfo, pUser.resultResponse);
                    break;
                case PackageType.DeviceProfile:
                    DeviceInfoPackage pDevice = (DeviceInfoPackage)package;
                    SendDeviceProfileInternal(pDevice.callback);
                    break;
            }
        }

        /// <summary>
        /// Wrapping the response holder in a package lets it wait in the queue until the client id
        /// is set.
        /// </summary>
        internal void TrackAnonymous(HttpResultResponse resultResponse)
        {
            AnonymousInfoPackage package = new AnonymousInfoPackage(resultResponse);
            Process(package);
        }
        private void TrackAnonymousInternal(HttpResultResponse resultResponse)
        {
            FENRERENMain.StartCoroutine(mController.TrackAnonymousUserInfo(resultResponse));
        }

        internal void Track(UserLoginInfo loginInfo, HttpResultResponse resultResponse) 
        {
			UserInfoPackage package = new UserInfoPackage(loginInfo, resultResponse);
			Process(package);
		}
		/// <summary>
		/// Validation runs at dispatch, not when Track is called, so a request queued earlier
		/// throws only when it is flushed, which can happen inside the device profile reply
		/// handler.
		/// </summary>
		private void TrackInternal(UserLoginInfo loginInfo, HttpResultResponse resultResponse) 
        {
			// Throws rather than sending an identity request built from invalid login info.
			if (!loginInfo.validate()) {
				throw new ArgumentException("User Profile has not been setup probably.");
			}
			FENRERENMain.StartCoroutine(mController.Track(loginInfo, resultResponse));
		}

		/// <summary>
		/// The controller's trackDeviceProfile is compared with this manager's profile; when the
		/// controller has none yet, a package is always created and processed.
		/// </summary>
		internal void SendDeviceProfile(Action<FENRERENError> callback) {
			if (mController.trackDeviceProfile != null) {
				// An unchanged profile completes at once with no error and no request.
				if (!mController.trackDeviceProfile.IsTheSameAs(mDeviceProfile)) {
					DeviceInfoPackage package = new DeviceInfoPackage(callback);
					Process(package);
				} else {
					if(callback != null)
                        callback.Invoke(null);
				}
			} else {
				DeviceInfoPackage package = new DeviceInfoPackage(callback);
				Process(package);
			}
		}
		internal void SendDeviceProfileInternal(Action<FENRERENError> callback) 
		{
			FENRERENMain.StartCoroutine(mController.SendDeviceProfile(mDeviceProfile, delegate(Dictionary<string, object> response) {
				FENRERENError error = null;
				// A responseError value that is not a FENRERENError becomes null through the as
				// cast, so the callback then sees success.
				if (response.ContainsKey("responseError")) {
					error = response["responseError"] as FENRERENError;
				}
                if(callback != null)
                    callback.Invoke(error);
                // Runs after every device profile reply to flush requests waiting on the client
                // id.
                Process(null);
			}));
		}

        internal void AddLoginInfo(string identityId, UserLoginInfo loginInfo, HttpResultResponse resultResponse) 
        {
			// Sent at once without queuing, so the client id may not be known yet.
			FENRERENMain.StartCoroutine(mController.AddLoginInfo(identityId, loginInfo, resultResponse));
		}
    }
}
