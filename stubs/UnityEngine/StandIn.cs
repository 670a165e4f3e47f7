// Stand-in for the Unity engine: how the host program and the tests drive frames, scenes and input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine.StandIn
{
    public static class Frames
    {
        internal static bool quitRequested;
        static float fixedAccum;
        /// <summary>True once the code called Application.Quit or the host called Quit.</summary>
        public static bool QuitRequested { get { return quitRequested; } }
        public static bool Quitted { get; private set; }

        /// <summary>One frame: FixedUpdate(s) with physics, Update, coroutines, Invoke timers, LateUpdate, end of frame, destroy queue, level loads.</summary>
        public static void Step(float dt = 0.02f)
        {
            Time.frameCount++;
            Time.mUnscaledDelta = dt;
            Time.mDelta = Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
            Time.time += Time.mDelta;
            Pointer.BeginFrame();
            Engine.StartPending();
            fixedAccum += Time.mDelta;
            while (fixedAccum >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                fixedAccum -= Time.fixedDeltaTime;
                Time.inFixed = true;
                try
                {
                    Engine.CallAll("FixedUpdate");
                    Physics2D.Step(Time.fixedDeltaTime);
                    Coroutines.Run(1);
                }
                finally { Time.inFixed = false; }
            }
            Engine.StartPending();
            Engine.CallAll("Update");
            Coroutines.Run(0);
            Coroutines.RunTimers();
            Engine.CallAll("LateUpdate");
            Coroutines.Run(2);
            Engine.ProcessDestroyQueue();
            Scenes.LoadPending();
            Pointer.EndFrame();
            if (quitRequested && !Quitted) Quit();
        }

        /// <summary>Steps frames of dt (unscaled) until their dt add up to gameSeconds.</summary>
        public static void Run(float gameSeconds, float dt = 0.02f)
        {
            for (float t = 0; t < gameSeconds - 1e-5f && !Quitted; t += dt) Step(dt);
        }

        /// <summary>Steps frames, sleeping sleepMs of real time each so background threads (HTTP) progress, until condition holds or maxRealSeconds pass.</summary>
        public static bool RunUntil(Func<bool> condition, float maxRealSeconds, float dt = 0.02f, int sleepMs = 5)
        {
            var sw = Stopwatch.StartNew();
            while (true)
            {
                if (condition()) return true;
                if (sw.Elapsed.TotalSeconds > maxRealSeconds || Quitted) return false;
                Step(dt);
                if (sleepMs > 0) Thread.Sleep(sleepMs);
            }
        }

        /// <summary>Sends OnApplicationPause(paused) to every active script.</summary>
        public static void Pause(bool paused)
        {
            if (Engine.paused == paused) return;
            Engine.paused = paused;
            Engine.Broadcast("OnApplicationPause", paused);
        }

        /// <summary>Quits as a phone app does: pause, OnApplicationQuit to every script, then every object is destroyed and PlayerPrefs saved.</summary>
        public static void Quit()
        {
            if (Quitted) return;
            Quitted = quitRequested = true;
            Pause(true);
            Engine.Broadcast("OnApplicationQuit", null);
            foreach (var g in Engine.objects.Where(g => g.transform.parentT == null).ToArray()) Engine.DestroyNow(g);
            PlayerPrefs.Save();
        }

        /// <summary>For tests: drops every object, coroutine, timer and input state, resets time, and forgets unsaved PlayerPrefs (no messages are sent).</summary>
        public static void Reset()
        {
            foreach (var g in Engine.objects.ToArray()) { g.destroyed = true; foreach (var c in g.components) { c.destroyed = true; c.OnRemoved(); } }
            Engine.objects.Clear();
            Engine.behaviours.Clear();
            Engine.destroyQueue.Clear();
            Engine.deferredAwake = null;
            Engine.paused = false;
            Coroutines.all.Clear();
            Coroutines.timers.Clear();
            Physics2D.Clear();
            Pointer.Reset();
            Scenes.pending = null;
            Application.loadedLevelName = "";
            Time.time = 0;
            Time.frameCount = 0;
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.02f;
            Resources.Forget();
            fixedAccum = 0;
            quitRequested = Quitted = false;
            PlayerPrefs.Forget();
            Application.mPersistent = SystemInfo.mId = null; // the environment may point elsewhere now
        }
    }

    /// <summary>Prefab contents that the missing assets would hold, given by the host (by Resources path or bundle asset name).</summary>
    public static class Prefabs
    {
        internal static readonly Dictionary<string, Action<GameObject>> fills = new Dictionary<string, Action<GameObject>>();
        /// <summary>When the code loads the prefab at path, fill gets the blank prefab object (not in the scene, no Awake) to add components and set their fields.</summary>
        public static void Register(string path, Action<GameObject> fill) { fills[path] = fill; }
        /// <summary>A new blank placeholder part for a prefab being filled, named as the path's last part (not Resources.Load's one asset per path).</summary>
        public static GameObject Part(string path) { return (GameObject)Placeholders.Make(path, typeof(GameObject)); }
        /// <summary>Makes a prefab hold just the scripts given it, not take on any asked of it as a placeholder would.</summary>
        public static void Plain(GameObject prefab) { prefab.placeholder = false; }
    }

    /// <summary>Scene registry: the host names, for each scene the code loads, a builder of its root objects.</summary>
    public static class Scenes
    {
        internal static List<KeyValuePair<string, Action>> builders = new List<KeyValuePair<string, Action>>();
        internal static List<KeyValuePair<string, bool>> pending;

        public static void Register(string name, Action build)
        {
            builders.RemoveAll(p => p.Key == name);
            builders.Add(new KeyValuePair<string, Action>(name, build));
        }
        public static bool IsRegistered(string name) { return builders.Any(p => p.Key == name); }

        /// <summary>
        /// A root object of the (missing) scene asset, for builders: it is a placeholder, so its scripts' empty serialized
        /// references get blank placeholder objects and it takes on any component asked of it.
        /// </summary>
        public static GameObject Create(string name, params Type[] components)
        {
            var g = new GameObject(name) { placeholder = true };
            foreach (var t in components) g.AddComponent(t);
            return g;
        }

        internal static void Request(string name, bool additive)
        {
            (pending = pending ?? new List<KeyValuePair<string, bool>>()).Add(new KeyValuePair<string, bool>(name, additive));
        }

        internal static void LoadPending()
        {
            while (pending != null)
            {
                var list = pending; pending = null;
                foreach (var p in list) Load(p.Key, p.Value);
            }
        }

        /// <summary>Loads a scene now: unless additive, destroys every object not kept by DontDestroyOnLoad; then runs the builder, waking its scripts after it ends.</summary>
        public static void Load(string name, bool additive = false)
        {
            int index = builders.FindIndex(p => p.Key == name);
            if (index < 0) { Debug.LogError("Level '" + name + "' couldn't be loaded because it is not registered with StandIn.Scenes"); return; }
            if (!additive)
            {
                foreach (var g in Engine.objects.Where(g => g.transform.parentT == null && !g.dontDestroy).ToArray()) Engine.DestroyNow(g);
                Application.loadedLevelName = name;
            }
            var woke = new List<MonoBehaviour>();
            var outer = Engine.deferredAwake;
            Engine.deferredAwake = woke;
            try { builders[index].Value(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Engine.deferredAwake = outer; }
            foreach (var mb in woke) if (!mb.destroyed && mb.gameObject.activeInHierarchy) Engine.Wake(mb);
        }
    }
}
