// Stand-in for Photon PUN's PhotonPlayer: a player of the room (the local one, or another client's).

public class PhotonPlayer
{
	private int _id;
	private string _name = "";

	public readonly bool isLocal;

	public PhotonPlayer(bool isLocal, int actorID, string name)
	{
		this.isLocal = isLocal;
		_id = actorID;
		_name = name ?? "";
	}

	/// <summary>The actor number in the room; -1 while this player is in no room.</summary>
	public int ID
	{
		get { return _id; }
	}

	internal void SetID(int id)
	{
		_id = id;
	}

	public string name
	{
		get { return _name; }
		set { _name = value ?? ""; }
	}

	public bool isMasterClient
	{
		get { return PhotonNetwork.masterClient == this; }
	}

	internal static PhotonPlayer Find(int ID)
	{
		if (PhotonServer.currentRoom == null)
		{
			return null;
		}
		foreach (var p in PhotonServer.currentRoom.players)
		{
			if (p.ID == ID)
			{
				return p;
			}
		}
		return null;
	}

	public override string ToString()
	{
		return string.Format("#{0:00} '{1}'{2}", _id, _name, isMasterClient ? "(master)" : "");
	}
}
