// Stand-in for Photon PUN's PhotonNetwork, with the game server replaced by one in-process stand-in
// (PhotonServer below): connect, lobby, rooms created here, join by name, leave, room and
// player properties, network instantiation. This process is the only player of any room, so it is
// the master client of its room. Callbacks (OnJoinedLobby, OnJoinedRoom, ...) are sent to the scene's
// objects when the server answers, at the start of the next frame; in offline mode at once.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
	public static string gameVersion { get; set; }
	public static bool autoJoinLobby = true;

	private static bool _isMessageQueueRunning = true;

	/// <summary>While false, the server's answers (callbacks, RPCs via server) wait.</summary>
	public static bool isMessageQueueRunning
	{
		get { return _isMessageQueueRunning; }
		set { _isMessageQueueRunning = value; }
	}

	/// <summary>Playing without a server: connected at once, rooms are local, callbacks come at once.</summary>
	public static bool offlineMode
	{
		get { return PhotonServer.offline; }
		set { PhotonServer.SetOfflineMode(value); }
	}

	public static PeerState connectionStateDetailed
	{
		get { return PhotonServer.state; }
	}

	public static ConnectionState connectionState
	{
		get
		{
			if (PhotonServer.offline)
			{
				return ConnectionState.Connected;
			}
			if (PhotonServer.disconnected)
			{
				return ConnectionState.Disconnected;
			}
			switch (PhotonServer.state)
			{
				case PeerState.ConnectingToMasterserver:
				case PeerState.ConnectingToNameServer:
					return ConnectionState.Connecting;
				case PeerState.Disconnecting:
					return ConnectionState.Disconnecting;
				default:
					return ConnectionState.Connected;
			}
		}
	}

	public static bool connected
	{
		get { return connectionState == ConnectionState.Connected; }
	}

	/// <summary>Connected and not waiting for an answer (to connect, join or leave).</summary>
	public static bool connectedAndReady
	{
		get
		{
			if (PhotonServer.offline)
			{
				return true;
			}
			switch (PhotonServer.state)
			{
				case PeerState.ConnectedToMaster:
				case PeerState.JoinedLobby:
				case PeerState.Joined:
					return true;
				default:
					return false;
			}
		}
	}

	/// <summary>Whether Disconnect has anything to end (connected or on the way).</summary>
	public static bool canDisconnect
	{
		get { return connectionState == ConnectionState.Connected || connectionState == ConnectionState.Connecting; }
	}

	public static bool insideLobby
	{
		get { return PhotonServer.insideLobby; }
	}

	public static bool inRoom
	{
		get { return room != null; }
	}

	public static Room room
	{
		get { return PhotonServer.currentRoom; }
	}

	/// <summary>The local player: actor number -1 in no room, 1 in a room it created.</summary>
	public static PhotonPlayer player
	{
		get { return PhotonServer.localPlayer; }
	}

	public static string playerName
	{
		get { return player.name; }
		set { player.name = value; }
	}

	/// <summary>The players of the current room (empty in no room).</summary>
	public static PhotonPlayer[] playerList
	{
		get { return room == null ? new PhotonPlayer[0] : room.players.ToArray(); }
	}

	public static PhotonPlayer masterClient
	{
		get { return room == null ? null : PhotonPlayer.Find(PhotonServer.masterClientId); }
	}

	public static bool isMasterClient
	{
		get { return offlineMode || (room != null && PhotonServer.masterClientId == player.ID); }
	}

	public static bool isNonMasterClientInRoom
	{
		get { return !isMasterClient && room != null; }
	}

	/// <summary>Seconds of server time; 0 while disconnected.</summary>
	public static double time
	{
		get { return connected ? (double)Time.time : 0d; }
	}

	/// <summary>The result of the last FindFriends; null before the first answer.</summary>
	public static List<FriendInfo> Friends { get; internal set; }

	public static bool ConnectUsingSettings(string gameVersion)
	{
		PhotonNetwork.gameVersion = gameVersion;
		return PhotonServer.Connect();
	}

	public static void Disconnect()
	{
		PhotonServer.Disconnect();
	}

	public static bool JoinLobby()
	{
		return PhotonServer.JoinLobby();
	}

	public static bool CreateRoom(string roomName)
	{
		return PhotonServer.CreateRoom(roomName, new RoomOptions());
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		return PhotonServer.CreateRoom(roomName, roomOptions);
	}

	public static bool JoinRoom(string roomName)
	{
		return PhotonServer.JoinRoom(roomName);
	}

	public static bool LeaveRoom()
	{
		return PhotonServer.LeaveRoom();
	}

	/// <summary>The visible rooms of the server, as the lobby lists them.</summary>
	public static RoomInfo[] GetRoomList()
	{
		if (offlineMode)
		{
			return new RoomInfo[0];
		}
		return PhotonServer.rooms.Where(r => r.visible).Select(r => r.ToListing()).ToArray();
	}

	/// <summary>
	/// Asks which of these users are online and in which room; the answer fills Friends and sends
	/// OnUpdatedFriendList. Only the local user can be online here. Works on the master server only
	/// (connected, in no room).
	/// </summary>
	public static bool FindFriends(string[] friendsToFind)
	{
		return PhotonServer.FindFriends(friendsToFind);
	}

	/// <summary>Round trip time to the server in ms: the server is in this process.</summary>
	public static int GetPing()
	{
		return 0;
	}

	public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
	{
		return PhotonServer.SetMasterClient(masterClientPlayer);
	}

	/// <summary>
	/// Creates the prefab of that name (from Resources) here, owned by the local player; its
	/// PhotonViews get view ids of the local player's range. It needs a room (or offline mode).
	/// </summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
	{
		if (!inRoom)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + connectionStateDetailed);
			return null;
		}
		var prefab = Resources.Load(prefabName) as GameObject;
		if (prefab == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
			return null;
		}
		if (prefab.GetComponent<PhotonView>() == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Prefab must have a PhotonView component.");
			return null;
		}
		var go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
		var views = go.GetComponentsInChildren<PhotonView>(true);
		foreach (var view in views)
		{
			view.ownerId = player.ID;
			view.viewID = PhotonView.AllocateViewID(player.ID);
		}
		PhotonServer.instantiated.Add(go);
		go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(player, time, views.Length > 0 ? views[0] : null), SendMessageOptions.DontRequireReceiver);
		return go;
	}

	/// <summary>Destroys a networked object: its owner or the master client may. Out of a room, locally.</summary>
	public static void Destroy(GameObject targetGo)
	{
		if (targetGo == null)
		{
			return;
		}
		if (inRoom)
		{
			var view = targetGo.GetComponent<PhotonView>();
			if (view == null)
			{
				Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo.name);
				return;
			}
			if (!view.isMine && !isMasterClient)
			{
				Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient: " + view);
				return;
			}
		}
		PhotonServer.instantiated.Remove(targetGo);
		UnityEngine.Object.Destroy(targetGo);
	}

	/// <summary>Destroys every object made by PhotonNetwork.Instantiate; the master client only.</summary>
	public static void DestroyAll()
	{
		if (!isMasterClient)
		{
			Debug.LogError("Couldn't call DestroyAll() as only the master client is allowed to call this.");
			return;
		}
		PhotonServer.DestroyInstantiated();
	}
}

/// <summary>The in-process game server and the client's state.</summary>
internal static class PhotonServer
{
	public static PeerState state = PeerState.PeerCreated;
	public static bool offline;
	public static bool insideLobby;
	public static Room currentRoom;
	public static int masterClientId = -1;
	public static readonly PhotonPlayer localPlayer = new PhotonPlayer(true, -1, "");
	/// <summary>The rooms that exist on the server (not the offline room).</summary>
	public static readonly List<Room> rooms = new List<Room>();
	public static readonly List<GameObject> instantiated = new List<GameObject>();

	private static readonly Dictionary<Room, int> NextActor = new Dictionary<Room, int>();
	private static StandInQueue _queue;

	private static StandInQueue Queue
	{
		get
		{
			if (_queue == null)
			{
				_queue = new StandInQueue(() => PhotonNetwork.isMessageQueueRunning);
			}
			return _queue;
		}
	}

	internal static void Reset()
	{
		if (_queue != null)
		{
			_queue.Clear();
		}
		state = PeerState.PeerCreated;
		offline = false;
		insideLobby = false;
		currentRoom = null;
		masterClientId = -1;
		localPlayer.SetID(-1);
		localPlayer.name = "";
		localPlayer.customProperties.Clear();
		rooms.Clear();
		instantiated.Clear();
		NextActor.Clear();
		_roomNames = 0;
		PhotonNetwork.Friends = null;
		PhotonNetwork.isMessageQueueRunning = true;
		PhotonNetwork.autoJoinLobby = true;
		PhotonNetwork.gameVersion = null;
	}

	/// <summary>Runs the server's answer at the start of the next frame.</summary>
	public static void Enqueue(Action answer)
	{
		Queue.Enqueue(answer);
	}

	/// <summary>Sends a callback to the scene's objects: offline at once, otherwise next frame.</summary>
	public static void Send(string methodName, object argument)
	{
		if (offline)
		{
			StandInMessages.SendToAll(methodName, argument);
		}
		else
		{
			Enqueue(() => StandInMessages.SendToAll(methodName, argument));
		}
	}

	private static void Deliver(string methodName, object argument = null)
	{
		StandInMessages.SendToAll(methodName, argument);
	}

	/// <summary>Merges changes into target (null removes a key); returns a copy of the changes.</summary>
	public static Hashtable MergeProperties(Hashtable target, Hashtable changes)
	{
		var copy = new Hashtable();
		foreach (var pair in changes)
		{
			copy[pair.Key] = pair.Value;
			if (pair.Value == null)
			{
				target.Remove(pair.Key);
			}
			else
			{
				target[pair.Key] = pair.Value;
			}
		}
		return copy;
	}

	private static int _roomNames;

	/// <summary>A name for a room created without one: GUID-shaped and the same on every run.</summary>
	private static string NewRoomName()
	{
		_roomNames++;
		return new Guid(_roomNames, 0, 0, new byte[8]).ToString();
	}

	/// <summary>Not connected and not connecting.</summary>
	public static bool disconnected
	{
		get { return state == PeerState.PeerCreated || state == PeerState.Disconnected || state == PeerState.Uninitialized; }
	}

	private static bool OnMaster
	{
		get { return state == PeerState.ConnectedToMaster || state == PeerState.JoinedLobby; }
	}

	public static void SetOfflineMode(bool value)
	{
		if (value == offline)
		{
			return;
		}
		if (value)
		{
			if (!disconnected)
			{
				Debug.LogError("offlineMode can only be set while disconnected.");
				return;
			}
			offline = true;
			state = PeerState.ConnectedToMaster;
			Deliver("OnConnectedToMaster");
		}
		else
		{
			if (currentRoom != null)
			{
				LeaveCurrentRoom();
				Deliver("OnLeftRoom");
			}
			offline = false;
			state = PeerState.Disconnected;
			Deliver("OnDisconnectedFromPhoton");
		}
	}

	public static bool Connect()
	{
		if (offline)
		{
			Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
			SetOfflineMode(false);
		}
		if (!disconnected)
		{
			Debug.LogWarning("Connect was called while already connected or connecting. State: " + state);
			return false;
		}
		state = PeerState.ConnectingToMasterserver;
		Enqueue(() =>
		{
			state = PeerState.ConnectedToMaster;
			Deliver("OnConnectedToPhoton");
			ArriveOnMaster();
		});
		return true;
	}

	/// <summary>On the master server: joins the lobby when autoJoinLobby is set.</summary>
	private static void ArriveOnMaster()
	{
		if (PhotonNetwork.autoJoinLobby)
		{
			EnterLobby();
		}
		else
		{
			Deliver("OnConnectedToMaster");
		}
	}

	private static void EnterLobby()
	{
		state = PeerState.JoinedLobby;
		insideLobby = true;
		Deliver("OnJoinedLobby");
		Deliver("OnReceivedRoomListUpdate");
	}

	public static bool JoinLobby()
	{
		if (offline || !OnMaster)
		{
			Debug.LogError("JoinLobby() failed. Client is not on the master server. State: " + state);
			return false;
		}
		Enqueue(() =>
		{
			if (OnMaster)
			{
				EnterLobby();
			}
		});
		return true;
	}

	public static void Disconnect()
	{
		if (offline)
		{
			SetOfflineMode(false);
			return;
		}
		if (disconnected)
		{
			return;
		}
		Queue.Clear();
		bool wasInRoom = currentRoom != null;
		if (wasInRoom)
		{
			LeaveCurrentRoom();
		}
		insideLobby = false;
		state = PeerState.Disconnecting;
		Enqueue(() =>
		{
			state = PeerState.Disconnected;
			if (wasInRoom)
			{
				Deliver("OnLeftRoom");
			}
			Deliver("OnDisconnectedFromPhoton");
		});
	}

	private static bool CheckReadyForRoomOperation(string operation)
	{
		if (offline)
		{
			if (currentRoom != null)
			{
				Debug.LogError(operation + " failed. In offline mode you are in a room already.");
				return false;
			}
			return true;
		}
		if (!OnMaster)
		{
			Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster. State: " + state);
			return false;
		}
		return true;
	}

	private static PeerState MasterState
	{
		get { return insideLobby ? PeerState.JoinedLobby : PeerState.ConnectedToMaster; }
	}

	public static bool CreateRoom(string roomName, RoomOptions options)
	{
		if (!CheckReadyForRoomOperation("CreateRoom"))
		{
			return false;
		}
		if (string.IsNullOrEmpty(roomName))
		{
			roomName = NewRoomName();
		}
		if (offline)
		{
			EnterRoom(new Room(roomName, options), true);
			return true;
		}
		state = PeerState.Joining;
		Enqueue(() =>
		{
			if (FindRoom(roomName) != null)
			{
				state = MasterState;
				Deliver("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." });
				return;
			}
			var created = new Room(roomName, options);
			rooms.Add(created);
			EnterRoom(created, true);
		});
		return true;
	}

	/// <summary>Joins the room of that name: OnJoinedRoom, or OnPhotonJoinRoomFailed when it is missing, closed or full.</summary>
	public static bool JoinRoom(string roomName)
	{
		if (!CheckReadyForRoomOperation("JoinRoom"))
		{
			return false;
		}
		if (string.IsNullOrEmpty(roomName))
		{
			Debug.LogError("JoinRoom failed. A roomname is required.");
			return false;
		}
		if (offline)
		{
			EnterRoom(new Room(roomName, null), true);
			return true;
		}
		state = PeerState.Joining;
		Enqueue(() =>
		{
			var target = FindRoom(roomName);
			var error = JoinError(target);
			if (error != null)
			{
				state = MasterState;
				Deliver("OnPhotonJoinRoomFailed", error);
				return;
			}
			EnterRoom(target, false);
		});
		return true;
	}

	private static object[] JoinError(Room target)
	{
		if (target == null)
		{
			return new object[] { (short)32758, "Game does not exist" };
		}
		if (!target.open)
		{
			return new object[] { (short)32764, "Game closed" };
		}
		if (target.maxPlayers > 0 && target.playerCount >= target.maxPlayers)
		{
			return new object[] { (short)32765, "Game full" };
		}
		return null;
	}

	private static Room FindRoom(string roomName)
	{
		return rooms.FirstOrDefault(r => r.name == roomName);
	}

	private static void EnterRoom(Room target, bool created)
	{
		int actor;
		if (!NextActor.TryGetValue(target, out actor))
		{
			actor = 1;
		}
		NextActor[target] = actor + 1;
		localPlayer.SetID(actor);
		target.players.Add(localPlayer);
		if (target.players.Count == 1)
		{
			masterClientId = actor;
		}
		currentRoom = target;
		insideLobby = false;
		state = PeerState.Joined;
		if (created)
		{
			Deliver("OnCreatedRoom");
		}
		Deliver("OnJoinedRoom");
	}

	/// <summary>Takes the local player out of its room at once; an emptied room closes.</summary>
	private static void LeaveCurrentRoom()
	{
		var left = currentRoom;
		currentRoom = null;
		left.players.Remove(localPlayer);
		if (left.players.Count == 0)
		{
			rooms.Remove(left);
			NextActor.Remove(left);
		}
		localPlayer.SetID(-1);
		localPlayer.customProperties.Clear();
		masterClientId = -1;
		DestroyInstantiated();
	}

	public static void DestroyInstantiated()
	{
		foreach (var go in instantiated.ToList())
		{
			if (go != null)
			{
				UnityEngine.Object.Destroy(go);
			}
		}
		instantiated.Clear();
	}

	public static bool LeaveRoom()
	{
		if (currentRoom == null)
		{
			Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + state);
			return false;
		}
		LeaveCurrentRoom();
		if (offline)
		{
			state = PeerState.ConnectedToMaster;
			Deliver("OnLeftRoom");
			return true;
		}
		state = PeerState.Leaving;
		Enqueue(() =>
		{
			state = PeerState.ConnectedToMaster;
			Deliver("OnLeftRoom");
			ArriveOnMaster();
		});
		return true;
	}

	public static bool FindFriends(string[] friendsToFind)
	{
		if (offline || !OnMaster || friendsToFind == null || friendsToFind.Length == 0)
		{
			return false;
		}
		var names = (string[])friendsToFind.Clone();
		Enqueue(() =>
		{
			var found = new List<FriendInfo>();
			foreach (var name in names)
			{
				bool isLocal = name == localPlayer.name && PhotonNetwork.connected;
				found.Add(new FriendInfo
				{
					Name = name,
					IsOnline = isLocal,
					Room = isLocal && currentRoom != null ? currentRoom.name : ""
				});
			}
			PhotonNetwork.Friends = found;
			Deliver("OnUpdatedFriendList");
		});
		return true;
	}

	public static bool SetMasterClient(PhotonPlayer newMaster)
	{
		if (currentRoom == null || !PhotonNetwork.isMasterClient || newMaster == null || !currentRoom.players.Contains(newMaster))
		{
			return false;
		}
		if (newMaster.ID == masterClientId)
		{
			return true;
		}
		masterClientId = newMaster.ID;
		Send("OnMasterClientSwitched", newMaster);
		return true;
	}
}
