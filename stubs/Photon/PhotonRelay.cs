// Stand-in for the Photon game server (PhotonRelay) and the client's line to it (PhotonLink). The server keeps the
// rooms (name, size, open, visible, custom properties and the ones the lobby lists), their players (actor numbers,
// the master client handed on when it leaves) and relays between the clients of a room: room changes, RPCs to their
// targets (buffered ones kept for later joiners), network instantiation and destruction (kept for later joiners
// until destroyed or their owner leaves) and the views' serialised streams.
// Without a setting each process has its own server, in process. With the environment variable PHOTON_PORT set,
// the processes of this machine share one on 127.0.0.1:PHOTON_PORT: the first to connect serves it. Nothing goes
// elsewhere. A message is an object[] whose first item names it; PhotonWire turns it into bytes and back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;

internal sealed class PhotonRelay
{
	/// <summary>A client of the server: where the server's messages for it go, and its place in a room.</summary>
	internal abstract class Peer
	{
		public RoomRecord room;
		public int actor;
		public string name;

		public abstract void Send(object[] message);
	}

	internal sealed class RoomRecord
	{
		public string name;
		public int maxPlayers;
		public bool open;
		public bool visible;
		public Hashtable properties;
		public string[] lobbyKeys;
		public int master;
		public int nextActor = 1;
		public readonly List<Peer> players = new List<Peer>();
		/// <summary>What a joiner gets after joining, in order: instantiations and buffered RPCs (sender at [1]).</summary>
		public readonly List<object[]> cache = new List<object[]>();
	}

	private readonly List<RoomRecord> _rooms = new List<RoomRecord>();
	private readonly List<Peer> _peers = new List<Peer>();

	public void Receive(Peer from, object[] m)
	{
		RoomRecord room = from.room;
		switch ((string)m[0])
		{
			case "hello":
				_peers.Add(from);
				from.Send(Listing());
				from.Send(new object[] { "welcome" });
				break;
			case "create":
				Create(from, m);
				break;
			case "join":
				Join(from, (string)m[1], (string)m[2]);
				break;
			case "leave":
				Leave(from);
				from.Send(new object[] { "left" });
				break;
			case "room":
				// ["room", changes or null, maxPlayers, open, visible]
				if (room == null) break;
				if (m[1] != null) PhotonServer.MergeProperties(room.properties, (Hashtable)m[1]);
				room.maxPlayers = (int)m[2];
				room.open = (bool)m[3];
				room.visible = (bool)m[4];
				SendToRoom(room, from, m);
				BroadcastListing();
				break;
			case "master":
				if (room == null || room.master != from.actor || room.players.All(p => p.actor != (int)m[1])) break;
				room.master = (int)m[1];
				SendToRoom(room, null, m);
				break;
			case "rpc":
				// ["rpc", target ("all", "others", "master" or an actor), buffered, viewID, method, args]
				if (room == null) break;
				Rpc(from, room, m);
				break;
			case "inst":
				// ["inst", prefab, position, rotation, viewIDs]: the others get ["inst", owner, prefab, position, rotation, viewIDs].
				if (room == null) break;
				object[] inst = { "inst", from.actor, m[1], m[2], m[3], m[4] };
				room.cache.Add(inst);
				SendToRoom(room, from, inst);
				break;
			case "destroy":
				if (room == null) break;
				ForgetView(room, (int)m[1]);
				SendToRoom(room, from, m);
				break;
			case "destroyAll":
				if (room == null) break;
				room.cache.Clear();
				SendToRoom(room, from, m);
				break;
			case "ser":
				// ["ser", viewID, data]: the others get ["ser", sender, viewID, data].
				if (room == null) break;
				SendToRoom(room, from, new object[] { "ser", from.actor, m[1], m[2] });
				break;
		}
	}

	/// <summary>A client gone (disconnected or its process ended): it leaves its room.</summary>
	public void Drop(Peer peer)
	{
		Leave(peer);
		_peers.Remove(peer);
	}

	private void Create(Peer from, object[] m)
	{
		// ["create", name, maxPlayers, open, visible, properties, lobbyKeys, playerName]
		string name = (string)m[1];
		if (_rooms.Any(r => r.name == name))
		{
			from.Send(new object[] { "failed", true, (short)32766, "A game with the specified id already exist." });
			return;
		}
		var room = new RoomRecord
		{
			name = name,
			maxPlayers = (int)m[2],
			open = (bool)m[3],
			visible = (bool)m[4],
			properties = (Hashtable)m[5] ?? new Hashtable(),
			lobbyKeys = (string[])m[6]
		};
		_rooms.Add(room);
		Enter(from, room, (string)m[7], true);
	}

	private void Join(Peer from, string name, string playerName)
	{
		RoomRecord room = _rooms.FirstOrDefault(r => r.name == name);
		object[] error = null;
		if (room == null)
		{
			error = new object[] { "failed", false, (short)32758, "Game does not exist" };
		}
		else if (!room.open)
		{
			error = new object[] { "failed", false, (short)32764, "Game closed" };
		}
		else if (room.maxPlayers > 0 && room.players.Count >= room.maxPlayers)
		{
			error = new object[] { "failed", false, (short)32765, "Game full" };
		}
		if (error != null)
		{
			from.Send(error);
			return;
		}
		Enter(from, room, playerName, false);
	}

	private void Enter(Peer from, RoomRecord room, string playerName, bool created)
	{
		from.room = room;
		from.actor = room.nextActor++;
		from.name = playerName;
		if (room.players.Count == 0)
		{
			room.master = from.actor;
		}
		SendToRoom(room, null, new object[] { "enter", from.actor, playerName });
		room.players.Add(from);
		object[] players = room.players.Select(p => (object)new object[] { p.actor, p.name }).ToArray();
		from.Send(new object[] { "joined", created, room.name, room.maxPlayers, room.open, room.visible, room.properties, from.actor, room.master, players });
		foreach (object[] cached in room.cache)
		{
			from.Send(cached);
		}
		BroadcastListing();
	}

	/// <summary>Takes the peer out of its room: the others hear it (and who is master now); an emptied room closes.</summary>
	private void Leave(Peer peer)
	{
		RoomRecord room = peer.room;
		if (room == null)
		{
			return;
		}
		peer.room = null;
		room.players.Remove(peer);
		// What the leaver instantiated (and RPCs buffered on it) and buffered itself goes with it.
		foreach (object[] inst in room.cache.Where(c => (string)c[0] == "inst" && (int)c[1] == peer.actor).ToList())
		{
			ForgetView(room, ((int[])inst[5])[0]);
		}
		room.cache.RemoveAll(c => (int)c[1] == peer.actor);
		if (room.players.Count == 0)
		{
			_rooms.Remove(room);
		}
		else
		{
			SendToRoom(room, null, new object[] { "exit", peer.actor });
			if (room.master == peer.actor)
			{
				room.master = room.players.Min(p => p.actor);
				SendToRoom(room, null, new object[] { "master", room.master });
			}
		}
		BroadcastListing();
	}

	private void Rpc(Peer from, RoomRecord room, object[] m)
	{
		object[] rpc = { "rpc", from.actor, m[3], m[4], m[5] };
		if ((bool)m[2])
		{
			room.cache.Add(rpc);
		}
		string target = m[1] as string;
		if (target == "all" || target == "others")
		{
			SendToRoom(room, target == "others" ? from : null, rpc);
			return;
		}
		int actor = target == "master" ? room.master : (int)m[1];
		room.players.FirstOrDefault(p => p.actor == actor)?.Send(rpc);
	}

	/// <summary>Drops the instantiation holding this view and the buffered RPCs of its views.</summary>
	private static void ForgetView(RoomRecord room, int viewID)
	{
		object[] inst = room.cache.FirstOrDefault(c => (string)c[0] == "inst" && ((int[])c[5]).Contains(viewID));
		int[] views = inst != null ? (int[])inst[5] : new[] { viewID };
		room.cache.RemoveAll(c => c == inst || ((string)c[0] == "rpc" && views.Contains((int)c[2])));
	}

	private static void SendToRoom(RoomRecord room, Peer except, object[] message)
	{
		foreach (Peer p in room.players.ToList())
		{
			if (p != except)
			{
				p.Send(message);
			}
		}
	}

	/// <summary>The visible rooms as the lobby lists them: name, size, open, players, the lobby-listed properties.</summary>
	private object[] Listing()
	{
		var rooms = new List<object>();
		foreach (RoomRecord r in _rooms.Where(r => r.visible))
		{
			var listed = new Hashtable();
			foreach (string key in r.lobbyKeys)
			{
				if (key != null && r.properties.ContainsKey(key))
				{
					listed[key] = r.properties[key];
				}
			}
			rooms.Add(new object[] { r.name, r.maxPlayers, r.open, r.players.Count, listed });
		}
		return new object[] { "rooms", rooms.ToArray() };
	}

	private void BroadcastListing()
	{
		object[] listing = Listing();
		foreach (Peer p in _peers.ToList())
		{
			p.Send(listing);
		}
	}

	// ---------------------------------------------------------------- the shared server on a local port

	private static PhotonRelay _served;

	/// <summary>Serves a relay on 127.0.0.1:port in this process unless one already listens there; false if one does.</summary>
	internal static bool TryServe(int port)
	{
		var listener = new TcpListener(IPAddress.Loopback, port);
		try
		{
			listener.Start();
		}
		catch (SocketException)
		{
			return false;
		}
		_served = new PhotonRelay();
		var thread = new Thread(() =>
		{
			while (true)
			{
				var peer = new TcpPeer(listener.AcceptTcpClient());
				new Thread(peer.Serve) { IsBackground = true }.Start();
			}
		});
		thread.IsBackground = true;
		thread.Start();
		Debug.Log("Photon: serving the game server on 127.0.0.1:" + port);
		return true;
	}

	private sealed class TcpPeer : Peer
	{
		private readonly TcpClient _client;
		private readonly Stream _stream;

		public TcpPeer(TcpClient client)
		{
			_client = client;
			_client.NoDelay = true;
			_stream = client.GetStream();
		}

		public override void Send(object[] message)
		{
			PhotonWire.Send(_stream, message);
		}

		public void Serve()
		{
			object[] m;
			while ((m = PhotonWire.Read(_stream)) != null)
			{
				lock (_served)
				{
					_served.Receive(this, m);
				}
			}
			lock (_served)
			{
				_served.Drop(this);
			}
			_client.Close();
		}
	}
}

/// <summary>
/// The client's line to its server: a relay of its own in this process (no setting), or the server shared on
/// 127.0.0.1:PHOTON_PORT. The server's messages wait in a queue until the client takes them, at the start of a frame.
/// </summary>
internal sealed class PhotonLink
{
	private readonly ConcurrentQueue<object[]> _incoming = new ConcurrentQueue<object[]>();
	private readonly PhotonRelay _relay;
	private readonly LocalPeer _peer;
	private readonly TcpClient _client;
	private readonly Stream _stream;

	/// <summary>Whether the server is shared with other processes (so frames keep pace with real time).</summary>
	public bool Shared
	{
		get { return _client != null; }
	}

	private PhotonLink()
	{
		_relay = new PhotonRelay();
		_peer = new LocalPeer(this);
	}

	private PhotonLink(TcpClient client)
	{
		_client = client;
		_client.NoDelay = true;
		_stream = client.GetStream();
		new Thread(() =>
		{
			object[] m;
			while ((m = PhotonWire.Read(_stream)) != null)
			{
				_incoming.Enqueue(m);
			}
			_incoming.Enqueue(new object[] { "lost" });
		}) { IsBackground = true }.Start();
	}

	/// <summary>Opens the line the setting asks for; null when the shared server can't be reached.</summary>
	public static PhotonLink Open()
	{
		string setting = Environment.GetEnvironmentVariable("PHOTON_PORT");
		if (string.IsNullOrEmpty(setting))
		{
			return new PhotonLink();
		}
		int port = int.Parse(setting, System.Globalization.CultureInfo.InvariantCulture);
		for (int attempt = 0; attempt < 20; attempt++)
		{
			PhotonRelay.TryServe(port);
			try
			{
				var client = new TcpClient();
				client.Connect(IPAddress.Loopback, port);
				return new PhotonLink(client);
			}
			catch (SocketException)
			{
				Thread.Sleep(100);
			}
		}
		Debug.LogWarning("Photon: no game server on 127.0.0.1:" + port);
		return null;
	}

	public void Send(params object[] message)
	{
		if (_relay != null)
		{
			_relay.Receive(_peer, PhotonWire.Copy(message));
			return;
		}
		PhotonWire.Send(_stream, message);
	}

	public bool TryReceive(out object[] message)
	{
		return _incoming.TryDequeue(out message);
	}

	/// <summary>Ends the line; an in-process server, this link's own, goes with it.</summary>
	public void Close()
	{
		_client?.Close();
	}

	private sealed class LocalPeer : PhotonRelay.Peer
	{
		private readonly PhotonLink _link;

		public LocalPeer(PhotonLink link)
		{
			_link = link;
		}

		public override void Send(object[] message)
		{
			_link._incoming.Enqueue(PhotonWire.Copy(message));
		}
	}
}

/// <summary>A message as bytes: each value with a type tag (the types that RPCs, properties and streams carry).</summary>
internal static class PhotonWire
{
	private static readonly Type[] Types =
	{
		null, typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double),
		typeof(string), typeof(char), typeof(Vector2), typeof(Vector3), typeof(Quaternion), typeof(Hashtable), typeof(Array)
	};

	/// <summary>The message as the other end gets it: nothing shared with the sender's.</summary>
	public static object[] Copy(object[] message)
	{
		var buffer = new MemoryStream();
		WriteValue(new BinaryWriter(buffer), message);
		buffer.Position = 0;
		return (object[])ReadValue(new BinaryReader(buffer));
	}

	/// <summary>Writes the message; a line that the other end closed takes nothing (its reader sees the end).</summary>
	public static void Send(Stream stream, object[] message)
	{
		try
		{
			Write(stream, message);
		}
		catch (IOException)
		{
		}
	}

	private static void Write(Stream stream, object[] message)
	{
		var body = new MemoryStream();
		var w = new BinaryWriter(body);
		WriteValue(w, message);
		byte[] bytes = body.ToArray();
		var framed = new byte[bytes.Length + 4];
		BitConverter.GetBytes(bytes.Length).CopyTo(framed, 0);
		bytes.CopyTo(framed, 4);
		lock (stream)
		{
			stream.Write(framed, 0, framed.Length);
		}
	}

	/// <summary>The next message, or null at the end of the stream.</summary>
	public static object[] Read(Stream stream)
	{
		try
		{
			var r = new BinaryReader(stream);
			int length = r.ReadInt32();
			return (object[])ReadValue(new BinaryReader(new MemoryStream(r.ReadBytes(length))));
		}
		catch (Exception e) when (e is IOException || e is EndOfStreamException || e is ObjectDisposedException)
		{
			return null;
		}
	}

	private static int Tag(Type type)
	{
		int tag = Array.IndexOf(Types, type);
		if (tag < 0)
		{
			throw new NotSupportedException("Photon can't send a value of type " + type);
		}
		return tag;
	}

	private static void WriteValue(BinaryWriter w, object value)
	{
		if (value == null)
		{
			w.Write((byte)0);
			return;
		}
		var array = value as Array;
		int tag = Tag(array != null ? typeof(Array) : value.GetType());
		w.Write((byte)tag);
		switch (value)
		{
			case bool b: w.Write(b); break;
			case byte b: w.Write(b); break;
			case short s: w.Write(s); break;
			case int i: w.Write(i); break;
			case long l: w.Write(l); break;
			case float f: w.Write(f); break;
			case double d: w.Write(d); break;
			case string s: w.Write(s); break;
			case char c: w.Write(c); break;
			case Vector2 v: w.Write(v.x); w.Write(v.y); break;
			case Vector3 v: w.Write(v.x); w.Write(v.y); w.Write(v.z); break;
			case Quaternion q: w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); break;
			case Hashtable h:
				w.Write(h.Count);
				foreach (var pair in h)
				{
					WriteValue(w, pair.Key);
					WriteValue(w, pair.Value);
				}
				break;
			default:
				Type element = array.GetType().GetElementType();
				w.Write((byte)(element == typeof(object) ? 0 : Tag(element)));
				w.Write(array.Length);
				foreach (object item in array)
				{
					WriteValue(w, item);
				}
				break;
		}
	}

	private static object ReadValue(BinaryReader r)
	{
		switch (r.ReadByte())
		{
			case 0: return null;
			case 1: return r.ReadBoolean();
			case 2: return r.ReadByte();
			case 3: return r.ReadInt16();
			case 4: return r.ReadInt32();
			case 5: return r.ReadInt64();
			case 6: return r.ReadSingle();
			case 7: return r.ReadDouble();
			case 8: return r.ReadString();
			case 9: return r.ReadChar();
			case 10: return new Vector2(r.ReadSingle(), r.ReadSingle());
			case 11: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			case 12: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			case 13:
				var h = new Hashtable();
				for (int n = r.ReadInt32(); n > 0; n--)
				{
					object key = ReadValue(r);
					h[key] = ReadValue(r);
				}
				return h;
			default:
				Type element = Types[r.ReadByte()] ?? typeof(object);
				var array = Array.CreateInstance(element, r.ReadInt32());
				for (int i = 0; i < array.Length; i++)
				{
					array.SetValue(ReadValue(r), i);
				}
				return array;
		}
	}
}
