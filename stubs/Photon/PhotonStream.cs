// Stand-in for Photon PUN's PhotonStream (the data of OnPhotonSerializeView) and PhotonMessageInfo.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stream of values: when writing, each Serialize appends a value; when reading, each Serialize takes
/// the next value in the order written.
/// </summary>
public class PhotonStream
{
	private readonly bool _write;
	private readonly List<object> _data;
	private int _readIndex;

	public PhotonStream(bool write, object[] incomingData)
	{
		_write = write;
		_data = incomingData == null ? new List<object>() : new List<object>(incomingData);
	}

	public bool isWriting
	{
		get { return _write; }
	}

	public bool isReading
	{
		get { return !_write; }
	}

	/// <summary>The values written, in order.</summary>
	internal object[] ToArray()
	{
		return _data.ToArray();
	}

	private void Serialize<T>(ref T value)
	{
		if (_write)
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
	public void Serialize(ref Vector2 value) { Serialize<Vector2>(ref value); }
	public void Serialize(ref Vector3 value) { Serialize<Vector3>(ref value); }
	public void Serialize(ref Quaternion value) { Serialize<Quaternion>(ref value); }
}

/// <summary>Who sent an RPC or a serialisation, when, and through which view.</summary>
public struct PhotonMessageInfo
{
	private readonly double _timestamp;
	public readonly PhotonPlayer sender;
	public readonly PhotonView photonView;

	public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
	{
		sender = player;
		_timestamp = timestamp;
		photonView = view;
	}

	public double timestamp
	{
		get { return _timestamp; }
	}

	public override string ToString()
	{
		return string.Format("[PhotonMessageInfo: Sender='{1}' Senttime={0}]", timestamp, sender);
	}
}
