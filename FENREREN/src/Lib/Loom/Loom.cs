using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace FENREREN.Lib.Loom
{
    /// <summary>
    /// Runs work on a pool thread (RunAsync) and hands actions back to the main thread
    /// (QueueOnMainThread), where this component's Update runs them in queued order. The component
    /// is created on first use, which the SDK makes from the main thread (RunAsync comes before
    /// any work queued back).
    /// </summary>
    public class Loom : MonoBehaviour
    {
        private static Loom sInstance;
        private static readonly List<Action> sQueued = new List<Action>();

        private static void Initialize()
        {
            if (sInstance == null)
            {
                GameObject loomObject = new GameObject("Loom");
                DontDestroyOnLoad(loomObject);
                sInstance = loomObject.AddComponent<Loom>();
            }
        }

        public static void QueueOnMainThread(Action action)
        {
            Initialize();
            lock (sQueued)
            {
                sQueued.Add(action);
            }
        }

        public static void RunAsync(Action action)
        {
            Initialize();
            // As in the Unity player, an exception thrown by the work is logged and does not end the app.
            ThreadPool.QueueUserWorkItem(state => { try { action(); } catch (Exception e) { Debug.LogException(e); } });
        }

        private void Update()
        {
            List<Action> actions;
            lock (sQueued)
            {
                actions = new List<Action>(sQueued);
                sQueued.Clear();
            }
            foreach (Action action in actions)
            {
                action();
            }
        }
    }
}
