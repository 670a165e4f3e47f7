using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using FENREREN.Core.Network;
using FENREREN.Core.Utils;
using System;
using FENREREN.Core.Users;
using FENREREN.Core.Users.Tracking;
using FENREREN.Core;
using FENREREN.Lib.Loom;
using FENREREN.Core.Storage;
using FENREREN.Core.GroupMonitorService;
using FENREREN.Core.Analytics;

namespace FENREREN
{
    /// <summary>
    /// Main component to be used to configure and start usage of the plugin.
    /// To run any other functionality from FENREREN you must use the singleton instance of this class using FENRERENMain.Instance.
    /// On first usage the singleton will request to the server the full platform configuration, 
    /// like Currency and Virtual Goods configurations, depending on your game/platform settings.
    /// When the singleton is initialized it will fire <see cref="FENRERENMain.LoadInvoker"/> event.
    /// 
    /// <code>
    ///     FENRERENMain.SetLoadInvoker(handleLoadEvent);
    ///     private void handleLoadEvent(Object sender, LoadCompleteArgs args)
    ///     {
    ///         //FENREREN initialized
    ///     }
    /// </code>
    /// 
    /// <see cref="FENRERENMain.Settings"/>
    /// </summary>
    internal class FENRERENMainMono : MonoBehaviour, IStorageSettings
    {
        private const string FENREREN_GAME_OBJ = "FENREREN_GAME_OBJECT";
        private static GameObject sGameObj;
        private static FENRERENMainMono sInstance;

        private List<ILifecycleListener> mLifecycleListeners = new List<ILifecycleListener>();

        #region Native backing fields

        internal FENREREN.Core.Network.ITokenProvider Auth { get; private set; }
        public string storagePath { get; set; }

        #endregion
        /// <summary>
        /// Creates the singleton game object if needed and keeps it across scene loads.
        /// </summary>
        internal static void Instantiate()
        {
            // The first access creates a dedicated GameObject; later accesses reuse the existing
            // instance.
            if (sInstance == null)
            {
                sGameObj = new GameObject(FENREREN_GAME_OBJ);
                sInstance = sGameObj.AddComponent<FENRERENMainMono>() as FENRERENMainMono;
            }
            // Runs on every access, so the instance survives scene loads however it was created,
            // by Instantiate or by a scene-placed component.
            DontDestroyOnLoad(sInstance.gameObject);
        }

        internal static FENRERENMainMono Instance
        {
            get
            {
                Instantiate();
                return sInstance;
            }
        }

        private void Awake() 
        {
            Logger.I("FENRERENMain Awake");
            // A component placed in a scene becomes the singleton when none exists yet; any later
            // duplicate destroys its own GameObject.
            if (sInstance == null)
            {
                Logger.I("FENRERENMain Instantiate");
                sInstance = this;
                Instantiate();
            }
            else if (this != sInstance)
            {
                Destroy(gameObject);
                return;
            }

            // A duplicate returns before Load, because Unity destroys the object only at the end
            // of the frame.
            Load();
        }

        /// <summary>
        /// Initialize the lifecycle managers and the platform components.
        /// </summary>
        private void Load()
        {
            // Without settings nothing is initialized: no storage hooks and no lifecycle
            // listeners, so every later lifecycle broadcast goes to an empty list.
            if (FENRERENMain.Settings != null)
            {                
                this.storagePath = Application.persistentDataPath;

                // Handlers are attached before StorageManager receives its settings, so a load
                // that finishes at once is not missed.
                StorageManager.Instance.OnFileFinish += OnStorageFileFinish;
                StorageManager.Instance.OnLoadFinish += OnStorageLoadAllFinish;

                StorageManager.Settings = this;
                InitializeLifecycle();
            }
        }

        private void InitializeLifecycle() {
            // Every type in this assembly marked LifecycleListenerAttribute gets one instance.
            // Such a type needs a public parameterless constructor and must implement
            // ILifecycleListener, or the cast throws.
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            var types = thisAssembly.GetTypes();
            foreach (var type in types)
            {
                var attributes = type.GetCustomAttributes(typeof (LifecycleListenerAttribute), false);
                if (attributes.Length > 0)
                {
                    ILifecycleListener listener = (ILifecycleListener)Activator.CreateInstance(type);
                    mLifecycleListeners.Add(listener);
                }
            }
            // OnAwake reaches the listeners during Awake, before Start and long before sign-in
            // finishes.
            OnAwakeLifecycle();
        }

        private void OnStorageFileFinish(System.Object sender, FileLoadFinishArgs args)
        {
        }

        private void OnStorageLoadAllFinish(System.Object sender, AllFilesLoadFinishArgs args) 
        {
            Logger.I("OnStorageLoadAllFinish");
            // The handlers are removed first so the initialization below runs at most once.
            StorageManager.Instance.OnLoadFinish -= OnStorageLoadAllFinish;
            StorageManager.Instance.OnFileFinish -= OnStorageFileFinish;
            // Storage may finish off the main thread; the Unity objects and the clients are
            // created on the main thread.
            Loom.QueueOnMainThread(() =>
                {
                    Auth = new Auth(FENRERENMain.Settings.AppId,
                                   FENRERENMain.Settings.AppSecret,
                                   FENRERENMain.PlatformServer,
                                   this);
                    // The REST client takes its token provider from this map under the
                    // "access_token" key.
                    Dictionary<string, ITokenProvider> authProviderDict = new
                        Dictionary<string, ITokenProvider>();
                    authProviderDict.Add("access_token", Auth);

                    // REST client needs to be before anything else, so that it is able to
                    // make REST calls.
                    FENRERENMain.RestClient = new FENRERENRestClient(FENRERENMain.Settings.AppId,
                        FENRERENMain.Settings.AppVersion,
                        FENRERENMain.PlatformServer,
                        authProviderDict,
                        this);

                    // loads cached current user here (triggers all onready callbacks)
                    // this will fire up onReady()
                    User.LoadCurrentFromCache(delegate(User user, FENRERENError error)
                        {
                            // calls Native callbacks for initialization
                            LoadCompleteArgs args2 = new LoadCompleteArgs();
                            // LoadInvoker fires whether or not the cached user loaded, since the
                            // error is not checked.
                            if (FENRERENMain.LoadInvoker != null)
                            {
                                FENRERENMain.LoadInvoker(
                                    this,
                                    args2
                                );
                            }

                            // continue all the other initialization stuff                            
                            UserTrackingManager.Instance.SendDeviceProfile(delegate(FENRERENError dpError)
                                {
                                    if (dpError != null)
                                    {
                                        Logger.C("FENRERENMain: Failed to send Device Profile");
                                    }
                                    // The platform-start stage runs even when the device profile
                                    // fails to send, so one failed report does not block start-up.
                                    OnPlatformStartLifeCycle();
                                });

                         });
                    }
                );
        }

        internal void OnAccessTokenUpdated(string accessToken)
        {
            AnalyticsManager.Instance.OnAccessTokenUpdated(accessToken);
        }

        private void Start()
        {
            OnStartLifeCycle();
        }

        /// <summary>
        /// Unity passes true when the app goes to the background and false when it returns, so a
        /// single callback drives both events.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus) {
                OnApplicationPauseLifeCycle();
            } else {
                OnApplicationResumeLifeCycle();
            }
        }
        private void OnApplicationQuit()
        {
            OnApplicationQuitLifeCycle();
        }
        private void OnAwakeLifecycle() 
        {
            Logger.I("FENRERENMain: OnAwake");
            foreach (ILifecycleListener listener in mLifecycleListeners)
            {
                listener.OnAwake();
            }
        }

        private void OnStartLifeCycle() 
        {
            Logger.I("FENRERENMain: OnStart");
            foreach (ILifecycleListener listener in mLifecycleListeners)
            {
                    listener.OnStart();
            }
        }

        private void OnPlatformStartLifeCycle()
        {
            Logger.I("FENRERENMain: OnPlatformStart");
            foreach (ILifecycleListener listener in mLifecycleListeners)
            {
                listener.OnPlatformStart();
            }
        }
        private void OnApplicationResumeLifeCycle()
        {
            Logger.I("FENRERENMain: OnApplicationResume");

            // Post to Group Monitor
            GMSMessage msg = new GMSMessage("APP_RESUME", this.GetType().Name);
            GroupMonitorServiceHandler.Instance.Post(msg);

            foreach (ILifecycleListener listener in mLifecycleListeners)
            {
                listener.OnApplicationResume();
            }
        }

        private void OnApplicationPauseLifeCycle() 
        {
            // Post to Group Monitor: going to the background stops the energy timers and stamps
            // the time as a quit does, so the resume counts the time away from there.
            GMSMessage msg = new GMSMessage("AOO_QUIT", this.GetType().Name);
            GroupMonitorServiceHandler.Instance.Post(msg);

            Logger.I("FENRERENMain: OnApplicationPause");
            foreach (ILifecycleListener listener in mLifecycleListeners)
            {
                listener.OnApplicationPause();
            }
        }

        private void OnApplicationQuitLifeCycle() 
        {
            // Post to Group Monitor
            GMSMessage msg = new GMSMessage("AOO_QUIT", this.GetType().Name);
            GroupMonitorServiceHandler.Instance.Post(msg);

            Logger.I("FENRERENMain: OnApplicationQuit");
            foreach (ILifecycleListener listener in mLifecycleListeners)
            {
                listener.OnApplicationQuit();
            }
        }
    }

}
