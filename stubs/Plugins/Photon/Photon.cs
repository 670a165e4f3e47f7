// Stand-in for Photon Unity Networking (PUN 1.x) and its ExitGames.Client.Photon.Hashtable. No Photon
// server can be had here: the stand-in runs this one client with local rooms. Connecting succeeds at once
// (OnConnectedToMaster, or OnJoinedLobby with autoJoinLobby); a random join fails because nobody else is
// there (OnPhotonRandomJoinFailed); CreateRoom makes a local room (OnCreatedRoom, OnJoinedRoom) that nobody
// else joins. RPCs reach the methods marked [RPC] (UnityEngine.RPC) on the PhotonView's object when the
// target includes this client.
// Messages go by name to every script, on the main thread in a later frame, and wait while
// isMessageQueueRunning is false.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
	/// <summary>Photon's property table: a hashtable whose missing keys read as null.</summary>
	public class Hashtable : System.Collections.Hashtable
	{
	}
}

namespace Photon
{
	/// <summary>Base class for scripts that get PUN's messages.</summary>
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
	}
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public enum LobbyType { Default, SqlLobby }

public enum MatchmakingMode { FillRoom, SerialMatching, RandomMatching }

public enum DisconnectCause { InvalidAuthentication }

public class TypedLobby
{
	public string Name;
	public LobbyType Type;

	public TypedLobby(string name, LobbyType type)
	{
		Name = name;
		Type = type;
	}
}

public class RoomOptions
{
	public int maxPlayers;
	public bool isOpen = true;
	public bool isVisible = true;
	public Hashtable customRoomProperties;
	public string[] customRoomPropertiesForLobby;
}

public class Room
{
	public string name;
	public int maxPlayers;
	public bool open;
	public bool visible;
	public Hashtable customProperties = new Hashtable();
	internal List<PhotonPlayer> players = new List<PhotonPlayer>();

	public int playerCount { get { return players.Count; } }
}

public class PhotonPlayer
{
	readonly int id;
	public string name = string.Empty;
	public Hashtable customProperties = new Hashtable();

	public PhotonPlayer(int id)
	{
		this.id = id;
	}

	/// <summary>Merges the given properties (a null value removes one) and tells the scripts.</summary>
	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null) return;
		foreach (System.Collections.DictionaryEntry e in propertiesToSet) {
			if (e.Value == null) customProperties.Remove(e.Key);
			else customProperties[e.Key] = e.Value;
		}
		Hashtable changed = new Hashtable();
		foreach (System.Collections.DictionaryEntry e in propertiesToSet) changed[e.Key] = e.Value;
		PhotonNetwork.Send("OnPhotonPlayerPropertiesChanged", new object[] { this, changed });
	}

	public void AddScore(int scoreToAddToCurrent)
	{
		object current = customProperties["score"];
		Hashtable score = new Hashtable();
		score["score"] = (current is int ? (int)current : 0) + scoreToAddToCurrent;
		SetCustomProperties(score);
	}

	public override string ToString() { return "#" + id + " '" + name + "'"; }
}

public class ServerSettings
{
	public string AppID = string.Empty;
}

/// <summary>The connection's details; the stand-in has no cloud, so no regions.</summary>
public class NetworkingPeer
{
	public List<string> AvailableRegions;
	public string CloudRegion;
}

public class PhotonView : UnityEngine.MonoBehaviour
{
	public void RpcSecure(string methodName, PhotonTargets target, bool encrypt, params object[] parameters)
	{
		if (PhotonNetwork.room == null) {
			Debug.LogError("PhotonView: RPC " + methodName + " can only be sent in a room.");
			return;
		}
		if (target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered) return;
		PhotonNetwork.Queue(() => Invoke(methodName, parameters));
	}

	void Invoke(string methodName, object[] parameters)
	{
		if (this == null) return;
		bool found = false;
		foreach (UnityEngine.MonoBehaviour mb in GetComponents<UnityEngine.MonoBehaviour>()) {
			for (Type t = mb.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name == methodName && m.IsDefined(typeof(UnityEngine.RPC), true) && m.GetParameters().Length == parameters.Length) {
						m.Invoke(mb, parameters);
						found = true;
					}
				}
			}
		}
		if (!found) Debug.LogError("PhotonView: no [RPC] method " + methodName + " on " + name);
	}
}

public static class GameObjectExtensions
{
	public static bool GetActive(this GameObject target)
	{
		return target.activeInHierarchy;
	}
}

public static class PhotonNetwork
{
	public static bool autoJoinLobby = true;
	public static bool isMessageQueueRunning = true;
	public static readonly ServerSettings PhotonServerSettings = new ServerSettings();
	public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();
	public static readonly PhotonPlayer player = new PhotonPlayer(1);

	public static bool connected { get; private set; }
	public static bool connectedAndReady { get { return connected; } }
	public static Room room { get; private set; }
	public static PhotonPlayer[] playerList { get { return new[] { player }; } }
	/// <summary>Nobody else is ever there.</summary>
	public static PhotonPlayer[] otherPlayers { get { return new PhotonPlayer[0]; } }

	static readonly List<Action> messages = new List<Action>();
	static bool scheduled;

	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (connected) return false;
		if (string.IsNullOrEmpty(PhotonServerSettings.AppID)) {
			Send("OnFailedToConnectToPhoton", DisconnectCause.InvalidAuthentication);
			return false;
		}
		connected = true;
		Send(autoJoinLobby ? "OnJoinedLobby" : "OnConnectedToMaster", null);
		return true;
	}

	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter)
	{
		if (!connected || room != null) return false;
		Send("OnPhotonRandomJoinFailed", new object[] { (short)32760, "No match found" });
		return true;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!connected || room != null) {
			Send("OnPhotonCreateRoomFailed", null);
			return false;
		}
		roomOptions = roomOptions ?? new RoomOptions();
		Room r = new Room {
			name = roomName ?? Guid.NewGuid().ToString(),
			maxPlayers = roomOptions.maxPlayers,
			open = roomOptions.isOpen,
			visible = roomOptions.isVisible,
		};
		if (roomOptions.customRoomProperties != null) {
			foreach (System.Collections.DictionaryEntry e in roomOptions.customRoomProperties) r.customProperties[e.Key] = e.Value;
		}
		r.players.Add(player);
		room = r;
		Send("OnCreatedRoom", null);
		Send("OnJoinedRoom", null);
		return true;
	}

	public static bool LeaveRoom()
	{
		if (room == null) return false;
		room = null;
		Send("OnLeftRoom", null);
		return true;
	}

	public static void Disconnect()
	{
		if (!connected) return;
		room = null;
		connected = false;
		Send("OnDisconnectedFromPhoton", null);
	}

	public static void LoadLevel(string levelName)
	{
		Application.LoadLevel(levelName);
	}

	/// <summary>Sends a PUN message by name to every script once the queue runs.</summary>
	internal static void Send(string method, object arg)
	{
		Queue(() => PluginLoop.SendToAll(method, arg));
	}

	internal static void Queue(Action message)
	{
		lock (messages) messages.Add(message);
		if (!scheduled) {
			scheduled = true;
			PluginLoop.Post(Dispatch);
		}
	}

	static void Dispatch()
	{
		scheduled = false;
		while (isMessageQueueRunning) {
			Action next;
			lock (messages) {
				if (messages.Count == 0) return;
				next = messages[0];
				messages.RemoveAt(0);
			}
			try { next(); } catch (Exception e) { Debug.LogException(e); }
		}
		if (!scheduled) {
			scheduled = true;
			PluginLoop.Post(Dispatch);
		}
	}
}
