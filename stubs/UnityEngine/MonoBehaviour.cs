// Stand-in for the Unity engine: MonoBehaviour, coroutines, yield instructions and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName, value != null);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started"); return null; }
            var e = Engine.Call(this, m, value) as IEnumerator;
            return e == null ? null : Coroutines.Start(this, e, methodName);
        }
        public void StopCoroutine(Coroutine c) { Coroutines.Stop(this, x => x == c); }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, x => x.routine == routine); }
        public void StopCoroutine(string methodName) { Coroutines.Stop(this, x => x.methodName == methodName); }
        public void StopAllCoroutines() { Coroutines.Stop(this, x => true); }

        public void Invoke(string methodName, float time) { Coroutines.timers.Add(new Coroutines.Timer { mb = this, name = methodName, at = Time.time + time, rate = -1 }); }
        public void CancelInvoke() { Coroutines.timers.RemoveAll(t => t.mb == this); }
        public void CancelInvoke(string methodName) { Coroutines.timers.RemoveAll(t => t.mb == this && t.name == methodName); }

        public static void print(object message) { Debug.Log(message); }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object wait;
        internal int frame;
        internal float until;
        internal bool done;
        internal List<Coroutine> waiters = new List<Coroutine>();
    }

    internal static class Coroutines
    {
        internal class Timer { public MonoBehaviour mb; public string name; public float at, rate; }
        internal static List<Coroutine> all = new List<Coroutine>();
        internal static List<Timer> timers = new List<Timer>();

        internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!mb || !mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + mb?.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, routine = routine, methodName = methodName };
            all.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var c in all.Where(c => c.owner == (object)mb && !c.done && which(c)).ToArray()) Finish(c, false);
        }

        internal static void KillOwner(MonoBehaviour mb)
        {
            foreach (var c in all.Where(c => c.owner == (object)mb && !c.done).ToArray()) Finish(c, false);
            timers.RemoveAll(t => t.mb == mb);
        }

        static void Finish(Coroutine c, bool resumeWaiters)
        {
            c.done = true;
            all.Remove(c);
            var w = c.waiters.ToArray();
            c.waiters.Clear();
            if (resumeWaiters) foreach (var p in w) if (!p.done) Advance(p);
        }

        // Runs the routine to its next yield and records what it waits for.
        internal static void Advance(Coroutine c)
        {
            while (true)
            {
                bool more;
                try { more = c.routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (c.done) return;
                if (!more) { Finish(c, true); return; }
                object y = c.routine.Current;
                c.frame = Time.frameCount;
                c.wait = y;
                if (y is WaitForSeconds ws) c.until = Time.time + ws.seconds;
                else if (y is IEnumerator ie)
                {
                    var child = Start(c.owner, ie, null);
                    if (child == null || child.done) continue;
                    c.wait = child;
                    child.waiters.Add(c);
                }
                else if (y is Coroutine co)
                {
                    if (co.done) continue;
                    co.waiters.Add(c);
                }
                return;
            }
        }

        static bool Ready(Coroutine c, int phase)
        {
            switch (c.wait)
            {
                case Coroutine _: return false;
                case WaitForEndOfFrame _: return phase == 2;
                case WaitForFixedUpdate _: return phase == 1;
                case WaitForSeconds _: return phase == 0 && Time.time >= c.until && Time.frameCount > c.frame;
                case WWW w: return phase == 0 && w.isDone;
                default: return phase == 0 && Time.frameCount > c.frame;
            }
        }

        // phase 0: after Update, 1: after each fixed step, 2: end of frame.
        internal static void Run(int phase)
        {
            foreach (var c in all.ToArray())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { Finish(c, false); continue; }
                if (Ready(c, phase)) Advance(c);
            }
        }

        internal static void RunTimers()
        {
            foreach (var t in timers.ToArray())
            {
                if (!timers.Contains(t) || Time.time < t.at) continue;
                if (!t.mb) { timers.Remove(t); continue; }
                if (t.rate > 0) t.at += t.rate; else timers.Remove(t);
                // When no parameterless method of that name exists, a one-parameter method is
                // found and called with null, or with its type's default value, whereas Unity's
                // Invoke only calls methods without parameters.
                var m = Engine.FindMethod(t.mb.GetType(), t.name);
                if (m == null) Debug.LogError("Trying to Invoke method: " + t.mb.GetType().Name + "." + t.name + " couldn't be called.");
                else Engine.Call(t.mb, m, null);
            }
        }
    }
}
