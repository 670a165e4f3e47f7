using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using LORVINOR.Base;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host
{
    /// <summary>
    /// Unity's part of the start, for the example program and the tests: points the SDK settings and
    /// the game's AppConfig at a server, gives the prefab-only inspector values, registers the scenes
    /// (one class per scene in Host.SceneBuilders, host/Scenes/<Scene>.cs, named as the scene, with a static Build()), loads the first
    /// scene and runs the player loop; taps objects by name or path and lists the active ones.
    /// </summary>
    public static class Game
    {
        /// <summary>The repository's root (data files): the first folder upward from the working folder or this assembly that holds LORVINOR/Resources; tests may set it.</summary>
        public static string Root { get; set; } = FindRoot();

        public static string ServerUrl { get; private set; }

        /// <summary>
        /// Points everything at serverUrl (e.g. http://127.0.0.1:8080/): the SDK settings file (FENREREN_SETTINGS,
        /// from FENREREN/settings.json with its platformServer replaced) and the AppConfig values of
        /// LORVINOR/Resources/AppConfig.json ("{server}" replaced). Environment overrides: LORVINOR_CDS_USER,
        /// LORVINOR_CDS_PASSWORD, PHOTON_APP_ID. Registers the scenes and the prefab values.
        /// </summary>
        public static void Configure(string serverUrl)
        {
            ServerUrl = serverUrl.EndsWith("/") ? serverUrl : serverUrl + "/";
            Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH") ?? Path.Combine(Root, "LORVINOR", "Resources"));
            string sdkSettings = Path.Combine(Path.GetTempPath(), "fenreren-settings-" + new Uri(ServerUrl).Port + ".json");
            Dictionary<string, object> settings = FENREREN.Lib.JsonUtil.JsonUtil.Deserialize(File.ReadAllText(Path.Combine(Root, "FENREREN", "settings.json")));
            settings["platformServer"] = ServerUrl;
            File.WriteAllText(sdkSettings, FENREREN.Lib.JsonUtil.JsonUtil.Serialize(settings));
            Environment.SetEnvironmentVariable("FENREREN_SETTINGS", sdkSettings);

            Dictionary<string, object> values = FENREREN.Lib.JsonUtil.JsonUtil.Deserialize(File.ReadAllText(Path.Combine(Root, "LORVINOR", "Resources", "AppConfig.json")));
            Func<string, string, string> value = (key, env) => (env == null ? null : Environment.GetEnvironmentVariable(env)) ?? ((string)values[key]).Replace("{server}", ServerUrl);
            AppConfig config = AppConfig.Instance;
            config.SetEnvIndex(0);
            config.SetEnvironment(0, value("environment", null));
            config.SetCDNUrl(0, value("cdnUrl", null));
            config.SetBaaSUrl(0, value("baaSUrl", null));
            config.SetPhotonAppId(0, value("photonAppId", "PHOTON_APP_ID"));
            config.BaaSUserName = value("baaSUserName", "LORVINOR_CDS_USER");
            config.BaaSPassword = value("baaSPassword", "LORVINOR_CDS_PASSWORD");
            config.EnvLabels = new[] { value("envLabel", null) };

            foreach (Type scene in typeof(Game).Assembly.GetTypes().Where(t => t.Namespace == "Host.SceneBuilders" && t.GetMethod("Build", BindingFlags.Public | BindingFlags.Static) != null))
            {
                MethodInfo build = scene.GetMethod("Build", BindingFlags.Public | BindingFlags.Static);
                Scenes.Register(scene.Name, () => build.Invoke(null, null));
            }
            RegisterPrefabs();

            // The hosts that the game's code names (the time source, the reachability probe) are this machine's server.
            foreach (string host in File.ReadAllLines(Path.Combine(Root, "host", "hosts.txt")).Where(h => h.Trim().Length > 0 && !h.StartsWith("#")))
            {
                WebRequest.RegisterPrefix("http://" + host.Trim() + "/", new ToServer());
            }
        }

        /// <summary>Sends a request for a named host to the server instead (its path and query kept), as a hosts file would.</summary>
        class ToServer : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateDefault(new Uri(new Uri(ServerUrl), uri.PathAndQuery));
            }
        }

        /// <summary>Inspector values that only the game's prefabs would hold, in their plainest form.</summary>
        static void RegisterPrefabs()
        {
            Prefabs.Register("ConfigDataManager", g => g.AddComponent<ConfigDataManager>().localConfigFile = (TextAsset)Resources.Load("LocalConfig", typeof(TextAsset)));
            string[] services = { "AdjustHandler", "FlurryHandler", "MixPanelHandler", "FBAppEventHandler", "SocialHandler", "StoreHandler", "ChartBoostHandler" };
            foreach (string service in services)
            {
                string name = service;
                Prefabs.Register("Services/" + name, g => { g.AddComponent<ModuleStatus>(); g.AddComponent(typeof(AppController).Assembly.GetType(name)); });
            }
            // The spinner's view lies under its own camera, which the spinner turns on and off.
            Prefabs.Register("LoadingSpinner", g =>
            {
                LoadingSpinner spinner = g.AddComponent<LoadingSpinner>();
                foreach (Component part in new Component[] { spinner.animationGameObject.transform, spinner.spriteParent.transform, spinner.dotAnimationContainer.transform, spinner.loadingMessage, spinner.percentageLabel, spinner.slider, spinner.buttonObject.transform })
                {
                    part.transform.parent = spinner.loadingCamera.transform;
                }
                spinner.buttonTitle.transform.parent = spinner.buttonObject.transform;
                Host.SceneBuilders.MainScene.Button(spinner.buttonObject, g, "ButtonPressed");
            });
            // The loading spinner's pet atlases in the "Sprite" bundle: each holds one blank sprite of its own name.
            for (int i = 1; i < 10; i++)
            {
                string atlas = "pet_collectionatlas" + i;
                Prefabs.Register(atlas, g => g.AddComponent<UIAtlas>().spriteList.Add(new UIAtlas.Sprite { name = atlas, inner = new Rect(0, 0, 64, 64) }));
            }
            Prefabs.Register("ServiceManager", g => g.AddComponent<ServiceManager>().servicePrefabs = services.Select(s => (GameObject)Resources.Load("Services/" + s)).ToList());
        }

        /// <summary>Loads the first scene (AppScene) and runs the player loop until the world map is up (balances, team check, spinner gone), an alert shows or maxSeconds pass.</summary>
        public static bool Boot(float maxSeconds = 120)
        {
            Application.LoadLevel("AppScene");
            Frames.RunUntil(() => (OnWorldMap && CurrencyCore.Instance.balanceDict.Count > 0 && AppController.Instance.isTeamCheckCompleted && !LoadingSpinner.Instance.loadingCamera.activeSelf) || AlertShown || Frames.Quitted, maxSeconds);
            return OnWorldMap;
        }

        /// <summary>True once MainSceneController.StartMainScene has run (the player is on the world map).</summary>
        public static bool OnWorldMap
        {
            get
            {
                GameObject main = GameObject.Find("MainSceneController");
                return main != null && main.GetComponent<MainSceneController>().isMainMapLoaded && AppController.Instance.isLoggedInAlready;
            }
        }

        /// <summary>The game's alert (AlertService), when one shows: its title and message, else null.</summary>
        public static string Alert
        {
            get
            {
                GameObject view = GameObject.Find("AlertView");
                if (view == null) return null;
                return Label(view, "Title") + ": " + Label(view, "Message");
            }
        }

        public static bool AlertShown { get { return Alert != null; } }

        static string Label(GameObject parent, string child)
        {
            Transform t = parent.transform.Find(child);
            return t == null ? null : t.GetComponents<UILabel>().First().text;
        }

        /// <summary>Runs the player loop for seconds of real time (game time follows), so replies from the network arrive.</summary>
        public static void Wait(float seconds)
        {
            Frames.RunUntil(() => false, seconds);
        }

        /// <summary>Runs the player loop until condition holds or maxSeconds of real time pass.</summary>
        public static bool WaitFor(Func<bool> condition, float maxSeconds = 60)
        {
            return Frames.RunUntil(condition, maxSeconds);
        }

        /// <summary>
        /// The active object named name, or at the path "Root/Child/..." (the last match when several share a name);
        /// "NAME#N" is the n-th match (1-based, in hierarchy order).
        /// </summary>
        public static GameObject Find(string nameOrPath)
        {
            int hash = nameOrPath.LastIndexOf('#'), n = 0;
            bool nth = hash > 0 && int.TryParse(nameOrPath.Substring(hash + 1), out n);
            string key = nth ? nameOrPath.Substring(0, hash) : nameOrPath;
            List<GameObject> matches = ActiveObjects().Where(g => g.name == key || PathOf(g) == key || PathOf(g).EndsWith("/" + key)).ToList();
            return nth ? matches.ElementAtOrDefault(n - 1) : matches.LastOrDefault();
        }

        /// <summary>True when the object's collider is off: NGUI sends it no taps (a UIButton with isEnabled false).</summary>
        public static bool Disabled(GameObject g)
        {
            Collider collider = g.GetComponents<Collider>().FirstOrDefault();
            return collider != null && !collider.enabled;
        }

        /// <summary>Taps the object: NGUI sends it OnClick. False when no such active object exists, or it is disabled.</summary>
        public static bool Tap(string nameOrPath)
        {
            GameObject target = Find(nameOrPath);
            if (target == null || Disabled(target)) return false;
            target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            Frames.Step();
            return true;
        }

        /// <summary>A press and release of the pointer on the object's position in the world (its collider gets OnMouseDown/OnMouseUp); false when no such active object.</summary>
        public static bool Press(string nameOrPath)
        {
            GameObject target = Find(nameOrPath);
            if (target == null) return false;
            UnityEngine.StandIn.Pointer.TapWorld(target.transform.position);
            Frames.Step();
            Frames.Step();
            return true;
        }

        /// <summary>A drag of the pointer between two points of the world (e.g. aiming the sling), then the release.</summary>
        public static void Drag(Vector3 from, Vector3 to)
        {
            UnityEngine.StandIn.Pointer.DragWorld(from, to);
            Frames.Run(0.2f);
        }

        /// <summary>NGUI's long press and drag of the named object to a screen point (see the other Drag); false when no such active object.</summary>
        public static bool Drag(string nameOrPath, Vector2 screen)
        {
            GameObject target = Find(nameOrPath);
            if (target == null) return false;
            Drag(target, screen);
            return true;
        }

        /// <summary>
        /// NGUI's long press and drag: OnPress(true) to the object with one touch down on it, held still for more than
        /// half a second, the touch moved to the screen point, then OnPress(false) and the touch lifted.
        /// </summary>
        public static void Drag(GameObject target, Vector2 screen)
        {
            target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            UnityEngine.StandIn.Pointer.Press(UnityEngine.StandIn.Pointer.WorldToScreen(target.transform.position));
            Frames.Run(0.6f);
            UnityEngine.StandIn.Pointer.Move(screen);
            Frames.Run(0.1f);
            target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            UnityEngine.StandIn.Pointer.Release();
            Frames.Run(0.1f);
        }

        /// <summary>A key pressed and released (e.g. Android's back button, KeyCode.Escape), over two frames.</summary>
        public static void Key(KeyCode key)
        {
            Keys.Tap(key);
            Frames.Step();
            Frames.Step();
        }

        /// <summary>Every active object under the scene roots, in hierarchy order.</summary>
        public static List<GameObject> ActiveObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject root in ((GameObject[])UnityEngine.Object.FindObjectsOfType(typeof(GameObject))).Where(g => g.transform.parent == null && g.activeInHierarchy))
            {
                Collect(root.transform, list);
            }
            return list;
        }

        static void Collect(Transform t, List<GameObject> list)
        {
            if (!t.gameObject.activeInHierarchy) return;
            list.Add(t.gameObject);
            foreach (Transform child in t) Collect(child, list);
        }

        public static string PathOf(GameObject g)
        {
            return g.transform.parent == null ? g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name;
        }

        /// <summary>The active objects (under the one named under, if given), one a line: path, the text of its UILabel, and "(disabled)" when it takes no taps.</summary>
        public static string Show(string under = null)
        {
            GameObject top = string.IsNullOrEmpty(under) ? null : Find(under);
            StringBuilder text = new StringBuilder();
            foreach (GameObject g in ActiveObjects())
            {
                string path = PathOf(g);
                if (top != null && g != top && !path.StartsWith(PathOf(top) + "/")) continue;
                UILabel label = g.GetComponents<UILabel>().FirstOrDefault();
                text.Append(path);
                if (label != null) text.Append(" \"").Append(label.text).Append('"');
                if (Disabled(g)) text.Append(" (disabled)");
                text.Append('\n');
            }
            return text.ToString();
        }

        /// <summary>The texts of the active labels: "path: text", one a line.</summary>
        public static string Labels()
        {
            StringBuilder text = new StringBuilder();
            foreach (GameObject g in ActiveObjects())
            {
                UILabel label = g.GetComponents<UILabel>().FirstOrDefault();
                if (label != null && !string.IsNullOrEmpty(label.text)) text.Append(PathOf(g)).Append(": ").Append(label.text).Append('\n');
            }
            return text.ToString();
        }

        static string FindRoot()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppDomain.CurrentDomain.BaseDirectory })
            {
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    if (Directory.Exists(Path.Combine(d.FullName, "LORVINOR", "Resources"))) return d.FullName;
                }
            }
            return Directory.GetCurrentDirectory();
        }
    }
}
