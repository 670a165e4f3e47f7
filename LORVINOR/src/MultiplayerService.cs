/*
 * Wraps the Photon client for matchmaking. Connect reaches the master server. Join searches an SQL
 * lobby for an open room whose "C0" property lies within a rank window, and a failed search falls
 * back to creating such a room. Photon callbacks become C# events: OnConnect and OnSelfJoin
 * receive null on success and a short error string otherwise. Update watches a room that has at
 * most one player and disconnects once the configured matchmaking timeout passes. Join stores the
 * room options and lobby name that OnPhotonRandomJoinFailed later reuses, so it must run before
 * that callback.
 */
using UnityEngine;
using System.Collections;
using System;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class MultiplayerService : Photon.MonoBehaviour
{
	//Event Handlers for network events
	public event Action<string> OnConnect;
	public event Action<PhotonPlayer> OnPlayerDisconnect;
	public event Action OnPhotonDisconnect;
	public event Action<string> OnSelfJoin;
	public event Action<string> OnOtherJoin;
	public event Action<PhotonPlayer, Hashtable> OnPlayerPropertiesChanged;

	/// <summary>
	/// Set to the most recently awakened instance; PVPDataController subscribes to the service's
	/// events through it.
	/// </summary>
	public static MultiplayerService Instance;

	/// <summary>
	/// Built by Join and read by OnPhotonRandomJoinFailed for the max player count and rank
	/// property of a fallback room.
	/// </summary>
	private RoomOptions roomOptions;
	/// <summary>
	/// Deadline for the room to gain a second player; it only matters while checkRoomTimeout is
	/// true.
	/// </summary>
	private DateTime roomTimeOut;
	private bool checkRoomTimeout;

	private string defaultLobbyName = string.Empty;

	private void Awake()
	{
		Instance = this;
		checkRoomTimeout = false;
		// Keeps this object, and with it its Photon callbacks and events, alive across scene loads
		// such as those from LoadLevel.
		DontDestroyOnLoad( this.gameObject );
	}

	public virtual void Start()
	{
		// With automatic lobby joining off, a connect ends on the master server and raises
		// OnConnectedToMaster rather than OnJoinedLobby.
		PhotonNetwork.autoJoinLobby = false;
	}

	void Update()
	{
		// Only runs the timeout logic while this client waits alone in a room; leaving the room or
		// a second player arriving takes the else branch.
		if (PhotonNetwork.room != null && PhotonNetwork.room.playerCount <= 1)
		{
			// The deadline is fixed once per waiting period, and the flag stops it from being
			// pushed forward every frame.
			if (checkRoomTimeout == false)
			{
				DLog.Log("MultiplayerService: CHECK Room Timeout");
				checkRoomTimeout = true;
				// The deadline is app time plus the configured "matchmaking_timeout" seconds plus
				// 3, so a value of "20" gives 23 seconds. int.Parse throws if the config string is
				// not a whole number.
				roomTimeOut = LORVINOR.Base.Singleton<AppController>.Instance.GetAppTime().GetDateTime().AddSeconds(int.Parse((string)LORVINOR.Base.Singleton<ConfigDataManager>.Instance.GetConfigValue("matchmaking_timeout"))+3);
			}

			if (roomTimeOut < LORVINOR.Base.Singleton<AppController>.Instance.GetAppTime().GetDateTime())
			{
				DLog.Log("MultiplayerService: Room Timeout");
				// Leaves Photon entirely, which raises OnDisconnectedFromPhoton and so
				// OnPhotonDisconnect for listeners.
				Disconnect();
			}
		}
		else
		{
			if (checkRoomTimeout)
			{
				DLog.Log("MultiplayerService: Room Filled/Left");
				// Clearing the flag makes the next period alone in a room compute a fresh
				// deadline.
				checkRoomTimeout = false;
			}
		}
	}

	public bool IsConnected()
	{
		return PhotonNetwork.connectedAndReady;
	}

	public void Connect()
	{
		// When the client is already connected, the connect step is skipped and OnConnect is
		// raised at once, so callers get the same callback either way.
		if(PhotonNetwork.connected == false)
		{
			PhotonNetwork.ConnectUsingSettings("v4.2"); // connect to the master photon server - do this in 1 place only and if not connected!
		}
		else
		{
			if( OnConnect != null )
			{
				OnConnect(null);
			}
		}

	}

	public void SetAppID(string appID)
	{
		PhotonNetwork.PhotonServerSettings.AppID = appID;
	}

	public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        Debug.Log("OnPhotonPlayerDisconnected");
		if (OnPlayerDisconnect != null)
		{
			OnPlayerDisconnect(otherPlayer);
		}
	}

	public virtual void OnDisconnectedFromPhoton()
    {
		Debug.Log("OnDisconnectedFromPhoton");	
		if (OnPhotonDisconnect != null)
		{
			OnPhotonDisconnect();
		}
    }

	public virtual void OnConnectedToMaster()
    {
        Debug.Log("OnConnectedToMaster");
        if(PhotonNetwork.networkingPeer.AvailableRegions != null)
        {
            Debug.LogWarning("List of available regions counts " + PhotonNetwork.networkingPeer.AvailableRegions.Count + ". First: " + PhotonNetwork.networkingPeer.AvailableRegions[0] + " \t Current Region: " + PhotonNetwork.networkingPeer.CloudRegion);
        }
		
        Debug.Log("OnConnectedToMaster() was called by PUN. Now this client is connected and could join a room.");

		// null signals a successful connection; OnFailedToConnectToPhoton sends "error" instead.
		if (OnConnect != null)
		{
			OnConnect(null);
		}
    }

	public void Join(int rank, int variance, int maxPlayers, string lobbyName)
	{
		Debug.Log("JoinRandomRoom " + rank);
		defaultLobbyName = lobbyName;

		// Rank is stored as room property "C0". The SQL filter below reads it from the lobby
		// listing, which only carries the properties named in customRoomPropertiesForLobby.
		roomOptions = new RoomOptions() { maxPlayers = maxPlayers, customRoomProperties = new Hashtable() { { "C0", rank } } };
		roomOptions.customRoomPropertiesForLobby = new String[] { "C0" }; // we have to say which EXTRA variables will be in the room listing

		// The bounds sit one step outside the window so the strict comparisons still cover it
		// fully: rank 5 with variance 2 gives "C0 > 2 AND C0 < 8", which matches ranks 3 to 7.
		int behind = rank - variance - 1;
		int infront = rank + variance + 1;
		// Negative lower bounds are clamped to -1, so rank 1 with variance 3 gives "C0 > -1" and
		// admits rank 0 and up.
		if (behind < 0)
		{
			behind = -1;
		}

		TypedLobby lobby = new TypedLobby(defaultLobbyName, LobbyType.SqlLobby);
		string filterSQL = "C0 > " + behind + " AND C0 < " + infront;

		Debug.LogError("JoinRandomRoom Filter: " + filterSQL);

		// If no listed room matches the filter, Photon calls OnPhotonRandomJoinFailed.
		PhotonNetwork.JoinRandomRoom(null, (byte)maxPlayers, MatchmakingMode.FillRoom, lobby, filterSQL);
	}

	public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg)
	{
		Debug.Log("OnPhotonRandomJoinFailed() was called by PUN. No random room available, so we create one. Calling: PhotonNetwork.CreateRoom(null, new RoomOptions() {maxPlayers = " + roomOptions.maxPlayers + "}, null);");

		if (codeAndMsg != null && codeAndMsg.Length >= 2)
		{
			Debug.Log("Error: " + codeAndMsg[0] + " - " + codeAndMsg[1]);
		}

		// The fallback room copies max players and the rank property from Join, and lists "C0" in
		// the same lobby, so later searches from nearby ranks can find it. This requires Join to
		// have set roomOptions.
		RoomOptions newRoomOption = new RoomOptions();
		newRoomOption.isOpen = true;
		newRoomOption.isVisible = true;
		newRoomOption.maxPlayers = roomOptions.maxPlayers;
		newRoomOption.customRoomProperties = roomOptions.customRoomProperties;
		newRoomOption.customRoomPropertiesForLobby = new String[] { "C0" }; // we have to say which EXTRA variables will be in the room listing
		
		TypedLobby lobby = new TypedLobby(defaultLobbyName, LobbyType.SqlLobby);

		// A null name leaves naming to the server. Success arrives as OnCreatedRoom and
		// OnJoinedRoom, and failure as OnPhotonCreateRoomFailed.
		PhotonNetwork.CreateRoom(null, newRoomOption, lobby);
	}

	public virtual void OnPhotonCreateRoomFailed()
	{
		Debug.LogError("OnPhotonCreateRoomFailed");
		if (OnSelfJoin != null)
		{
			// A create failure reports "error" while a plain join failure reports "fail", so
			// listeners can tell the two apart.
			OnSelfJoin("error");
		}
	}

	public virtual void OnFailedToConnectToPhoton(DisconnectCause cause)
	{
		Debug.LogError("Cause: " + cause);
		if (OnConnect != null)
		{
			OnConnect("error");
		}
	}

	public void OnJoinedRoom()
    {
        Debug.Log("OnJoinedRoom() called by PUN. Now this client is in a room. From here on, your game would be running. For reference, all callbacks are listed in enum: PhotonNetworkingMessage");

		Debug.Log("Join Room Properties ");
		foreach (System.Collections.DictionaryEntry x in PhotonNetwork.room.customProperties )
		{
			Debug.Log(PhotonNetwork.room.name + " Properties: " + x.Key + " - " + x.Value + " " + PhotonNetwork.room.open + " " + PhotonNetwork.room.playerCount + "/" + PhotonNetwork.room.maxPlayers);
		}

		if (OnSelfJoin != null)
		{
			// null tells listeners that this client is now in a room, whether it joined an
			// existing room or created one.
			OnSelfJoin(null);
		}
    }

	public void OnCreatedRoom()
	{
		Debug.Log("OnCreateRoom() called by PUN. Now this client is in a room. From here on, your game would be running. For reference, all callbacks are listed in enum: PhotonNetworkingMessage");

		Debug.Log("Create Room Properties ");
		foreach (System.Collections.DictionaryEntry x in PhotonNetwork.room.customProperties )
		{
			Debug.Log(PhotonNetwork.room.name + " Properties: " + x.Key + " - " + x.Value + " " + PhotonNetwork.room.open + " " + PhotonNetwork.room.playerCount + "/" + PhotonNetwork.room.maxPlayers);
		}
	}

	public void OnPhotonJoinRoomFailed()
	{
		Debug.Log("fail join");
		if (OnSelfJoin != null)
		{
			OnSelfJoin("fail");
		}
	}

	public void OnJoinedLobby()
    {
        Debug.Log("OnJoinedLobby(). Use a GUI to show existing rooms available in PhotonNetwork.GetRoomList().");
		if( OnConnect != null )
		{
			// A lobby join also counts as connected for OnConnect listeners.
			OnConnect(null);
		}
    }

	public void OnPhotonPlayerConnected()
    {
        Debug.Log("Someone joined");
		if( OnOtherJoin !=null)
		{
			OnOtherJoin(null);
		}
    }

	public void Disconnect()
	{
		{
			Debug.Log("#### Disconnect");
			PhotonNetwork.Disconnect();
		}
	}

	#region OTHER FUNCTIONS

	/// <summary>
	/// Photon passes the player at index 0 and the changed properties at index 1; the as casts
	/// yield null for any other type.
	/// </summary>
	private void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
	{
		PhotonPlayer player = playerAndUpdatedProps[0] as PhotonPlayer;
		Hashtable playerProperty = playerAndUpdatedProps[1] as Hashtable;
		if (OnPlayerPropertiesChanged != null)
		{
			OnPlayerPropertiesChanged(player, playerProperty);
		}
	}

	public void AddScore()
	{
		// A point is only added when at least one other player is in the room.
		if (PhotonNetwork.playerList.Length >= 2)
		{
			PhotonNetwork.player.AddScore(1);
		}
	}

	public void SetName(PhotonPlayer player, string name)
	{
		Hashtable tempProperty = new Hashtable();
		// The name is stored both as the Photon nickname and as a "name" custom property, and
		// GetName reads the property.
		tempProperty["name"] = name;

		player.name = name;
		player.SetCustomProperties(tempProperty);
	}

	public string GetName(PhotonPlayer player)
	{
		return (string)player.customProperties["name"];                                                      
	}

	public void SendCustomProperties(Hashtable data)
	{
		PhotonNetwork.player.SetCustomProperties(data);
	}

	#endregion

	public void LoadLevel(string name)
	{
		PhotonNetwork.LoadLevel(name);
	}

	public bool LeaveRoom()
	{
		{
			Debug.Log("#### LEave room");
			// Returns Photon's result for whether the leave request could be sent.
			return PhotonNetwork.LeaveRoom();
		}
	}
}
