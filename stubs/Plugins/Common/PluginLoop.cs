// Stand-in helper shared by the plug-in stand-ins (no vendor API): runs the answers of the stand-in
// services on the main thread in a later frame, as native plug-ins deliver theirs.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class PluginLoop : MonoBehaviour
{
	static PluginLoop instance;
	static readonly List<Action> queue = new List<Action>();

	internal static void Post(Action action)
	{
		lock (queue) queue.Add(action);
		if (instance == null) {
			GameObject go = new GameObject("PluginLoop");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<PluginLoop>();
		}
	}

	void Update()
	{
		Action[] now;
		lock (queue) { now = queue.ToArray(); queue.Clear(); }
		foreach (Action action in now) {
			try { action(); } catch (Exception e) { Debug.LogException(e); }
		}
	}

	/// <summary>Sends a message by name to every active MonoBehaviour's object, as plug-ins call back into scripts.</summary>
	internal static void SendToAll(string method, object arg)
	{
		HashSet<GameObject> seen = new HashSet<GameObject>();
		foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour))) {
			if (mb != null && mb.gameObject != null && seen.Add(mb.gameObject)) {
				if (arg == null) mb.gameObject.SendMessage(method, SendMessageOptions.DontRequireReceiver);
				else mb.gameObject.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
