/*
 * Holds the sender, timestamp and view of a received message from either Unity networking or
 * Photon in one type.
 */
using UnityEngine;

public class GenericNetworkMessageInfo
{
    public double timestamp;
    public PhotonPlayer pSender;
    public PhotonView photonView;
    public NetworkPlayer nSender;
    public NetworkView networkView;

    /// <summary>
    /// Fills only the Unity-networking fields; the Photon fields stay null.
    /// </summary>
    public GenericNetworkMessageInfo(NetworkMessageInfo info)
    {
        nSender = info.sender;
        timestamp = info.timestamp;
        networkView = info.networkView;
    }

    public GenericNetworkMessageInfo(PhotonMessageInfo info)
    {
        pSender = info.sender;
        timestamp = info.timestamp;
        photonView = info.photonView;
    }
}
