// Stand-in for Photon PUN's RoomInfo, Room, RoomOptions, TypedLobby and FriendInfo.
using System.Collections.Generic;
using ExitGames.Client.Photon;

/// <summary>
/// A room as the lobby lists it. A listed room shows only the custom properties named in its
/// customRoomPropertiesForLobby.
/// </summary>
public class RoomInfo
{
	protected string nameField;
	protected int maxPlayersField;
	protected bool openField = true;
	protected bool visibleField = true;
	protected int playerCountField;
	protected readonly Hashtable customPropertiesField = new Hashtable();

	internal RoomInfo(string roomName)
	{
		nameField = roomName;
	}

	/// <summary>A room as the server lists it: name, size, open, players, the lobby-listed properties.</summary>
	internal RoomInfo(object[] listing) : this((string)listing[0])
	{
		maxPlayersField = (int)listing[1];
		openField = (bool)listing[2];
		playerCountField = (int)listing[3];
		PhotonServer.MergeProperties(customPropertiesField, (Hashtable)listing[4]);
	}

	public string name
	{
		get { return nameField; }
	}

	/// <summary>0 means no limit.</summary>
	public int maxPlayers
	{
		get { return maxPlayersField; }
	}

	public bool open
	{
		get { return openField; }
	}

	public bool visible
	{
		get { return visibleField; }
	}

	public int playerCount
	{
		get { return playerCountField; }
	}

	public Hashtable customProperties
	{
		get { return customPropertiesField; }
	}

	public override string ToString()
	{
		return string.Format("Room: '{0}' {1},{2} {4}/{3} players.", nameField, visibleField ? "visible" : "hidden", openField ? "open" : "closed", maxPlayersField, playerCountField);
	}
}

/// <summary>The room this process is in (PhotonNetwork.room), as the server last told it.</summary>
public class Room : RoomInfo
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();

	internal Room(string roomName, RoomOptions options) : base(roomName)
	{
		if (options == null)
		{
			options = new RoomOptions();
		}
		maxPlayersField = options.maxPlayers;
		openField = options.isOpen;
		visibleField = options.isVisible;
		if (options.customRoomProperties != null)
		{
			PhotonServer.MergeProperties(customPropertiesField, options.customRoomProperties);
		}
	}

	public new string name
	{
		get { return nameField; }
		internal set { nameField = value; }
	}

	public new int maxPlayers
	{
		get { return maxPlayersField; }
		set
		{
			if (!PhotonNetwork.isMasterClient)
			{
				UnityEngine.Debug.LogWarning("Can't set room properties when not MasterClient.");
				return;
			}
			if (value < 0)
			{
				value = 0;
			}
			maxPlayersField = value;
			PhotonServer.RoomChanged(this, null);
		}
	}

	public new bool open
	{
		get { return openField; }
		set
		{
			if (PhotonNetwork.isMasterClient)
			{
				openField = value;
				PhotonServer.RoomChanged(this, null);
			}
		}
	}

	public new bool visible
	{
		get { return visibleField; }
		set
		{
			if (PhotonNetwork.isMasterClient)
			{
				visibleField = value;
				PhotonServer.RoomChanged(this, null);
			}
		}
	}

	public new int playerCount
	{
		get { return players.Count; }
	}

	/// <summary>
	/// Merges the given properties into the room's (a null value removes its key). The merge is
	/// immediate; the scene's objects hear OnPhotonCustomRoomPropertiesChanged(Hashtable changes)
	/// when the server's answer comes, a frame later; the room's other clients when the server
	/// passes the changes on.
	/// </summary>
	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null)
		{
			return;
		}
		var changes = PhotonServer.MergeProperties(customPropertiesField, propertiesToSet);
		if (PhotonNetwork.room == this)
		{
			PhotonServer.Send("OnPhotonCustomRoomPropertiesChanged", changes);
			PhotonServer.RoomChanged(this, changes);
		}
	}

	/// <summary>Takes what another client of the room changed, as the server passes it on.</summary>
	internal void ApplyChanges(Hashtable changes, int maxPlayers, bool open, bool visible)
	{
		if (changes != null)
		{
			PhotonServer.MergeProperties(customPropertiesField, changes);
		}
		maxPlayersField = maxPlayers;
		openField = open;
		visibleField = visible;
	}

	public override string ToString()
	{
		return string.Format("Room: '{0}' {1},{2} {4}/{3} players.", nameField, visibleField ? "visible" : "hidden", openField ? "open" : "closed", maxPlayersField, players.Count);
	}
}

public class RoomOptions
{
	public int maxPlayers;
	public bool isVisible = true;
	public bool isOpen = true;
	public Hashtable customRoomProperties;
	public string[] customRoomPropertiesForLobby = new string[0];
}

public class TypedLobby
{
	public string name;
	public LobbyType type;

	public static readonly TypedLobby Default = new TypedLobby();

	public TypedLobby()
	{
		name = string.Empty;
		type = LobbyType.Default;
	}
}

/// <summary>A result of PhotonNetwork.FindFriends.</summary>
public class FriendInfo
{
	public string Name { get; internal set; }
	public bool IsOnline { get; internal set; }
	public string Room { get; internal set; }

	public bool IsInRoom
	{
		get { return IsOnline && !string.IsNullOrEmpty(Room); }
	}

	public override string ToString()
	{
		return string.Format("{0}\t is: {1}", Name, !IsOnline ? "offline" : (IsInRoom ? "playing" : "on master"));
	}
}
