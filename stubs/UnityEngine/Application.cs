// Stand-in for the Unity engine: Application, Time, PlayerPrefs (kept in a file), SystemInfo, Debug, Screen and device enums.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16
    }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }
    internal enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        internal static string mPersistent;
        public static string persistentDataPath
        {
            get
            {
                if (mPersistent == null)
                {
                    var p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    // Unity fixes this path by platform, but this stub takes it from
                    // UNITY_PERSISTENT_DATA_PATH, else from run/persistent under the working
                    // folder, and creates the folder on every read.
                    mPersistent = Path.GetFullPath(string.IsNullOrEmpty(p) ? Path.Combine("run", "persistent") : p);
                }
                Directory.CreateDirectory(mPersistent);
                return mPersistent;
            }
        }
        /// <summary>
        /// Both this and internetReachability can be set here, and platform defaults to Android; in
        /// Unity both are read-only and report the running device.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// Always true here; Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool genuine { get { return true; } }
        public static string loadedLevelName { get; internal set; } = "";

        public static void LoadLevel(string name) { StandIn.Scenes.Request(name, false); }
        public static void LoadLevelAdditive(string name) { StandIn.Scenes.Request(name, true); }

        /// <summary>URLs that the code asked to open (nothing is opened here).</summary>
        public static readonly List<string> openedURLs = new List<string>();
        public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("[Application] OpenURL " + url); }
        public static void Quit() { StandIn.Frames.quitRequested = true; }

    }

    public static class Time
    {
        internal static Stopwatch clock = Stopwatch.StartNew();
        internal static float mDelta = 0.02f, mUnscaledDelta = 0.02f;
        internal static bool inFixed;
        public static float time { get; internal set; }
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : mDelta; } }
        public static float unscaledDeltaTime { get { return mUnscaledDelta; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// An internal constant here, while Unity's maximumDeltaTime is a public property that can
        /// be set.
        /// </summary>
        internal const float maximumDeltaTime = 0.3333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
    }

    // Kept in a file under persistentDataPath: one "key<TAB>type<TAB>value" line each, escaped.
    public static class PlayerPrefs
    {
        /// <summary>
        /// Unity keeps prefs in a platform store such as the registry or a plist. Here they load
        /// from PlayerPrefs.txt on first use and reach the file only through Save, which does
        /// nothing before any read or write.
        /// </summary>
        static Dictionary<string, object> prefs;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
        static Dictionary<string, object> Prefs
        {
            get
            {
                lock (typeof(PlayerPrefs))
                {
                    if (prefs != null) return prefs;
                    prefs = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                        foreach (var line in File.ReadAllLines(FilePath, Encoding.UTF8))
                        {
                            var p = line.Split('\t');
                            if (p.Length != 3) continue;
                            string k = Unescape(p[0]), v = Unescape(p[2]);
                            var inv = CultureInfo.InvariantCulture;
                            prefs[k] = p[1] == "i" ? int.Parse(v, inv) : p[1] == "f" ? float.Parse(v, inv) : (object)v;
                        }
                    return prefs;
                }
            }
        }
        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
        static void Set(string k, object v) { lock (typeof(PlayerPrefs)) Prefs[k] = v; }
        static T Get<T>(string k, T def) { lock (typeof(PlayerPrefs)) return Prefs.TryGetValue(k, out var v) && v is T t ? t : def; }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static bool HasKey(string key) { lock (typeof(PlayerPrefs)) return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (typeof(PlayerPrefs)) Prefs.Remove(key); }
        public static void DeleteAll() { lock (typeof(PlayerPrefs)) Prefs.Clear(); }
        public static void Save()
        {
            lock (typeof(PlayerPrefs))
            {
                if (prefs == null) return;
                var inv = CultureInfo.InvariantCulture;
                File.WriteAllLines(FilePath, prefs.Select(p => Escape(p.Key) + "\t" + (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" +
                    Escape(p.Value is float f ? f.ToString("R", inv) : Convert.ToString(p.Value, inv))), Encoding.UTF8);
            }
        }
        internal static void Forget() { lock (typeof(PlayerPrefs)) prefs = null; }
    }

    public static class SystemInfo
    {
        internal static string mId;
        // A stable id per persistent data folder, as a device keeps its own.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (mId != null) return mId;
                var f = Path.Combine(Application.persistentDataPath, "device-id.txt");
                if (File.Exists(f)) mId = File.ReadAllText(f).Trim();
                if (string.IsNullOrEmpty(mId)) { mId = Guid.NewGuid().ToString("N"); File.WriteAllText(f, mId); }
                return mId;
            }
        }
        /// <summary>
        /// Fixed values that can be set here; Unity reads deviceModel, operatingSystem and
        /// systemMemorySize from the device.
        /// </summary>
        public static string deviceModel { get; set; } = "StandIn Device";
        public static string operatingSystem { get; set; } = "Android OS 4.4.2 / API-19";
        public static int systemMemorySize { get; set; } = 2048;
    }

    public static class iPhone
    {
        public static bool advertisingTrackingEnabled { get; set; } = true;
    }

    public static class Debug
    {
        /// <summary>Where log lines go (stderr by default); the host may point it elsewhere.</summary>
        public static TextWriter writer = Console.Error;
        public static bool isDebugBuild { get; set; } // a release build on the device
        static void Write(LogType type, object message)
        {
            var text = message == null ? "Null" : message.ToString();
            lock (typeof(Debug)) writer?.WriteLine((type == LogType.Log ? "" : "[" + type + "] ") + text);
        }
        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context object is ignored here, where Unity uses it to point at the object in the
        /// editor.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        // The trace stops where the engine's reflective call into the script begins.
        public static void LogException(Exception e)
        {
            var t = e.ToString();
            int i = t.IndexOf("\n  at (wrapper managed-to-native) System.Reflection", StringComparison.Ordinal);
            if (i < 0) i = t.IndexOf("\n  at System.Reflection.", StringComparison.Ordinal);
            Write(LogType.Exception, i > 0 ? t.Substring(0, i) : t);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 960;
        public static int height { get; set; } = 640;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
