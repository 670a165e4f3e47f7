// Stand-in for the Unity engine: attributes, Instantiate's deep copy, layers, Android bridge (records calls),
// and the drawing helpers that do nothing here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
        public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
    }
    [AttributeUsage(AttributeTargets.Method)] public sealed class RPC : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        int mMask;
        public int value { get { return mMask; } set { mMask = value; } }
        public static implicit operator int(LayerMask m) { return m.mMask; }
        public static implicit operator LayerMask(int i) { return new LayerMask { mMask = i }; }
        /// <summary>The project's layer names are not in the first commit: a name seen first is given the next free user layer (8 and up).</summary>
        public static int NameToLayer(string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            int i = names.IndexOf(name);
            if (i >= 0) return i;
            while (names.Count < 8) names.Add("");
            if (names.Count >= 32) return -1;
            names.Add(name);
            return names.Count - 1;
        }
    }

    // Instantiate: copies the hierarchy with each component's serialized fields (public or [SerializeField]);
    // references into the copied hierarchy point at the copies. The copy wakes as a scene object does.
    internal static class Cloner
    {
        internal static Object Clone(Object original, Vector3? pos, Quaternion? rot, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject || !(original is GameObject || original is Component))
            {
                var copy = original is Material m ? new Material(m) : (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var woke = new List<MonoBehaviour>();
            var outer = Engine.deferredAwake;
            Engine.deferredAwake = woke;
            GameObject root;
            try
            {
                root = Build(srcGo, map);
                foreach (var p in map.ToArray()) if (p.Key is Component sc) CopyFields(sc, p.Value, map);
                root.name = srcGo.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, false);
                if (pos.HasValue) root.transform.position = pos.Value;
                if (rot.HasValue) root.transform.rotation = rot.Value;
            }
            finally { Engine.deferredAwake = outer; }
            foreach (var mb in woke)
                if (outer != null) outer.Add(mb);
                else if (!mb.destroyed && mb.gameObject.activeInHierarchy) Engine.Wake(mb);
            return original is GameObject ? root : map[original];
        }

        static GameObject Build(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer, placeholder = src.placeholder, activeSelfFlag = src.activeSelfFlag };
            map[src] = g;
            map[src.transform] = g.transform;
            g.transform.lpos = src.transform.lpos; g.transform.lrot = src.transform.lrot; g.transform.lscale = src.transform.lscale;
            foreach (var c in src.components)
                if (!(c is Transform) && !c.destroyed)
                {
                    var nc = g.Add(c.GetType());
                    if (nc is Behaviour nb) nb.mEnabled = ((Behaviour)c).mEnabled;
                    map[c] = nc;
                }
            foreach (var ch in src.transform.children)
            {
                var cg = Build(ch.go, map);
                cg.transform.parentT = g.transform;
                g.transform.children.Add(cg.transform);
            }
            foreach (var c in g.components.ToArray()) if (!(c is Transform)) Engine.Added(c);
            return g;
        }

        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;

        // What Unity serializes: primitives, strings, enums, engine objects and structs, [Serializable] types,
        // and one-dimensional arrays and List<T> of those.
        static bool Ser(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType && t.Assembly == engine) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Ser(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Ser(t.GetGenericArguments()[0]);
            return t.IsSerializable && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Transform) || t == typeof(Component) || t == typeof(GameObject)) continue;
                bool own = t.Assembly == engine; // the engine's own components copy all their state
                foreach (var f in t.GetFields(Inst))
                {
                    if (f.IsNotSerialized || f.IsLiteral || f.IsInitOnly) continue;
                    if (!own && (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || !Ser(f.FieldType))) continue;
                    var v = f.GetValue(src);
                    f.SetValue(dst, !own ? Remap(v, map, depth) : v is Array a ? a.Clone() : v is Object o && map != null && map.TryGetValue(o, out var n) ? n : v);
                }
            }
        }

        static object Remap(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map != null && map.TryGetValue(o, out var n) ? n : o;
            if (depth > 7) return null;
            if (v is Array a)
            {
                var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (v is IList l && v.GetType().IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) nl.Add(Remap(x, map, depth + 1));
                return nl;
            }
            if (v.GetType().IsValueType && v.GetType().Assembly == engine) return v;
            var copy = v.GetType().GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(v.GetType()) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(v.GetType());
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

    }

    // Android bridge: no Java here. Calls are recorded and answer the type's default.
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Every call made through the bridge: "Class.method" (or "Class::static"), newest last.</summary>
        public static readonly List<string> calls = new List<string>();
        protected readonly string className;
        /// <summary>
        /// The constructor arguments are ignored and no Java object is created, whereas Unity
        /// passes them to the Java constructor.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { this.className = className; calls.Add(className + ".<init>"); }
        public void Call(string method, params object[] args) { calls.Add(className + "." + method); }
        public T Call<T>(string method, params object[] args) { calls.Add(className + "." + method); return Default<T>(method); }
        public void CallStatic(string method, params object[] args) { calls.Add(className + "::" + method); }
        public T CallStatic<T>(string method, params object[] args) { calls.Add(className + "::" + method); return Default<T>(method); }
        public T Get<T>(string field) { calls.Add(className + "." + field); return Default<T>(field); }
        public T GetStatic<T>(string field) { calls.Add(className + "::" + field); return Default<T>(field); }
        public void Set<T>(string field, T v) { calls.Add(className + "." + field + "="); }
        public void SetStatic<T>(string field, T v) { calls.Add(className + "::" + field + "="); }
        // An object-typed answer is a stand-in object, so chained calls keep recording.
        static T Default<T>(string name)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(name);
            if (typeof(T) == typeof(string)) return (T)(object)"";
            return default(T);
        }
        /// <summary>
        /// Dispose releases nothing here, while in Unity it frees the reference to the underlying
        /// Java object.
        /// </summary>
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 c, float r) { }
    }

    public static class GL
    {
        public static void SetRevertBackfacing(bool revert) { }
    }
}
