/*
 * Runs one match per scene as a state machine over GameState. The stages are: wait until every
 * room member has sent Loaded, show the objective countdown, play, pause or show the scoreboard,
 * and end with game over, followed by a restart or a map or mode change. The players array is the
 * roster every other step reads; FixOverflow and ValidatePlayers repack and renumber it whenever
 * players arrive, leave or appear twice. A mid-game join passes from a spectator's button press
 * through RequestSpectatorJoin on the authority, SpectatorJoinRoutine, slot choice in
 * AllowSpectatorJoin, and SpectatorSlotGranted and SpectatorJoiningSlot, which rewrite that
 * LobbyCharacter slot on each client. Networked actions go through NetView RPCs; offline play
 * calls the same methods directly, and other components hook in through the static Instance and
 * the public events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// One instance per scene: Awake destroys any later copy, and the static Instance points at the
/// survivor for static helpers such as LoadLobby and InstantiateNextFrame.
/// </summary>
public class GameSystem : MonoBehaviour
{
    /// <summary>
    /// Raised from Awake after Instance is assigned, so listeners can subscribe to the instance
    /// events below before Start runs.
    /// </summary>
    public static event Action<GameSystem> OnCreate;
    /// <summary>
    /// Receives the seconds left in the pre-round countdown, and 0 when play begins.
    /// </summary>
    public event Action<int> OnStartGameCountdown;
    /// <summary>
    /// Arguments are (players present, players expected). They come from Loaded counts while
    /// connecting, or from non-null entries of players while slots are filling.
    /// </summary>
    public event Action<int, int> OnWaitingForPlayers;
    public event Action OnPregame;
    public event Action OnStartGame;
    /// <summary>
    /// Raised once per player at StartGame, and for each player that joins mid-game in
    /// ConnectNewPlayerCoroutine.
    /// </summary>
    public event Action<Player> OnStartGamePlayer;
    public event Action OnAllPlayersLoaded;
    public event Action OnEndGame;
    public event Action OnPreGameOver;
    /// <summary>
    /// Doubles as a general "roster changed" signal: it is also raised when a mid-game joiner is
    /// connected and when a destroyed player is pruned.
    /// </summary>
    public event Action OnPlayerDisconnected;
    public event Action<bool> OnPauseGame;
    public event Action<bool> OnPauseGameScreen;
    public event Action OnUpdateKickVotes;
    public event Action<GenericNetworkPlayer> OnPlayerJoinedDelayed;

    [SerializeField]
    public string[] levelList = new[] {"Museum", "Garden"};

    /// <summary>
    /// Snapshot of a spawn request. InstantiateNextFrame queues it and Update takes it from the
    /// object pool at the start of the next frame.
    /// </summary>
    public class PendingInstantiate
    {
        public readonly GameObject obj;
        public readonly Vector3 position;
        public readonly Quaternion rotation;
        public readonly Transform parent;

        public PendingInstantiate(GameObject obj, Vector3 position, Quaternion rotation, Transform parent)
        {
            this.obj = obj;
            this.position = position;
            this.rotation = rotation;
            this.parent = parent;
        }
    }

    public static GameSystem Instance { get; private set; }
    /// <summary>
    /// Drives the switch in Update. Setting it from outside skips the entry work that
    /// TogglePauseGame, OpenScoreboard and StartGame do.
    /// </summary>
    public GameState state = GameState.PlayersConnecting;
    /// <summary>
    /// Static so the chosen mode survives scene loads. Awake only builds a test mode when it is
    /// still null.
    /// </summary>
    public static GameMode gameMode;
    public int GameCountDown { get; private set; }
    public GameObject playerPrefab;
    /// <summary>
    /// Match roster in slot order. Entries can be null while players are still arriving.
    /// FixOverflow sorts by lobby index and renumbers from 1, and many methods read players[i] as
    /// "player number i+1".
    /// </summary>
    public Player[] players;
    /// <summary>
    /// Built lazily by EnsureSpawnpoints; each holds scene objects tagged SpawnPoint.
    /// </summary>
    List<GameObject> _neutralSpawnPoints;
    /// <summary>
    /// Index 0 holds TeamA points and index 1 holds TeamB points, so only team 0 or 1 can index it.
    /// </summary>
    List<GameObject>[] _teamSpawnPoints;

    /// <summary>
    /// Speed applied when play starts or resumes. Start multiplies in the mutators: HyperMode alone
    /// gives 1.6, SlowMode alone 0.5, and both give 1 × 1.6 × 0.5 = 0.8.
    /// </summary>
    private float _defaultTimeScale = 1.0f;
    public float DefaultTimeScale { get { return _defaultTimeScale; } }

    public bool adjustingControls;
    UICamera _uiCamera;
    /// <summary>
    /// Network IDs that sent Loaded. Using a set means the repeat ping sent every 2 seconds while
    /// connecting counts each client once.
    /// </summary>
    private readonly HashSet<int> _playersLoaded = new HashSet<int>();
    /// <summary>
    /// Players that have no slot in players yet. FixOverflow moves them into null slots, growing
    /// the array when needed.
    /// </summary>
    public readonly List<Player> overflowPlayers = new List<Player>();
    /// <summary>
    /// Keeps a single leavers-win check running; it is cleared again only if that check finds the
    /// match can go on.
    /// </summary>
    private bool _playersWonDelay;
    bool _colourblindMode;
    NetView _netView;
    bool _resetting;
    float _lastLoadedPingTime;
    float _roundStartTime;
    float _lastJuggernautSwitch;
    public Player Winner { get; private set; }
    public int WinningTeam { get; private set; }
    public LobbyController lobbyControllerPrefab;
    bool _exiting;
    static Vector3 _defaultGravity;
    /// <summary>
    /// -1 means "keep the current mode/map". They are set by SetNextMode/SetNextMap after game
    /// over, cleared by DontShuffle, and read by ResetLevelCoroutine.
    /// </summary>
    int _nextMode = -1, _nextMap = -1;
    private static GameMode _gameMode;
    private readonly Queue<PendingInstantiate> _instantiateNextFrame = new Queue<PendingInstantiate>();
    public int RoundNumber { get; private set; }
    public float GameStartTime { get; private set; }
    public bool Restarting { get; private set; }
    public Camera MainCamera { get; private set; }
    public Texture2D australiaTexture;
    public Texture2D australiaColTexture;
    public GameObject matyrdomGrenade;
    /// <summary>
    /// Filled by the OnDeath handlers attached to each player and drained by HandleRespawns, which
    /// runs its work only on the authority.
    /// </summary>
    private readonly List<Player> _playersNeedingSpawn = new List<Player>(); 

    public static int NumHumanPlayers = -1;
    /// <summary>
    /// Count of slot grants handed out by the last AllowSpectatorJoin. SpectatorJoinRoutine stops
    /// waiting once this is 0 or less.
    /// </summary>
    public static int NumPlayersWaitingToJoin = 0;

    public bool WonByDefault = false;

    protected void Awake()
    {
        // A second GameSystem (for example one carried into a scene that already has one) destroys
        // itself and leaves the existing Instance in charge.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        // Reached only when the scene is launched without a lobby having set a mode. The mode is
        // chosen by the stored "TestGamemode" index.
        if (gameMode == null)
        {
            gameMode = LobbyController.GameModes[PlayerPrefs.GetInt("TestGamemode", 0)].Clone();
            Debug.LogFormat("No gamemode; setting gamemode to {0} for testing", gameMode.info.Name);
            // Test runs keep weapon crates when the mode uses them; any other swap type is
            // replaced with free switching.
            if (gameMode.info.weaponSwapType != GameMode.GameModeInfo.WeaponSwapType.WeaponCrates)
            {
                gameMode.info.weaponSwapType = GameMode.GameModeInfo.WeaponSwapType.FreeSwitching;
            }
            // -1 is the sentinel for "no override", leaving the mode's own score target.
            var scoreToWin = PlayerPrefs.GetInt("TestScoreToWin", -1);
            if (scoreToWin != -1) gameMode.info.score.score = scoreToWin;
        }
        _netView = GetComponent<NetView>();
        MainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
        MouseControl.ShowMouse(false);
        _uiCamera = FindObjectOfType<UICamera>();
        // Switches network message processing back on for the new scene before the RPC handlers
        // below start receiving.
        if (NetworkManager.connected)
        {
            NetworkManager.isMessageQueueRunning = true;
        }
        if (OnCreate != null)
        {
            OnCreate(this);
        }
        // Each subscription here has a matching unsubscribe in OnDestroy. Adding one without the
        // other leaves the static events holding a destroyed component.
        InControl.InputManager.OnDeviceDetached += OnDeviceDetatch;
        InControl.InputManager.OnDeviceAttached += OnDeviceAttatch;

        NetworkManager.OnGenericPlayerConnected += OnGenericPlayerConnected;
        NetworkManager.OnGenericPlayerDisconnected += OnGenericPlayerDisconnected;
        NetworkManager.OnLeftRoom += OnGenericLeftRoom;
        GenericSettings<RoomSetting>.Instance.OnPropertiesChanged += OnRoomPropertiesChanged;

        // In a room, a client that joined a running match checks that it loaded the room's current
        // map.
        if (NetworkManager.InRoom)
        {
            EnsureCorrectMap();
            PlatformManager.UpdatePresence(PlatformManager.PresenceState.StandardMatch);
        }
        else
        {
            PlatformManager.UpdatePresence(LobbyController.trainingMode ? PlatformManager.PresenceState.SingleplayerTraining : PlatformManager.PresenceState.SingleplayerMatch);
        }

        // Starts the clock behind the 4-second grace period in Update's PlayersConnecting branch.
        NumPlayersWaitingToJoin = 0;
        _startWaitingForPlayers = Time.time;

        AdjustGraphicsSettingsForPlayerCount();
        
        // Disable spec lights on the setup lobby
        Light[] lights = FindObjectsOfType<Light>();
        foreach (Light light in lights)
        {
            light.enabled = false;
        }
    }

    private void OnRoomPropertiesChanged()
    {
        // Only non-authority clients in a room react: they follow the host's Map setting when it
        // changes.
        if (!NetworkManager.InRoom || NetworkManager.IsAuthority) return;
        EnsureCorrectMap();
    }

    private static void EnsureCorrectMap()
    {
        // Runs only for clients flagged as joining a running match, and only once the host has
        // left the lobby (Started non-zero).
        if (!LobbyController.JoinedRunningEnsureCorrectMap) return;
        if (RoomSetting.GetProperty(RoomSetting.Setting.Started, 0) == 0)
        {
            Debug.Log("Ignore ensure correct map; host in lobby");
            return;
        }
        Debug.Log("Ensure correct map");
        var mapIndex = RoomSetting.GetProperty(RoomSetting.Setting.Map, 0);
        // The room stores the map as an index into LobbyController's maps. The scene is reloaded
        // only when that entry's scene name differs from the loaded one.
        if (LobbyController.Instance.maps[mapIndex].sceneName != Application.loadedLevelName)
        {
            Debug.LogErrorFormat("Loaded the wrong scene during join mid game! Swapping from {0} to {1} ({2}) ",
                Application.loadedLevelName, LobbyController.Instance.maps[mapIndex].sceneName, mapIndex);
            // _pendingJoin belongs to this instance, which dies with the scene. Its characters are
            // moved into the static backup queue, and SpectatorSlotGranted falls back to that
            // queue after the reload.
            _pendingJoinBackup.Clear();
            while (Instance != null && Instance._pendingJoin.Count > 0)
                _pendingJoinBackup.Enqueue(Instance._pendingJoin.Dequeue());
            LobbyController.LoadLevel(LobbyController.Instance.maps[mapIndex], mapIndex);
        }
    }

    protected void OnDestroy()
    {
        InControl.InputManager.OnDeviceDetached -= OnDeviceDetatch;
        InControl.InputManager.OnDeviceAttached -= OnDeviceAttatch;
        NetworkManager.OnGenericPlayerConnected -= OnGenericPlayerConnected;
        NetworkManager.OnGenericPlayerDisconnected -= OnGenericPlayerDisconnected;
        NetworkManager.OnLeftRoom -= OnGenericLeftRoom;
        GenericSettings<RoomSetting>.Instance.OnPropertiesChanged -= OnRoomPropertiesChanged;
        ResetGraphicsSettingsToDefault();
    }

    /// <summary>
    /// A newly attached device goes to the first local human character whose controller is the Null
    /// device. The break means only one character gets it, and that character's players are told
    /// their controller is back and are re-bound to it.
    /// </summary>
    private void OnDeviceAttatch(InControl.InputDevice device)
    {
        print("device attatched: " + device);
        if (LobbyCharacter.characters == null)
            return;
        foreach (LobbyCharacter character in LobbyCharacter.characters)
        {
            if (character.Local && !character.isBot && character.Controller == InControl.InputDevice.Null)
            {
                character.Controller = device;
                foreach (Player player in players)
                {
                    if (player != null && player.LobbyCharacter == character)
                    {
                        player.ControllerDisconnected(false);
                        player.PlayerInput.SetInputDevice(player.LobbyCharacter.Controller);
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// No break here: every local human character using the detached device loses it, and each of
    /// their players is told it is disconnected.
    /// </summary>
    private void OnDeviceDetatch(InControl.InputDevice device)
    {
        print("device detatched: " + device);
        if (LobbyCharacter.characters == null)
            return;
        foreach (LobbyCharacter character in LobbyCharacter.characters)
        {
            if (character.Local && !character.isBot && character.Controller == device)
            {
                character.Controller = InControl.InputDevice.Null;
                foreach (Player player in players)
                {
                    if (player != null && player.LobbyCharacter == character)
                        player.ControllerDisconnected(true);
                }
            }
        }
    }


    protected void Start()
    {
        ScreenFader.Instance.FadeIn();
        ConfirmPrompt.SetInactive();

        // For australia mutator fun
        if (!ConventionModeOptions.ColorblindMode && MutatorManager.Active(Mutator.Australian))
        {
            MeshRenderer[] allMeshRenderers = FindObjectsOfType<MeshRenderer>();
            foreach (MeshRenderer meshRenderer in allMeshRenderers)
            {
                Material[] meshMats = meshRenderer.materials;
                foreach (Material meshMat in meshMats)
                {
                    // Materials on the buildings shader take the texture on four detail slots,
                    // _Detail1 to _Detail4; every other material has its main texture swapped.
                    if (meshMat.shader.name == "Custom/SC_Buildings")
                    {
                        for (int i = 1; i <= 4; i++)
                            meshMat.SetTexture("_Detail" + i, australiaTexture);
                    }
                    else
                    {
                        Color color = meshMat.color;
                        // Near-grey materials get the second texture. The spread between the
                        // largest and smallest channel must be under 0.05: (0.50, 0.52, 0.48) has
                        // spread 0.04 and qualifies; (0.8, 0.2, 0.2) has 0.6 and gets the other
                        // texture.
                        if (Mathf.Max(color.r, color.g, color.b) - Mathf.Min(new[] {color.r, color.g, color.b}) < 0.05f)
                            meshMat.mainTexture = australiaColTexture;
                        else
                            meshMat.mainTexture = australiaTexture;
                    }
                }
            }
            SkinnedMeshRenderer[] allSkinnedMeshRenderers = FindObjectsOfType<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer skinnedMeshRenderer in allSkinnedMeshRenderers)
            {
                Material[] meshMats = skinnedMeshRenderer.materials;
                foreach (Material meshMat in meshMats)
                {
                    Color color = meshMat.color;
                    if (Mathf.Max(color.r, color.g, color.b) - Mathf.Min(new[] {color.r, color.g, color.b}) < 0.05f)
                        meshMat.mainTexture = australiaColTexture;
                    else
                        meshMat.mainTexture = australiaTexture;
                }
            }
            Skybox skybox = MainCamera.GetComponent<Skybox>();
            if (skybox != null)
            {
                // The skybox material is replaced with a new copy, so the six face textures are
                // changed on that copy and not on the shared asset.
                Material material = skybox.material = new Material(skybox.material);
                foreach (string skyProp in new[] {"_FrontTex", "_BackTex", "_LeftTex", "_RightTex", "_UpTex", "_DownTex"})
                {
                    material.SetTexture(skyProp, australiaColTexture);
                }
            }
        }

        _defaultTimeScale = 1;
        if (MutatorManager.Active(Mutator.HyperMode))
        {
            _defaultTimeScale *= 1.6f;
        }
        if (MutatorManager.Active(Mutator.SlowMode))
        {
            _defaultTimeScale *= 0.5f;
        }
        // Time runs at normal speed through the countdown. The mutator speed in _defaultTimeScale
        // is applied only by StartGame or on unpause.
        Time.timeScale = 1;
        EnsureSpawnpoints();
        if (NetworkManager.InRoom)
        {
            // Sent to All, this client included, so the host also counts itself in _playersLoaded.
            _netView.RPC("Loaded", PhotonTargets.All, NetworkManager.LocalID);
        }

        ScoreboardScreen.Instance.SetScoreboardType();
        _playersWonDelay = false;
        LobbyController.UpdateBotSlotting(false);
    }

    private void EnsureSpawnpoints()
    {
        // Reuses the cached lists unless they are missing, empty, or their first neutral point
        // reads as null, which is what Unity reports for an object destroyed by a scene change.
        if (_teamSpawnPoints != null && _neutralSpawnPoints != null && _neutralSpawnPoints.Count > 0 && _neutralSpawnPoints[0] != null)
        {
            return;
        }
        _teamSpawnPoints = new[]
        {
            new List<GameObject>(),
            new List<GameObject>()
        };
        _neutralSpawnPoints = new List<GameObject>();
        var spawnpoints = GameObject.FindGameObjectsWithTag("SpawnPoint");
        foreach (GameObject spawnpoint in spawnpoints)
        {
            // Each tagged object must carry a SpawnPoint component; a team value outside the three
            // known cases throws.
            switch (spawnpoint.GetComponent<SpawnPoint>().team)
            {
                case SpawnPoint.SpawnType.Neutral:
                    _neutralSpawnPoints.Add(spawnpoint);
                    break;
                case SpawnPoint.SpawnType.TeamA:
                    _teamSpawnPoints[0].Add(spawnpoint);
                    break;
                case SpawnPoint.SpawnType.TeamB:
                    _teamSpawnPoints[1].Add(spawnpoint);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    protected void OnDrawGizmosSelected()
    {
        // Draws the minCameraHeight plane in the editor as a thin 50×50 box centred on the origin,
        // 0.3 below that height.
        Gizmos.DrawWireCube(Vector3.up*(minCameraHeight - 0.3f), new Vector3(50, 0.6f, 50));
    }

    public string WinnerName
    {
        get
        {
            // With no Winner set, the name falls back to the player in slot 0, or to an empty
            // string when that slot is null.
            if (Winner == null)
            {
                var player = players[0];
                if (player == null)
                {
                    return string.Empty;
                }
                // In team modes the name is the first entry of the winner's team on the lobby
                // prefab, not the player's own name.
                return gameMode.info.useTeams ? lobbyControllerPrefab.teamPlayers[player.team].players[0].name : player.playerName;
            }
            return gameMode.info.useTeams ? lobbyControllerPrefab.teamPlayers[Winner.team].players[0].name : Winner.playerName;
        }
    }

    public Color WinnerColor
    {
        get
        {
            if (gameMode.info.useTeams)
                return lobbyControllerPrefab.teamPlayers[Winner != null ? Winner.team : WinningTeam].players[0].color;
            return Winner != null ? Winner.col : Color.white;
        }
    }

    public static void LoadLobby()
    {
        // Marks the return as deliberate, so PlayerDisconnected and RemovePlayerInternal do not
        // start a second lobby fade.
        Instance._manuallyLoadingLobby = true;
        Instance.StartCoroutine(Instance.FadeAndLoadLobby());
    }

    public void EmergencyQuitToLobby()
    {
        StartCoroutine(FadeAndLoadLobby());
    }

    public void EmergencyQuitToMainMenu()
    {
        StartCoroutine(FadeAndLoadMainMenu());
    }

    IEnumerator FadeAndLoadMainMenu()
    {
        // _exiting keeps a second call from running a parallel fade while the first is waiting.
        if (_exiting) yield break;
        _exiting = true;
        // WaitForSeconds uses scaled time, so time is unfrozen first; at timeScale 0 after a pause
        // the 0.5-second wait would not end.
        Time.timeScale = 1;
        ScreenFader.Instance.FadeOut(0.5f);
        yield return new WaitForSeconds(0.5f);
        _exiting = false;

        // Only clients leave the room here; the authority keeps the room and just loads the menu.
        if (!NetworkManager.IsAuthority) NetworkManager.LeaveRoom();

        NetworkManager.SetLevelPrefix(0);
        PlatformUtils.LoadLevel("MainMenu");
    }

    IEnumerator FadeAndLoadLobby()
    {
        if (_exiting) yield break;
        print("Fade and load lobby!");
        _exiting = true;
        Time.timeScale = 1;
        // An online, non-matchmaking host resets Started to 0 before fading, so clients reading
        // the room see the match is back in the lobby.
        if (NetworkManager.InRoom && NetworkManager.IsAuthorityOnline && !NetworkManager.IsMatchmaking)
            RoomSetting.SetProperty(RoomSetting.Setting.Started, 0);
        ScreenFader.Instance.FadeOut(0.5f);
        yield return new WaitForSeconds(0.5f);
        _exiting = false;
        
        // Three exits. A client leaves the room. An online, non-matchmaking host tells the others
        // to load the lobby and loads it too, keeping the room. Everyone else resets the level
        // prefix and loads the lobby alone.
        if (!NetworkManager.IsAuthority) NetworkManager.LeaveRoom();
        else if (NetworkManager.InRoom && NetworkManager.IsAuthorityOnline && !NetworkManager.IsMatchmaking)
        {
            Instance._netView.RPC("LoadLobbyClient", PhotonTargets.Others);
            NetworkManager.LoadLevel("Lobby");
        }
        else
        {
            NetworkManager.SetLevelPrefix(0);
            NetworkManager.LoadLevel("Lobby");
        }
    }

    [RPC]
    protected void LoadLobbyClient()
    {
        NetworkManager.LoadLevel("Lobby");
    }

    protected void OnApplicationFocus(bool focused)
    {
        // Re-hides the mouse on regaining focus only in states with in-game controls; menus such
        // as pause, scoreboard and game over keep their cursor.
        if (focused && (state == GameState.MainGame || state == GameState.PlayersConnecting || state == GameState.ShowObjective))
        {
            MouseControl.ShowMouse(false);
            // workaround for bug in unity 5
            StartCoroutine(LockCursor());
        }
    }

    IEnumerator LockCursor()
    {
        // Unlocking and then relocking after 0.1 seconds of scaled time forces the cursor lock to
        // re-apply.
        Screen.lockCursor = false;
        yield return new WaitForSeconds(0.1f);
        Screen.lockCursor = true;
    }

    protected void Update()
    {
        // Pending spawns from InstantiateNextFrame are drained first, so objects requested last
        // frame exist before this frame's game logic runs.
        while (_instantiateNextFrame.Count > 0)
        {
            var pending = _instantiateNextFrame.Dequeue();
            var newObj = ObjectPool.Retrieve(pending.obj, pending.position, pending.rotation);
            if (pending.parent != null)
                newObj.transform.parent = pending.parent;
        }
        switch (state)
        {
            case GameState.PlayersConnecting:
                // Offline there is nothing to wait for: spawn indices are computed locally and the
                // objective stage starts at once.
                if (!NetworkManager.InRoom)
                {
                    StartGameRemote(GetStartSpawns());
                    state = GameState.ShowObjective;
                    if (OnAllPlayersLoaded != null)
                    {
                        OnAllPlayersLoaded();
                    }
                }
                else if (NetworkManager.IsAuthorityOnline && _playersLoaded.Count >= PlayerCountToWaitFor())
                {
                    // The online host starts only when the Loaded count reaches the room's player
                    // list. Clearing the set afterwards lets ResetLevelCoroutine count fresh
                    // Loaded messages for the next round.
                    StartGameHost();
                    state = GameState.ShowObjective;
                    _playersLoaded.Clear();
                    if (OnAllPlayersLoaded != null)
                    {
                        OnAllPlayersLoaded();
                    }
                }
                else if (RoomSetting.GetProperty(RoomSetting.Setting.Started, 0) >= 2 && players != null && players.Length > 0)
                {
                    // Raised on every frame this branch runs while slots are still filling, so
                    // listeners may receive it repeatedly.
                    if (OnAllPlayersLoaded != null)
                    {
                        OnAllPlayersLoaded();
                    }
                    // If the host moved to the game, we must have had every player's assets loaded, so continue
                    // but, some are missing
                    int count = 0;
                    foreach (Player p in players)
                    {
                        if (p == null)
                            count++;
                    }
                    // Keeps waiting while slots are empty and any of these holds: under 4 seconds
                    // since Awake, no players at all yet, or the match is running (Started == 2).
                    // Example: 4 slots, 1 null, 5 seconds in, Started 3 — it stops waiting and
                    // compacts; with Started 2 it keeps waiting.
                    if (count > 0
                        && (Time.time - _startWaitingForPlayers < 4 || players.Length - count <= 0
                            || RoomSetting.GetProperty(RoomSetting.Setting.Started, 0) == 2))
                    {
                        FixOverflow();
                        if (OnWaitingForPlayers != null)
                        {
                            OnWaitingForPlayers(players.Length - count, players.Length);
                        }

                        // If the lobby size in the room differs from the array length, every
                        // present player goes to overflow and the array is rebuilt at the new size
                        // for FixOverflow to refill.
                        var newPlayerCount = RoomSetting.GetProperty(RoomSetting.Setting.PlayersInLobby, 0);
                        if (players.Length != newPlayerCount)
                        {
                            foreach (var p in players)
                            {
                                if (p != null) overflowPlayers.Add(p);
                            }
                            players = new Player[newPlayerCount];
                            FixOverflow();
                        }
                    }
                    else
                    {
                        if (count > 0)
                        {
                            // Compacts the non-null players into a smaller array, keeping their
                            // order.
                            var newPlayers = new Player[players.Length - count];
                            for (int i = 0, reduced = 0; i < players.Length && reduced < newPlayers.Length; i++)
                            {
                                if (players[i] == null) continue;
                                newPlayers[reduced] = players[i];
                                reduced++;
                            }
                            players = newPlayers;
                        }

                        // Announces this client's name to the others, so they can show a "joined"
                        // message (see SpectatorJoined).
                        _netView.RPC("SpectatorJoined", PhotonTargets.Others,
                            NetworkManager.LocalID, PlatformUtils.DefaultUserName);
                        // Orders players by the index of their LobbyCharacter in the global
                        // characters array, matching the slot order the rest of the class assumes.
                        System.Array.Sort(players,
                            (a, b) => System.Array.IndexOf(LobbyCharacter.characters, a.LobbyCharacter)
                                .CompareTo(System.Array.IndexOf(LobbyCharacter.characters, b.LobbyCharacter)));
                        // Set before StartGame so the game UI holds off initialising for this late
                        // joiner.
                        GameUIManager.Instance.delayInitialisation = true;
                        StartGame();
                    }
                }
                else
                {
                    if (OnWaitingForPlayers != null)
                    {
                        OnWaitingForPlayers(_playersLoaded.Count, PlayerCountToWaitFor());
                    }
                    // Re-sends Loaded every 2 seconds in case earlier messages arrived before the
                    // host was listening.
                    if (NetworkManager.InRoom && (_lastLoadedPingTime + 2.0f) < Time.time)
                    {
                        _netView.RPC("Loaded", PhotonTargets.All, NetworkManager.LocalID);
                        _lastLoadedPingTime = Time.time;
                    }
                }
                break;
            case GameState.ShowObjective:
                break;
            case GameState.MainGame:
                // Per-frame upkeep during play: repack the roster, watch spectators' join presses,
                // and hand out respawn points.
                FixOverflow();
                HandleSpectators();
                HandleRespawns();
                if (InputManagerController.IsPauseKeyDown())
                {
                    // Escape does not pause while chat is being typed, and no pause key works
                    // while controls are being rebound.
                    if ( !(Input.GetKeyDown(KeyCode.Escape) && QuadrantChatManager.Typing) )
                        if (!Instance.adjustingControls)
                            TogglePauseGame();
                }
                gameMode.Update();
                // checking for player count should be automatic
                MouseControl.ShowMouse(false);
                // Fewer ready lobby characters than player entries means the roster holds a stale
                // or duplicate entry, so it is checked and rebuilt.
                if (LobbyController.PlayersReady < players.Length)
                {
                    ValidatePlayers();
                }

                if (!PlatformUtils.ConventionSettings)
                {
                    if (InputManagerController.IsScoreboardKeyDown() || Input.GetKeyDown(KeyboardProfile.Scoreboard))
                    {
                        OpenScoreboard();
                    }
                }
                break;
            case GameState.PreGameOver:
                break;
            case GameState.GameOver:
                // Every input device is polled. During matchmaking the restart buttons are
                // ignored, but the lobby button still works.
                for (int i = 0; i < InControl.InputManager.Devices.Count; i++)
                {
                    if (!NetworkManager.IsMatchmaking)
                    {
                        // Action3 restarts on the same map and mode, but only for the authority.
                        // Action4 restarts with shuffling, and only in party, training or
                        // map-shuffle setups.
                        if (InControl.InputManager.Devices[i].Action3.WasPressed && NetworkManager.IsAuthority)
                        {
                            ResetLevel();
                        }
                        else if (LobbyController.partyMode != 0 || LobbyController.trainingMode || LobbyController.shuffleMaps != 0)
                        {
                            if (InControl.InputManager.Devices[i].Action4.WasPressed)
                            {
                                ResetLevel(true);
                            }
                        }
                    }
                    if (InControl.InputManager.Devices[i].Action2.WasPressed && !PlatformUtils.ConventionSettings)
                    {
                        EndGameScreen.Instance.Lobby();
                    }
                }
                break;
            case GameState.Paused:
                // Paused handles menu input. PausedOnlineFunctionality keeps the match simulating
                // when the pause did not freeze time.
                Paused();
                PausedOnlineFunctionality();
                break;
            case GameState.Scoreboard:
                CheckForMouseUsage();
                PausedOnlineFunctionality();
                break;
        }
        // At a convention kiosk in attract mode, any key leaves attract mode.
        if (PlatformUtils.ConventionSettings && PlatformUtils.ConventionAttractMode && Input.anyKeyDown)
        {
            PlatformUtils.ToggleAttractMode();
        }
    }

    static int PlayerCountToWaitFor()
    {
        // Counts every member in the room's player list, the host included, which is why the
        // host's own Loaded message is needed.
        return NetworkManager.playerList.Count;
    }

    public void LobbyCharacterSignedOut(LobbyCharacter lobbyChar)
    {
        // A sign-out closes the scoreboard, and also the pause menu if the player who opened it is
        // the one signing out.
        if (state == GameState.Scoreboard)
        {
            CloseScoreboard();
        }
        else if (state == GameState.Paused && PauseScreen.Instance.pausedPlayer != null &&
                 PauseScreen.Instance.pausedPlayer.LobbyCharacter == lobbyChar)
        {
            ForceQuitAllMenus();
        }
    }

    public void ForceQuitAllMenus()
    {
        // Does nothing unless paused. It closes any open sub-menu and then unpauses through
        // TogglePauseGame, so pause events still fire.
        if (state == GameState.Paused)
        {
            if (ControlPresetMenu.Instance.gameObject.activeSelf && ControlPresetMenu.Instance != null)
            {
                ControlPresetMenu.Instance.Close();
            }
            if (adjustingControls && ControlCustomisation.Instance != null)
            {
                ControlCustomisation.Instance.CloseMenu();
            }
            if (GraphicsOptions.Instance != null && GraphicsOptions.Instance.Active)
            {
                GraphicsOptions.Instance.CloseMenu();
            }
            TogglePauseGame();
        } 
    }


    void PausedOnlineFunctionality()
    {
        // Offline pauses set timeScale to 0, so this upkeep runs only while time still moves, as
        // in an online pause where the match carries on.
        if (Time.timeScale > 0.1f)
        {
            FixOverflow();
            HandleSpectators();
            HandleRespawns();
            gameMode.Update();
        }
    }

    [RPC]
    protected void SpectatorJoined(int id, string spectatorName)
    {
        // A repeat announcement with the same name for the same ID is ignored, so each join
        // message is shown once.
        if (LobbyChat.PlayerNames.ContainsKey(id) && LobbyChat.PlayerNames[id] == spectatorName) return;
        LobbyChat.PlayerNames[id] = spectatorName;
        if (players != null)
        {
            foreach (Player player in players)
            {
                if (player != null) player.ShowMessage(string.Format(ScriptLocalization.Futureproof_JoinedRunning, spectatorName), true);
            }
        }
    }

    void HandleRespawns()
    {
        // for JoinAtRound we just always give it to the host
        if (!NetworkManager.IsAuthority)
            return;
        for (int i = 0; i < _playersNeedingSpawn.Count; i++)
        {
            var player = _playersNeedingSpawn[i];
            if (player == null) continue;
            // Respawn points are picked shortly before the resume time. The lead is 0.2 seconds
            // offline, and online it is the round trip × 4 + 0.2 seconds: a 100 ms round trip
            // gives 0.1 × 4 + 0.2 = 0.6 seconds, so the point reaches the owner in time.
            if (player.RespawnCamera.ResumeTime - Time.time < 
                ((!NetworkManager.InRoom? 0.2f : (NetworkManager.RoundTripTime(player.NetworkOwner) * 0.001f) * 4 + 0.2f)))
            {
                var spawnpoint = GetSafestSpawnpoint(player.team, player).transform.position;
                player.SetPotentialSpawn(spawnpoint);
                // Removing while iterating forward, then stepping i back, keeps the next entry
                // from being skipped.
                _playersNeedingSpawn.Remove(player);
                i--;
            }
        }
    }

    public void HandleSpectators()
    {
        bool canJoin = false;
        // Joining is possible only if some lobby slot below lobbySize has no player, a null entry,
        // or a bot. Example: lobbySize 4 with 3 players — index 3 is past the array, so joining is
        // allowed.
        for (int indx = 0; indx < LobbyController.lobbySize; indx++) // Check for a lobby character that isn't a player or that is bot
        {
            if (players.Length <= indx || players[indx] == null || players[indx].LobbyCharacter.isBot)
            {
                canJoin = true;
                break;
            }
        }
        if (!canJoin)
            return;

        // One spectator pressing Action1 is enough: the second loop then moves every waiting
        // spectator character into _pendingJoin and sends one join request per character.
        bool joinPressed = false;
        for (int i = 0; i < LobbyController.SpectatorCharacters.Count; i++)
        {
            LobbyCharacter character = LobbyController.SpectatorCharacters[i];
            if (character.Controller.Action1)
            {
                joinPressed = true;
                break;
            }
        }
        for (int i = 0; i < LobbyController.SpectatorCharacters.Count; i++)
        {
            LobbyCharacter character = LobbyController.SpectatorCharacters[i];
            if (joinPressed)
            {
                LobbyController.SpectatorCharacters.Remove(character);
                _pendingJoin.Enqueue(character);
                i--;

                _netView.RPC("RequestSpectatorJoin", PhotonTargets.MasterClient, NetworkManager.LocalID);
            }
        }
    }

    private IEnumerator OpenIndenticalSignInWarningDelayed(string profileName)
    {
        // Waits one frame before opening the prompt. When the prompt closes, the UI selection is
        // cleared.
        yield return null;
        ConfirmPrompt.ShowInfo(string.Format(ScriptLocalization.Menu_LobbySlot_XboxProfileInUse, profileName));
        ConfirmPrompt.SetOnCloseAction(() => UICamera.selectedObject = null);
    }


    /// <summary>
    /// Join requests gathered on this client. The first one of a batch starts the join animation
    /// everywhere, later ones ride on the same transition, and AllowSpectatorJoin empties the list.
    /// </summary>
    private readonly List<int> _joinRequesters = new List<int>();
    [RPC]
    protected void RequestSpectatorJoin(int joinRequester)
    {
        _joinRequesters.Add(joinRequester);

        if (_joinRequesters.Count == 1)
        {
            _netView.RPC("SpectatorJoinAnimation", PhotonTargets.All);
        }
    }

    [RPC]
    protected void RequestSpectatorJoinStart(int joinRequester, int lastIndex)
    {
        Debug.Log("Recieved start of game spectator request for " + joinRequester);
        int grantNewIndex = lastIndex;
        // The suggested slot is used only if it is closed or holds a bot and was not granted in
        // the last 10 seconds; otherwise the first slot below maxPlayers that passes the same test
        // is used.
        if (!(LobbyCharacter.characters[lastIndex].Closed || LobbyCharacter.characters[lastIndex].isBot) 
            || LobbyCharacter.characters[lastIndex].LastJoinGranted > Time.time - 10.0f)
        {
            grantNewIndex = -1;
            for (int i = 0; i < NetworkManager.maxPlayers; i++)
            {
                if (!(LobbyCharacter.characters[i].Closed || LobbyCharacter.characters[i].isBot) ||
                    LobbyCharacter.characters[i].LastJoinGranted > Time.time - 10.0f)
                    continue;
                grantNewIndex = i;
                break;
            }
        }
        if (grantNewIndex == -1)
        {
            Debug.Log("Couldn't find a free slot");
            return;
        }
        var player = NetworkManager.GetPlayerByID(joinRequester);
        // Marks the slot as granted, so the 10-second check turns away a second requester for it.
        LobbyCharacter.characters[grantNewIndex].JoinGranted();
        // The local requester is answered directly; a remote one gets the grant only through the
        // RPC.
        if (player.IsLocal)
        {
            SpectatorSlotGranted(grantNewIndex);
        }
        else
        {
            _netView.RPC("SpectatorSlotGranted", player, grantNewIndex);
        }
        Debug.Log("Granted them slot " + grantNewIndex);
    }

    [RPC]
    protected void SpectatorJoinAnimation()
    {
        StartCoroutine(SpectatorJoinRoutine());
    }

    private IEnumerator SpectatorJoinRoutine()
    {
        while (JoinMidgameTransition.Instance.IsTransitioning) yield return null;
        // If the match is ending, slots are granted at once with no pause or transition; the
        // end-of-game flow picks the new players up.
        if (state == GameState.GameOver || state == GameState.PreGameOver || state == GameState.GameOverPlayerOptions)
        {
            AllowSpectatorJoin();
            yield break;
        }
        ForceQuitAllMenus();
        // Play is frozen for the transition, so all later waits use real seconds
        // (CoroutineUtil.WaitForRealSeconds, realtimeSinceStartup).
        Time.timeScale = 0f;
        if (OnPauseGame != null) OnPauseGame(true);
        yield return JoinMidgameTransition.Instance.StartTransition();
        while (JoinMidgameTransition.Instance.Starting) yield return null;
        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(0.5f));
        AllowSpectatorJoin();
        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(0.5f));
        // Waits at most 5 real seconds for joiners to arrive, ending sooner once
        // NumPlayersWaitingToJoin has dropped to 0 or below.
        float waitingTimeout = Time.realtimeSinceStartup + 5.0f;
        while (JoinMidgameTransition.Instance.WaitingForPlayers)
        {
            if (NumPlayersWaitingToJoin <= 0 || Time.realtimeSinceStartup > waitingTimeout)
                JoinMidgameTransition.Instance.WaitingForPlayers = false;
            yield return null;
        }
        AdjustGraphicsSettingsForPlayerCount(players.Length);
        yield return JoinMidgameTransition.Instance.AddNewPlayers();
        while (JoinMidgameTransition.Instance.IsTransitioning) yield return null;
        // Listeners learn the real pause state again: the game stays paused only if it was paused
        // before the join.
        if (OnPauseGame != null) OnPauseGame(state == GameState.Paused);
        Time.timeScale = _defaultTimeScale;
    }

    private void AllowSpectatorJoin()
    {
        // Only requests held in this client's _joinRequesters are granted; an empty list grants
        // nothing and sets the waiting count to 0.
        NumPlayersWaitingToJoin = _joinRequesters.Count;
        foreach (var requesterId in _joinRequesters)
        {
            string debugStr = string.Empty;
            int grantNewIndex = -1;
            // First pass: closed slots not granted in the last 10 seconds. With Time.time at 100,
            // a slot granted at 95 is skipped. The text appended to debugStr records why each slot
            // was passed over.
            for (int i = 0; i < NetworkManager.maxPlayers; i++)
            {
                if (!LobbyCharacter.characters[i].Closed)
                {
                    debugStr += "Closed, ";
                    continue;
                }
                if (LobbyCharacter.characters[i].LastJoinGranted > Time.time - 10.0f)
                {
                    // Exception to the 10-second rule: when the local player is the requester and
                    // the head of _pendingJoin carries the same grant time as this slot, the slot
                    // is treated as free for it.
                    if (requesterId == NetworkManager.LocalID && _pendingJoin.Count > 0 && _pendingJoin.Peek().LastJoinGranted == LobbyCharacter.characters[i].LastJoinGranted)
                    {
                        debugStr += "Found and ";
                    }
                    else
                    {
                        debugStr += "LastJoinGranted, ";
                        continue;
                    }
                }
                grantNewIndex = i;
                break;
            }
            if (grantNewIndex == -1)
            {
                // Second pass: slots that are closed or hold a bot, with the same 10-second rule.
                for (int i = 0; i < NetworkManager.maxPlayers; i++)
                {
                    if (!LobbyCharacter.characters[i].Closed && !LobbyCharacter.characters[i].isBot)
                    {
                        debugStr += "ClosedNotBot, ";
                        continue;
                    }
                    if (LobbyCharacter.characters[i].LastJoinGranted > Time.time - 10.0f)
                    {
                        if (requesterId == NetworkManager.LocalID && _pendingJoin.Count > 0 && _pendingJoin.Peek().LastJoinGranted == LobbyCharacter.characters[i].LastJoinGranted)
                        {
                            debugStr += "Found and ";
                        }
                        else
                        {
                            debugStr += "LastJoinGranted, ";
                            continue;
                        }
                    }
                    grantNewIndex = i;
                    break;
                }
            }
            if (grantNewIndex == -1)
            {
                // Last pass: any closed or bot slot, even one granted within the last 10 seconds.
                for (int i = 0; i < NetworkManager.maxPlayers; i++)
                {
                    if (!LobbyCharacter.characters[i].Closed && !LobbyCharacter.characters[i].isBot)
                    {
                        debugStr += "ClosedNotBot, ";
                        continue;
                    }
                    if (LobbyCharacter.characters[i].LastJoinGranted > Time.time - 10.0f)
                    {
                        debugStr += "Desperation found and ";
                    }
                    grantNewIndex = i;
                    break;
                }
            }
            if (grantNewIndex != -1)
            {
                var player = NetworkManager.GetPlayerByID(requesterId);
                LobbyCharacter.characters[grantNewIndex].JoinGranted();
                debugStr = debugStr + "Joined slot " + grantNewIndex;
                if (player.IsLocal)
                {
                    SpectatorSlotGranted(grantNewIndex);
                }
                else
                {
                    _netView.RPC("SpectatorSlotGranted", player, grantNewIndex);
                }
            }
            Debug.Log(debugStr);
        }
        _joinRequesters.Clear();
    }

    public void FillSlotAI(int slotIndex, bool isHostMigration)
    {
        // A slot whose character is already queued is skipped, so the same AI is not queued twice.
        if (_pendingJoin.Contains(LobbyCharacter.characters[slotIndex])) return;

        // Only a closed or bot slot not granted in the last 10 seconds can take an AI.
        if (!(LobbyCharacter.characters[slotIndex].Closed || LobbyCharacter.characters[slotIndex].isBot)
            || LobbyCharacter.characters[slotIndex].LastJoinGranted > Time.time - 10.0f)
            return;
        Debug.Log("Adding an AI to slot " + slotIndex + ": " + _pendingJoin.Count + " characters already pending");
        LobbyCharacter.characters[slotIndex].isBot = true;
        LobbyCharacter.characters[slotIndex].JoinGranted();
        // The original character object is queued for SpectatorSlotGranted, and the slot gets a
        // reset clone. Queued and slot objects differ, so the grant copies profile and controller
        // into the slot.
        _pendingJoin.Enqueue(LobbyCharacter.characters[slotIndex]);
        LobbyCharacter.characters[slotIndex] = LobbyCharacter.characters[slotIndex].Clone();
        LobbyCharacter.characters[slotIndex].Reset();
        LobbyCharacter.characters[slotIndex].isBot = true;
        LobbyCharacter.characters[slotIndex].JoinGranted();
        // During host migration the slot is granted at once with no spawn and no transition, and
        // its grant time is cleared so later fills are not held back.
        if (isHostMigration)
        {
            SpectatorSlotGranted(slotIndex, true);
            LobbyCharacter.characters[slotIndex].ResetLastJoinGranted();
            return;
        }
        // Before and after play the AI gets its slot straight away; during play it goes through
        // RequestSpectatorJoin and the shared join transition.
        switch (Instance.state)
        {
            case GameState.PlayersConnecting:
            case GameState.ShowObjective:
            case GameState.GameOver:
            case GameState.PreGameOver:
            case GameState.GameOverPlayerOptions:
                SpectatorSlotGranted(slotIndex);
                break;
            default:
                RequestSpectatorJoin(NetworkManager.LocalID);
                break;
        }
    }

    [RPC]
    protected void SpectatorSlotGranted(int slot)
    {
        SpectatorSlotGranted(slot, false);
    }

    protected void SpectatorSlotGranted(int slot, bool isHostMigration)
    {
        // Characters are dequeued in request order, falling back to the static backup that
        // survives a map reload. Grants must therefore be answered in the order the requests were
        // queued.
        LobbyCharacter character = _pendingJoin.Count > 0 ? _pendingJoin.Dequeue() : _pendingJoinBackup.Dequeue();
        Debug.Log("joining " + character.Name + " into slot " + slot);
        // Player counts per team for up to 8 teams. The player whose slot is about to be replaced
        // is left out.
        int[] oldTeamCounts = new int[8];
        // try to find a team with the fewest players
        foreach (Player player in players)
        {
            if (player == null || player.LobbyCharacter == LobbyCharacter.characters[slot]) continue;// we need to ignore this player's LC as its the one we are about to replace
            oldTeamCounts[player.team]++;
        }
        int newTeam = 0;
        int foundTeams = 0;
        int fewestPlayers = int.MaxValue;
        int numTeamsWithPlayers = 0;
        for (int i = 0; i < oldTeamCounts.Length; i++)
        {
            if (oldTeamCounts[i] > 0)
            {
                numTeamsWithPlayers++;
            }
        }
        // stop people joining the team w/o players if its an odd number
        int forbiddenTeam = -1;
        // Teams with no players are normally skipped. When exactly one team has players, the empty
        // one of teams 0 and 1 is kept in the running instead. Example: counts [3, 0, …] give
        // forbiddenTeam 1, and team 1 with 0 players is chosen as the smallest.
        if (numTeamsWithPlayers == 1)
        {
            forbiddenTeam = oldTeamCounts[0] == 0 ? 0 : 1;
        }
        for (int i = 0; i < oldTeamCounts.Length; i++)
        {
            int teamCount = oldTeamCounts[i];
            if (teamCount == 0 && i != forbiddenTeam)
                continue; // Teams with no players don't exist, ignore them
            // Ties are broken by reservoir sampling: the nth team with the same count replaces the
            // choice with chance 1/n. Counts [2, 2] pick team 1 when Random.value × 2 < 1, which
            // is 50% of the time.
            if (teamCount == fewestPlayers)
            {
                foundTeams++;
                if (Random.value * foundTeams < 1.0f)
                {
                    newTeam = i;
                }
            }
            if (teamCount < fewestPlayers)
            {
                newTeam = i;
                foundTeams = 1;
                fewestPlayers = teamCount;
            }
        }
        character.team = newTeam;

        // If the slot holds another character object (an AI clone, or the slot's previous
        // occupant), that object is reset and takes the joiner's profile and controller.
        if (LobbyCharacter.characters[slot] != character)
        {
            if (LobbyCharacter.characters[slot].Ready)
            {
                Debug.Log("Replacing a ready character in slot " + slot);
            }
            character.wins = 0;
            LobbyCharacter.characters[slot].Reset();
            LobbyCharacter.characters[slot].JoinGranted();
            LobbyCharacter.characters[slot].profile = character.profile;
            LobbyCharacter.characters[slot].SetController(character.Controller);
        }

        // Others receive the slot data by RPC. The local copy is applied with local = true, which
        // keeps the existing profile object instead of replacing it.
        _netView.RPC("SpectatorJoiningSlot", PhotonTargets.Others, slot, character.profile.OnlineSyncName,
            NetworkManager.LocalID, character.Ragdoll, character.profile.level, (int)character.profile.levelProgress, character.team, character.wins, character.isBot);

        SpectatorJoiningSlotInternal(true, slot, character.profile.OnlineSyncName, NetworkManager.LocalID, character.Ragdoll, character.profile.level, (int)character.profile.levelProgress, character.team, character.wins, character.isBot);

        switch (state)
        {
            case GameState.PlayersConnecting:
            case GameState.ShowObjective:
            case GameState.GameOver:
            case GameState.PreGameOver:
            case GameState.GameOverPlayerOptions:
                break;
            default:
                if (isHostMigration)
                    break;
                // During play a networked player is spawned at a random point for the chosen team.
                // Its roster index after FixOverflow is sent to all clients, who finish wiring it
                // up in ConnectNewPlayerCoroutine.
                List<GameObject> spawnPoints = SpawnPoints(character.team);
                GameObject spawnPoint = spawnPoints[Random.Range(0, spawnPoints.Count)];
                // Instantiate the player
                GameObject playerInstance = NetworkManager.Instantiate(playerPrefab, spawnPoint.transform.position,
                    spawnPoint.transform.rotation);
                Player player = playerInstance.GetComponent<Player>();
                player.SetLobbyCharacter(slot);
                FixOverflow();
                _netView.RPC("ConnectNewPlayer", PhotonTargets.All, slot, System.Array.IndexOf(players, player));
                break;
        }
    }

    [RPC]
    protected void ConnectNewPlayer(int slot, int playerInd)
    {
        StartCoroutine(ConnectNewPlayerCoroutine(slot, playerInd));
    }

    protected IEnumerator ConnectNewPlayerCoroutine(int slot, int playerInd)
    {
        // Waits three frames and until the transition's starting phase has passed, then repacks
        // the roster before reading players[playerInd].
        yield return null;
        yield return null;
        yield return null;
        while (JoinMidgameTransition.Instance.Starting) yield return null;
        FixOverflow();
        Player player = players[playerInd];
        
        player.GetComponentInChildren<Camera>().enabled = true;
        // Subscribes this player to the respawn queue. Players added this way skip
        // ActivatePlayers, which subscribes everyone at round start.
        player.OnDeath += p =>
        {
            _playersNeedingSpawn.Add(p);
        };
        player.SetPlayerNameAndColor(LobbyCharacter.characters[slot]);
        if (OnStartGamePlayer != null)
        {
            OnStartGamePlayer(player);
        }
        if (OnPlayerDisconnected != null)
        {
            OnPlayerDisconnected();
        }

        // The second argument marks this as a mid-round join for the game mode's per-player setup.
        gameMode.InitPlayer(player, true);
        ScoreboardScreen.Instance.ShowScores();
    }

    [RPC]
    protected void SpectatorJoiningSlot(int slot, string playerName, int id, int playerRagdoll,
        int playerLevel, int playerLevelProgress, int team, int wins, bool isBot)
    {
        SpectatorJoiningSlotInternal(false, slot, playerName, id, playerRagdoll,
            playerLevel, playerLevelProgress, team, wins, isBot);
    }

    protected void SpectatorJoiningSlotInternal(bool local, int slot, string playerName, int id, int playerRagdoll, 
        int playerLevel, int playerLevelProgress, int team, int wins, bool isBot)
    {
        Debug.Log("SpectatorJoiningSlotInternal " + slot + " id " + id);
        LobbyCharacter character = LobbyCharacter.characters[slot];
        Debug.Log(string.Format("Joining slot old: {0}, new: {1}", character.Name, playerName));
        Player existingPlayer = null;
        int oldColour = -1;
        Color oldCol = Color.red;
        // A slot that was already ready keeps its team colour index and colour, so a replacement
        // in team mode looks the same as the player it replaces.
        if (character.Ready)
        {
            oldColour = character.team;
            oldCol = character.color;
        }
        // Remote joins get a fresh Profile, so synced fields are not written into a profile object
        // shared with another slot.
        if (!local)
        {
            character.profile = new Profile();
        }
        character.isBot = isBot;
        character.profile.OnlineSyncName = playerName;
        character.profile.ragdoll = playerRagdoll;
        character.profile.level = playerLevel;
        character.profile.levelProgress = playerLevelProgress;
        character.SetOnlinePlayer(id);
        character.SetReady(true);
        character.team = team;
        character.wins = wins;
        character.JoinGranted();
        character.CheckJoinAtEndGame();
        if (gameMode.info.useTeams)
        {
            character.teamColor = lobbyControllerPrefab.teamPlayers[team].players[0].color;
            // In team modes a new player's colour is picked by how many other ready players are on
            // that team: with two ready teammates, entry 2 of the team's colour list is used.
            int playerCount = 0;
            foreach (LobbyCharacter otherCharacter in LobbyCharacter.characters)
            {
                if (otherCharacter.Ready && otherCharacter.team == team && otherCharacter != character)
                    playerCount++;
            }
            if (oldColour != -1)
            {
                character.color = oldCol;
            }
            else
            {
                character.color = lobbyControllerPrefab.teamPlayers[team].players[playerCount].color;
            }
        }
        else
        {
            // Free-for-all colours follow the slot index.
            character.color = lobbyControllerPrefab.freeForAllPlayers.players[slot].color;
        }
        LobbyController.UpdatePlayerCounts();
        if (existingPlayer != null)
        {
            Debug.Log("Set new LC on player, LC: " + character.Name);
            existingPlayer.SetLobbyCharacterTempForJoinAtEndGame(character);
        }
        if (players != null)
        {
            foreach (var p in players)
            {
                if (p == null) continue;
                // Only player objects matching this character, its bot flag and its owner ID get
                // the new name and colour.
                if (p.LobbyCharacter == character && p.IsBot == character.isBot && p.NetworkOwner == character.PlayerID)
                {
                    Debug.Log("Updating name/colour for existing player");
                    p.SetPlayerNameAndColor(character);
                }
            }
        }
    }

    protected void OnGenericPlayerConnected(GenericNetworkPlayer newPlayer)
    {
        StartCoroutine(SendInfoDelayed(newPlayer));
    }
    
    private IEnumerator SendInfoDelayed(GenericNetworkPlayer newPlayer)
    {
        // One second (scaled) after a player connects, the authority replays the match state to
        // them; clients stop here.
        yield return new WaitForSeconds(1.0f);

        if (!NetworkManager.IsAuthorityOnline)
            yield break;

        if (OnPlayerJoinedDelayed != null)
            OnPlayerJoinedDelayed(newPlayer);

        for (int i = 0; i < LobbyCharacter.characters.Length; i++)
        {
            LobbyCharacter character = LobbyCharacter.characters[i];
            // Characters whose owner is not a connected player are skipped; only ready ones are
            // sent.
            if (NetworkManager.GetPlayerByID(character.PlayerID) == null)
                continue;
            if (character.Ready)
            {
                _netView.RPC("SpectatorJoiningSlot", newPlayer, i, character.profile.OnlineSyncName, character.PlayerID, character.Ragdoll, 
                    character.profile.level, (int)character.profile.levelProgress, character.team, character.wins, character.isBot);
            }
        }
        if (players != null)
        {
            foreach (Player player in players)
            {
                if (player != null && player.IsJuggernaut)
                {
                    // Broadcast to everyone with last index -1 and the round-elapsed time, so the
                    // newcomer learns who is juggernaut.
                    _netView.RPC("SetJuggernautRemote", PhotonTargets.All, System.Array.IndexOf(players, player), -1, gameMode.info.juggernautExclusive, Time.time - _roundStartTime);
                }
            }
        }
        // Replays every existing kick vote to the newcomer, one RPC per vote.
        for (int indx = 0; indx < LobbyCharacter.characters.Length; indx++)
        {
            foreach (var kickVote in LobbyCharacter.characters[indx].kickVotes)
            {
                _netView.RPC("SetKickVote", newPlayer, indx, kickVote);
            }
        }
        if (state != GameState.ShowObjective)
        {
            // Unless the objective countdown is showing, timers are re-sent 10 times at 1-second
            // intervals, so the newcomer's clocks converge even if early messages are lost or
            // processed late.
            for (int i = 0; i < 10; i++)
            {
                _netView.RPC("SetGameTimers", newPlayer, Time.time - GameStartTime,
                    gameMode.GetOneshotTimeRemaining(), gameMode.GetGameEndTimeRemaining());
                yield return new WaitForSeconds(1.0f);
            }
        }
    }

    [RPC]
    protected void SetGameTimers(float roundElapsedTime, float oneshotTimer, float gameEndTime)
    {
        // Rebuilds the local start time from the elapsed time sent: 30 seconds elapsed at local
        // time 100 gives GameStartTime 70.
        GameStartTime = Time.time - roundElapsedTime;
        gameMode.SetOneshotTimeRemaining(oneshotTimer);
        gameMode.SetGameEndTimeRemaining(gameEndTime);
        if (gameMode.info.timeLimit > 0 && OneShotTimer.Instance != null)
            OneShotTimer.Instance.SetGameEndTimeRemaining(gameEndTime);
    }

    public void FixOverflow()
    {
        // All work, the renumbering included, runs only while overflowPlayers has entries.
        if (overflowPlayers.Count > 0)
        {
        var count = 0;
        foreach (Player p in players)
        {
            if (p == null) { count++; }
        }
        // The array grows just enough for every overflow player to fit: 4 slots with 1 null and 3
        // waiting gives 4 + 3 − 1 = 6.
        if (count < overflowPlayers.Count)
        {
            print("Resizing for overflow characters: +" + overflowPlayers.Count);
            System.Array.Resize(ref players, players.Length + overflowPlayers.Count - count);
        }
        var realOverflows = 0;

        for (int i = 0; i < players.Length; i++)
        {
            if (players[i] == null)
            {
                Player newPlayer = null;
                var wasOverflow = false;
                // Each null slot first pulls the next non-null player from later in the array,
                // compacting the array toward the front.
                for (int j = i + 1; j < players.Length; j++)
                {
                    if (players[j] != null)
                    {
                        newPlayer = players[j];
                        players[j] = null;
                        break;
                    }
                }
                // If nothing is left to pull, overflow players are taken in order. One that is
                // null or already in the array is discarded and counted in realOverflows, so the
                // grown array is trimmed by that many slots later.
                while (newPlayer == null && overflowPlayers.Count > 0)
                {
                    newPlayer = overflowPlayers[0];
                    overflowPlayers.Remove(newPlayer);
                    wasOverflow = true;
                    foreach (var p in players)
                    {
                        if (newPlayer == p || newPlayer == null)
                        {
                            newPlayer = null;
                            wasOverflow = false;
                            realOverflows++;
                            break;
                        }
                    }
                }
                if (newPlayer != null)
                {
                    players[i] = newPlayer;
                    // Only players newly brought in from overflow get camera and death-hook setup
                    // through PlayerAdded.
                    if (wasOverflow)
                    {
                        PlayerAdded(newPlayer);
                    }
                }
            }
            // Update playerNumber to the lobby character index.
            if (players[i] != null)
            {
                // playerNumber is set to the lobby slot index so the sort below orders players by
                // slot.
                int playerIndex = System.Array.IndexOf(LobbyCharacter.characters, players[i].LobbyCharacter);
                if (playerIndex >= 0)
                    players[i].playerNumber = playerIndex;
            }
        }

        // Nulls sort as 100, which puts them after players with lower numbers, so the trim below
        // takes empty slots off the end.
        System.Array.Sort(players, (player, otherPlayer) => ((player == null? 100 : player.playerNumber).CompareTo((otherPlayer == null ? 100 : otherPlayer.playerNumber))));
        if (realOverflows > 0)
        {
            System.Array.Resize(ref players, players.Length - realOverflows);
        }
        
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i] != null)
            {
                // After sorting, numbers are reassigned from 1 in array order and each viewport is
                // rebuilt to match.
                players[i].SetPlayerNumber(i + 1);
                players[i].SetUpViewport();
            }
        }

        
        }
    }

    public void PlayerWonFromLeavers(int winner)
    {
        // Only one leavers check runs at a time. The black background camera stays on while the
        // check waits.
        if (!_playersWonDelay)
        {
            StartCoroutine(PlayerWonFromLeaversCoroutine(winner));
            ScreenDividers.Instance.blackBackgroundCamera.enabled = true;
            _playersWonDelay = true;
        }
    }


    public IEnumerator PlayerWonFromLeaversCoroutine(int winner)
    {
        yield return new WaitForSeconds(1.5f);
        Debug.LogFormat("PlayerWonFromLeavers: {0} < {1}", players.Length, gameMode.info.minPlayerCount);
        // After 1.5 seconds (scaled), if enough players are back for the mode minimum, the check
        // is undone and play goes on.
        if (players.Length >= gameMode.info.minPlayerCount)
        {
            ScreenDividers.Instance.blackBackgroundCamera.enabled = false;
            _playersWonDelay = false;
            yield break;
        }
        WonByDefault = true;
        PlayerWon(winner);
    }

    public void TeamWonFromLeavers(int winner)
    {
        if (!_playersWonDelay)
        {
            StartCoroutine(TeamWonFromLeaversCoroutine(winner));
            ScreenDividers.Instance.blackBackgroundCamera.enabled = true;
            _playersWonDelay = true;
        }
    }


    public IEnumerator TeamWonFromLeaversCoroutine(int winner)
    {
        yield return new WaitForSeconds(1.5f);
        var teamHasPlayers = 0;
        foreach (var player in players)
        {
            if (player == null) continue;
            // Builds a bitmask of teams still present. As soon as it differs from the current
            // player's bit alone, two teams remain and the win is cancelled. Teams 0, 0, 1 give
            // masks 1, 1, 3, and 3 ≠ 2 cancels; teams 1, 1 give 2, 2 and the win stands.
            teamHasPlayers = teamHasPlayers | (1 << player.team);
            if (teamHasPlayers != (1 << player.team))
            {
                ScreenDividers.Instance.blackBackgroundCamera.enabled = false;
                _playersWonDelay = false;
                yield break;
            }
        }
        WonByDefault = true;
        TeamWon(winner);

    }

    public void PlayerWon(int winner)
    {
        // winner is an index into players, not a lobby slot.
        Winner = players[winner];
        Winner.LobbyCharacter.wins++;
        Debug.Log("Player wins: " + winner);
        StartCoroutine(ActivateGameOver());
        Winner.WinCamera();
        AudioManager.Instance.PlayerWon();
        state = GameState.PreGameOver;

        // Clearing the loaded set lets ResetLevelCoroutine wait for a fresh Loaded from every
        // client before the next round.
        _playersLoaded.Clear();
    }

    public void TeamWon(int winner)
    {
        Winner = null;
        WinningTeam = winner;
        foreach (Player player in players)
        {
            if (player == null) continue;
            if (player.team == winner)
            {
                // The team member who scored last becomes Winner for the win camera; every
                // member's win count goes up.
                if (Winner == null || Winner.LastScoreTime < player.LastScoreTime)
                {
                    Winner = player;
                }
                player.LobbyCharacter.wins++;
            }
        }
        Debug.Log("Team wins: " + winner);
        StartCoroutine(ActivateGameOver());
        // Possible for game to have ended with no humans left (end screen bots playing)
        if (Winner != null)
            Winner.WinCamera();
        AudioManager.Instance.PlayerWon();
        state = GameState.PreGameOver;

        _playersLoaded.Clear();
    }

    public void RoundRestart(Action onComplete)
    {
        RoundNumber++;

        // Spawns are computed before the Winner check, so the mode's spawn logic runs even when
        // the restart is then skipped because the match is already won.
        var spawns = GetStartSpawns();

        if (Winner != null)
        {
            return;
        }

        // A 3-second restart runs here and is mirrored on the other clients with the same spawn
        // indices.
        StartCoroutine(EliminationRestart(3, onComplete, spawns));
        if (NetworkManager.InRoom)
        {
            _netView.RPC("ElimRestartRemote", PhotonTargets.Others, 3, spawns);
        }
    }

    [RPC]
    protected void ElimRestartRemote(int delay, int[] spawns)
    {
        StartCoroutine(EliminationRestart(delay, null, spawns));
    }

    IEnumerator EliminationRestart(int delay, Action onComplete, int[] playerSpawns)
    {
        // The game can start or end before this coroutine has finished -> "Restarting" is checked before any player state is changed
        if (Restarting) yield break;
        Restarting = true;
        GameCountDown = delay;
        if (OnPregame != null)
        {
            OnPregame();
        }
        for (int i = 0; i < delay; i++)
        {
            OnStartGameCountdown(delay - i);
            AudioManager.ClickSound();
            yield return new WaitForSeconds(1);
            GameCountDown--;
        }
        AudioManager.StartGameSound();
        OnStartGameCountdown(0);
        // Every player's RespawnTime is reset, but only the authority moves players. Player i gets
        // spawn index playerSpawns[i] for its team, or a default respawn when the array is too
        // short.
        for (int i = 0; i < players.Length; i++)
        {
            Player player = players[i];
            player.RespawnTime = -1;
            if (NetworkManager.IsAuthority)
            {
                if (playerSpawns.Length > i)
                {
                    var nthSpawn = playerSpawns[i];
                    player.Respawn(GetNthSpawnpoint(nthSpawn, player.team));
                }
                else
                {
                    Debug.LogWarningFormat("Player index outside playerSpawns length {0} >= {1}", i, playerSpawns.Length);
                    player.Respawn();
                }
            }
        }
        if (onComplete != null)
        {
            onComplete();
        }
        Restarting = false;
    }

    public GameObject GetSafestSpawnpoint(int team, Player player, bool useGoalPos = false)
    {
        // Spawn safety is decided entirely by the game mode.
        return gameMode.GetSafestSpawnpoint(team, player, useGoalPos);
    }

    public List<GameObject> SpawnPoints(int team)
    {
        // Grab all SpawnPoints
        List<GameObject> spawnPoints = _neutralSpawnPoints;
        // Objective modes use the team's own points, falling back to neutral points when that team
        // has none. team must then be 0 or 1.
        if (gameMode.info.useObjectiveSpawns)
        {
            spawnPoints = _teamSpawnPoints[team];
            if (spawnPoints.Count == 0)
            {
                spawnPoints = _neutralSpawnPoints;
            }
        }

        return spawnPoints;
    }

    public GameObject GetNthSpawnpoint(int n, int team)
    {
        // Grab all SpawnPoints
        List<GameObject> spawnPoints = _neutralSpawnPoints;
        if (gameMode.info.useObjectiveSpawns)
        {
            spawnPoints = _teamSpawnPoints[team];
            if (spawnPoints.Count == 0)
            {
                spawnPoints = _neutralSpawnPoints;
            }
        }

        // n must be a valid index into whichever list was selected.
        return spawnPoints[n];
    }

    void OpenScoreboard()
    {
        // The scoreboard cannot open over the pause menu. Outside MainGame it still activates, but
        // the state does not change.
        if (state == GameState.Paused)
        {
            return;
        }

        ScoreboardScreen.Instance.Activate();
        if (state == GameState.MainGame)
        {
            // Only offline play freezes time; an online match keeps running behind the scoreboard.
            if (!NetworkManager.InRoom)
            {
                Time.timeScale = 0;
            }
            state = GameState.Scoreboard;
            Screen.lockCursor = false;
            if (OnPauseGame != null) OnPauseGame(true);
        }
    }

    public void CloseScoreboard()
    {
        if (state == GameState.Scoreboard)
        {
            if (!NetworkManager.InRoom)
            {
                Time.timeScale = _defaultTimeScale;
            }
            state = GameState.MainGame;
            MouseControl.ShowMouse(false);
            _uiCamera.useMouse = false;
            Screen.lockCursor = true;
            if (OnPauseGame != null) OnPauseGame(false);
        }
    }

    public void TogglePauseGame()
    {
        // Pausing is blocked while controls are being rebound, during the objective countdown and
        // while a confirm prompt is up.
        if (adjustingControls || state == GameState.ShowObjective || ConfirmPrompt.IsActive) // Disallow pausing during these moments
        {
            return;
        } 
        AudioManager.ClickSound();
        if (state == GameState.MainGame)
        {
            if (!NetworkManager.InRoom)
            {
                Time.timeScale = 0;
            }
            AudioManager.Instance.inMenu = true;
            state = GameState.Paused;
            // Only the controller that paused drives the pause menu.
            InputManagerController.IgnoreOtherControllersBesidesLastPressed();
        }
        else if (state == GameState.Paused)
        {
            if (!NetworkManager.InRoom)
            {
                Time.timeScale = _defaultTimeScale;
            }
            AudioManager.Instance.inMenu = false;
            state = GameState.MainGame;
            MouseControl.ShowMouse(false);
            _uiCamera.useMouse = false;
        }
        // Events fire even when the state was neither MainGame nor Paused, reporting false in that
        // case.
        if (OnPauseGame != null)
        {
            OnPauseGame(state == GameState.Paused);
        }
        if (OnPauseGameScreen != null)
        {
            OnPauseGameScreen(state == GameState.Paused);
        }
    }

    void Paused()
    {

	    // No pause input is read during a mid-game join transition, which controls the pause
	    // itself.
	    if (JoinMidgameTransition.Instance.IsTransitioning)
	    {
		    return;
	    }
        // Hack to make the joystick work while rebinding controls.
	    bool allowAny = InputManagerController.allowAny;
	    // The previous allowAny value is restored after the check, so the override lasts only for
	    // this check.
	    InputManagerController.allowAny = true;
	    if (!Instance.adjustingControls)
        {
    	    if (InputManagerController.IsPauseKeyDown() || InputManagerController.IsEscapeKeyDown())
            {
                TogglePauseGame();
            }
        }
	    InputManagerController.allowAny = allowAny;
        CheckForMouseUsage();
    }

    void CheckForMouseUsage()
    {
        // Any mouse movement switches the UI to mouse mode. Unpausing or closing the scoreboard
        // turns it back off.
        if (!_uiCamera.useMouse)
        {
            if (Mathf.Abs(Input.GetAxis("mouse x")) > 0 || Mathf.Abs(Input.GetAxis("mouse y")) > 0)
            {
                _uiCamera.useMouse = true;
                MouseControl.ShowMouse(true);
            }
        }
    }

    public void ResetLevel(bool shuffle = false)
    {
        // The music track is changed before the player check, even if no reset then happens.
        AudioManager.Instance.RandomiseTrack();
        if (!EnoughPlayersForNextRound()) return;
        if (LobbyController.trainingMode && shuffle)
        {
            // Don't shuffle if people only got bronze
            if (TargetMode.GetBestMedalIndex(((TargetMode)gameMode).PersonalBestTime) == 0)
            {
                return;
            }
            // Switch btwn target modes (the lobby's own, so that back in the lobby it finds the one played)
            var lastWasAdvanced = gameMode is TargetModeAdvanced;
            // Alternates between the two training modes: index 0 after the advanced one, index 1
            // otherwise.
            gameMode = LobbyController.TrainingGameModes[lastWasAdvanced ? 0 : 1];
            gameMode.LobbySelected(null, false);
            // if it was advanced, change level too
            if (lastWasAdvanced)
            {
                var currentMapIndex = System.Array.IndexOf(LobbyController.Instance.maps, LobbyController.CurrentlyLoadedMap);
                // After the advanced mode the next map in the list is chosen, wrapping at the end:
                // with 3 maps and current index 2, the next is (2 + 1) % 3 = 0.
                _nextMap = (currentMapIndex + 1) % LobbyController.Instance.maps.Length;
            }
        }
        if (NetworkManager.InRoom)
        {
            if (!shuffle)
            {
                // Without shuffling, every client clears any queued next map or mode, so the same
                // map is replayed.
                _netView.RPC("DontShuffle", PhotonTargets.All);
            }
            if (NetworkManager.IsAuthority)
            {
                RoomSetting.SetProperty(RoomSetting.Setting.Started, 1);
            }
            // Round data is prepared unless a shuffle has already picked a new map.
            if (!shuffle || _nextMap == -1) NetworkStateHandler.Instance.SetNextRoundData();
            if (NetworkManager.IsAuthority) ResetLevelMaster();
        }
        else
        {
            if (!shuffle)
            {
                DontShuffle();
            }
            ResetLevelRemote();
        }
    }

    public static bool EnoughPlayersForNextRound()
    {
        // For solo modes, the larger of roster size and ready characters must reach the mode
        // minimum. Team modes instead need players on at least two teams.
        var minPlayerForMode = Mathf.Max(Instance.players.Length, LobbyController.PlayersReady) >= gameMode.info.minPlayerCount;
        var enoughPlayers = gameMode.info.useTeams
            ? Instance.MoreThanOneTeam()
            : minPlayerForMode;
        if (enoughPlayers) return true;
        if (BotSettings.UseBots)
        {
            var botCount = RoomSetting.GetProperty(RoomSetting.Setting.BotCount, 0);
            // A bot count of -1 is treated as 4. The sum must exceed the minimum: with minimum 2,
            // one human and one bot give 2, which does not pass.
            if (botCount == -1) botCount = 4;
            if (LobbyController.HumanPlayersReady + botCount > gameMode.info.minPlayerCount) 
                return true;
        }
        return false;
    }

    [RPC]
    void DontShuffle()
    {
        _nextMap = -1;
        _nextMode = -1;
    }

    [RPC]
    protected void ResetLevelMaster()
    {
        // Stops the reset broadcast from being sent again while a reset is under way.
        if (!_resetting)
        {
            _netView.RPC("ResetLevelRemote", PhotonTargets.All);
        }
    }

    [RPC]
    public void ResetLevelRemote()
    {
        if (_resetting)
        {
            return;
        }
        StartCoroutine(ResetLevelCoroutine());
    }

    IEnumerator ResetLevelCoroutine()
    {
        // _resetting stays set until StartGame clears it, so repeated reset calls in one round are
        // ignored.
        if (_resetting)
        {
            yield break;
        }

        _resetting = true;

        if (NetworkManager.InRoom)
        {
            // Online, every client announces itself and waits until all room members have done so.
            // PlayerWon/TeamWon cleared the set, so this waits for fresh messages.
            _netView.RPC("Loaded", PhotonTargets.All, NetworkManager.LocalID);
            while (_playersLoaded.Count < NetworkManager.playerList.Count)
            {
                yield return null;
            }
        }

        Time.timeScale = 1;
        MouseControl.ShowMouse(false);
        AudioManager.ClickSound();
        Winner = null;
        RoundNumber = 0;
        // A mode chosen after game over takes effect here, carrying over whether the last mode
        // used teams and applying party-mode setup for the ready count.
        if (_nextMode != -1)
        {
            var lastGameMode = gameMode;
            gameMode = LobbyController.GameModes[_nextMode];
            gameMode.LobbySelected(null, lastGameMode.info.useTeams);
            gameMode.PartyModeSelect(LobbyController.PlayersReady);
        }

        // While this flag is set, PlayerWasDestroyed ignores the destructions below. Own players
        // online are destroyed through the network; all others are destroyed locally.
        _clearingPlayers = true;
        foreach (Player player in players)
        {
            if (player != null)
            {
                if (NetworkManager.InRoom && player.IsLocal)
                {
                    NetworkManager.Destroy(player.gameObject);
                }
                else
                {
                    Destroy(player.gameObject);
                }
            }
        }
        _clearingPlayers = false;

        if (_nextMap == -1) // Reset Current Map
        {
            // Same map: offline starts at once; the online host broadcasts new spawns, and other
            // clients wait for that broadcast.
            if (!NetworkManager.InRoom)
            {
                StartGameRemote(GetStartSpawns());
            }
            else if (NetworkManager.IsAuthorityOnline)
            {
                StartGameHost();
            }
        }
        else // Switch Maps
        {
            // New map: the screen is blacked out at once, the host records the map index in the
            // room, and the scene is loaded.
            if (ScreenFader.Instance != null)
            {
                ScreenFader.Instance.SetInstantBlack();
            }

            if (NetworkManager.InRoom && NetworkManager.IsAuthorityOnline)
            {
                RoomSetting.SetProperty(RoomSetting.Setting.Map, _nextMap);
            }
            LobbyController.LoadLevel(LobbyController.Instance.maps[_nextMap], _nextMap);
        }
    }

    [RPC]
    public void Loaded(int id)
    {
        // Duplicate IDs collapse in the set, so repeat pings do not inflate the count.
        _playersLoaded.Add(id);
        print("Players loaded : " + _playersLoaded.Count + " / " + PlayerCountToWaitFor());
    }

    IEnumerator ActivateGameOver()
    {
        // Enables the black background camera only if no leavers check already did.
        if (!ScreenDividers.Instance.blackBackgroundCamera.enabled)
        {
            ScreenDividers.Instance.blackBackgroundCamera.enabled = true;
        }

        CloseOpenMenus();

        OnPreGameOver();
        // Stops input and movement for every player during the game-over transition.
        foreach (Player player in players)
        {
            if (player != null)
            {
                player.PlayerInput.enabled = false;
                player.Moveable.EndMovement = true;
            }
        }

        float t = 0;
        // Waits 4.5 seconds of scaled time using deltaTime.
        while (t < 4.5f) // GameOverScreenTransition time
        {
            yield return null;
            t += Time.deltaTime;
        }

        // A client stops if its state left PreGameOver during the wait, for example because a
        // reset began; the authority carries on.
        if (!NetworkManager.IsAuthority && state != GameState.PreGameOver) yield break;

        MouseControl.ShowMouse(true);

        LevelSlot.ClearExpTracking();

        OnEndGame();
        state = GameState.GameOver;
        Time.timeScale = 1;
        // Started 3 tells clients reading the room that the match is at game over.
        if (NetworkManager.IsAuthority)
            RoomSetting.SetProperty(RoomSetting.Setting.Started, 3);

        if (LobbyController.partyMode != 0 && NetworkManager.IsAuthority)
        {
            var modes = new List<int>();
            int backupMode = 0;
            for (int i = 0; i < LobbyController.GameModes.Length; i++)
            {
                var modeInfo = LobbyController.GameModes[i].info;
                if (gameMode.info.useTeams) modeInfo = modeInfo.teamInfo;
                if (modeInfo == null) continue;

                // Bit i of partyMode enables mode i, for example 0b101 enables modes 0 and 2. A
                // mode qualifies if the roster size fits its player range, using team info in team
                // matches. The current mode is kept only as backupMode, used when no other
                // qualifies.
                if ((1 << i & LobbyController.partyMode) != 0
                    && players.Length >= modeInfo.minPlayerCount && players.Length <= modeInfo.maxPlayerCount)
                {
                    if (gameMode != LobbyController.GameModes[i])
                        modes.Add(i);
                    else backupMode = i;
                }
            }
            var nextMode = modes.Count == 0 ? backupMode : modes[UnityEngine.Random.Range(0, modes.Count)];
            RoomSetting.SetProperty(RoomSetting.Setting.Gamemode, nextMode);
            if (NetworkManager.InRoom)
                _netView.RPC("SetNextMode", PhotonTargets.All, nextMode);
            else SetNextMode(nextMode);
        }

        if(LobbyController.shuffleMaps != 0 && NetworkManager.IsAuthority)
        {
            List<int> maps = new List<int>();
            for (int i = 0; i < LobbyController.Instance.maps.Length; i++)
            {
                // Bit i of shuffleMaps enables map i. The current scene is excluded, so a shuffle
                // picks a different map, or none if that was the only one.
                if((1 << i & LobbyController.shuffleMaps) != 0 && LobbyController.Instance.maps[i].sceneName != Application.loadedLevelName)
                {
                    maps.Add(i);
                }
            }
            if(maps.Count != 0)
            {
                var nextMap = maps[UnityEngine.Random.Range(0, maps.Count)];
                if (NetworkManager.InRoom)
                    _netView.RPC("SetNextMap", PhotonTargets.All, nextMap);
                else SetNextMap(nextMap);
            }
        }
    }

    private void CloseOpenMenus()
    {
        // Closes every menu that might be open over gameplay, without saving key or preset
        // changes, and unpauses last.
        if (ScoreboardScreen.Instance.Active) ScoreboardScreen.Instance.CloseMenu();
        if (KeyBindingMenu.Instance.gameObject.activeSelf) KeyBindingMenu.Instance.CloseWithoutSaving();
        if (ControlPresetMenu.Instance.gameObject.activeSelf) ControlPresetMenu.Instance.CloseWithoutSaving();
        if (ControlCustomisation.Instance.Active) ControlCustomisation.Instance.CloseMenu();
        if (GraphicsOptions.Instance.Active) GraphicsOptions.Instance.ForceClose();
        if (state == GameState.Paused) TogglePauseGame();
    }

    [RPC]
    void SetNextMap(int nextMap)
    {
        _nextMap = nextMap;
        // Clears the join-running flag, so EnsureCorrectMap does not pull this client back to the
        // old map.
        LobbyController.JoinedRunningEnsureCorrectMap = false;
    }

    [RPC]
    protected void SetNextMode(int nextMode)
    {
        _nextMode = nextMode;
    }

    [RPC]
    protected void StartGameHost()
	{
		// Spawn indices are computed once on the host and broadcast, so every client places
		// players the same way.
		_netView.RPC("StartGameRemote", PhotonTargets.All, GetStartSpawns());
	}

    int[] GetStartSpawns()
    {
        return gameMode.GetStartSpawns();
    }

    [RPC]
    protected void StartGameRemote(int[] playerSpawns)
    {
        StartCoroutine(ShowObjectiveThenStartGame(playerSpawns));
    }
    
    IEnumerator ShowObjectiveThenStartGame(int[] playerSpawns = null)
    {
        if (ConfirmPrompt.IsActive)
        {
            ConfirmPrompt.HidePrompt();
        }
        // A fresh start clears the join-running flag; from here the map is in sync.
        LobbyController.JoinedRunningEnsureCorrectMap = false;
        MainCamera.enabled = true;

        // Old players are destroyed while _clearingPlayers is set, so PlayerWasDestroyed does not
        // rewrite the roster mid-loop. Own objects online go through the network.
        _clearingPlayers = true;
        if (players != null)
        {
            print("Resetting old players");
            foreach (Player player in players)
            {
                if (player != null)
                {
                    if (NetworkManager.InRoom && player.NetworkOwner == NetworkManager.LocalID)
                    {
                        NetworkManager.Destroy(player.gameObject);
                    }
                    else
                    {
                        Destroy(player.gameObject);
                    }
                }
            }
        }
        _clearingPlayers = false;
        _playersNeedingSpawn.Clear();
        Weapon.AdditionalWeapons.Clear();
        Ragdoll.StartOfRound();

        print("Starting game " + gameMode.info.LoggingName + " on " + Application.loadedLevelName + " for " +
              LobbyCharacter.CharactersReady + " characters");

        state = GameState.ShowObjective;
        var playersReady = LobbyCharacter.CharactersReady;
        
        state = GameState.ShowObjective;
        
        // Countdown length is 6 seconds in party mode and 3 otherwise. At a convention kiosk it is
        // 0 in attract mode and 12 otherwise, to leave room for the tutorial voice.
        GameCountDown = LobbyController.partyMode != 0 ? 6 : 3;
        
        if (PlatformUtils.ConventionSettings)
            GameCountDown = PlatformUtils.ConventionAttractMode ? 0 : 12; // Forced tutorial voice
        // The roster starts with one empty slot per ready character; InitialisePlayers and remote
        // instantiation fill it.
        players = new Player[playersReady];
        AudioManager.ClickSound();
        if (OnStartGameCountdown != null)
        {
            OnStartGameCountdown(GameCountDown);
        }
        if (OnPregame != null)
        {
            OnPregame();
        }
        // With a countdown of 3: event 3, one second, down to 2, players spawned; event 2, one
        // second, down to 1; event 1, one second, down to 0; then the null check.
        yield return new WaitForSeconds(1);

        GameCountDown--;

        InitialisePlayers(playerSpawns);

        while (GameCountDown > 1)
        {
            AudioManager.ClickSound();
            OnStartGameCountdown(GameCountDown);
            yield return new WaitForSeconds(1);
            GameCountDown--;
        }

        AudioManager.ClickSound();
        OnStartGameCountdown(GameCountDown);
        yield return new WaitForSeconds(0.5f);
        yield return new WaitForSeconds(0.5f);
        GameCountDown--;
        int notReadyCount = 1;
        print("Check for null players: ");
        var nullPlayerCheckTime = Time.time;
        // For up to 2 seconds, the roster is resized whenever the ready count changes, and present
        // players are routed through overflow so they are repacked into the new array.
        while (notReadyCount > 0)
        {
            var playerCount = LobbyController.PlayersReady;
            if (players.Length != playerCount)
            {
                foreach (var p in players)
                {
                    if (p != null)
                    {
                        overflowPlayers.Add(p);
                    }
                }
                players = new Player[playerCount];
                FixOverflow();
            }
            notReadyCount = 0;
            foreach (Player player in players)
            {
                if (player == null)
                    notReadyCount++;
            }
            yield return null;
            if (OnWaitingForPlayers != null)
            {
                OnWaitingForPlayers(players.Length - notReadyCount, players.Length);
            }
            if (Time.time - nullPlayerCheckTime > 2.0f)
                break;
        }
        // Slots still empty after the timeout are dropped, so the game starts with only the
        // players that arrived.
        if (notReadyCount > 0)
        {
            var newPlayers = new List<Player>();
            foreach (var p in players)
            {
                if (p != null)
                    newPlayers.Add(p);
            }
            players = newPlayers.ToArray();
        }
        LobbyController.UpdatePlayerCounts();
        print("Countdown finished, nullcheck time " + (Time.time - nullPlayerCheckTime));
        StartGame();

        AudioManager.StartGameSound();
        print("Game Started");
        if (NetworkManager.InRoom)
        {
            PlatformManager.UpdatePresence(PlatformManager.PresenceState.StandardMatch);
        }
    }

    void AdjustGraphicsSettingsForPlayerCount(int numPlayers=-1)
    {
    }
    
    void ResetGraphicsSettingsToDefault()
    {
    }

    void StartGame()
    {
        Time.timeScale = _defaultTimeScale;
        if (NetworkManager.InRoom && NetworkManager.IsAuthority)
        {
            // Started 2 is what late joiners check in Update to tell a match in progress.
            RoomSetting.SetProperty(RoomSetting.Setting.Started, 2);
        }
        OnStartGameCountdown(0);
        OnStartGame();
        _roundStartTime = 0;
        GameStartTime = Time.time;
        foreach (Player player in players)
        {
            if (player != null && OnStartGamePlayer != null)
            {
                OnStartGamePlayer(player);
            }
        }
        // Each client tells the others about its ready local humans, so the host has their slot
        // data even if earlier messages were missed.
        if (!NetworkManager.IsAuthority)
        {
            // Inform the host we are a non rejoining spectator
            for (int indx = 0; indx < LobbyCharacter.characters.Length; indx++)
            {
                var character = LobbyCharacter.characters[indx];
                if (character.Ready && character.LocalHuman)
                    _netView.RPC("SpectatorJoiningSlot", PhotonTargets.Others, indx, character.profile.OnlineSyncName,
                        NetworkManager.LocalID, character.Ragdoll, character.profile.level, (int)character.profile.levelProgress, 
                        character.team, character.wins, character.isBot);
            }
            
        }
        state = GameState.MainGame;
        AudioManager.Instance.inMenu = false;
        // Clearing _resetting re-enables ResetLevel for the next game over.
        _resetting = false;

        gameMode.Initialise(players, this);
        ActivatePlayers();
        // Gravity is captured once, the first time the static is near zero, so halving it for
        // LowGravity each round does not compound: −9.81 becomes −4.905 every time, not −2.45 on
        // the second round.
        if (_defaultGravity.sqrMagnitude < 0.01f)
        {
            _defaultGravity = Physics.gravity;
        }
        Physics.gravity = MutatorManager.Active(Mutator.LowGravity) ? _defaultGravity / 2.0f : _defaultGravity;
        if (NetworkManager.InRoom && LobbyController.SpectatorCharacters.Count > 0)
        {
            JoinMidgameBanner.Update();
        }
    }

    void ActivatePlayers()
    {
        print("Switching cameras");
        // Switches from the shared main camera to each player's own camera, and attaches the
        // respawn hook to each player.
        MainCamera.enabled = false;
        foreach (Player player in players)
        {
            if (player == null) continue;
            var cam = player.Camera;
            if (cam != null)
            {
                cam.enabled = true;
            }
            else
            {
                Debug.LogError("Camera was null!");
            }
            player.OnDeath += p =>
            {
                _playersNeedingSpawn.Add(p);
            };
        }
    }

    void InitialisePlayers(int[] playerSpawns)
    {
        EnsureSpawnpoints();
        // Initialise play vars
        LobbyCharacter[] characters = LobbyCharacter.characters;
        int numNull = 0;
        int spawns = 0;
        for (int i = 0; i < characters.Length; i++)
        {
            characters[i].joinedAtEndGame = false;
            if (!characters[i].Ready) // Check if this slot is taken 
            {
                numNull++;
                continue;
            }
            if (!characters[i].Local) // Check the player is in this game
            {
                spawns++;
                continue;
            }
            GameObject spawn;
            if(playerSpawns != null && spawns < playerSpawns.Length)
            {
                spawn = GetNthSpawnpoint(playerSpawns[spawns], characters[i].team);
            }
            else
            {
                // With no usable spawn index, a random neutral point is used.
                spawn = _neutralSpawnPoints[Random.Range(0, _neutralSpawnPoints.Count)];
            }
            if (spawn == null || spawn.transform == null)
            {
                Debug.LogError(spawn == null ? "SP is null!" : "SP.transform == null !?");
                Debug.LogFormat("{0} > {1}", playerSpawns == null ? "NULL" : playerSpawns.Length.ToString(), spawns);
                spawns++;
                continue;
            }
            // Instantiate the player
            GameObject playerObject;
            if (NetworkManager.InRoom)
            {
                playerObject = NetworkManager.Instantiate(playerPrefab, spawn.transform.position, spawn.transform.rotation);
            }
            else
            {
                playerObject = (GameObject) Instantiate(playerPrefab, spawn.transform.position,
                    spawn.transform.rotation);
                // Offline, the player number skips unready slots: with slots ready, unready,
                // ready, the second player is at i = 2 with numNull 1 and gets 2 + 1 − 1 = 2.
                playerObject.GetComponent<Player>().playerNumber = i + 1 - numNull;
            }
            Player player = playerObject.GetComponent<Player>();
            player.SetLobbyCharacter(i);
            player.SetPlayerNameAndColor(characters[i]);
            // Grows the roster when more ready characters appear than the slots allocated at
            // countdown start.
            if (spawns >= players.Length)
            {
                Array.Resize(ref players, spawns + 1);
            }

            // A slot already holding a different player sends this one to overflow, and
            // FixOverflow finds it a place.
            if (players[spawns] == null || players[spawns] == player)
            {
                players[spawns] = player;
                PlayerAdded(player);
            }
            else
            {
                Debug.LogFormat("Encountered a non-null player at index{0}! Adding lc{1} to overflow...", spawns, i);
                overflowPlayers.Add(player);
                FixOverflow();
            }
            spawns++;
        }
    }

    public void PlayerAdded(Player player)
    {
        // Returns at once while the main camera is on, as during the countdown; ActivatePlayers
        // sets up those players later. Players added mid-game get their camera and death hook
        // here.
        if (MainCamera.enabled)
            return;
        (player.Camera ?? player.GetComponentInChildren<Camera>()).enabled = true;
        player.OnDeath += p =>
        {
            _playersNeedingSpawn.Add(p);
        };
    }

    protected void OnGenericPlayerDisconnected(GenericNetworkPlayer otherPlayer)
    {
        int playerID = otherPlayer.ID;
        // Closes the player options panel if it was showing the player who left.
        if (PlayerOptions.Instance.gameObject.activeSelf && PlayerOptions.Instance.playerID == playerID)
        {
            PlayerOptions.Instance.Close();
        }
        if (EndGameScreen.Instance != null && state == GameState.GameOver)
        {
            EndGameScreen.Instance.RemoveDisconnected(playerID);
        } 
        else if (state == GameState.Scoreboard)
        {
            ScoreboardScreen.Instance.ShowScores();
        }
        
        // Clients only refresh their UI; the authority removes the player and then broadcasts the
        // removal.
        if (!NetworkManager.IsAuthority)
        {
            return;
        }
        
        if (LobbyController.SyncedPlayers.Contains(playerID))
            LobbyController.SyncedPlayers.Remove(playerID);

        print("Player disconnected " + playerID);
        PlayerDisconnected(playerID);
        _netView.RPC("PlayerDisconnected", PhotonTargets.Others, playerID);

        // Bot slots are reconsidered now that a human slot has opened.
        LobbyController.UpdateBotSlotting(true);
    }

    [RPC]
    protected void PlayerDisconnected(int playerID)
    {
        PlayerDisconnected(playerID, null);
    }

    protected void PlayerDisconnected(int playerID, Player specificPlayer, bool canQuit=true)
    {
        // A departing winner is cleared so the end screen does not point its camera at a missing
        // player.
        if (Winner != null && Winner.LobbyCharacter.PlayerID == playerID)
        {
            Winner = null;
        }

        // Destroy that player & replace its LobbyCharacter
        bool juggernautDisconnected = false;
        List<Player> newPlayers = new List<Player>();
        foreach (Player p in players)
        {
            if (p != null)
            {
                // Two modes: with specificPlayer null, every player owned by that network ID is
                // dropped; otherwise only that exact player. Dropped players lose their respawn
                // camera, but their GameObject is not destroyed here.
                if ((p.NetworkOwner != playerID && specificPlayer == null) 
                    || (specificPlayer != p && specificPlayer != null))
                {
                    newPlayers.Add(p);
                }
                else
                {
                    if (p.RespawnCamera != null)
                    {
                        Destroy(p.RespawnCamera.gameObject);
                    }

                    // A leaving player on the authority in Juggernaut mode leads to juggernauts
                    // being re-initialised for the remaining players.
                    if (gameMode is Juggernaut && NetworkManager.IsAuthority)
                    {
                        juggernautDisconnected = true;
                    }
                }
            }
        }

        for (int i = 0; i < LobbyCharacter.characters.Length; i++)
        {
            LobbyCharacter character = LobbyCharacter.characters[i];
            // The same two modes select which lobby characters to reset. Votes cast by the leaver
            // are retracted only in ID mode.
            if (character.PlayerID == playerID && specificPlayer == null
                || specificPlayer != null && specificPlayer.LobbyCharacter == character)
            {
                print ("LobbyCharacter " + i + " disconnect");
                character.Reset();

                if (specificPlayer == null)
                {
                    PlayerOptions.RetractVotesByPlayer(playerID);
                }

                character.hasVotedAgainst = false;
                character.kickVotes.Clear();
            }
        }
        // newPlayers holds no nulls, so renumbering below can use every entry directly.
        players = newPlayers.ToArray();
        if (juggernautDisconnected)
        {
            gameMode.InitJuggernauts(players);
        }
        for (int i = 0; i < players.Length; i++)
        {
            Player player = players[i];
            player.SetPlayerNumber(i + 1);
            player.SetUpViewport();
        }
        if (OnPlayerDisconnected != null)
        {
            OnPlayerDisconnected();
        }
        if (specificPlayer == null)
        {
            foreach (Player player in players)
            {
                if (player == null) continue;
                // The leave message names the player only if LobbyChat recorded a name for that
                // ID.
                if (LobbyChat.PlayerNames.ContainsKey(playerID))
                    player.ShowMessage(string.Format(ScriptLocalization.Futureproof_LeftServer, LobbyChat.PlayerNames[playerID]), true);
            }
        }
        LobbyController.UpdatePlayerCounts();
        print("Players left: " + players.Length);

        // The authority returns everyone to the lobby when too few players remain, unless canQuit
        // is false or a lobby load is already under way.
        if (canQuit && !EnoughPlayersForNextRound() && NetworkManager.IsAuthority && !_manuallyLoadingLobby)
        {
            Instance.StartCoroutine(Instance.FadeAndLoadLobby());
        }

        ScoreboardScreen.Instance.ShowScores();

        // If the match is over, the camera is fixed: the winner's win camera if one remains,
        // otherwise the main camera with every player camera off.
        if (state == GameState.GameOver || state == GameState.GameOverPlayerOptions || state == GameState.PreGameOver)
        {
            if (Winner != null)
            {
                Winner.WinCameraInstant();
            }
            else
            {
                MainCamera.enabled = true;
                foreach (Player p in players)
                {
                    if (p != null && p.Camera != null)
                    {
                        p.Camera.enabled = false;
                    }
                }
            }
        }

        AdjustGraphicsSettingsForPlayerCount();
    }

    public void RemovePlayer(LobbyCharacter character)
    {
        for (int i = 0; i < LobbyCharacter.characters.Length; i++)
        {
            // Each matching slot is removed on other clients by RPC and locally.
            if (character == LobbyCharacter.characters[i])
            {
                if (NetworkManager.InRoom)
                {
                    _netView.RPC("RemovePlayerInternal", PhotonTargets.Others, i, character.PlayerID);
                }
                RemovePlayerInternal(i, character.PlayerID);
            }
        }
    }

    [RPC]
    public void RemovePlayerInternal(int indx, int id)
    {
        // In training, slot 0 signing out ends the session: the main menu loads and, 0.1 seconds
        // later, a sign-out notice appears.
        if (LobbyController.trainingMode && indx == 0)
        {
            PlatformUtils.LoadLevel("MainMenu");
            NetworkHandler.Instance.RunDelayed(() => ConfirmPrompt.ShowInfo(ScriptLocalization.Menu_Error_UserSignedOut), 0.1f);
        }
        LobbyCharacter character = LobbyCharacter.characters[indx];
        // Slot index and owner ID must both match, so a stale RPC for a slot that has since
        // changed hands is ignored.
        if (character.PlayerID != id)
        {
            Debug.LogWarning("Attempted to remove character but the ID mismatched! " + character.PlayerID + " != " + id);
            return;
        }
        print("Removing player from sign out" + character);

        // Destroy that player & replace its LobbyCharacter
        bool juggernautDisconnected = false;
        List<Player> newPlayers = new List<Player>();
        foreach (Player p in players)
        {
            if (p != null)
            {
                if (p.LobbyCharacter != character)
                {
                    newPlayers.Add(p);
                }
                else
                {
                    if (p.RespawnCamera != null)
                    {
                        Destroy(p.RespawnCamera.gameObject);
                    }

                    // Only the client that owns the player destroys its object; online this goes
                    // through the network so the others drop it too.
                    if (p.IsLocal)
                    {
                        if (NetworkManager.InRoom)
                        {
                            NetworkManager.Destroy(p.gameObject);
                        }
                        else
                        {
                            Destroy(p.gameObject);
                        }
                    }

                    // Juggernauts are re-initialised only if the removed player was a juggernaut,
                    // on the authority.
                    if (gameMode is Juggernaut && p.IsJuggernaut && NetworkManager.IsAuthority)
                    {
                        juggernautDisconnected = true;
                    }
                }
            }
        }

        character.Reset();

        character.hasVotedAgainst = false;
        character.kickVotes.Clear();

        players = newPlayers.ToArray();
        if (juggernautDisconnected)
        {
            gameMode.InitJuggernauts(players);
        }
        for (int i = 0; i < players.Length; i++)
        {
            Player player = players[i];
            player.SetPlayerNumber(i + 1);
            player.SetUpViewport();
        }
        if (OnPlayerDisconnected != null)
        {
            OnPlayerDisconnected();
        }
        LobbyController.UpdatePlayerCounts();
        print("Players left: " + players.Length);

        // With nobody left, the match returns to the lobby unless that is already happening.
        if (players.Length == 0 && !_manuallyLoadingLobby)
        {
            Instance.StartCoroutine(Instance.FadeAndLoadLobby());
        }

        ScoreboardScreen.Instance.ShowScores();


        AdjustGraphicsSettingsForPlayerCount();
    }

    protected void OnGenericLeftRoom()
    {
        print("LEFT ROOM!");
        // Leaving the room drops remote characters and all kick votes. _exiting is cleared so the
        // lobby fade is not skipped by a fade that was already in progress.
        LobbyCharacter.ResetKickVotesForAll();
        LobbyCharacter.RemoveRemotePlayers();
        _exiting = false;
        EmergencyQuitToLobby();
    }

    public void EnsureSetup()
    {
        // A spectator gets an empty roster sized to the room's lobby count, which Update's
        // join-running branch then fills.
        if (players == null || players.Length == 0)
        {
            var playerCount = RoomSetting.GetProperty(RoomSetting.Setting.PlayersInLobby, 0);
            print("Spectating; Initialising players to size " + playerCount);
            print("Watching " + gameMode.info.Name + ", teams = " + gameMode.info.useTeams);
            players = new Player[playerCount];
        }
    }

    public static void InstantiateNextFrame(GameObject obj, Vector3 position, Quaternion rotation, Transform parent=null)
    {
        // Requests made with no GameSystem in the scene are dropped.
        if (Instance == null)
        {
            return;
        }
        Instance._instantiateNextFrame.Enqueue(new PendingInstantiate(obj, position, rotation, parent));
    }

    void ValidateState(float time)
    {
        // If a remote sender's round time is ahead of the local one, the local round start moves
        // earlier to match. With Time.time 50 and round start 10 (40 elapsed), a remote 45 sets
        // round start to 5. The local clock is moved only forward, never back.
        if (time > Time.time - _roundStartTime)
        {
            print("revalidating time by " + (Time.time - time - _roundStartTime));
            _roundStartTime = Time.time - time;
        }
    }

    public void SetJuggernaut(Player player, bool clearLastJuggernaut)
    {
        var lastJuggernaut = -1;
        // The last player in the array marked juggernaut is sent as the previous one; -1 if none.
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].IsJuggernaut)
            {
                lastJuggernaut = i;
            }
        }
        if (!NetworkManager.InRoom)
        {
            // Offline the remote handler is called directly, with the same arguments the RPC would
            // carry.
            SetJuggernautRemote(System.Array.IndexOf(players, player), lastJuggernaut, clearLastJuggernaut, Time.time - _roundStartTime);
        }
        else
        {
            _netView.RPC("SetJuggernautRemote", PhotonTargets.All, System.Array.IndexOf(players, player), lastJuggernaut, clearLastJuggernaut, Time.time - _roundStartTime);
        }
    }

    [RPC]
    protected void SetJuggernautRemote(int newJuggernaut, int lastJuggernaut, bool clearLast, float time)
    {
        print("Recieved set juggernaut " + newJuggernaut + " , last = " + lastJuggernaut + ", time " + time + " vs " + _lastJuggernautSwitch);
        ValidateState(time);
        // With clearLast set, every player loses the flag before the new one gets it. Without it
        // the new juggernaut is added alongside any others.
        if (clearLast)
        {
            if (lastJuggernaut >= 0 && !players[lastJuggernaut].IsJuggernaut && time > _lastJuggernautSwitch)
            {
                // Another player has already become juggernaut there is nothing to do.
                return;
            }
            // we might have received updates in the wrong order (this update earlier than last update)
            _lastJuggernautSwitch = Time.time - _roundStartTime;
            foreach (Player player in players)
            {
                if (player != null)
                {
                    player.IsJuggernaut = false;
                }
            }
        }
        players[newJuggernaut].IsJuggernaut = true;
    }

    public Transform GetRandomSpawnpoint()
    {
        // Picks uniformly among neutral points; the list must not be empty.
        return _neutralSpawnPoints[UnityEngine.Random.Range(0, _neutralSpawnPoints.Count)].transform;
    }


    public void VoteToKickPlayer(int targetPlayerID)
    {
        // Only called by local clients
        _netView.RPC("VoteToKickPlayerInternal", PhotonTargets.All, NetworkManager.LocalID, targetPlayerID);
    }

    public void KickVoteExpiry(LobbyCharacter lobbyChar, int voterPlayerID)
    {
        // Each vote expires after 90 real seconds, so pausing or slow motion does not lengthen it.
        StartCoroutine(KickVoteExpiryCoroutine(lobbyChar, voterPlayerID));
    }

    IEnumerator KickVoteExpiryCoroutine(LobbyCharacter lobbyChar, int voterPlayerID)
    {
        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(90.0f));
        lobbyChar.kickVotes.Remove(voterPlayerID);
    }
    
    [RPC]
    void VoteToKickPlayerInternal(int voterPlayerID, int targetPlayerID)
    {
        // Runs on every client, sender included, so vote counts and the kick-vote UI update
        // together.
        PlayerOptions.Instance.VoteToKickPlayerInternal(voterPlayerID, targetPlayerID);
        if (OnUpdateKickVotes != null)
        {
            OnUpdateKickVotes();
        }
    }

    [RPC]
    public void SetKickVote(int lobbyCharIndex, int kickerID)
    {
        // Used by SendInfoDelayed to replay existing votes to a newcomer; each call adds one vote.
        LobbyCharacter targetChar = LobbyCharacter.characters[lobbyCharIndex];
        if (targetChar != null)
        {
            targetChar.kickVotes.Add(kickerID);
        }
        if (OnUpdateKickVotes != null)
        {
            OnUpdateKickVotes();
        }
    }
    
    public void CallRoomPropertiesChanged()
    {
        _netView.RPC("CallRoomPropertiesChangedInternal", PhotonTargets.All);
    }

    [RPC]
    protected void CallRoomPropertiesChangedInternal()
    {
        NetworkManager.RoomPropertiesChanged();
    }

    public void SendPropertiesUpdate(byte[] data, GenericNetworkPlayer player)
    {
        // A null player means the update is sent to every client, this one included.
        if (player == null)
            _netView.RPC("SendPropertiesUpdateInternal", PhotonTargets.All, data);
        else
            _netView.RPC("SendPropertiesUpdateInternal", player, data);
    }

    [RPC]
    protected void SendPropertiesUpdateInternal(byte[] data)
    {
        NetworkManager.RecievePropertiesUpdate(data);
    }

    public bool MoreThanOneTeam()
    {
        // Always false outside team modes. The roster must be non-empty with no null entries,
        // since players[0] and each team are read directly.
        if (!gameMode.info.useTeams)
            return false;
        var firstTeam = players[0].team;
        for (int i = 1; i < players.Length; i++)
        {
            if (players[i].team != firstTeam)
            {
                return true;
            }
        }
        return false;
    }

    public void PlayerWasDestroyed(Player player)
    {
        // Ignored offline, while network messages are paused, and while this class is clearing
        // players itself.
        if (!NetworkManager.InRoom || !NetworkManager.isMessageQueueRunning || _clearingPlayers)
            return;
        Debug.Log("Removing Player: Player == null");

        List<Player> newPlayers = new List<Player>();
        foreach (Player p in players)
        {
            if (p != null && p != player)
            {
                newPlayers.Add(p);
            }
        }
        // If nothing was removed (neither the player nor any null entry), the roster is left
        // unchanged.
        if (players.Length == newPlayers.Count)
            return;
        players = newPlayers.ToArray();
        // Any removal in Juggernaut mode re-initialises juggernauts, then numbers and viewports
        // are rebuilt.
        if (gameMode is Juggernaut)
        {
            gameMode.InitJuggernauts(players);
        }
        for (int i = 0; i < players.Length; i++)
        {
            Player p = players[i];
            p.SetPlayerNumber(i + 1);
            p.SetUpViewport();
        }
        if (OnPlayerDisconnected != null)
        {
            OnPlayerDisconnected();
        }
    }

    public void UpdatePing(GenericNetworkPlayer player, int id, int lastPing)
    {
        if (player != null)
        {
            _netView.RPC("UpdatePingInternal", player, id, lastPing);
        }
        else
        {
            _netView.RPC("UpdatePingInternal", PhotonTargets.Others, id, lastPing);
        }
    }

    [RPC]
    protected void UpdatePingInternal(int id, int lastPing)
    {
        NetworkStateHandler.RecievedUpdatePing(id, lastPing);
    }

    public void EnsureEverythingStillValid()
    {
        StartCoroutine(EnsureEverythingStillValidCo());
    }

    private IEnumerator EnsureEverythingStillValidCo()
    {
        // Waits one frame so pending destroys and roster changes finish before checking.
        yield return null;
        ValidatePlayers();
    }

    private void ValidatePlayers()
    {   
        // The first bad index triggers a full rebuild. An entry is bad if it is null, or if any
        // later entry is null, the same object, or shares its LobbyCharacter.
        for(int i = 0; i < players.Length; i++)
        {
            Player p = players[i];
            bool isDuplicate = false;
            if(p == null)
            {
                isDuplicate = true;
            }
            else
            {
                for(int j = i+1; j < players.Length; j++)
                {
                    if(p == players[j] || players[j] == null || p.LobbyCharacter == players[j].LobbyCharacter)
                    {
                        isDuplicate = true;
                    }
                }
            }
            if(isDuplicate)
            {
                // The rebuilt roster is sized to the ready count. Every surviving entry goes to
                // overflow, and FixOverflow refills the new array.
                var playerCount = LobbyController.PlayersReady;
                for(int k = 0; k < players.Length; k++)
                {
                    Player d = players[k];
                    if(d == null)
                    {
                        continue;
                    }
                    var duplicateFound = false;
                    for(int l = 0; l < players.Length; l++)
                    {
                        if(k == l)
                        {
                            continue;
                        }
                        Player d2 = players[l];
                        if(d2 == null)
                        {
                            continue;
                        }
                        // An object listed twice keeps only its last occurrence; earlier copies
                        // are skipped.
                        if(d2 == d && k < l)
                        {
                            print("Ignoring this player; it's a duplicate?");
                            duplicateFound = true;
                        }
                        if(d2.LobbyCharacter == d.LobbyCharacter)
                        {
	                        // When two players share a character, one whose ownership disagrees
	                        // with the character's Local flag is destroyed, provided the other one
	                        // agrees with it.
	                        if (d2.IsLocal == d.LobbyCharacter.Local && d.IsLocal != d.LobbyCharacter.Local)
	                        {
                                print("Ignoring this player; they're broken?");
                                duplicateFound = true;
                                Destroy(d.gameObject);
	                        }    
	                        else if (d2.IsLocal != d.LobbyCharacter.Local && d.IsLocal == d.LobbyCharacter.Local)
	                        {
	                            print("Not ignoring this player; we are ignoring the other one");
	                        }
                            else if (!d.IAmARealPlayer && d2.IAmARealPlayer)
                            {
                                duplicateFound = true;
                                print("Ignoring this player; they're broken?");
                                Destroy(d.gameObject);
                            }
                            else if (d.Alive && d.Moveable.LastInputTime + 0.5f < d2.Moveable.LastInputTime)
                            {
                                duplicateFound = true;
                                print("Ignoring this player; older input?");
                                Destroy(d.gameObject);
                            }
                            else if (d2.Alive && d2.Moveable.LastInputTime + 0.5f < d.Moveable.LastInputTime)
                            {
                                print("Not ignoring this player; we are ignoring the other one (onInputTime)");
                            }
                            else if (d.IAmARealPlayer && d2.IAmARealPlayer)
                            {
                                Debug.LogWarning("Found matched players, but both are Real!");
                            }
                        }
                    }
                    if(duplicateFound)
                    {
                        continue;
                    }
                    // Entries that were not flagged are kept and moved through overflow into the
                    // rebuilt array.
                    overflowPlayers.Add(d);
                }
	            if(overflowPlayers.Count > 0)
	            {
	                players = new Player[playerCount];
	                FixOverflow();
                }
                // This may help someone who no longer has a player set up to properly disconnect.
                GameUIManager.Instance.PlayerDisconnected();
                // Only one rebuild happens per call, since the break ends the scan.
                break;
            }
        }
    }

    private void RefreshNumHumanPlayers()
    {
        NumHumanPlayers = LobbyController.HumanPlayersReady;
    }

    public void SyncBotNames()
    {
        // Offline there is no one to sync with. Online, the authority sends the name of each ready
        // bot.
        if (!NetworkManager.InRoom) return;
        for (int i = 0; i < LobbyCharacter.characters.Length; i++)
        {
            var character = LobbyCharacter.characters[i];
            if (character.Ready && character.isBot && NetworkManager.IsAuthority)
            {
                _netView.RPC("SyncBotName", PhotonTargets.Others, i, character.profile.OnlineSyncName);
            }
        }
    }

    [RPC]
    public void SyncBotName(int player, string playerName)
    {
        // Names are stored upper-case, both on the lobby character and on the player at the same
        // index. Every PlayerGameScreen is then refreshed.
        if (LobbyCharacter.characters != null && LobbyCharacter.characters[player] != null)
            LobbyCharacter.characters[player].profile.name = playerName.ToUpper();
        if (players != null && player < players.Length && players[player] != null)
            players[player].playerName = playerName.ToUpper();
        foreach (var gameScreen in FindObjectsOfType<PlayerGameScreen>())
        {
            gameScreen.RefreshTextForTranslation();
        }
    }

    /// <summary>
    /// The order here is not the order of play: a match goes from PreGameOver to GameOver, and code
    /// compares against named values only.
    /// </summary>
    public enum GameState
    {
        PlayersConnecting,
        ShowObjective,
        MainGame,
        Paused,
        GameOver,
        PreGameOver,
        Scoreboard,
        GameOverPlayerOptions
    }

    /// <summary>
    /// Height drawn by the editor gizmo in OnDrawGizmosSelected.
    /// </summary>
    public float minCameraHeight = -9;
    /// <summary>
    /// Characters waiting for a granted slot, consumed in order by SpectatorSlotGranted. Also
    /// checked by FillSlotAI and AllowSpectatorJoin.
    /// </summary>
    private readonly Queue<LobbyCharacter> _pendingJoin = new Queue<LobbyCharacter>();
    /// <summary>
    /// Static so queued joiners survive the scene reload triggered by EnsureCorrectMap.
    /// </summary>
    private static readonly Queue<LobbyCharacter> _pendingJoinBackup = new Queue<LobbyCharacter>();
    /// <summary>
    /// Set while this class destroys players itself, so PlayerWasDestroyed leaves the roster alone.
    /// </summary>
    private bool _clearingPlayers;

    /// <summary>
    /// Returns the live queue; changes made by the caller affect the joins this class processes.
    /// </summary>
    public Queue<LobbyCharacter> GetPendingJoin()
    {
        return _pendingJoin;
    }

    /// <summary>
    /// Set in Awake; Update compares against it for the 4-second join-running grace period.
    /// </summary>
    float _startWaitingForPlayers;
    /// <summary>
    /// Set by LoadLobby, so leave handlers do not start another lobby fade.
    /// </summary>
    bool _manuallyLoadingLobby;
}
