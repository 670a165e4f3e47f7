// Stand-in for the Unity engine: the player loop that runs the project's scripts (no rendering).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        internal static List<MonoBehaviour> deferredAwake; // non-null while a scene builds
        internal static bool paused;

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        // The method of that name with no parameter or one (the one-parameter form first when a value is sent).
        // With an argument, an overload whose parameter takes the argument's type comes first (as SendMessage picks).
        internal static MethodInfo FindMethod(Type t, string name, bool withArg = false, Type argType = null)
        {
            if (!methods.TryGetValue(t, out var map)) methods[t] = map = new Dictionary<string, MethodInfo>();
            var key = withArg ? name + "/1/" + argType : name;
            if (map.TryGetValue(key, out var m)) return m;
            for (var bt = t; bt != null && m == null; bt = bt.BaseType)
                m = bt.GetMethods(Flags).Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                    .OrderBy(x => x.GetParameters().Length == (withArg ? 1 : 0) ? 0 : 1)
                    .ThenBy(x => argType != null && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsAssignableFrom(argType) ? 0 : 1).FirstOrDefault();
            return map[key] = m;
        }

        internal static object Call(object target, MethodInfo m, object arg)
        {
            try
            {
                var ps = m.GetParameters();
                if (ps.Length == 0) return m.Invoke(target, null);
                var pt = ps[0].ParameterType;
                if (arg == null && pt.IsValueType) arg = Activator.CreateInstance(pt);
                return m.Invoke(target, new[] { arg });
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        // Calls a message method by name, starting it as a coroutine if it returns IEnumerator.
        internal static bool Message(Component c, string name, object arg = null)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || c.destroyed) return false;
            var m = FindMethod(c.GetType(), name, arg != null, arg?.GetType());
            if (m == null) return false;
            // Here any message method that returns IEnumerator runs as a coroutine, Awake and
            // Update included, whereas Unity lets only some messages, such as Start, be coroutines
            // and reports an error for Update.
            if (Call(c, m, arg) is IEnumerator e && c.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            return true;
        }

        internal static bool Send(GameObject g, string name, object arg)
        {
            if (g == null || g.destroyed || !g.activeInHierarchy) return false;
            bool any = false;
            foreach (var c in g.components.ToArray()) any |= Message(c, name, arg);
            return any;
        }

        internal static Type FindType(string name, Type baseType = null)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] ts;
                try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(x => x != null).ToArray(); }
                var t = ts.FirstOrDefault(x => (x.Name == name || x.FullName == name) && (baseType ?? typeof(Component)).IsAssignableFrom(x));
                if (t != null) return t;
            }
            return null;
        }

        internal static void Added(Component c)
        {
            c.OnAdded();
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            behaviours.Add(mb);
            if (!c.gameObject.activeInHierarchy) return;
            if (deferredAwake != null) { deferredAwake.Add(mb); return; }
            Wake(mb);
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed) return;
            mb.awoken = true;
            Message(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Message(mb, "OnEnable");
        }

        internal static void Activated(GameObject go)
        {
            foreach (var g in go.Tree(false).ToArray())
                foreach (var c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        if (!mb.awoken) { if (deferredAwake != null) deferredAwake.Add(mb); else Wake(mb); }
                        else if (mb.enabled) Message(mb, "OnEnable");
                    }
                }
        }

        internal static void Deactivating(GameObject go)
        {
            foreach (var g in go.Tree(false).ToArray())
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken)
                    {
                        if (mb.enabled) Message(mb, "OnDisable");
                        Coroutines.Stop(mb, x => true); // Invoke timers go on
                    }
        }

        internal static void QueueDestroy(Object o, float t)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + t));
        }

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) Deactivating(go);
                foreach (var g in go.Tree(true).Reverse().ToArray())
                {
                    foreach (var c in g.components.ToArray()) RemoveComponent(c, false);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parentT?.children.Remove(go.transform);
            }
            else if (o is Transform) Debug.LogError("Can't destroy Transform component; destroy the GameObject instead.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken && mb.enabled && c.gameObject.activeInHierarchy) Message(mb, "OnDisable");
                RemoveComponent(c, true);
            }
            else o.destroyed = true;
        }

        static void RemoveComponent(Component c, bool detach)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Coroutines.KillOwner(mb);
                if (mb.awoken) Message(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.OnRemoved();
            c.destroyed = true;
            if (detach) c.gameObject.components.Remove(c);
        }

        internal static void ProcessDestroyQueue()
        {
            foreach (var p in destroyQueue.ToArray())
                if (p.Value <= Time.time) { destroyQueue.Remove(p); DestroyNow(p.Key); }
        }

        internal static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.mEnabled && mb.gameObject.activeInHierarchy; }

        internal static void StartPending()
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.started && mb.awoken && Live(mb)) { mb.started = true; Message(mb, "Start"); }
        }

        internal static void CallAll(string name)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.started && Live(mb) && FindMethod(mb.GetType(), name) != null) Message(mb, name);
        }

        internal static void Broadcast(string name, object arg)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy) Message(mb, name, arg);
        }
    }

    public partial class Component
    {
        internal virtual void OnAdded() { }
        internal virtual void OnRemoved() { }
    }
}
