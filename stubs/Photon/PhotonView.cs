// Stand-in for Photon PUN's PhotonView: the network identity of a GameObject, and its RPCs.
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
	private static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();
	private static int _lastSceneViewID;

	/// <summary>The actor that owns this view; 0 for a scene object (owned by the master client).</summary>
	public int ownerId;
	public Component observed;
	public ViewSynchronization synchronization = ViewSynchronization.Off;
	public OnSerializeTransform onSerializeTransformOption = OnSerializeTransform.PositionAndRotation;
	public OnSerializeRigidBody onSerializeRigidBodyOption = OnSerializeRigidBody.All;

	private int _viewID;

	/// <summary>
	/// A view made in a scene (or copied by a plain Instantiate) is given a scene id below 1000;
	/// PhotonNetwork.Instantiate gives owner * 1000 + n.
	/// </summary>
	public int viewID
	{
		get { return _viewID; }
		set
		{
			if (_viewID != 0 && Views.TryGetValue(_viewID, out var old) && ReferenceEquals(old, this))
			{
				Views.Remove(_viewID);
			}
			_viewID = value;
			if (value != 0)
			{
				Views[value] = this;
			}
		}
	}

	private bool isSceneView
	{
		get { return ownerId == 0; }
	}

	/// <summary>
	/// True when this process controls the view: it owns it, or it is a scene view and this process
	/// is the master client (or plays offline).
	/// </summary>
	public bool isMine
	{
		get
		{
			if (PhotonNetwork.offlineMode)
			{
				return true;
			}
			return ownerId == PhotonNetwork.player.ID || (isSceneView && PhotonNetwork.isMasterClient);
		}
	}

	internal static void ResetStandIn()
	{
		Views.Clear();
		_lastSceneViewID = 0;
	}

	protected void Awake()
	{
		if (_viewID == 0)
		{
			viewID = AllocateSceneViewID();
		}
	}

	protected void OnDestroy()
	{
		if (_viewID != 0 && Views.TryGetValue(_viewID, out var registered) && ReferenceEquals(registered, this))
		{
			Views.Remove(_viewID);
		}
	}

	private static int AllocateSceneViewID()
	{
		for (int i = 0; i < 999; i++)
		{
			_lastSceneViewID = _lastSceneViewID % 999 + 1;
			if (!Views.TryGetValue(_lastSceneViewID, out var v) || v == null)
			{
				return _lastSceneViewID;
			}
		}
		Debug.LogError("PhotonView: no free scene view id.");
		return 0;
	}

	/// <summary>A free id in the range of the given actor: actor * 1000 + 1..999.</summary>
	internal static int AllocateViewID(int actor)
	{
		for (int n = 1; n < 1000; n++)
		{
			int id = actor * 1000 + n;
			if (!Views.TryGetValue(id, out var v) || v == null)
			{
				return id;
			}
		}
		Debug.LogError("PhotonView: no free view id for actor " + actor + ".");
		return 0;
	}

	internal static PhotonView Get(Component component)
	{
		return component == null ? null : component.GetComponent<PhotonView>();
	}

	/// <summary>
	/// Runs the [RPC] method methodName on this view's GameObject for the targets that include this
	/// process: All, AllBuffered and MasterClient at once, AllViaServer and AllBufferedViaServer when
	/// the server sends it back (next frame; offline at once). Others and OthersBuffered reach nobody, since no other
	/// player is in the room.
	/// </summary>
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		if (!PhotonNetwork.inRoom)
		{
			Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is not executed.");
			return;
		}
		object[] args = RpcInvoker.CopyArguments(parameters);
		var info = new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time, this);
		switch (target)
		{
			case PhotonTargets.All:
			case PhotonTargets.AllBuffered:
				ExecuteRpc(methodName, args, info);
				break;
			case PhotonTargets.MasterClient:
				if (PhotonNetwork.isMasterClient)
				{
					ExecuteRpc(methodName, args, info);
				}
				break;
			case PhotonTargets.AllViaServer:
			case PhotonTargets.AllBufferedViaServer:
				if (PhotonNetwork.offlineMode)
				{
					ExecuteRpc(methodName, args, info);
					break;
				}
				PhotonServer.Enqueue(() =>
				{
					if (this != null)
					{
						ExecuteRpc(methodName, args, info);
					}
				});
				break;
			case PhotonTargets.Others:
			case PhotonTargets.OthersBuffered:
				break;
		}
	}

	/// <summary>Runs the RPC here when targetPlayer is the local player; nobody else is in the room.</summary>
	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
	{
		if (!PhotonNetwork.inRoom)
		{
			Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is not executed.");
			return;
		}
		if (targetPlayer == null)
		{
			Debug.LogError("RPC \"" + methodName + "\" was sent to a null player.");
			return;
		}
		if (targetPlayer == PhotonNetwork.player)
		{
			ExecuteRpc(methodName, RpcInvoker.CopyArguments(parameters), new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time, this));
		}
		else if (!PhotonNetwork.room.players.Contains(targetPlayer))
		{
			Debug.LogWarning("RPC \"" + methodName + "\" was sent to " + targetPlayer + ", who is not in the room.");
		}
	}

	private void ExecuteRpc(string methodName, object[] args, PhotonMessageInfo info)
	{
		if (!RpcInvoker.Invoke(gameObject, methodName, args, info))
		{
			Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with [RPC] that takes " + args.Length + " argument(s) of these types.");
		}
	}

	public override string ToString()
	{
		return string.Format("View ({0}) on {1} {2}", viewID, gameObject != null ? gameObject.name : "GO==null", isSceneView ? "(scene)" : string.Empty);
	}
}
