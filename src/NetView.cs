/*
 * Puts one script API over the two networking layers, Photon and Unity's legacy networking, so
 * callers need not care which is active; NetworkManager.UsePhoton picks the layer for ownership
 * checks and RPCs. EnsureSetup runs in Awake and again before each RPC, caching both views,
 * copying Photon's sync mode onto the NetworkView and making this component the observed target of
 * both views. Either serialize callback then forwards to the original observed object when it is
 * an ISerializable. Otherwise it writes or reads a Transform or Rigidbody itself, with a short
 * option header that tells the receiver which fields follow.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class NetView : MonoBehaviour
{
    ///<summary>Shortcut to attached PhotonView. Lazy loaded.</summary>
    private PhotonView _photonView;

    ///<summary>Shortcut to attached UnityEngine.NetworkView. Lazy loaded.</summary>
    private NetworkView _networkView;

    ///<summary>Backup of the used observed field. Handled in Awake and OnSerializeNetworkView/OnPhotonSerializeView.</summary>
    private ISerializable _observed;
    /// <summary>
    /// Original observed component when it is not an ISerializable; SerializeCoreTypes handles it
    /// only when it is a Transform or Rigidbody.
    /// </summary>
    private Component _observedCpt;

    protected void Awake()
    {
        EnsureSetup();
    }

    /// <summary>
    /// Idempotent: a cached PhotonView means setup already ran, so the observed swap below happens
    /// at most once and the stored originals are not overwritten with this component. Returns false
    /// only when there is no GameObject to read components from.
    /// </summary>
    private bool EnsureSetup()
    {
        if (_photonView != null)
        {
            return true;
        }

        if (this.gameObject == null)
        {
            return false;
        }

        _photonView = this.GetComponent<PhotonView>();
        _networkView = this.GetComponent<NetworkView>();
        // Both layers need a view, so a missing NetworkView is added at runtime rather than
        // failing, and the error is logged.
        if (_networkView == null)
        {
            _networkView = this.gameObject.AddComponent<NetworkView>();
            Debug.LogErrorFormat("No network view on {0}! Creating one to supress errors, but this won't work very well!", this.gameObject.name);
        }

        switch (_photonView.synchronization)
        {
            case ViewSynchronization.Off:
                _networkView.stateSynchronization = NetworkStateSynchronization.Off;
                break;
            case ViewSynchronization.ReliableDeltaCompressed:
                _networkView.stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
                break;
            // The legacy layer has no on-change mode, so both unreliable Photon modes map to plain
            // Unreliable.
            case ViewSynchronization.Unreliable:
            case ViewSynchronization.UnreliableOnChange:
                _networkView.stateSynchronization = NetworkStateSynchronization.Unreliable;
                break;
        }

        // Both views are redirected to this component so that either network's serialize callback
        // lands in this class, which then forwards to the stored original.
        if (_photonView.observed != null)
        {
            _observed = _photonView.observed as ISerializable;
            if (_observed == null)
            {
                _observedCpt = _photonView.observed;
            }

            _photonView.observed = this;
            _networkView.observed = this;
        }

        return true;
    }

    public int ownerId
    {
        get
        {
            if (NetworkManager.UsePhoton)
            {
                return _photonView.ownerId;
            }
            else
            {
                // The legacy layer has no integer owner id, so the hash of the owning
                // NetworkPlayer serves as one.
                return _networkView.owner.GetHashCode();
            }
        }
    }

    public bool IsLocal
    {
        get
        {
            if (!EnsureSetup())
            {
                return false;
            }
            // Outside a room nothing is networked, so every object counts as locally owned.
            if (!NetworkManager.InRoom)
            {
                return true;
            }
            if (NetworkManager.UsePhoton)
            {
                return _photonView.isMine;
            }
            else
            {
                return _networkView.isMine;
            }
        }
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        EnsureSetup();
        if (NetworkManager.UsePhoton)
        {
            _photonView.RPC(methodName, target, parameters);
        }
        else
        {
            // Photon targets are translated to the nearest legacy RPCMode; MasterClient becomes
            // Server. Any target without a mapping throws instead of being sent to the wrong set
            // of players.
            RPCMode mode;
            switch (target)
            {
                case PhotonTargets.All:
                    mode = RPCMode.All;
                    break;
                case PhotonTargets.Others:
                    mode = RPCMode.Others;
                    break;
                case PhotonTargets.MasterClient:
                    mode = RPCMode.Server;
                    break;
                case PhotonTargets.AllBuffered:
                    mode = RPCMode.AllBuffered;
                    break;
                case PhotonTargets.OthersBuffered:
                    mode = RPCMode.OthersBuffered;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("target");
            }
            _networkView.RPC(methodName, mode, parameters);
        }
    }

    public void RPC(string methodName, GenericNetworkPlayer targetPlayer, params object[] parameters)
    {
        EnsureSetup();
        // A non-authority send is only logged; the RPC still goes out.
        if (!NetworkManager.IsAuthority)
        {
            Debug.LogWarningFormat("NETMIGRATION: Attempting to RPC method {0} while not Authority", methodName);
        }
        // A null target is logged and the RPC is dropped, so nothing is sent on either layer.
        if (targetPlayer == null)
        {
            Debug.LogError("Attempted to send RPC to NULL player");
            return;
        }
        if (NetworkManager.UsePhoton)
        {
            _photonView.RPC(methodName, targetPlayer.photonPlayer, parameters);
        }
        else
        {
            _networkView.RPC(methodName, targetPlayer.networkPlayer, parameters);
        }
    }

    /// <summary>
    /// Legacy-networking entry point; it wraps the BitStream and info in the generic types and
    /// takes the same path as the Photon callback below.
    /// </summary>
    protected void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        if (_observed != null)
        {
            _observed.OnSerialize(new GenericStream(stream), new GenericNetworkMessageInfo(info));
        }
        else
        {
            SerializeCoreTypes(new GenericStream(stream));
        }
    }

    protected void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (_observed != null)
        {
            _observed.OnSerialize(new GenericStream(stream), new GenericNetworkMessageInfo(info));
        }
        else
        {
            SerializeCoreTypes(new GenericStream(stream));
        }
    }

    /// <summary>
    /// The writer first sends the option value as a short, then only the fields it selects; the
    /// reader takes the option from the stream, not from its own PhotonView, so the sender's choice
    /// sets the layout. Example: PositionAndRotation writes a short, then a Vector3 position, then
    /// a Quaternion rotation. The reader checks the same three conditions in the same order, so
    /// position, rotation and scale must keep this order on both sides.
    /// </summary>
    private void SerializeCoreTypes(GenericStream stream)
    {
        if (stream.IsWriting)
        {
            Transform observed = _observedCpt as Transform;
            if (observed != null)
            {
                OnSerializeTransform onSerializeTransformOption = _photonView.onSerializeTransformOption;
                short options = (short)onSerializeTransformOption;
                stream.Serialize(ref options);
                if (_photonView.onSerializeTransformOption == OnSerializeTransform.OnlyPosition || _photonView.onSerializeTransformOption == OnSerializeTransform.PositionAndRotation || _photonView.onSerializeTransformOption == OnSerializeTransform.All)
                {
                    var pos = observed.localPosition;
                    stream.Serialize(ref pos);
                }

                if (_photonView.onSerializeTransformOption == OnSerializeTransform.OnlyRotation || _photonView.onSerializeTransformOption == OnSerializeTransform.PositionAndRotation || _photonView.onSerializeTransformOption == OnSerializeTransform.All)
                {
                    var rot = observed.localRotation;
                    stream.Serialize(ref rot);
                }

                if (_photonView.onSerializeTransformOption == OnSerializeTransform.OnlyScale || _photonView.onSerializeTransformOption == OnSerializeTransform.All)
                {
                    var scale = observed.localScale;
                    stream.Serialize(ref scale);
                }
                return;
            }

            Rigidbody observedRb = _observedCpt as Rigidbody;
            if (observedRb != null)
            {
                OnSerializeRigidBody onSerializeRigidBodyOption = _photonView.onSerializeRigidBodyOption;
                short options = (short)onSerializeRigidBodyOption;
                stream.Serialize(ref options);
                // Velocity is sent for every option except OnlyAngularVelocity, and angular
                // velocity for every option except OnlyVelocity, so any other option value sends
                // both.
                if (_photonView.onSerializeRigidBodyOption != OnSerializeRigidBody.OnlyAngularVelocity)
                {
                    var velocity = observedRb.velocity;
                    stream.Serialize(ref velocity);
                }
                if (_photonView.onSerializeRigidBodyOption != OnSerializeRigidBody.OnlyVelocity)
                {
                    var angularVelocity = observedRb.angularVelocity;
                    stream.Serialize(ref angularVelocity);
                }
                return;
            }
        }
        else
        {            
            Transform observed = _observedCpt as Transform;
            if (observed != null)
            {
                // The zero value is only a starting value; Serialize on a reading stream
                // overwrites it with the sender's option.
                short options = 0;
                stream.Serialize(ref options);
                OnSerializeTransform onSerializeTransformOption = (OnSerializeTransform)options;
                if (onSerializeTransformOption == OnSerializeTransform.OnlyPosition || onSerializeTransformOption == OnSerializeTransform.PositionAndRotation || onSerializeTransformOption == OnSerializeTransform.All)
                {
                    // Placeholder overwritten by the value read from the stream; the same holds
                    // for the rotation, scale and velocity defaults below.
                    var pos = Vector3.zero;
                    stream.Serialize(ref pos);
                    observed.localPosition = pos;
                }

                if (onSerializeTransformOption == OnSerializeTransform.OnlyRotation || onSerializeTransformOption == OnSerializeTransform.PositionAndRotation || onSerializeTransformOption == OnSerializeTransform.All)
                {
                    var rot = Quaternion.identity;
                    stream.Serialize(ref rot);
                    observed.localRotation = rot;
                }

                if (onSerializeTransformOption == OnSerializeTransform.OnlyScale || onSerializeTransformOption == OnSerializeTransform.All)
                {
                    var scale = Vector3.zero;
                    stream.Serialize(ref scale);
                    observed.localScale = scale;
                }
                return;
            }

            Rigidbody observedRb = _observedCpt as Rigidbody;
            if (observedRb != null)
            {
                short options = 0;
                stream.Serialize(ref options);
                OnSerializeRigidBody onSerializeRigidBodyOption = (OnSerializeRigidBody)options;
                if (onSerializeRigidBodyOption != OnSerializeRigidBody.OnlyAngularVelocity)
                {
                    var velocity = Vector3.zero;
                    stream.Serialize(ref velocity);
                    observedRb.velocity = velocity;
                }
                if (onSerializeRigidBodyOption != OnSerializeRigidBody.OnlyVelocity)
                {
                    var angularVelocity = Vector3.zero;
                    stream.Serialize(ref angularVelocity);
                    observedRb.angularVelocity = angularVelocity;
                }
                return;
            }
        }
        // Reached when the observed component is neither a Transform nor a Rigidbody, in either
        // direction, so nothing is written or read for it.
        Debug.LogError("Observed type is not serializable: " + _observedCpt.GetType());
    }
}
