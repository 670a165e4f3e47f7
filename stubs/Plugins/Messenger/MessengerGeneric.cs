// Stand-in for the generic half of the Messenger event library (Callback delegates, MessengerInternal,
// MessengerMode, Messenger<T>, <T,U>, <T,U,V>); the non-generic Messenger is the game's own Messenger.cs.
using System;
using System.Collections.Generic;
using UnityEngine;

public delegate void Callback();
public delegate void Callback<T>(T arg1);
public delegate void Callback<T, U>(T arg1, U arg2);
public delegate void Callback<T, U, V>(T arg1, U arg2, V arg3);

public enum MessengerMode
{
	DONT_REQUIRE_LISTENER,
	REQUIRE_LISTENER,
}

/// <summary>The event table shared by every Messenger arity, and its checks.</summary>
public static class MessengerInternal
{
	public static readonly Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();
	public static readonly MessengerMode DEFAULT_MODE = MessengerMode.REQUIRE_LISTENER;

	/// <summary>Makes sure eventType has an entry, and that a new handler has the signature of the ones there.</summary>
	public static void OnListenerAdding(string eventType, Delegate listenerBeingAdded)
	{
		Delegate d;
		if (!eventTable.TryGetValue(eventType, out d)) {
			eventTable.Add(eventType, null);
		} else if (d != null && d.GetType() != listenerBeingAdded.GetType()) {
			throw new InvalidOperationException(string.Format("Attempting to add listener with inconsistent signature for event type {0}. Current listeners have type {1} and listener being added has type {2}", eventType, d.GetType().Name, listenerBeingAdded.GetType().Name));
		}
	}

	public static void OnListenerRemoving(string eventType, Delegate listenerBeingRemoved)
	{
		Delegate d;
		if (!eventTable.TryGetValue(eventType, out d)) {
			throw new InvalidOperationException(string.Format("Attempting to remove listener for type {0} but Messenger doesn't know about this event type.", eventType));
		}
		if (d == null) {
			throw new InvalidOperationException(string.Format("Attempting to remove listener for type {0} but current listener is null.", eventType));
		}
		if (d.GetType() != listenerBeingRemoved.GetType()) {
			throw new InvalidOperationException(string.Format("Attempting to remove listener with inconsistent signature for event type {0}. Current listeners have type {1} and listener being removed has type {2}", eventType, d.GetType().Name, listenerBeingRemoved.GetType().Name));
		}
	}

	/// <summary>Drops the entry once its last handler is gone.</summary>
	public static void OnListenerRemoved(string eventType)
	{
		Delegate d;
		if (eventTable.TryGetValue(eventType, out d) && d == null) {
			eventTable.Remove(eventType);
		}
	}

	public static void OnBroadcasting(string eventType, MessengerMode mode)
	{
		if (mode == MessengerMode.REQUIRE_LISTENER && !eventTable.ContainsKey(eventType)) {
			throw new InvalidOperationException(string.Format("Broadcasting message {0} but no listener found.", eventType));
		}
	}

	public static Exception CreateBroadcastSignatureException(string eventType)
	{
		return new InvalidOperationException(string.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", eventType));
	}
}

public static class Messenger<T>
{
	static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;

	public static void AddListener(string eventType, Callback<T> handler)
	{
		MessengerInternal.OnListenerAdding(eventType, handler);
		eventTable[eventType] = (Callback<T>)eventTable[eventType] + handler;
	}

	public static void RemoveListener(string eventType, Callback<T> handler)
	{
		try {
			MessengerInternal.OnListenerRemoving(eventType, handler);
			eventTable[eventType] = (Callback<T>)eventTable[eventType] - handler;
			MessengerInternal.OnListenerRemoved(eventType);
		} catch (Exception e) {
			Debug.LogWarning(e);
		}
	}

	public static void Broadcast(string eventType, T arg1)
	{
		try {
			Broadcast(eventType, arg1, MessengerInternal.DEFAULT_MODE);
		} catch (Exception e) {
			Debug.LogWarning(e);
		}
	}

	public static void Broadcast(string eventType, T arg1, MessengerMode mode)
	{
		MessengerInternal.OnBroadcasting(eventType, mode);
		Delegate d;
		if (eventTable.TryGetValue(eventType, out d)) {
			Callback<T> callback = d as Callback<T>;
			if (callback == null) throw MessengerInternal.CreateBroadcastSignatureException(eventType);
			callback(arg1);
		}
	}
}

public static class Messenger<T, U>
{
	static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;

	public static void AddListener(string eventType, Callback<T, U> handler)
	{
		MessengerInternal.OnListenerAdding(eventType, handler);
		eventTable[eventType] = (Callback<T, U>)eventTable[eventType] + handler;
	}

	public static void RemoveListener(string eventType, Callback<T, U> handler)
	{
		try {
			MessengerInternal.OnListenerRemoving(eventType, handler);
			eventTable[eventType] = (Callback<T, U>)eventTable[eventType] - handler;
			MessengerInternal.OnListenerRemoved(eventType);
		} catch (Exception e) {
			Debug.LogWarning(e);
		}
	}

	public static void Broadcast(string eventType, T arg1, U arg2)
	{
		try {
			Broadcast(eventType, arg1, arg2, MessengerInternal.DEFAULT_MODE);
		} catch (Exception e) {
			Debug.LogWarning(e);
		}
	}

	public static void Broadcast(string eventType, T arg1, U arg2, MessengerMode mode)
	{
		MessengerInternal.OnBroadcasting(eventType, mode);
		Delegate d;
		if (eventTable.TryGetValue(eventType, out d)) {
			Callback<T, U> callback = d as Callback<T, U>;
			if (callback == null) throw MessengerInternal.CreateBroadcastSignatureException(eventType);
			callback(arg1, arg2);
		}
	}
}

public static class Messenger<T, U, V>
{
	static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;

	public static void AddListener(string eventType, Callback<T, U, V> handler)
	{
		MessengerInternal.OnListenerAdding(eventType, handler);
		eventTable[eventType] = (Callback<T, U, V>)eventTable[eventType] + handler;
	}

	public static void RemoveListener(string eventType, Callback<T, U, V> handler)
	{
		try {
			MessengerInternal.OnListenerRemoving(eventType, handler);
			eventTable[eventType] = (Callback<T, U, V>)eventTable[eventType] - handler;
			MessengerInternal.OnListenerRemoved(eventType);
		} catch (Exception e) {
			Debug.LogWarning(e);
		}
	}

	public static void Broadcast(string eventType, T arg1, U arg2, V arg3)
	{
		try {
			Broadcast(eventType, arg1, arg2, arg3, MessengerInternal.DEFAULT_MODE);
		} catch (Exception e) {
			Debug.LogWarning(e);
		}
	}

	public static void Broadcast(string eventType, T arg1, U arg2, V arg3, MessengerMode mode)
	{
		MessengerInternal.OnBroadcasting(eventType, mode);
		Delegate d;
		if (eventTable.TryGetValue(eventType, out d)) {
			Callback<T, U, V> callback = d as Callback<T, U, V>;
			if (callback == null) throw MessengerInternal.CreateBroadcastSignatureException(eventType);
			callback(arg1, arg2, arg3);
		}
	}
}
