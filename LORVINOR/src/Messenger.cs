using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Messenger library is used to facilitate a loose coupling pattern when producers and consumers 
/// want to exchange information without explicitly maintaining references to each other.
/// </summary>
public static class Messenger
{
	/// <summary>
	/// Same dictionary instance as MessengerInternal, so changes made through either class are seen
	/// by both.
	/// </summary>
	private static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;


    /// <summary>
    /// Registers the handler function for the given eventType.
    /// After this function is successfully executed the handler will be invoked when the specified
    /// event is broadcasted.
    /// </summary>
    /// <param name="eventType">An arbitrary label for the event we're registering the handler for.</param>
    /// <param name="handler">Callback that refers the event.</param>
	public static void AddListener(string eventType, Callback handler)
	{
		// Runs before the indexer read below, which throws if eventType has no entry.
		MessengerInternal.OnListenerAdding(eventType, handler);
		Dictionary<string, Delegate> dictionary;
		(dictionary = Messenger.eventTable)[eventType] = (Callback)dictionary[eventType] + handler;
	}


    /// <summary>
    /// Unregisters the handler function for the given eventType. 
    /// If multiple instances of the handler are found the last occurence will be unregistered.
    /// The event will no longer invoke the handler.
    /// </summary>
    /// <param name="eventType">An arbitrary label for the event we're unregistering the handler for.</param>
    /// <param name="handler">Callback that refers the event.</param>
    public static void RemoveListener(string eventType, Callback handler)
	{
		// Any failure, including a missing key, is logged as a warning and swallowed;
		// OnListenerRemoved is then skipped.
		try {

            MessengerInternal.OnListenerRemoving(eventType, handler);
            Dictionary<string, Delegate> dictionary;
            (dictionary = Messenger.eventTable)[eventType] = (Callback)dictionary[eventType] - handler;
            MessengerInternal.OnListenerRemoved(eventType);

        } catch (Exception e) {
            Debug.LogWarning(e);
        }
	}


    /// <summary>
    /// Broadcasts the event/message named eventType to all listeners, using the default error 
    /// handling mode when a signature mismatch is found for a handler.
    /// Invokes all handlers registered under the given eventType.
    /// </summary>
    /// <param name="eventType">An arbitrary label representing event/message we're broadcasting.</param>
    public static void Broadcast(string eventType)
	{
        DLog.Log("Broadcasting: " + eventType, DLogColor.YELLOW);

        try {
            // Exceptions from the mode overload, such as a signature mismatch, are logged here
            // rather than passed to the caller.
            Messenger.Broadcast(eventType, MessengerInternal.DEFAULT_MODE);
        } catch (Exception e) {
            Debug.LogWarning(e);
        }
	}


    /// <summary>
    /// Broadcasts the event/message named eventType to all listeners.
    /// Invokes all handlers registered under the given eventType.
    /// </summary>
    /// <param name="eventType">An arbitrary label representing event/message we're broadcasting.</param>
    /// <param name="mode">Choice how to deal when signature mismatch is found for a handler.</param>
    public static void Broadcast(string eventType, MessengerMode mode)
	{
        DLog.Log("Broadcasting: " + eventType, DLogColor.YELLOW);

        MessengerInternal.OnBroadcasting(eventType, mode);
		Delegate @delegate;
		// An eventType with no entry is ignored without error.
		if (Messenger.eventTable.TryGetValue(eventType, out @delegate)) {
			Callback callback = @delegate as Callback;
			// The cast yields null both for a delegate of another type and for an entry whose
			// handlers were all removed, so either case throws.
			if (callback != null) {
				callback();
            } else {
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
            }
		}
	}
}
