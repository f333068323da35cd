/*
 * Keeps one persistent handler object that receives Photon and legacy Unity network callbacks and
 * forwards most of them to NetworkManager. It also loads levels through an empty scene, so unused
 * assets can be unloaded and the garbage collector run in between. It shows a modal progress
 * spinner that dims the screen and blocks input, restoring the earlier input state on close. Other
 * parts are a deferred SetPropertiesLive call, delayed actions that wait out the empty scene, and
 * a delayed localized network error prompt. Static members reach the handler through Instance,
 * which Awake or EnsureInstance sets.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;

[RequireComponent(typeof(XboxNetworkHandler))]
[RequireComponent(typeof(PS4NetworkHandler))]
public class NetworkHandler : MonoBehaviour
{
    /// <summary>
    /// One-shot callback, run with the level index after the next real scene load (the empty scene
    /// is skipped) and then cleared.
    /// </summary>
    public static System.Action<int> OnLevelWasLoadedComplete;

    /// <summary>
    /// True while a SetPropertiesLive call is queued, so several requests in one frame give only
    /// one call.
    /// </summary>
    private static bool _settingPropertiesLive = false;

    public GameObject progressSpinnerPrefab;
    private bool _progressSpinnerActive;
    private string _progressSpinnerMessage;
    private GameObject _progressSpinner;

    /// <summary>
    /// Input-ignore state from before the spinner first opened, restored when it closes.
    /// </summary>
    private static bool _previousIgnoreAllInput;

    public static NetworkHandler Instance { get; private set; }
    public static bool ProgressSpinnerActive { get { return Instance != null && Instance._progressSpinnerActive; } }

    protected void Awake()
    {
        // A handler that already exists wins; the newly created one destroys its own object
        // and returns without registering itself.
        if (Instance != null && Instance != this && Instance.gameObject != null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(this.gameObject);

        // Unsubscribed in OnDestroy, so a destroyed handler is no longer called when authority
        // changes.
        NetworkManager.OnBecameAuthority += OnBecameAuthority;
    }

    protected void OnDestroy()
    {
        NetworkManager.OnBecameAuthority -= OnBecameAuthority;
    }

    private void OnBecameAuthority()
    {
        LobbyController.UpdatePlayerCounts();
        LobbyController.UpdateBotSlotting(true, true);
    }

    public static void ResetOnline(ScreencheatErrorCode error1, int error2 = -1)
    {
        Debug.LogError("Attempted to ResetOnline on unsupported platform!");
    }

    protected void OnJoinedLobby()
    {
        Debug.Log("Photon is ready! (via network handler)");
        OnlineMenu.photonIsReady = true;
    }

    private string _loadingLevel;

    public void LoadLevel(string levelName)
    {
        StartCoroutine(LoadLevelCoroutine(levelName));
    }

    /// <summary>
    /// The empty scene drops references to the old level. Waiting a frame before Collect lets the
    /// unload finish, so UnloadUnusedAssets and the GC can free that level's assets before the
    /// target loads.
    /// </summary>
    private IEnumerator LoadLevelCoroutine(string levelName)
    {
        Application.LoadLevel("CompletelyBlankScene");
        yield return null;
        Collect();
        yield return null;
        Application.LoadLevel(levelName);
    }

    public static void Collect()
    {
        Ragdoll.ClearCachedMaterials();
        TryUnloadAssets();
        System.GC.Collect();
    }

    private static AsyncOperation _unloadAsyncOp;
    public static void TryUnloadAssets()
    {
        // An unload already in progress is not restarted; a call made while one is pending does
        // nothing.
        if (_unloadAsyncOp == null || _unloadAsyncOp.isDone)
        {
            _unloadAsyncOp = Resources.UnloadUnusedAssets();
        }
    }
    
    protected void OnLevelWasLoaded(int level)
    {
        // The empty-scene step of LoadLevelCoroutine is ignored here, so scene hooks and
        // OnLevelWasLoadedComplete fire only for the real target level.
        if (Application.loadedLevelName == "CompletelyBlankScene")
        {
            Debug.Log("Loaded into empty scene, ignoring");
            return;
        }

        NetworkManager.NewSceneLoaded();

        if (OnLevelWasLoadedComplete != null)
        {
            OnLevelWasLoadedComplete.Invoke(level);
        }

        OnLevelWasLoadedComplete = null;

        // The spinner object is not marked DontDestroyOnLoad, so the scene change destroys it;
        // calling show again creates a new one under the new UIRoot with the stored message.
        if (_progressSpinnerActive)
        {
            ShowProgressSpinner();
        }
    }

    private IEnumerator LoadRealLevel()
    {
        yield return new WaitForEndOfFrame();
        Debug.Log("Done loading fake scene, now loading " + _loadingLevel);
        Application.LoadLevel(_loadingLevel);
        _loadingLevel = null;
    }

    /// <summary>
    /// Finds or creates the handler. A created object gets both platform handlers first, matching
    /// the RequireComponent attributes, and the new NetworkHandler's Awake sets Instance.
    /// </summary>
    public static void EnsureInstance()
    {
        if (Instance != null)
        {
            return;
        }

        Instance = FindObjectOfType<NetworkHandler>();

        if (Instance != null)
        {
            return;
        }

        GameObject obj = new GameObject("Network Handler");
        obj.AddComponent<XboxNetworkHandler>();
        obj.AddComponent<PS4NetworkHandler>();
        obj.AddComponent<NetworkHandler>();
    }

    protected void OnCreatedRoom()
    {
        NetworkManager.CreatedRoom();
    }

    protected void OnDisconnectedFromPhoton()
    {
        NetworkManager.RefreshPlayers();
    }

    protected void OnJoinedRoom()
    {
        NetworkManager.AboutToJoinAndJoinRoom();
    }

    protected void OnLeftRoom()
    {
        NetworkManager.LeftRoom();
    }

    protected void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        NetworkManager.RefreshPlayers();
    }

    /// <summary>
    /// Players are refreshed now and again one frame later, so state that changes after this
    /// callback is also picked up.
    /// </summary>
    protected void OnPhotonPlayerDisconnected(PhotonPlayer newPlayer)
    {
        NetworkManager.RefreshPlayers();
        StartCoroutine(RefreshPlayersNextFrame());
    }

    protected void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        NetworkManager.OnMasterClientSwitched(newMasterClient);
    }

    protected void OnPhotonCustomRoomPropertiesChanged()
    {
        NetworkManager.RoomPropertiesChanged();
    }

    protected void OnPhotonRandomJoinFailed()
    {
        NetworkManager.RandomJoinFailed();
    }

    protected void OnPhotonJoinRoomFailed()
    {
        NetworkManager.JoinRoomFailed();
    }

    IEnumerator RefreshPlayersNextFrame()
    {
        yield return null;
        NetworkManager.RefreshPlayers();
    }
    
    protected void OnFailedToConnectToMasterServer(NetworkConnectionError info)
    {
        Debug.LogWarning("MSE: Could not connect to master server: " + info);
    }

    protected void OnMasterServerEvent(MasterServerEvent msEvent)
    {
        if (msEvent == MasterServerEvent.RegistrationSucceeded)
        {
            Debug.Log("MSE: Server registered");
        }
        else
        {
            Debug.LogWarning("MSE: Master Server Event: " + msEvent);
        }
    }

    protected void OnConnectedToServer()
    {
        Debug.Log("N: Connected to server");
        NetworkManager.ConnectedToNonPhotonServer();
    }

    protected void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        if (Network.isServer)
        {
            Debug.Log("N: Local server connection disconnected");
        }
        else
        {
            // A client loss not caused by leaving on purpose starts host migration and returns
            // early, skipping LeftRoom; a server, or a client that left on purpose, ends up in
            // LeftRoom.
            if (!NetworkManager.IntentionallyLeftRoom)
            {
                Debug.Log("N: Lost connection to the server: " + info);
                NetworkManager.AttemptHostMigration();
                return;
            }
            else
            {
                Debug.Log("N: Successfully disconnected from the server");
            }
        }

        NetworkManager.LeftRoom();
    }

    protected void OnFailedToConnect(NetworkConnectionError error)
    {
        Debug.Log("N: Could not connect to server: " + error);
        NetworkManager.FailedToConnect(error);
    }

    protected void OnPlayerConnected(NetworkPlayer player)
    {
        Debug.Log("N: New player connected: " + player);
        NetworkManager.RefreshPlayers();
    }

    protected void OnPlayerDisconnected(NetworkPlayer player)
    {
        Debug.Log("N: Clean up after player disconnect: " + player);
        NetworkManager.OnPlayerDisconnected(player);
    }

    protected void OnServerInitialized()
    {
        NetworkManager.AboutToJoinAndJoinRoom();
    }

    /// <summary>
    /// Coalesces requests: only the first call in a frame starts the coroutine, and the flag stays
    /// set until SetPropertiesLive has run at the end of the frame.
    /// </summary>
    public static void SetPropertiesLiveNextFrame()
    {
        if (!_settingPropertiesLive)
        {
            Instance.StartCoroutine(SetPropertiesLiveCo());
        }
    }

    static IEnumerator SetPropertiesLiveCo()
    {
        _settingPropertiesLive = true;
        yield return new WaitForEndOfFrame();
        NetworkManager.SetPropertiesLive();
        _settingPropertiesLive = false;
    }

    public void RunDelayed(System.Action action, float delay)
    {
        StartCoroutine(RunDelayedCoroutine(action, delay));
    }

    /// <summary>
    /// Runs on the persistent handler, so the delay survives scene loads. After the delay it also
    /// waits while the empty scene is loaded, so the action never runs in the middle of
    /// LoadLevelCoroutine.
    /// </summary>
    private static IEnumerator RunDelayedCoroutine(System.Action action, float delay)
    {
        yield return new WaitForSeconds(delay);

        // Don't run anything if we're loading DO NOT REMOVE THIS
        while (Application.loadedLevelName == "CompletelyBlankScene")
        {
            yield return null;
        }

        action();
    }

    public static void ShowProgressSpinner(string message = null)
    {
        // A spinner already shown with the same message is left as is. A null message on an open
        // spinner also keeps the stored message below, and the spinner is then reparented.
        if (Instance._progressSpinner != null && message == Instance._progressSpinnerMessage)
        {
            return;
        }
        if (Instance._progressSpinner == null)
        {
            Instance._progressSpinner = (GameObject) Instantiate(Instance.progressSpinnerPrefab, Vector3.zero, Quaternion.identity);
        }

        Debug.LogWarning("ShowProgressSpinner: " + message);

        if (message != null)
        {
            Instance._progressSpinnerMessage = message;
        }

        // The input state is captured only when the spinner goes from closed to open, so repeated
        // shows do not save the spinner's own input block as the state to restore.
        if (!Instance._progressSpinnerActive)
        {
            _previousIgnoreAllInput = InputManagerController.IgnoreAllInput;
        }

        Instance._progressSpinnerActive = true;
        // Reparenting keeps the world scale, so local scale is reset to one to fit the UI root's
        // scaling.
        Instance._progressSpinner.transform.parent = FindObjectOfType<UIRoot>().transform;
        Instance._progressSpinner.transform.localScale = Vector3.one;
        Instance._progressSpinner.GetComponentInChildren<UILabel>().text = Instance._progressSpinnerMessage;

        BlackDefocus.In(50);
        InputManagerController.SetIgnoreAllInput(true);
    }

    /// <summary>
    /// Compares the current spinner message with the localized save-data text, so it reports true
    /// only while that exact message is shown.
    /// </summary>
    public static bool IsSpinnerInitialisingSaveData()
    {
        if (Instance == null)
        {
            return false;
        }
        return Instance._progressSpinnerMessage == ScriptLocalization.PS4_InitialisingSaveData;
    }

    /// <summary>
    /// A newFadeLayer of -1 fades the dimming out; any other value leaves it up at that depth.
    /// Closing an inactive spinner does nothing, so input state is restored only once per open.
    /// </summary>
    public static void CloseProgressSpinner(int newFadeLayer = -1)
    {
        if (!Instance._progressSpinnerActive)
        {
            return;
        }
        Debug.LogWarning("Close progress spinner");

        if (Instance._progressSpinner != null)
        {
            Destroy(Instance._progressSpinner);
            Instance._progressSpinner = null;
        }

        Instance._progressSpinnerActive = false;
        if (newFadeLayer == -1)
        {
            BlackDefocus.Out();
        }
        else
        {
            BlackDefocus.SetDepth(newFadeLayer);
        }

        InputManagerController.SetIgnoreAllInput(_previousIgnoreAllInput);
    }

    public static void DisplayScreencheatErrorDelayed(ScreencheatErrorCode error1, int error2)
    {
        Instance.RunDelayed(() =>
        {
            // Default text is the localized generic message plus a code: the enum name in English,
            // otherwise its number. Example: error1 numbered 7 gives "(7)" when error2 is -1 and
            // "(7, 3)" when error2 is 3.
            string ErrorObj = ((LocalizationManager.IsEnglish)? error1.ToString(): ((int)error1).ToString());
            string errorCode = ScriptLocalization.Network_ErrorMessage + " (" + ErrorObj + ((error2 == -1) ? ")" : ", " + error2 + ")");
            switch (error1)
            {
                case ScreencheatErrorCode.LostConnectionToOnlineServers:
                    errorCode = ScriptLocalization.Menu_Lobby_Online_ConnectionLost;
                    break;
                case ScreencheatErrorCode.HostMigrationNotYetImplemented:
                    errorCode = ScriptLocalization.Menu_Lobby_OnlineMenu_XboxMatchmaking_Disconnected;
                    break;
                // These two codes keep the generic message with the code; the other listed codes
                // get their own localized text without a code.
                case ScreencheatErrorCode.FailedToCreateMatchTicket:
                case ScreencheatErrorCode.CreatePrivateSessionFailed:
                    break;
                case ScreencheatErrorCode.UserSignedOut:
                    errorCode = ScriptLocalization.Menu_Error_UserSignedOut;
                    break;
                case ScreencheatErrorCode.PrimaryUserSignedOut:
                    errorCode = ScriptLocalization.MainMenu_PrimaryUser_SignInStateChanged;
                    MainMenuController.ShownEngagementScreen = false;
                    InputManagerController.ClosePriorityNotification();
                    break;
                case ScreencheatErrorCode.KickedFromGame:
                    errorCode = ScriptLocalization.Menu_Lobby_Online_Kicked;
                    break;
                case ScreencheatErrorCode.SessionWasFull:
                    errorCode = ScriptLocalization.Menu_Network_SessionFull;
                    break;
                case ScreencheatErrorCode.SessionDoesntExist:
                    errorCode = ScriptLocalization.Menu_Network_SessionDoesNotExist;
                    break;
                case ScreencheatErrorCode.JoinFailed:
                    errorCode = ScriptLocalization.Menu_Lobby_Online_JoiningFailed;
                    break;
                case ScreencheatErrorCode.PrejoinTimedOut:
                    errorCode = ScriptLocalization.Menu_Lobby_OnlineMenu_XboxMatchmaking_Disconnected;
                    break;
                case ScreencheatErrorCode.AfkKicker:
                    errorCode = ScriptLocalization.AFK_Kicker_Message;
                    break;
            }

            // The prompt must accept input even if a spinner or earlier state blocked it, so input
            // is unlocked before the info prompt opens over the disabled main menu.
            InputManagerController.allowAny = true;
            InputManagerController.SetIgnoreAllInput(false);

            MainMenuController.Instance.SetMainMenuEnabled(false);
            ConfirmPrompt.ShowInfo(errorCode);
        }
        , 0.1f);
    }
}
