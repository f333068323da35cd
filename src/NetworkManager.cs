/*
 * Gives the rest of the game one static facade over two networking backends, Photon and Unity's
 * built-in networking, chosen by UsePhoton. Room lifecycle callbacks such as JoinedRoom, LeftRoom
 * and the non-Photon connect pair keep playerList in step through RefreshPlayers and raise the
 * static events. Room and game settings travel as packed byte arrays: PackPropertiesToBytes builds
 * them, and RecievePropertiesUpdate decodes them and hands them to the IGenericSettings listener
 * registered under the leading sorting key. On the Unity path, joining waits for that settings
 * data before the room counts as joined.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class NetworkManager
{
    /// <summary>
    /// Selects the backend for nearly every member below; LeftRoom sets it back to true.
    /// </summary>
    public static bool UsePhoton = true;
    /// <summary>
    /// True between ConnectedToNonPhotonServer and CompleteNonPhotonServerConnect. While it is set,
    /// RefreshPlayers does nothing on the Unity path, and settings that arrive schedule the
    /// completion.
    /// </summary>
    public static bool JoiningNonPhotonServer { get; private set; }
    public static bool IntentionallyLeftRoom { get; set; }
    /// <summary>
    /// Set by LoadLevel and FreezeQueueUntilLoad, so NewSceneLoaded only restarts a queue that one
    /// of them paused.
    /// </summary>
    private static bool _freezeMessageQueueUntilLoad;
    /// <summary>
    /// Mirror of the connected players, updated incrementally by RefreshPlayers; entries are
    /// matched by their backend player object, not by ID.
    /// </summary>
    public static List<GenericNetworkPlayer> playerList = new List<GenericNetworkPlayer>();
    /// <summary>
    /// Kept sorted by ascending sorting key, with at most one listener per key; see
    /// RegisterGenericSettings.
    /// </summary>
    static readonly List<KeyValuePair<byte, IGenericSettings>> GenericSettingsListeners = new List<KeyValuePair<byte, IGenericSettings>>();


    public static event Action<GenericNetworkPlayer> OnGenericPlayerConnected;
    public static event Action<GenericNetworkPlayer> OnGenericPlayerDisconnected;
    public static event Action<GenericNetworkPlayer> OnNetworkAuthorityChanged;
    public static event Action<GenericNetworkPlayer> OnPlayerRequestsRoomProperties;
    public static event Action<int, int> OnOnlineIndexChanged;
    public static event Action OnRoomPropertiesChanged;
    public static event Action OnAboutToJoinRoom;
    public static event Action OnJoinedRoom;
    public static event Action OnJoinRoomFailed;
    public static event Action OnLeftRoom;
    public static event Action OnReset;
    public static event Action OnBecameAuthority;
    public static event Action<NetworkConnectionError> OnFailedToConnect;

    public static bool InRoom
    {
        get
        {
            // The Unity peer-type checks are not gated by UsePhoton, so an active Unity connection
            // counts as being in a room even while UsePhoton is set.
            return (UsePhoton && PhotonNetwork.room != null) || Network.peerType == NetworkPeerType.Server || Network.peerType == NetworkPeerType.Client;
        }
    }

    public static bool IsAuthorityOnline
    {
        get
        {
            // Unlike IsAuthority, this is false while offline.
            return (UsePhoton && PhotonNetwork.isMasterClient) || (!UsePhoton && Network.isServer);
        }
    }

    public static bool IsAuthority
    {
        get
        {
            // Also true offline. With Photon, anything except a non-master client in a room
            // qualifies; without it, a server or a peer with no connections qualifies.
            return (UsePhoton && !PhotonNetwork.isNonMasterClientInRoom) || (!UsePhoton && (Network.isServer || Network.connections.Length == 0));
        }
    }

    public static bool isMessageQueueRunning
    {
        get
        {
            return (UsePhoton && PhotonNetwork.isMessageQueueRunning) || (!UsePhoton && Network.isMessageQueueRunning);
        }
        set
        {
            if (UsePhoton)
                PhotonNetwork.isMessageQueueRunning = value;
            else
                Network.isMessageQueueRunning = value;
        }
    }

    public static bool connected
    {
        get
        {
            return (UsePhoton && PhotonNetwork.connected) || Network.peerType == NetworkPeerType.Server || Network.peerType == NetworkPeerType.Client;
        }
    }


    public static int LocalID
    {
        get
        {
            // On the Unity path the NetworkPlayer hash code serves as the ID, which matches
            // GenericNetworkPlayer.ID.
            return UsePhoton ? PhotonNetwork.player.ID : Network.player.GetHashCode();
        }
    }

    public static int MasterClientID
    {
        get
        {
            if (!InRoom)
                return -1;

            if (UsePhoton)
                return PhotonNetwork.masterClient == null ? -1 : PhotonNetwork.masterClient.ID;

            // On a Unity client, the first connection is taken as the host.
            return Network.isServer ? LocalID : Network.connections[0].GetHashCode();
        }
    }

    public static int maxPlayers
    {
        get
        {
            // Reads the Photon room directly, so a room must exist.
            if (UsePhoton)
                return PhotonNetwork.room.maxPlayers;

            int maxPlayers;
            if (RoomSetting.TryGetProperty(RoomSetting.Setting.MaxPlayers, out maxPlayers))
                return maxPlayers;

            // Default used when no MaxPlayers room setting is stored.
            return 4;
        }
        set
        {
            // The room setting is written on both backends, so the getter on the Unity path can
            // read it back.
            RoomSetting.SetProperty(RoomSetting.Setting.MaxPlayers, value);
            if (UsePhoton)
                PhotonNetwork.room.maxPlayers = value;
        }
    }

    /// <summary>
    /// These matchmaking members return fixed values: matchmaking is never reported as active or
    /// locked, a party always counts as ready, and the correlation ID is a constant.
    /// </summary>
    public static bool IsMatchmakingLockedProfiles
    {
        get
        {
            return false;
        }
    }

    public static bool IsMatchmaking
    {
        get
        {
            return false;
        }
    }
    public static bool IsMatchmakingPartyReady(float timeWaited)
    {
        return true;
    }

    public static string MultiplayerCorrelationId
    {
        get
        {
            return "0";
        }
    }
    public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, int group = 0)
    {
        // Outside a room the prefab is only spawned locally. In a room, the Photon path
        // instantiates by prefab name, so the prefab must be loadable by that name.
        if (!InRoom)
            return (GameObject)UnityEngine.Object.Instantiate(prefab.gameObject, position, rotation);
        if (UsePhoton)
            return PhotonNetwork.Instantiate(prefab.name, position, rotation, group);
        else
            return (GameObject)Network.Instantiate(prefab.gameObject, position, rotation, group);
    }


    public static void LoadLevel(string level)
    {
        NetworkHandler.EnsureInstance();
        // Pausing the queue keeps incoming messages from being handled before the new scene
        // exists; NewSceneLoaded resumes it.
        _freezeMessageQueueUntilLoad = true;
        isMessageQueueRunning = false;
        SetLevelPrefix(0);
        PlatformUtils.LoadLevel(level);
    }
    public static void FreezeQueueUntilLoad()
    {
        NetworkHandler.EnsureInstance();
        _freezeMessageQueueUntilLoad = true;
        isMessageQueueRunning = false;
    }
    public static void NewSceneLoaded()
    {
        if (_freezeMessageQueueUntilLoad)
        {
            isMessageQueueRunning = true;
            _freezeMessageQueueUntilLoad = false;
        }
    }
    public static void Destroy(GameObject gameObject)
    {
        if (UsePhoton)
            PhotonNetwork.Destroy(gameObject);
        else
            Network.Destroy(gameObject);
    }

    /// <summary>
    /// Compares playerList with the backend's current players. It raises
    /// OnGenericPlayerDisconnected for entries that are gone and OnGenericPlayerConnected for new
    /// ones. Handler exceptions are logged, so one failing subscriber cannot stop the comparison.
    /// On the Photon path, leftRoom has no effect.
    /// </summary>
    public static void RefreshPlayers(bool leftRoom = false)
    {
        if (UsePhoton)
        {
            // Working copy: players matched below are removed from it, so whatever remains
            // afterwards is a newcomer.
            var cachedList = new List<PhotonPlayer>(PhotonNetwork.playerList);
            for (int i = 0; i < playerList.Count; i++)
            {
                var player = playerList[i];
                if (cachedList.Contains(player.photonPlayer))
                    cachedList.Remove(player.photonPlayer);
                else
                {
                    try
                    {
                        OnGenericPlayerDisconnected?.Invoke(player);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    playerList.RemoveAt(i);
                    RemoveAllNetPlayerReferences(player);
                    // Steps back because RemoveAt shifted the next entry into index i.
                    i--;
                }
            }
            // New players are only added while in a room; after leaving, the list only shrinks.
            if (InRoom)
            {
                foreach (var left in cachedList)
                {
                    var newPlayer = new GenericNetworkPlayer(left);
                    playerList.Add(newPlayer);
                    try
                    {
                        OnGenericPlayerConnected?.Invoke(newPlayer);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
        // If we're non-photon but are currently joining, don't refresh players yet
        else if (JoiningNonPhotonServer)
        {
            return;
        }
        else
        {
            int connected = 0;
            int disconnected = 0;
            // Candidate set of every connection, plus the local player when in a room. Matched
            // entries are removed from it, which leaves the newcomers.
            var left = new List<NetworkPlayer>(Network.connections);
            if (InRoom)
                left.Add(Network.player);

            for (int i = 0; i < playerList.Count; i++)
            {
                var player = playerList[i];
                // If we aren't leaving the room, remove people in our list
                if (left.Contains(player.networkPlayer) && player.IsLocal == player.isLocalCached && !leftRoom)
                {
                    left.Remove(player.networkPlayer);
                    Debug.Log("Leaving player " + i + " in room");
                }
                // We have a player, but they have left
                else if (!player.isLocalCached)
                {
                    try
                    {
                        OnGenericPlayerDisconnected?.Invoke(player);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    playerList.RemoveAt(i);
                    RemoveAllNetPlayerReferences(player);
                    i--;
                    disconnected++;
                }
            }
            if (InRoom)
            {
                foreach (var connectedPlayer in left)
                {
                    // NetworkPlayer will use its GetHashCode for photon player, be replaced later
                    var newPlayer = new GenericNetworkPlayer(connectedPlayer);
                    // Remote players are appended. The local player instead takes over every entry
                    // cached as local, and OnOnlineIndexChanged reports the old and new ID.
                    if (newPlayer.networkPlayer != Network.player)
                    {
                        playerList.Add(newPlayer);
                        try
                        {
                            OnGenericPlayerConnected?.Invoke(newPlayer);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                        connected++;
                    }
                    else
                    {
                        bool foundLocalPlayer = false;
                        for (int i = 0; i < playerList.Count; i++)
                        {
                            if (playerList[i].isLocalCached)
                            {
                                foundLocalPlayer = true;
                                OnOnlineIndexChanged?.Invoke(playerList[i].ID, newPlayer.ID);
                                playerList[i] = newPlayer;
                            }
                        }
                        if (!foundLocalPlayer)
                        {
                            playerList.Add(newPlayer);
                            connected++;
                        }
                        newPlayer.isLocalCached = true;
                    }
                }
            }

            // When leaving, the list is emptied after disconnect events have fired for remote
            // entries; the local entry is dropped without an event.
            if (leftRoom)
            {
                playerList.Clear();
            }

            Debug.LogFormat("Completed check, added {0}, removed {1}, connected={2}", connected, disconnected, playerList.Count);
        }
    }

    public static GenericNetworkPlayer GetPlayerByID(int id)
    {
        foreach (var p in playerList)
            if (p.ID == id)
                return p;
        // Linear search that returns null when no entry has the ID.
        return null;
    }

    /// <returns>Estimated time it would take for client to report back</returns>
    public static int RoundTripTime(int playerID)
    {
        // Photon reports only the local ping, so playerID is ignored and the value is doubled.
        if (UsePhoton)
        {
            return PhotonNetwork.GetPing() * 2;
        }

        var player = GetPlayerByID(playerID);
        if (player == null)
        {
            // For an unknown player this sums the average pings over all connections, or returns
            // 350 when there are none. Example: connections at 40 and 60 give 100.
            if (Network.connections.Length > 0)
            {
                int roundTripTime = 0;
                foreach (var connection in Network.connections)
                    roundTripTime += Network.GetAveragePing(connection);

                return roundTripTime;
            }
            return 350;
        }
        else
        {
            return Network.GetAveragePing(player.networkPlayer);
        }
    }

    public static void SetMasterClient(GenericNetworkPlayer newMasterClient)
    {
        if (UsePhoton)
        {
            PhotonNetwork.SetMasterClient(newMasterClient.photonPlayer);
        }
        else
        {
            Debug.LogError("Non Photon Host Transfer not yet implemented");
        }
    }
    public static void LeaveRoom()
    {
        // Marks the leave as deliberate before disconnecting; JoinedRoom and LeftRoom clear the
        // flag again.
        IntentionallyLeftRoom = true;
        LeaveRoomComplete();
    }
    public static void LeaveRoomComplete()
    {
        Debug.Log("Leaving room");
        if (UsePhoton)
            PhotonNetwork.LeaveRoom();
        else
            Network.Disconnect();
        // Raised right after the leave or disconnect is requested, not when the backend confirms
        // it.
        OnReset?.Invoke();
    }

    public static void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        // The player may be missing from playerList, so handlers can receive null.
        var player = GetPlayerByID(newMasterClient.ID);
        OnNetworkAuthorityChanged?.Invoke(player);
        if (IsAuthority)
            OnBecameAuthority?.Invoke();
    }
    public static void RandomJoinFailed()
    {
    }
    public static void JoinRoomFailed()
    {
        OnJoinRoomFailed?.Invoke();
    }

    public static bool TrySetRoomProperty(string photonKey, object value)
    {
        // Only Photon rooms hold custom properties; the Unity path returns false, and settings
        // travel through the packed messages instead.
        if (!UsePhoton || !InRoom)
        {
            return false;
        }

        var inRoom = PhotonNetwork.room;
        Hashtable roomValues = new Hashtable();
        roomValues.Add(photonKey, value);
        inRoom.SetCustomProperties(roomValues);
        return true;
    }

    public static bool TryGetRoomProperty(string photonKey, out object property)
    {
        property = null;
        if (!UsePhoton || !InRoom)
        {
            return false;
        }

        return PhotonNetwork.room.customProperties.TryGetValue(photonKey, out property);
    }

    public static void DestroyAll()
    {
        if (UsePhoton)
        {
            PhotonNetwork.DestroyAll();
        }
        else
        {
            foreach (var player in Network.connections)
                Network.DestroyPlayerObjects(player);
        }
    }

    /// <summary>
    /// Replaces any listener under the same key, then re-sorts in ascending order so broadcasts
    /// reach listeners in key order. Subtracting two bytes cannot overflow an int.
    /// </summary>
    public static void RegisterGenericSettings(byte sortingKey, IGenericSettings genericSettings)
    {
        GenericSettingsListeners.RemoveAll(pair => pair.Key == sortingKey);
        GenericSettingsListeners.Add(new KeyValuePair<byte, IGenericSettings>(sortingKey, genericSettings));
        GenericSettingsListeners.Sort((x, y) => x.Key - y.Key);
    }

    public static void ClearGenericSettings(IGenericSettings genericSettings)
    {
        GenericSettingsListeners.RemoveAll(pair => pair.Value == genericSettings);
    }

    public static void RoomPropertiesChanged()
    {
        // On the Unity path only the authority passes changes on to listeners; with Photon every
        // peer does.
        if (!IsAuthority && !UsePhoton)
            return;
        foreach (var kvp in GenericSettingsListeners)
            kvp.Value.OnRoomPropertiesChanged();
        OnRoomPropertiesChanged?.Invoke();
    }
    public static void SetPropertiesLive()
    {
        foreach (var kvp in GenericSettingsListeners)
            kvp.Value.SetPropertiesLive();
    }

    /// <summary>
    /// Only Photon needs an explicit connect here; on the Unity path this only ensures the handler
    /// instance exists.
    /// </summary>
    public static void ConnectUsingSettings(string gameVersion)
    {
        NetworkHandler.EnsureInstance();
        if (UsePhoton)
        {
            Debug.Log("Connecting to photon; version=" + gameVersion);
            PhotonNetwork.ConnectUsingSettings(gameVersion);
        }
    }

    /// <summary>
    /// Players are refreshed before OnJoinedRoom so handlers see the current list. InLobby then
    /// buffers the join-complete RPC when this peer is the Unity host.
    /// </summary>
    public static void JoinedRoom()
    {
        RefreshPlayers();
        OnJoinedRoom?.Invoke();
        IntentionallyLeftRoom = false;
        if (NetworkStateHandler.Instance != null)
            NetworkStateHandler.Instance.InLobby();
    }

    /// <summary>
    /// Marks the join as pending; the room is only entered in CompleteNonPhotonServerConnect, once
    /// settings data has arrived.
    /// </summary>
    public static void ConnectedToNonPhotonServer()
    {
        Debug.Log("NET: Joined a server, waiting for properties");
        JoiningNonPhotonServer = true;
        IntentionallyLeftRoom = false;
        OnAboutToJoinRoom?.Invoke();
        // Wait until properties recieved
    }

    public static void CompleteNonPhotonServerConnect()
    {
        // Only the first call after ConnectedToNonPhotonServer proceeds; later calls from the
        // delayed timer or the RPC handlers return here.
        if (!JoiningNonPhotonServer)
            return;
        Debug.Log("NET: Properties recieved, enabling network traffic and joining room");
         DebugRoomSettings();
        JoiningNonPhotonServer = false;
        JoinedRoom();
    }

    public static void DebugRoomSettings()
    {
        // In debug builds only, logs every current room and game setting under its enum name.
        if (Debug.isDebugBuild)
        {
            var sb = new StringBuilder();
            foreach (var setting in GenericSettings<RoomSetting>.CurrentSettings)
            {
                sb.AppendFormat("RS: {0} = {1}\n", (RoomSetting.Setting)setting.Key, setting.Value);
            }
            foreach (var setting in GenericSettings<GameSetting>.CurrentSettings)
            {
                sb.AppendFormat("GS: {0} = {1}\n", (GameSetting.Setting)setting.Key, setting.Value);
            }
            Debug.Log(sb.ToString());
        }
    }

    public static void LeftRoom()
    {
        // Clears players with leftRoom set and wipes all stored settings, then restores the
        // defaults: lobby size 4, mutator state 0 and the Photon backend.
        RefreshPlayers(true);
        LobbyController.lobbySize = 4;
        GenericSettings<RoomSetting>.ClearAllSettings();
        GenericSettings<GameSetting>.ClearAllSettings();
        MutatorManager.UpdateMutatorsEnabled(0);
        IntentionallyLeftRoom = false;
        OnLeftRoom?.Invoke();
        UsePhoton = true;
    }

    public static void FailedToConnect(NetworkConnectionError error)
    {
        OnFailedToConnect?.Invoke(error);

        // The join-error prompt is only shown on the Unity path.
        if (!UsePhoton)
        {
            if (OnlineMenu.Instance != null)
            {
                OnlineMenu.Instance.notification.ClosePriorityNotification();
            }

            ConfirmPrompt.ShowInfo(I2.Loc.ScriptLocalization.Menu_Lobby_LAN_JoinError);
        }
    }

    public static void SendPropertiesUpdate(byte sortingKey, Dictionary<int, object> genericStagedChanges, GenericNetworkPlayer player = null)
    {
        // Sent through the lobby if one exists, otherwise through the game system; with neither,
        // the packed data is dropped.
        var data = PackPropertiesToBytes(sortingKey, genericStagedChanges);
        if (LobbyController.Instance != null)
            LobbyController.Instance.SendPropertiesUpdate(data, player);
        else if (GameSystem.Instance != null)
            GameSystem.Instance.SendPropertiesUpdate(data, player);
    }

    /// <summary>
    /// Layout: sorting key, setting count, one key byte per setting, then all values in the same
    /// order. Example: keys 3 and 7 with values that serialize to 4 and 1 bytes give 2+2+5 = 9
    /// bytes: [sortingKey, 2, 3, 7, then five value bytes]. Count and keys are cast to byte, so
    /// more than 255 settings, or a key above 255, wraps.
    /// </summary>
    public static byte[] PackPropertiesToBytes(byte sortingKey, Dictionary<int, object> genericStagedChanges)
    {
        var byteList = new List<byte>();
        foreach (var setting in genericStagedChanges)
        {
            CustomGamemodes.SaveObjToBytes(byteList, setting.Value);
        }

        int i = 0;
        byte[] dataToSend = new byte[2 + genericStagedChanges.Count + byteList.Count];
        // Setting sorting key for deserialization
        dataToSend[i++] = sortingKey;
        // Setting count
        dataToSend[i++] = (byte)genericStagedChanges.Count;
        // Enumerating the unchanged dictionary again gives the same order as the value pass, which
        // keeps keys and values aligned.
        foreach (var setting in genericStagedChanges)
        {
            // Setting type
            dataToSend[i] = (byte)setting.Key;
            i++;
        }
        foreach (var s in byteList)
        {
            dataToSend[i++] = s;
        }

        return dataToSend;
    }

    public static void RecievePropertiesUpdate(byte[] data)
    {
        if (data == null || data.Length < 2)
        {
            Debug.LogWarning("Properties update is too short to read");
            return;
        }

        var settingType = data[0];
        var count = data[1];

        // This only checks the key table; reading the value bytes is left to BytesToObject.
        if (data.Length < count + 2)
        {
            Debug.LogWarning("Properties update for " + settingType + " is shorter than its setting count");
            return;
        }

        Dictionary<int, object> objected = new Dictionary<int, object>();

        // Values start right after the key table, and offset is passed by ref so the values are
        // read one after another. Example: a count of 2 puts the first value at index 4.
        int offset = (short)count + 2;
        for (int i = 0; i < count; i++)
        {
            object obj;
            if (CustomGamemodes.BytesToObject(data, out obj, ref offset))
                objected[data[i + 2]] = obj;
            else
                Debug.LogWarning("Couldn't load setting for " + settingType + ":" + data[i + 2]);
        }

        // Every listener registered under the leading sorting key receives the decoded dictionary.
        foreach (var genericSetting in GenericSettingsListeners)
        {
            if (genericSetting.Key == settingType)
            {
                genericSetting.Value.RecievePropertiesUpdate(objected);
            }
        }

        // During a Unity join, the arrival of settings completes the connect after a 0.1 second
        // delay.
        if (JoiningNonPhotonServer)
        {
            NetworkHandler.Instance.RunDelayed(CompleteNonPhotonServerConnect, 0.1f);
        }
    }


    public static void OnPlayerDisconnected(NetworkPlayer player)
    {
        Debug.Log("Remove all RPCs");
        // Removes the leaver's buffered RPCs and objects before refreshing players.
        Network.RemoveRPCs(player);
        Network.DestroyPlayerObjects(player);
        RefreshPlayers();
        // Catches an entry that RefreshPlayers left behind; the break is required because the list
        // is modified inside the foreach.
        foreach (var p in playerList)
        {
            if (p.networkPlayer == player)
            {
                OnGenericPlayerDisconnected?.Invoke(p);
                playerList.Remove(p);
                RemoveAllNetPlayerReferences(p);
                break;
            }
        }

        // Diagnostic only: logs when a game player is still owned by the leaver's ID, which is its
        // NetworkPlayer hash.
        if (GameSystem.Instance != null && GameSystem.Instance.players != null)
        {
            int expectedNetworkID = new GenericNetworkPlayer(player).ID;
            foreach (var p in GameSystem.Instance.players)
            {
                if (p != null && p.NetworkOwner == expectedNetworkID)
                {
                    Debug.Log("Player seems to still exist!");
                }
            }
        }
    }

    /// <summary>
    /// Resets every lobby character owned by this ID, withdraws its votes and clears its kick
    /// votes.
    /// </summary>
    static void RemoveAllNetPlayerReferences(GenericNetworkPlayer networkPlayer)
    {
        if (LobbyCharacter.characters == null)
            return;
        for (int i = 0; i < LobbyCharacter.characters.Length; i++)
        {
            var pc = LobbyCharacter.characters[i];
            if (pc != null && pc.PlayerID == networkPlayer.ID)
            {
                Debug.Log("NETMANAGER: LobbyCharacter " + i + " disconnect");
                pc.Reset();
                PlayerOptions.RetractVotesByPlayer(networkPlayer.ID);
                pc.hasVotedAgainst = false;
                pc.kickVotes.Clear();
            }
        }
    }

    public static void RequestRoomSettings(GenericNetworkPlayer genericNetworkPlayer)
    {
        OnPlayerRequestsRoomProperties?.Invoke(genericNetworkPlayer);
    }

    /// <summary>
    /// Handled as leaving the room: players are cleared and settings reset through LeftRoom.
    /// </summary>
    public static void AttemptHostMigration()
    {
        RefreshPlayers(true);
        LeftRoom();
    }

    public static void AboutToJoinAndJoinRoom()
    {
        OnAboutToJoinRoom?.Invoke();
        JoinedRoom();
    }

    public static void CreatedRoom()
    {
        RefreshPlayers();
    }

    public static void SetLevelPrefix(int levelPrefix)
    {
        Debug.Log("Setting level prefix to " + levelPrefix);
        Network.SetLevelPrefix(levelPrefix);
    }
}
