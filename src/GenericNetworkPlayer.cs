/*
 * Wraps either a Photon player or a Unity NetworkPlayer, and picks which backend to query by
 * whether photonPlayer is null.
 */
using UnityEngine;

public class GenericNetworkPlayer
{
    public PhotonPlayer photonPlayer;
    public NetworkPlayer networkPlayer;

    /// <summary>
    /// Local status as recorded by the last player refresh; RefreshPlayers compares it with IsLocal
    /// to spot a changed local identity.
    /// </summary>
    public bool isLocalCached;
    public int lastPing;

    public GenericNetworkPlayer(PhotonPlayer photonPlayer)
    {
        this.photonPlayer = photonPlayer;
    }

    public GenericNetworkPlayer(NetworkPlayer networkPlayer)
    {
        this.networkPlayer = networkPlayer;
    }

    public int ID
    {
        get
        {
            return photonPlayer == null ? networkPlayer.GetHashCode() : photonPlayer.ID;
        }
    }

    public bool IsLocal
    {
        get
        {
            return photonPlayer == null ? networkPlayer == Network.player : photonPlayer.isLocal;
        }
    }
}
