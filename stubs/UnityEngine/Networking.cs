// Stand-in for the engine's legacy (RakNet) networking: Network, NetworkView, NetworkViewID, NetworkPlayer,
// BitStream, NetworkMessageInfo, [RPC] and the enums. No sockets: this process can be a server (nobody
// ever connects to it); connecting to an address fails with OnFailedToConnect the next frame.
// Callbacks are sent to the scene's objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>Marks a method that RPCs (legacy NetworkView and Photon PhotonView) may call by name.</summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public sealed class RPCAttribute : Attribute
	{
	}

	public enum RPCMode
	{
		Server = 0,
		Others = 1,
		OthersBuffered = 5,
		All = 2,
		AllBuffered = 6
	}

	public enum NetworkConnectionError
	{
		InternalDirectConnectFailed = -5,
		EmptyConnectTarget = -4,
		IncorrectParameters = -3,
		CreateSocketOrThreadFailure = -2,
		AlreadyConnectedToAnotherServer = -1,
		NoError = 0,
		ConnectionFailed = 15,
		AlreadyConnectedToServer = 16,
		TooManyConnectedPlayers = 18,
		RSAPublicKeyMismatch = 21,
		ConnectionBanned = 22,
		InvalidPassword = 23,
		NATTargetNotConnected = 69,
		NATTargetConnectionLost = 71,
		NATPunchthroughFailed = 73
	}

	public enum NetworkDisconnection
	{
		LostConnection = 20,
		Disconnected = 19
	}

	public enum NetworkPeerType
	{
		Disconnected = 0,
		Server = 1,
		Client = 2,
		Connecting = 3
	}

	public enum MasterServerEvent
	{
		RegistrationFailedGameName = 0,
		RegistrationFailedGameType = 1,
		RegistrationFailedNoServer = 2,
		RegistrationSucceeded = 3,
		HostListReceived = 4
	}

	public enum NetworkStateSynchronization
	{
		Off = 0,
		ReliableDeltaCompressed = 1,
		Unreliable = 2
	}

	/// <summary>A peer of the session. -1: this process while unconnected; 0: the server.</summary>
	public struct NetworkPlayer
	{
		internal readonly int index;

		internal NetworkPlayer(int index)
		{
			this.index = index;
		}

		public static bool operator ==(NetworkPlayer a, NetworkPlayer b)
		{
			return a.index == b.index;
		}

		public static bool operator !=(NetworkPlayer a, NetworkPlayer b)
		{
			return a.index != b.index;
		}

		public override bool Equals(object other)
		{
			return other is NetworkPlayer && ((NetworkPlayer)other).index == index;
		}

		public override int GetHashCode()
		{
			return index.GetHashCode();
		}

		public override string ToString()
		{
			return index.ToString();
		}
	}

	public struct NetworkViewID
	{
		private readonly int _id;
		private readonly NetworkPlayer _owner;
		private readonly bool _scene;

		internal NetworkViewID(int id, NetworkPlayer owner, bool scene)
		{
			_id = id;
			_owner = owner;
			_scene = scene;
		}

		internal int id
		{
			get { return _id; }
		}

		internal bool isScene
		{
			get { return _scene; }
		}

		public NetworkPlayer owner
		{
			get { return _owner; }
		}

		/// <summary>Scene views belong to the server (or to this process while unconnected).</summary>
		public bool isMine
		{
			get
			{
				if (_scene)
				{
					return Network.peerType != NetworkPeerType.Client;
				}
				return _owner == Network.player;
			}
		}

		public static bool operator ==(NetworkViewID a, NetworkViewID b)
		{
			return a._id == b._id;
		}

		public static bool operator !=(NetworkViewID a, NetworkViewID b)
		{
			return a._id != b._id;
		}

		public override bool Equals(object other)
		{
			return other is NetworkViewID && ((NetworkViewID)other)._id == _id;
		}

		public override int GetHashCode()
		{
			return _id;
		}

		public override string ToString()
		{
			return _scene ? "SceneID: " + _id : "AllocatedID: " + _id;
		}
	}

	public struct NetworkMessageInfo
	{
		private readonly double _timestamp;
		private readonly NetworkPlayer _sender;
		private readonly NetworkView _networkView;

		internal NetworkMessageInfo(double timestamp, NetworkPlayer sender, NetworkView view)
		{
			_timestamp = timestamp;
			_sender = sender;
			_networkView = view;
		}

		public double timestamp
		{
			get { return _timestamp; }
		}

		public NetworkPlayer sender
		{
			get { return _sender; }
		}

		public NetworkView networkView
		{
			get { return _networkView; }
		}
	}

	/// <summary>
	/// The data of OnSerializeNetworkView: writing appends each serialised value, reading takes them
	/// back in the same order.
	/// </summary>
	public sealed class BitStream
	{
		private readonly bool _writing;
		private readonly List<object> _data;
		private int _readIndex;

		internal BitStream(bool writing, IEnumerable<object> incoming = null)
		{
			_writing = writing;
			_data = incoming == null ? new List<object>() : new List<object>(incoming);
		}

		public bool isWriting
		{
			get { return _writing; }
		}

		public bool isReading
		{
			get { return !_writing; }
		}

		private void Serialize<T>(ref T value)
		{
			if (_writing)
			{
				_data.Add(value);
			}
			else if (_readIndex < _data.Count)
			{
				value = (T)_data[_readIndex++];
			}
		}

		public void Serialize(ref bool value) { Serialize<bool>(ref value); }
		public void Serialize(ref char value) { Serialize<char>(ref value); }
		public void Serialize(ref short value) { Serialize<short>(ref value); }
		public void Serialize(ref float value) { Serialize<float>(ref value); }
		public void Serialize(ref Quaternion value) { Serialize<Quaternion>(ref value); }
		public void Serialize(ref Vector3 value) { Serialize<Vector3>(ref value); }
	}

	/// <summary>The network identity of a GameObject for the legacy networking, and its RPCs.</summary>
	public sealed class NetworkView : Behaviour
	{
		public Component observed;
		public NetworkStateSynchronization stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
		internal int group;

		private NetworkViewID _viewID;
		private bool _hasViewID;

		/// <summary>A view made in a scene gets a scene id the first time it is asked for.</summary>
		public NetworkViewID viewID
		{
			get
			{
				if (!_hasViewID)
				{
					viewID = Network.AllocateSceneViewID();
				}
				return _viewID;
			}
			set
			{
				if (_hasViewID)
				{
					Network.UnregisterView(this);
				}
				_viewID = value;
				_hasViewID = true;
				Network.RegisterView(this);
			}
		}

		public bool isMine
		{
			get { return viewID.isMine; }
		}

		public NetworkPlayer owner
		{
			get
			{
				var id = viewID;
				return id.isScene ? new NetworkPlayer(0) : id.owner;
			}
		}

		/// <summary>
		/// Runs the [RPC] method name on this view's GameObject for the modes that include this
		/// process, which is the server: All, AllBuffered and Server. Others and OthersBuffered reach
		/// nobody, since no client is connected. Without a connection nothing is sent.
		/// </summary>
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			if (!Network.inSession)
			{
				Debug.LogError("Can't send RPC function since no connection was started.");
				return;
			}
			var copied = RpcInvoker.CopyArguments(args);
			if (mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered)
			{
				Network.BufferRpc(this, name);
			}
			switch (mode)
			{
				case RPCMode.All:
				case RPCMode.AllBuffered:
					Execute(name, copied);
					break;
				case RPCMode.Server:
					if (Network.isServer)
					{
						Execute(name, copied);
					}
					break;
			}
		}

		/// <summary>Runs the RPC here when target is this process; no other peer is connected.</summary>
		public void RPC(string name, NetworkPlayer target, params object[] args)
		{
			if (!Network.inSession)
			{
				Debug.LogError("Can't send RPC function since no connection was started.");
				return;
			}
			if (target == Network.player)
			{
				Execute(name, RpcInvoker.CopyArguments(args));
			}
			else
			{
				Debug.LogWarning("RPC " + name + " was sent to player " + target + ", who is not connected.");
			}
		}

		private void Execute(string name, object[] args)
		{
			var info = new NetworkMessageInfo(Network.time, Network.player, this);
			if (!RpcInvoker.Invoke(gameObject, name, args, info))
			{
				Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + gameObject.name + "' (or its arguments do not match).");
			}
		}
	}

	/// <summary>The legacy network session of this process.</summary>
	public static class Network
	{
		private struct BufferedRpc
		{
			public NetworkViewID viewID;
			public NetworkPlayer sender;
			public int group;
			public string name;
		}

		private static NetworkPeerType _peerType = NetworkPeerType.Disconnected;
		private static readonly Dictionary<int, NetworkView> Views = new Dictionary<int, NetworkView>();
		private static readonly List<KeyValuePair<NetworkPlayer, GameObject>> Instantiated = new List<KeyValuePair<NetworkPlayer, GameObject>>();
		private static readonly List<BufferedRpc> Buffered = new List<BufferedRpc>();
		private static int _lastSceneID;
		private static int _lastAllocatedID = 100000;
		private static int _levelPrefix;
		private static StandInQueue _queue;

		internal static int listenPort;

		public static bool isMessageQueueRunning = true;
		internal static int maxConnections;

		private static StandInQueue Queue
		{
			get
			{
				if (_queue == null)
				{
					_queue = new StandInQueue(() => true);
				}
				return _queue;
			}
		}

		public static NetworkPeerType peerType
		{
			get { return _peerType; }
		}

		public static bool isServer
		{
			get { return _peerType == NetworkPeerType.Server; }
		}

		public static bool isClient
		{
			get { return _peerType == NetworkPeerType.Client; }
		}

		/// <summary>A server or a client (not the engine's API).</summary>
		internal static bool inSession
		{
			get { return isServer || isClient; }
		}

		/// <summary>This process: 0 as the server, -1 while unconnected.</summary>
		public static NetworkPlayer player
		{
			get { return new NetworkPlayer(_peerType == NetworkPeerType.Server ? 0 : -1); }
		}

		/// <summary>The connected peers: nobody connects to this process.</summary>
		public static NetworkPlayer[] connections
		{
			get { return new NetworkPlayer[0]; }
		}

		/// <summary>Seconds of network time; 0 without a connection.</summary>
		public static double time
		{
			get { return inSession ? (double)Time.time : 0d; }
		}

		internal static void ResetStandIn()
		{
			_peerType = NetworkPeerType.Disconnected;
			Views.Clear();
			Instantiated.Clear();
			Buffered.Clear();
			_lastSceneID = 0;
			_lastAllocatedID = 100000;
			_levelPrefix = 0;
			listenPort = 0;
			maxConnections = 0;
			isMessageQueueRunning = true;
			if (_queue != null)
			{
				_queue.Clear();
			}
		}

		/// <summary>Makes this process a server; OnServerInitialized follows next frame.</summary>
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (_peerType != NetworkPeerType.Disconnected)
			{
				Debug.LogError("Failed to initialize network interface. Is the listen port already in use?");
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			maxConnections = connections;
			Network.listenPort = listenPort;
			_peerType = NetworkPeerType.Server;
			Queue.Enqueue(() =>
			{
				if (isServer)
				{
					StandInMessages.SendToAll("OnServerInitialized", null);
				}
			});
			return NetworkConnectionError.NoError;
		}

		/// <summary>
		/// Starts connecting to a server. No server is reachable from here: next frame the attempt
		/// fails with OnFailedToConnect(NetworkConnectionError.ConnectionFailed).
		/// </summary>
		public static NetworkConnectionError Connect(string IP, int remotePort)
		{
			if (_peerType != NetworkPeerType.Disconnected)
			{
				Debug.LogError("Failed to connect: already connected or connecting.");
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			}
			if (string.IsNullOrEmpty(IP))
			{
				return NetworkConnectionError.EmptyConnectTarget;
			}
			_peerType = NetworkPeerType.Connecting;
			Queue.Enqueue(() =>
			{
				if (_peerType != NetworkPeerType.Connecting)
				{
					return;
				}
				_peerType = NetworkPeerType.Disconnected;
				StandInMessages.SendToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
			});
			return NetworkConnectionError.NoError;
		}

		/// <summary>
		/// Ends the session: a server stops (OnDisconnectedFromServer next frame), a connection attempt
		/// is dropped.
		/// </summary>
		public static void Disconnect()
		{
			var was = _peerType;
			_peerType = NetworkPeerType.Disconnected;
			Buffered.Clear();
			if (was == NetworkPeerType.Server || was == NetworkPeerType.Client)
			{
				Queue.Enqueue(() => StandInMessages.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected));
			}
		}

		public static int GetAveragePing(NetworkPlayer player)
		{
			return player == Network.player && isServer ? 0 : -1;
		}

		public static int GetLastPing(NetworkPlayer player)
		{
			return GetAveragePing(player);
		}

		internal static NetworkViewID AllocateViewID()
		{
			return new NetworkViewID(++_lastAllocatedID, player, false);
		}

		internal static NetworkViewID AllocateSceneViewID()
		{
			return new NetworkViewID(++_lastSceneID, new NetworkPlayer(0), true);
		}

		internal static void RegisterView(NetworkView view)
		{
			Views[view.viewID.id] = view;
		}

		internal static void UnregisterView(NetworkView view)
		{
			NetworkView registered;
			if (Views.TryGetValue(view.viewID.id, out registered) && ReferenceEquals(registered, view))
			{
				Views.Remove(view.viewID.id);
			}
		}

		internal static NetworkView FindView(NetworkViewID viewID)
		{
			NetworkView view;
			if (Views.TryGetValue(viewID.id, out view) && view != null)
			{
				return view;
			}
			return null;
		}

		internal static void BufferRpc(NetworkView view, string name)
		{
			Buffered.Add(new BufferedRpc { viewID = view.viewID, sender = player, group = view.group, name = name });
		}

		/// <summary>
		/// Creates the prefab here, owned by this process, and gives its NetworkViews new view ids.
		/// Needs a session (server or client).
		/// </summary>
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			if (!inSession)
			{
				Debug.LogError("Failed Network.Instantiate because we are not connected.");
				return null;
			}
			var created = Object.Instantiate(prefab, position, rotation);
			var go = created as GameObject ?? (created as Component)?.gameObject;
			if (go != null)
			{
				foreach (var view in go.GetComponentsInChildren<NetworkView>(true))
				{
					view.viewID = AllocateViewID();
					view.group = group;
				}
				Instantiated.Add(new KeyValuePair<NetworkPlayer, GameObject>(player, go));
				var firstView = go.GetComponent<NetworkView>();
				go.SendMessage("OnNetworkInstantiate", new NetworkMessageInfo(time, player, firstView), SendMessageOptions.DontRequireReceiver);
			}
			return created;
		}

		public static void Destroy(GameObject gameObject)
		{
			if (gameObject == null)
			{
				return;
			}
			foreach (var view in gameObject.GetComponentsInChildren<NetworkView>(true))
			{
				RemoveRPCs(view.viewID);
			}
			Instantiated.RemoveAll(p => p.Value == gameObject);
			Object.Destroy(gameObject);
		}

		public static void Destroy(NetworkViewID viewID)
		{
			var view = FindView(viewID);
			if (view != null)
			{
				Destroy(view.gameObject);
			}
		}

		/// <summary>Destroys the objects that this player made with Network.Instantiate.</summary>
		public static void DestroyPlayerObjects(NetworkPlayer playerID)
		{
			foreach (var pair in Instantiated.Where(p => p.Key == playerID).ToList())
			{
				if (pair.Value != null)
				{
					Object.Destroy(pair.Value);
				}
			}
			Instantiated.RemoveAll(p => p.Key == playerID);
		}

		public static void RemoveRPCs(NetworkPlayer playerID)
		{
			Buffered.RemoveAll(r => r.sender == playerID);
		}

		public static void RemoveRPCs(NetworkPlayer playerID, int group)
		{
			Buffered.RemoveAll(r => r.sender == playerID && r.group == group);
		}

		public static void RemoveRPCs(NetworkViewID viewID)
		{
			Buffered.RemoveAll(r => r.viewID == viewID);
		}

		public static void RemoveRPCsInGroup(int group)
		{
			Buffered.RemoveAll(r => r.group == group);
		}

		public static void SetLevelPrefix(int prefix)
		{
			_levelPrefix = prefix;
		}
	}
}
