/*
 * A singleton component that checks connection quality once a second, reduces it to a bucket from
 * 1 to 3, and passes it to the lobby or game UI and to newly connected players. It also drives the
 * Unity-networking join handshake: as host it buffers RPCs that carry the settings or a join
 * signal, and clients that receive them finish connecting through NetworkManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NetworkStateHandler : MonoBehaviour
{
    private NetworkView _networkView;

    public static NetworkStateHandler Instance { get; private set; }

    public static bool UsingChat;
    /// <summary>
    /// Last ping bucket per player ID, kept even for IDs that are not in playerList.
    /// </summary>
    public static Dictionary<int, int> cachedPings = new Dictionary<int, int>();

    protected void Awake()
    {
        if (Instance != null)
        {
            // Later copies destroy themselves, so the first instance is kept.
            Destroy(gameObject);
            return;
        }

        _networkView = GetComponent<NetworkView>();

        Instance = this;

        // Only in multiplayer is the object kept across scenes and the ping loop started.
        if (OnlineMenu.useMultiplayer)
        {
            transform.parent = null;
            DontDestroyOnLoad(gameObject);
            StartCoroutine(PingTicker());
        }

        // New players are sent the known pings as soon as they are added.
        NetworkManager.OnGenericPlayerConnected += SendPings;
        
    }

    protected void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
        
        // Also runs for a duplicate destroyed in Awake; removing a handler that was never added
        // does nothing.
        NetworkManager.OnGenericPlayerConnected -= SendPings;
    }

    IEnumerator PingTicker()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            if (NetworkManager.InRoom)
            {
                int ping;
                if (NetworkManager.UsePhoton)
                {
                    ping = PhotonNetwork.GetPing();
                }
                else
                {
                    // On the Unity path only the authority measures pings; other peers skip to the
                    // next second and wait for its updates.
                    if (!NetworkManager.IsAuthority)
                        continue;

                    // The authority's own ping counts as 0, which falls in bucket 3.
                    ping = 0;
                    foreach (var player in NetworkManager.playerList)
                    {
                        int playerPing = Network.GetLastPing(player.networkPlayer);
                        UpdatePing(playerPing, player.ID);
                    }
                }
                UpdatePing(ping, NetworkManager.LocalID);
            }
        }
    }

    /// <summary>
    /// Sends pings of all people in player list to new player
    /// </summary>
    void SendPings(GenericNetworkPlayer player)
    {
        // Only the authority answers, passing the new player as the target for each known ping.
        if (!NetworkManager.IsAuthority)
            return;
        foreach (var p in NetworkManager.playerList)
        {
            if (LobbyController.Instance != null)
                LobbyController.Instance.UpdatePing(player, p.ID, p.lastPing);
            else if (GameSystem.Instance != null)
                GameSystem.Instance.UpdatePing(player, p.ID, p.lastPing);
        }
    }

    void UpdatePing(int ping, int id)
    {
        // Buckets: below 100 ms is 3, below 350 ms is 2, otherwise 1. Example: 120 ms becomes 2.
        if (ping < 100)
            ping = 3;
        else if (ping < 350)
            ping = 2;
        else
            ping = 1;
        

        var player = NetworkManager.GetPlayerByID(id);
        // An unchanged bucket for a known player is not resent; unknown IDs are always sent.
        if (player != null && player.lastPing == ping)
            return;
        RecievedUpdatePing(id, ping);

        if (LobbyController.Instance != null)
            LobbyController.Instance.UpdatePing(null, id, ping);
        else if (GameSystem.Instance != null)
            GameSystem.Instance.UpdatePing(null, id, ping);
    }
    /// <summary>
    /// Stores the bucket on the player entry, in cachedPings and on matching lobby characters, so
    /// all three agree.
    /// </summary>
    public static void RecievedUpdatePing(int id, int ping)
    {
        var player = NetworkManager.GetPlayerByID(id);
        if (player != null)
            player.lastPing = ping;
        cachedPings[id] = ping;
        foreach (var c in LobbyCharacter.characters)
            if (c.PlayerID == id)
                c.lastPing = ping;
    }

    public void SetNextRoundData()
    {
        if (NetworkManager.UsePhoton)
            return;
        if (!NetworkManager.InRoom)
            return;
        if (!NetworkManager.IsAuthority)
            return;

        // Each settings set is packed with its FirstValue as the sorting key, which routes it to
        // the matching listener.
        var data1 = NetworkManager.PackPropertiesToBytes(GenericSettings<RoomSetting>.FirstValue, GenericSettings<RoomSetting>.CurrentSettings);
        var data2 = NetworkManager.PackPropertiesToBytes(GenericSettings<GameSetting>.FirstValue, GenericSettings<GameSetting>.CurrentSettings);
        // flush all retained RPCs
        Network.RemoveRPCs(_networkView.viewID);
        Network.RemoveRPCsInGroup(0);
        foreach (var player in Network.connections)
        {
            Network.RemoveRPCs(player);
        }
        Network.RemoveRPCs(Network.player);
        Debug.LogFormat("Recieved PrepareForNextRound {0},{1}", data1.Length, data2.Length);

        // OthersBuffered keeps the call for clients that join later, so they receive the settings
        // too; the flush above removes older buffered calls first.
        _networkView.RPC("PrepareForNextRound", RPCMode.OthersBuffered, data1, data2);
    }

    [RPC]
    protected void PrepareForNextRound(byte[] data1, byte[] data2)
    {
        Debug.LogFormat("Recieved PrepareForNextRound {0},{1}", data1.Length, data2.Length);
        NetworkManager.RecievePropertiesUpdate(data1);
        NetworkManager.RecievePropertiesUpdate(data2);
        // Applies both settings sets, then completes the connect; that call returns at once if no
        // join is pending.
        NetworkManager.CompleteNonPhotonServerConnect();
    }

    public void InLobby()
    {
        if (NetworkManager.UsePhoton)
            return;
        if (!NetworkManager.InRoom)
            return;
        if (!NetworkManager.IsAuthority)
            return;

        // flush all retained RPCs
        Network.RemoveRPCs(_networkView.viewID);
        foreach (var player in Network.connections)
        {
            Network.RemoveRPCs(player);
        }

        // Buffered so that every client joining later runs ServerCreatedInternal and finishes its
        // pending join.
        _networkView.RPC("ServerCreatedInternal", RPCMode.OthersBuffered);
    }

    [RPC]
    protected void ServerCreatedInternal()
    {
        NetworkManager.CompleteNonPhotonServerConnect();
    }

    public static void CleanUp()
    {
        if (Instance != null)
        {
            // Destroying the object also clears Instance through OnDestroy.
            Destroy(Instance.gameObject);
        }
    }
}
