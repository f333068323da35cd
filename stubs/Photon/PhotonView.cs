// Stand-in for Photon PUN's PhotonView: the network identity of a GameObject, its RPCs and its serialised stream.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
	/// A view made in a scene (or copied by a plain Instantiate) is given a scene id below 1000, counted
	/// from 1 in each scene that loads, so the same scene's views have the same ids in every process;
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
		// A network copy (owned) gets its ids once it is made.
		if (_viewID == 0 && ownerId == 0)
		{
			viewID = AllocateSceneViewID();
		}
	}

	/// <summary>A scene loads: its views count their ids from 1 again.</summary>
	internal static void SceneLoading()
	{
		_lastSceneViewID = 0;
	}

	internal static PhotonView Find(int viewID)
	{
		PhotonView view;
		return Views.TryGetValue(viewID, out view) && view != null ? view : null;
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
			if (Find(_lastSceneViewID) == null)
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
			if (Find(id) == null)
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
	/// Runs the [RPC] method methodName on this view's GameObject for the targets: here at once for All,
	/// AllBuffered and (on the master client) MasterClient; the server takes it to the room's other
	/// clients that the target names, and keeps the buffered ones for later joiners. AllViaServer and
	/// AllBufferedViaServer run here too when the server sends them back (offline at once).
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
		bool viaServer = target == PhotonTargets.AllViaServer || target == PhotonTargets.AllBufferedViaServer;
		if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered || (viaServer && PhotonNetwork.offlineMode) || (target == PhotonTargets.MasterClient && PhotonNetwork.isMasterClient))
		{
			ExecuteRpc(methodName, args, info);
		}
		else if (target == PhotonTargets.MasterClient)
		{
			PhotonServer.Post("rpc", "master", false, viewID, methodName, args);
		}
		if (target != PhotonTargets.MasterClient)
		{
			bool buffered = target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered || target == PhotonTargets.AllBufferedViaServer;
			PhotonServer.Post("rpc", viaServer ? "all" : "others", buffered, viewID, methodName, args);
		}
	}

	/// <summary>Runs the RPC here when targetPlayer is the local player; the server takes it to another player of the room.</summary>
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
		else
		{
			PhotonServer.Post("rpc", targetPlayer.ID, false, viewID, methodName, RpcInvoker.CopyArguments(parameters));
		}
	}

	/// <summary>An RPC from another client of the room, as the server passes it on.</summary>
	internal static void ReceiveRpc(int sender, int viewID, string methodName, object[] args)
	{
		PhotonView view = Find(viewID);
		if (view == null)
		{
			Debug.LogWarning("Received RPC \"" + methodName + "\" for viewID " + viewID + " but this PhotonView does not exist!");
			return;
		}
		view.ExecuteRpc(methodName, args, new PhotonMessageInfo(PhotonPlayer.Find(sender), PhotonNetwork.time, view));
	}

	/// <summary>
	/// Writes the stream of each view this process controls that is synchronised and observes a
	/// component (its OnPhotonSerializeView), for the server to pass on to the room's other clients.
	/// </summary>
	internal static void SerializeViews()
	{
		foreach (PhotonView view in Views.Values.ToList())
		{
			if (view == null || view.synchronization == ViewSynchronization.Off || view.observed == null || !view.isMine || !view.gameObject.activeInHierarchy)
			{
				continue;
			}
			var stream = new PhotonStream(true, null);
			view.Serialize(stream, PhotonNetwork.player);
			PhotonServer.Post("ser", view.viewID, stream.ToArray());
		}
	}

	/// <summary>Another client's stream of a view, as the server passes it on: read by the observed component.</summary>
	internal static void ReceiveStream(int sender, int viewID, object[] data)
	{
		PhotonView view = Find(viewID);
		if (view != null && view.observed != null)
		{
			view.Serialize(new PhotonStream(false, data), PhotonPlayer.Find(sender));
		}
	}

	private void Serialize(PhotonStream stream, PhotonPlayer sender)
	{
		MethodInfo method = observed.GetType().GetMethod("OnPhotonSerializeView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		try
		{
			method.Invoke(observed, new object[] { stream, new PhotonMessageInfo(sender, PhotonNetwork.time, this) });
		}
		catch (TargetInvocationException e)
		{
			Debug.LogException(e.InnerException ?? e);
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
