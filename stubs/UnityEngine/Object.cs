// Stand-in for the Unity engine: base Object, GameObject and Component with the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int sNextId;
        [NonSerialized] internal int id = ++sNextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string mName;
        public virtual string name { get { return mName; } set { mName = value; } }
        public override string ToString() { return (name ?? "") + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return id; }
        public override bool Equals(object other) { return other is Object o ? ReferenceEquals(this, o) : other == null && destroyed; }

        // Unity's null check: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (obj) Engine.QueueDestroy(obj, t); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, position, rotation, null); }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var res = new List<Object>();
            foreach (var go in Engine.objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) res.Add(go);
                else foreach (var c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) res.Add(c);
            }
            var arr = Array.CreateInstance(type, res.Count); // an array of the asked type, as Unity gives
            for (int i = 0; i < res.Count; i++) arr.SetValue(res[i], i);
            return (Object[])arr;
        }
    }

    public partial class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go == null ? null : go.transform; } }
        public override string name { get { return go == null ? base.name : go.name; } set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }

        // Unity 4 shortcut properties.
        public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
        public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public GUIText guiText { get { return GetComponent<GUIText>(); } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type t) { return go.GetComponent(t); }
        public Component GetComponent(string t) { return go.GetComponent(t); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public Component[] GetComponents(Type t) { return go.GetComponents(t); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type t) { return go.GetComponentInChildren(t); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type t) { return go.GetComponentsInChildren(t); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) { return go.GetComponentsInChildren(t, includeInactive); }
        public void SendMessage(string m) { go.SendMessage(m); }
        public void SendMessage(string m, object v) { go.SendMessage(m, v); }
        public void SendMessage(string m, SendMessageOptions o) { go.SendMessage(m, o); }
        public void SendMessage(string m, object v, SendMessageOptions o) { go.SendMessage(m, v, o); }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool mEnabled = true;
        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value) return;
                mEnabled = value;
                if (go != null && go.activeInHierarchy && (this as MonoBehaviour)?.awoken != false)
                    Engine.Message(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfFlag = true, dontDestroy, placeholder, asset;
        [NonSerialized] internal int depth; // placeholder nesting
        [NonSerialized] internal Transform tf;
        [NonSerialized] string mTag = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tf = (Transform)Add(typeof(Transform));
            Engine.objects.Add(this);
            if (components != null) foreach (var t in components) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return tf; } }
        /// <summary>
        /// Any string is taken as a tag here, and null turns into Untagged, whereas Unity throws
        /// when the tag is not defined in its tag manager.
        /// </summary>
        public string tag { get { return mTag; } set { mTag = value ?? "Untagged"; } }
        internal bool CompareTag(string t) { return mTag == t; }
        public bool activeSelf { get { return activeSelfFlag; } }
        // Active up the chain, a prefab asset counting as active (for looking through its children).
        internal bool ActiveSelves { get { for (var t = tf; t != null; t = t.parentT) if (!t.go.activeSelfFlag) return false; return !destroyed; } }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public bool activeInHierarchy
        {
            get { for (var t = tf; t != null; t = t.parentT) if (!t.go.activeSelfFlag || t.go.asset) return false; return !destroyed; }
        }
        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool parentActive = tf.parentT == null || tf.parentT.go.activeInHierarchy;
            if (!parentActive) { activeSelfFlag = value; return; }
            if (!value) Engine.Deactivating(this);
            activeSelfFlag = value;
            if (value) Engine.Activated(this);
        }
        public void SetActiveRecursively(bool value) { foreach (var t in tf.GetComponentsInChildren<Transform>(true)) t.go.SetActive(value); }

        // Unity 4 shortcut properties.
        public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
        public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

        internal Component Add(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this;
            components.Add(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        // Collider2D and Collider stand for their box shapes when code asks for the base type.
        internal static Type Concrete(Type t) { return t == typeof(Collider2D) ? typeof(BoxCollider2D) : t == typeof(Collider) ? typeof(BoxCollider) : t; }
        public Component AddComponent(Type t)
        {
            if (destroyed) return null;
            t = Concrete(t);
            if (t == typeof(Transform)) return tf;
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && Find(rt) == null) AddComponent(rt);
            Component c;
            try { c = Add(t); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            if (placeholder) Placeholders.Fill(c);
            Engine.Added(c);
            return c;
        }
        public Component AddComponent(string className)
        {
            var t = Engine.FindType(className);
            return t == null ? null : AddComponent(t);
        }

        Component Find(Type t)
        {
            foreach (var c in components) if (t.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        // A placeholder stands for a missing asset: it takes on the component the code asks it for.
        public Component GetComponent(Type t)
        {
            var c = Find(t);
            if (c == null && placeholder && typeof(Component).IsAssignableFrom(t) && !Concrete(t).IsAbstract) c = AddComponent(t);
            return c;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type t) { return components.Where(c => t.IsInstanceOfType(c) && !c.destroyed).ToArray(); }
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !ActiveSelves) yield break;
            yield return this;
            foreach (var ch in tf.children.ToArray()) foreach (var g in ch.go.Tree(includeInactive)) yield return g;
        }
        public Component GetComponentInChildren(Type t) { return GetComponentsInChildren(t, false).FirstOrDefault() ?? (placeholder ? GetComponent(t) : null); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var c = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
            return c == null && placeholder ? GetComponent<T>() : c;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray(); }
        public Component[] GetComponentsInChildren(Type t) { return GetComponentsInChildren(t, false); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) { return Tree(includeInactive).SelectMany(g => g.GetComponents(t)).ToArray(); }
        internal T GetComponentInParent<T>()
        {
            // Unlike Unity's GetComponentInParent, which passes over inactive objects, this walk
            // returns components from inactive parents too.
            for (var t = tf; t != null; t = t.parentT) { var c = t.go.GetComponents<T>(); if (c.Length > 0) return c[0]; }
            return default(T);
        }

        public void SendMessage(string m) { SendMessage(m, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string m, object v) { SendMessage(m, v, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string m, SendMessageOptions o) { SendMessage(m, null, o); }
        public void SendMessage(string m, object v, SendMessageOptions o)
        {
            if (!Engine.Send(this, m, v) && o == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + m + " has no receiver on " + name);
        }
        static IEnumerable<GameObject> Live { get { return Engine.objects.Where(g => !g.destroyed && g.activeInHierarchy); } }
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var r in Live.Where(g => g.tf.parentT == null && g.name == parts[0]))
                {
                    var t = r.tf.Find(parts[1]);
                    if (t != null && t.go.activeInHierarchy) return t.go;
                }
                return null;
            }
            return Live.FirstOrDefault(g => g.name == name);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// An undefined tag just gives null here; Unity throws for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { return Live.FirstOrDefault(g => g.tag == tag); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Live.Where(g => g.tag == tag).ToArray(); }
    }
}
