// Stand-in for the Unity engine: assets (Resources from a folder, TextAsset, AssetBundle, ScriptableObject,
// textures, sprites, clips, materials). Missing art is a blank placeholder; nothing is decoded or drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] data = new byte[0];
        public TextAsset() { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type t)
        {
            var o = (ScriptableObject)Activator.CreateInstance(t, true); o.name = "";
            foreach (var n in new[] { "Awake", "OnEnable" }) { var m = Engine.FindMethod(t, n); if (m != null) Engine.Call(o, m, null); }
            return o;
        }
        public static ScriptableObject CreateInstance(string className) { var t = Engine.FindType(className, typeof(ScriptableObject)); return t == null ? null : CreateInstance(t); }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    // Images are not decoded: a texture is blank and keeps its size.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name yields a shader here, made once and cached per name, while Unity returns null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name }; return s; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; props = new Dictionary<string, object>(source.props); name = source.name; }
        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        T Get<T>(string n, T d) { return props.TryGetValue(n, out var v) && v is T t ? t : d; }
        internal void SetColor(string n, Color c) { props[n] = c; }
        internal Color GetColor(string n) { return Get(n, Color.white); }
        internal void SetTexture(string n, Texture t) { props[n] = t; }
        internal Texture GetTexture(string n) { return Get<Texture>(n, null); }
        public void SetTextureOffset(string n, Vector2 o) { props[n + "_ST"] = o; }
        /// <summary>
        /// Only the main color is blended here; Unity's Lerp blends every color and float property.
        /// </summary>
        public void Lerp(Material a, Material b, float t) { color = Color.Lerp(a.color, b.color, t); }
    }

    public class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
        public float bounciness { get; set; }
    }

    public static class Resources
    {
        static string mRoot;
        static readonly string[] textExt = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>UNITY_RESOURCES_PATH, else LORVINOR/Resources in the first folder upward from here that holds it.</summary>
        public static string root
        {
            get
            {
                if (mRoot != null) return mRoot;
                var env = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
                if (!string.IsNullOrEmpty(env)) return mRoot = Path.GetFullPath(env);
                foreach (var start in new[] { Directory.GetCurrentDirectory(), AppDomain.CurrentDomain.BaseDirectory })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (Directory.Exists(Path.Combine(d.FullName, "LORVINOR", "Resources")))
                            return mRoot = Path.Combine(d.FullName, "LORVINOR", "Resources");
                return mRoot = Path.GetFullPath(Path.Combine("LORVINOR", "Resources"));
            }
            set { mRoot = value; }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        /// <summary>
        /// Where Unity returns null for a path with no asset, this stub falls back to a
        /// placeholder, cached by path and type. GameObject, component and Object requests share
        /// one placeholder prefab.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            var key = path + "|" + type.FullName;
            if (loaded.TryGetValue(key, out var o) && o) return o;
            o = LoadFile(path, type);
            if (o == null && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
            {
                // One placeholder prefab per path, whatever type it is asked as.
                if (!prefabs.TryGetValue(path, out var g) || !g) prefabs[path] = g = (GameObject)Placeholders.Make(path, typeof(GameObject));
                o = typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : g;
            }
            return loaded[key] = o ?? Placeholders.Make(path, type);
        }
        static Object LoadFile(string path, Type type)
        {
            var dir = Path.GetDirectoryName(Path.Combine(root, path));
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(path);
            foreach (var f in Directory.GetFiles(dir, name + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(f) != name) continue;
                var ext = Path.GetExtension(f).ToLowerInvariant();
                // Only text files become assets here; other files, such as images, are never read,
                // so their paths get placeholders.
                if (textExt.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset)))
                    return new TextAsset { name = name, data = File.ReadAllBytes(f) };
            }
            return null;
        }

        /// <summary>
        /// Does nothing here; Unity frees assets that nothing references and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
        internal static void Forget() { loaded.Clear(); prefabs.Clear(); mRoot = null; }
    }

    internal static class Placeholders
    {
        // A blank stand-in for a missing asset of the type asked for; a GameObject when the type is open.
        internal static Object Make(string path, Type type)
        {
            var name = Path.GetFileName(path ?? "");
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name) { placeholder = true, asset = true }; // a prefab asset: not in the scene
                Engine.objects.Remove(go);
                if (path != null && StandIn.Prefabs.fills.TryGetValue(path, out var fill))
                    try { fill(go); } catch (Exception e) { Debug.LogException(e); }
                if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) return go.GetComponent(type);
                return go;
            }
            if (type == typeof(TextAsset)) return new TextAsset { name = name };
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(8, 8) { name = name };
            if (type == typeof(Material)) return new Material(Shader.Find("Diffuse")) { name = name };
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            if (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null) { var o = (Object)Activator.CreateInstance(type); o.name = name; return o; }
            return null;
        }

        // A placeholder child, as the missing asset would have had.
        internal static GameObject Child(GameObject parent, string name)
        {
            var g = new GameObject(name) { placeholder = true, depth = parent.depth + 1 };
            if (!parent.activeInHierarchy) Engine.objects.Remove(g); // under a prefab asset
            g.transform.SetParent(parent.transform, false);
            return g;
        }

        // A script on a placeholder stands for the asset's script, whose serialized fields were set: empty ones get
        // blank values (objects and components as placeholder children, "" strings, empty arrays and lists).
        internal static void Fill(Component c)
        {
            var go = c.gameObject;
            if (go.depth >= 2) return;
            for (var t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.GetValue(c) != null) continue;
                    var ft = f.FieldType;
                    object v = null;
                    if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && !GameObject.Concrete(ft).IsAbstract)
                    {
                        // A field named as a prefab points at an asset; others at a part of the object.
                        var g = f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) < 0 ? Child(go, f.Name)
                            : new GameObject(f.Name) { placeholder = true, asset = true, depth = go.depth + 1 };
                        if (g.asset) Engine.objects.Remove(g);
                        v = ft == typeof(GameObject) ? (object)g : g.GetComponent(ft);
                    }
                    else if (ft == typeof(string)) v = "";
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                    if (v != null) f.SetValue(c, v);
                }
        }
    }

    // The stand-in bundle holds no art. Its file is UTF-8 text naming the assets it holds, one a line
    // ('#' starts a comment). Contains answers from that list; Load gives a blank placeholder of the type
    // asked for, the same object for the same name until Unload.
    public class AssetBundle : Object
    {
        readonly HashSet<string> names = new HashSet<string>();
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
        {
            var b = new AssetBundle();
            foreach (var l in Encoding.UTF8.GetString(binary ?? new byte[0]).Split('\n'))
                if (l.Trim().Length > 0 && !l.TrimStart().StartsWith("#")) b.names.Add(l.Trim());
            return b;
        }
        public static AssetBundle CreateFromFile(string path) { return File.Exists(path) ? CreateFromMemoryImmediate(File.ReadAllBytes(path)) : null; }
        public bool Contains(string name) { return !destroyed && names.Contains(name); }
        public Object Load(string name) { return Load(name, typeof(Object)); }
        public Object Load(string name, Type type)
        {
            if (destroyed) return null;
            var key = name + "|" + type.FullName;
            // Unity returns null for a name the bundle lacks. Here a name missing from the list
            // still gets a placeholder, so Load can succeed where Contains says false.
            if (!assets.TryGetValue(key, out var o) || !o) assets[key] = o = Placeholders.Make(name, type);
            return o;
        }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in assets.Values) if (o) Engine.DestroyNow(o is Component c ? c.gameObject : o);
            assets.Clear();
            destroyed = true;
        }
    }
}
