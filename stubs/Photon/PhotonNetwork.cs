// Stand-in for Photon PUN's PhotonNetwork: the client (PhotonServer below) of the game server stand-in
// (stubs/Photon/PhotonRelay.cs: in this process, or shared by this machine's processes when PHOTON_PORT is set):
// connect, lobby and room list, rooms created or joined by name, leave, room properties, the master client,
// network instantiation and destruction. Callbacks (OnJoinedLobby, OnJoinedRoom, ...) are sent to the scene's
// objects when the server's answer is handled, at the start of a frame; in offline mode at once.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;
using Debug = UnityEngine.Debug;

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

	/// <summary>The local player: actor number -1 in no room, else the one the room gave it.</summary>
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

	/// <summary>Seconds of server time (this machine's clock when the server is shared); 0 while disconnected.</summary>
	public static double time
	{
		get { return !connected ? 0d : PhotonServer.shared ? Environment.TickCount64 / 1000d : Time.time; }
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
		return PhotonServer.roomList;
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

	/// <summary>Round trip time to the server in ms: the server is on this machine.</summary>
	public static int GetPing()
	{
		return 0;
	}

	public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
	{
		return PhotonServer.SetMasterClient(masterClientPlayer);
	}

	/// <summary>
	/// Creates the prefab of that name (from Resources) here and on the room's other clients (and later
	/// joiners), owned by the local player; its PhotonViews get view ids of the local player's range.
	/// It needs a room (or offline mode).
	/// </summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
	{
		if (!inRoom)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + connectionStateDetailed);
			return null;
		}
		var prefab = PhotonServer.LoadPrefab(prefabName);
		if (prefab == null)
		{
			return null;
		}
		if (prefab.GetComponent<PhotonView>() == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Prefab must have a PhotonView component.");
			return null;
		}
		var go = PhotonServer.Spawn(prefab, position, rotation, player.ID, null);
		PhotonServer.Post("inst", prefabName, position, rotation, go.GetComponentsInChildren<PhotonView>(true).Select(v => v.viewID).ToArray());
		return go;
	}

	/// <summary>Destroys a networked object here and for the room: its owner or the master client may. Out of a room, locally.</summary>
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
		if (PhotonServer.Remove(targetGo))
		{
			PhotonServer.Post("destroy", targetGo.GetComponent<PhotonView>().viewID);
		}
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
		PhotonServer.Post("destroyAll");
	}
}

/// <summary>The client's state and its operations on the game server (PhotonRelay), through its PhotonLink.</summary>
internal static class PhotonServer
{
	public static PeerState state = PeerState.PeerCreated;
	public static bool offline;
	public static bool insideLobby;
	public static Room currentRoom;
	public static int masterClientId = -1;
	public static readonly PhotonPlayer localPlayer = new PhotonPlayer(true, -1, "");
	/// <summary>The server's visible rooms as it last listed them.</summary>
	public static RoomInfo[] roomList = new RoomInfo[0];
	public static readonly List<GameObject> instantiated = new List<GameObject>();

	private static PhotonLink _link;
	private static StandInQueue _queue;
	private static Stopwatch _clock;
	private static float _clockStart;

	static PhotonServer()
	{
		Engine.PreUpdate += Pump;
	}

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

	/// <summary>Whether the server is the one shared by this machine's processes.</summary>
	public static bool shared
	{
		get { return _link != null && _link.Shared; }
	}

	internal static void Reset()
	{
		if (_queue != null)
		{
			_queue.Clear();
		}
		CloseLink();
		state = PeerState.PeerCreated;
		offline = false;
		localPlayer.name = "";
		roomList = new RoomInfo[0];
		instantiated.Clear();
		_roomNames = 0;
		PhotonNetwork.Friends = null;
		PhotonNetwork.isMessageQueueRunning = true;
		PhotonNetwork.autoJoinLobby = true;
		PhotonNetwork.gameVersion = null;
	}

	/// <summary>Runs the answer at the start of the next frame.</summary>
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

	/// <summary>Sends a message about the current room to the server (not offline, where there is none).</summary>
	public static void Post(params object[] message)
	{
		if (!offline && _link != null && currentRoom != null)
		{
			_link.Send(message);
		}
	}

	/// <summary>
	/// Each frame: keeps pace with real time while the server is shared, sends the owned views' streams (10 a second,
	/// when the room has other players) and handles the server's messages, as long as the message queue runs.
	/// </summary>
	private static void Pump()
	{
		if (_link == null)
		{
			return;
		}
		if (_link.Shared)
		{
			KeepPace();
		}
		if (currentRoom != null && currentRoom.players.Count > 1 && PhotonNetwork.isMessageQueueRunning && Time.frameCount % 6 == 0)
		{
			PhotonView.SerializeViews();
		}
		object[] message;
		while (_link != null && PhotonNetwork.isMessageQueueRunning && _link.TryReceive(out message))
		{
			try
			{
				Handle(message);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	private static void KeepPace()
	{
		if (_clock == null)
		{
			_clock = Stopwatch.StartNew();
			_clockStart = Time.realtimeSinceStartup;
		}
		double ahead = Time.realtimeSinceStartup - _clockStart - _clock.Elapsed.TotalSeconds;
		if (ahead > 0d)
		{
			Thread.Sleep(TimeSpan.FromSeconds(ahead));
		}
	}

	private static void Handle(object[] m)
	{
		switch ((string)m[0])
		{
			case "welcome":
				state = PeerState.ConnectedToMaster;
				Deliver("OnConnectedToPhoton");
				ArriveOnMaster();
				return;
			case "rooms":
				roomList = ((object[])m[1]).Select(r => new RoomInfo((object[])r)).ToArray();
				if (insideLobby)
				{
					Deliver("OnReceivedRoomListUpdate");
				}
				return;
			case "failed":
				state = MasterState;
				Deliver((bool)m[1] ? "OnPhotonCreateRoomFailed" : "OnPhotonJoinRoomFailed", new object[] { m[2], m[3] });
				return;
			case "joined":
				Joined(m);
				return;
			case "left":
				LeaveCurrentRoom();
				state = PeerState.ConnectedToMaster;
				Deliver("OnLeftRoom");
				ArriveOnMaster();
				return;
			case "lost":
				Debug.LogWarning("Photon: the game server is gone.");
				Disconnected(CloseLink());
				return;
		}
		if (currentRoom == null)
		{
			return;
		}
		PhotonPlayer player;
		switch ((string)m[0])
		{
			case "enter":
				player = new PhotonPlayer(false, (int)m[1], (string)m[2]);
				currentRoom.players.Add(player);
				Deliver("OnPhotonPlayerConnected", player);
				break;
			case "exit":
				player = PhotonPlayer.Find((int)m[1]);
				currentRoom.players.Remove(player);
				DestroyInstantiated(player.ID);
				Deliver("OnPhotonPlayerDisconnected", player);
				break;
			case "master":
				masterClientId = (int)m[1];
				Deliver("OnMasterClientSwitched", PhotonPlayer.Find(masterClientId));
				break;
			case "room":
				currentRoom.ApplyChanges((Hashtable)m[1], (int)m[2], (bool)m[3], (bool)m[4]);
				if (m[1] != null)
				{
					Deliver("OnPhotonCustomRoomPropertiesChanged", m[1]);
				}
				break;
			case "rpc":
				PhotonView.ReceiveRpc((int)m[1], (int)m[2], (string)m[3], (object[])m[4]);
				break;
			case "inst":
				var prefab = LoadPrefab((string)m[2]);
				if (prefab == null)
				{
					break;
				}
				Spawn(prefab, (Vector3)m[3], (Quaternion)m[4], (int)m[1], (int[])m[5]);
				break;
			case "destroy":
				PhotonView view = PhotonView.Find((int)m[1]);
				if (view != null)
				{
					Remove(view.gameObject);
				}
				break;
			case "destroyAll":
				DestroyInstantiated();
				break;
			case "ser":
				PhotonView.ReceiveStream((int)m[1], (int)m[2], (object[])m[3]);
				break;
		}
	}

	/// <summary>
	/// Creates a prefab's network copy for its owner: the views are the owner's before any of the copy's Awakes runs,
	/// and get the given view ids (or new ones of the owner's range); OnPhotonInstantiate follows.
	/// </summary>
	public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, int owner, int[] viewIDs)
	{
		PhotonView[] prefabViews = prefab.GetComponentsInChildren<PhotonView>(true);
		int[] prefabOwners = prefabViews.Select(v => v.ownerId).ToArray();
		GameObject go;
		try
		{
			foreach (PhotonView v in prefabViews)
			{
				v.ownerId = owner;
			}
			go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
		}
		finally
		{
			for (int i = 0; i < prefabViews.Length; i++)
			{
				prefabViews[i].ownerId = prefabOwners[i];
			}
		}
		PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
		for (int i = 0; i < views.Length; i++)
		{
			views[i].viewID = viewIDs != null ? viewIDs[i] : PhotonView.AllocateViewID(owner);
		}
		instantiated.Add(go);
		go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(PhotonPlayer.Find(owner), PhotonNetwork.time, views.Length > 0 ? views[0] : null), SendMessageOptions.DontRequireReceiver);
		return go;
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

	/// <summary>Tells the server the current room's new size, state or (when not null) changed properties.</summary>
	public static void RoomChanged(Room room, Hashtable changes)
	{
		if (room == currentRoom)
		{
			Post("room", changes, room.maxPlayers, room.open, room.visible);
		}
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
		_link = PhotonLink.Open();
		if (_link == null)
		{
			Enqueue(() => state = PeerState.Disconnected);
			return true;
		}
		_link.Send("hello");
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
		bool wasInRoom = CloseLink();
		state = PeerState.Disconnecting;
		Enqueue(() => Disconnected(wasInRoom));
	}

	/// <summary>Leaves the room and the lobby and closes the line to the server; returns whether it was in a room.</summary>
	private static bool CloseLink()
	{
		bool wasInRoom = currentRoom != null;
		if (wasInRoom)
		{
			LeaveCurrentRoom();
		}
		insideLobby = false;
		if (_link != null)
		{
			_link.Close();
		}
		_link = null;
		_clock = null;
		return wasInRoom;
	}

	private static void Disconnected(bool wasInRoom)
	{
		state = PeerState.Disconnected;
		if (wasInRoom)
		{
			Deliver("OnLeftRoom");
		}
		Deliver("OnDisconnectedFromPhoton");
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
			EnterOfflineRoom(new Room(roomName, options), true);
			return true;
		}
		state = PeerState.Joining;
		_link.Send("create", roomName, options.maxPlayers, options.isOpen, options.isVisible, options.customRoomProperties, options.customRoomPropertiesForLobby ?? new string[0], localPlayer.name);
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
			EnterOfflineRoom(new Room(roomName, null), true);
			return true;
		}
		state = PeerState.Joining;
		_link.Send("join", roomName, localPlayer.name);
		return true;
	}

	private static void EnterOfflineRoom(Room target, bool created)
	{
		localPlayer.SetID(1);
		target.players.Add(localPlayer);
		masterClientId = 1;
		EnterRoom(target, created);
	}

	/// <summary>The server's answer to a create or join: the room as it is, its players and master, this player's actor.</summary>
	private static void Joined(object[] m)
	{
		// ["joined", created, name, maxPlayers, open, visible, properties, actor, master, players]
		var target = new Room((string)m[2], new RoomOptions { maxPlayers = (int)m[3], isOpen = (bool)m[4], isVisible = (bool)m[5], customRoomProperties = (Hashtable)m[6] });
		localPlayer.SetID((int)m[7]);
		foreach (object[] p in (object[])m[9])
		{
			target.players.Add((int)p[0] == localPlayer.ID ? localPlayer : new PhotonPlayer(false, (int)p[0], (string)p[1]));
		}
		masterClientId = (int)m[8];
		EnterRoom(target, (bool)m[1]);
	}

	private static void EnterRoom(Room target, bool created)
	{
		currentRoom = target;
		insideLobby = false;
		state = PeerState.Joined;
		if (created)
		{
			Deliver("OnCreatedRoom");
		}
		Deliver("OnJoinedRoom");
	}

	/// <summary>Takes the local player out of its room at once, with what it instantiated there.</summary>
	private static void LeaveCurrentRoom()
	{
		currentRoom = null;
		localPlayer.SetID(-1);
		masterClientId = -1;
		DestroyInstantiated();
	}

	/// <summary>A networked prefab by its resource name, or null (logged).</summary>
	public static GameObject LoadPrefab(string prefabName)
	{
		var prefab = Resources.Load(prefabName) as GameObject;
		if (prefab == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
		}
		return prefab;
	}

	/// <summary>Takes an object that PhotonNetwork.Instantiate made out of the list and destroys it.</summary>
	public static bool Remove(GameObject go)
	{
		bool listed = instantiated.Remove(go);
		if (go != null)
		{
			UnityEngine.Object.Destroy(go);
		}
		return listed;
	}

	/// <summary>Destroys what PhotonNetwork.Instantiate made here: all of it, or the given owner's.</summary>
	public static void DestroyInstantiated(int owner = -1)
	{
		foreach (var go in instantiated.ToList())
		{
			if (owner == -1 || go == null || go.GetComponent<PhotonView>().ownerId == owner)
			{
				Remove(go);
			}
		}
	}

	public static bool LeaveRoom()
	{
		if (currentRoom == null)
		{
			Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + state);
			return false;
		}
		if (offline)
		{
			LeaveCurrentRoom();
			state = PeerState.ConnectedToMaster;
			Deliver("OnLeftRoom");
			return true;
		}
		// Online, the room and what was instantiated in it stay until the server's reply ("left").
		state = PeerState.Leaving;
		_link.Send("leave");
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

	/// <summary>Asks the server to make another player of the room the master client; everybody hears it when it does.</summary>
	public static bool SetMasterClient(PhotonPlayer newMaster)
	{
		if (currentRoom == null || !PhotonNetwork.isMasterClient || newMaster == null || !currentRoom.players.Contains(newMaster))
		{
			return false;
		}
		if (newMaster.ID != masterClientId)
		{
			Post("master", newMaster.ID);
		}
		return true;
	}
}
