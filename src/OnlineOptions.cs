/*
 * Drives the create-room window. Activate shows it with position and alpha tweens, makes
 * OnlineOptions the current lobby sub-menu, and builds the player-count and bot option lists if
 * they are not marked as built. Confirming, by the button or by the start key while this sub-menu
 * is current, checks the server name and asks OnlineMenu to create a room. The creatingRoom flag
 * and the disabled confirm button block repeat requests until the create-failure handler, the
 * joined-room event or a close resets them. After joining as authority, the bot choices are
 * written into the room settings.
 */
using UnityEngine;
using I2.Loc;

public class OnlineOptions : MonoBehaviour
{
    public UIInput serverName;
    public UIInput serverPassword;
    public UIButton confirmButton;
    public UILabel connectionInfo;
    public UILabel titleLabel;
    /// <summary>
    /// Set when a create request is sent and cleared on failure, on join or on close; while it is
    /// set, OnConfirmButton sends nothing.
    /// </summary>
    private bool creatingRoom;
    
    /// <summary>
    /// True only when the window was opened through ActivateFromOnlineMenu; CloseOnlineOptions uses
    /// it to pick which menu gets focus back.
    /// </summary>
    private bool _openedFromOnlineMenu;
    private TweenPosition _windowTween;
    private TweenAlpha _alphaTween;
    private QuadrantNotification _notification;
    private OnlineOptionsList _optionsList;
    private ServerBotSettings _botOptionsList;
    public WarningBubble nameWarningLabel;
    /// <summary>
    /// This flag is static, so every instance shares it. Awake clears it after its own InitOptions
    /// call, so the first Activate runs InitOptions again, which clears and rebuilds the option
    /// slots.
    /// </summary>
    public static bool initialised;

    public static OnlineOptions Instance { get; private set; }

    protected void Awake()
    {
        Instance = this;
        _windowTween = GetComponent<TweenPosition>();
        _alphaTween = GetComponent<TweenAlpha>();

        InitOptions();
        initialised = false;

        // The window starts hidden unless the online menu was opened straight into a custom game.
        if(!OnlineMenu.openInCustomGame)
            gameObject.SetActive(false);

        // The handler stays subscribed for the whole life of the object, not only while it is
        // active, so it still runs after the window has hidden itself. OnDestroy removes it.
        NetworkManager.OnJoinedRoom += OnGenericJoinedRoom;
    }
    
    private void InitOptions()
    {
        _optionsList = GetComponentInChildren<OnlineOptionsList>();
        _optionsList.InitButtons();
        _botOptionsList = GetComponentInChildren<ServerBotSettings>();
        _botOptionsList.InitButtons();
        initialised = true;

        // Links key navigation both ways between the password field and the first option slot.
        // Slot 0 exists because InitButtons always adds the player-count setting.
        GameObject firstSlotButton = _optionsList.GetSlot(0);
        serverPassword.GetComponent<UIKeyNavigation>().onDown = firstSlotButton;
        firstSlotButton.GetComponent<UIKeyNavigation>().onUp = serverPassword.gameObject;
    }

    protected void OnDestroy()
    {
        NetworkManager.OnJoinedRoom -= OnGenericJoinedRoom;
    }

    protected void Start()
    {
        _notification = OnlineMenu.Instance.notification;
        serverName.defaultText = ScriptLocalization.Menu_Lobby_Online_EmptyServerNameField;
        // The default server name is the localized format filled in with the platform user name;
        // defaultText is the placeholder shown when the field is emptied.
        serverName.value = string.Format(ScriptLocalization.Menu_Lobby_Online_DefaultServerName, PlatformUtils.DefaultUserName);
        LobbyController.Instance.OnCloseOnlineOptions += CloseOnlineOptions;
    }

    public void Activate()
    {
        gameObject.SetActive(true);
        _openedFromOnlineMenu = false;
        UICamera.selectedObject = serverName.gameObject;
        // Each opening asks the online menu to connect, if that menu exists.
        if (OnlineMenu.Instance != null)
            OnlineMenu.Instance.ConnectToNetwork();
        
        if (!initialised) InitOptions();

        // Browser key navigation is turned off only when the window is opened from the browser, so
        // browser rows take no input underneath it. CloseOnlineOptions turns it back on.
        if(LobbyController.Instance.CurrentSubMenu == LobbyController.SubMenu.LobbyBrowser) LobbyBrowser.Instance.EnableKeyNavs(false);
        LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.OnlineOptions;

        // The tweens are reset before playing so every opening animates from the start, even after
        // an interrupted one.
        _windowTween.ResetToBeginning();
        _alphaTween.ResetToBeginning();
        _windowTween.PlayForward();
        _alphaTween.PlayForward();

        // The defocus layer is placed at this widget's depth. Closing either removes it (online
        // menu path) or sets it back to depth 9 (browser path).
        BlackDefocus.In(GetComponent<UIWidget>().depth);

        if(nameWarningLabel != null)
            nameWarningLabel.ResetWarning();

        if(LobbyBrowser.Instance != null) LobbyBrowser.Instance.active = false;
    }

    public void ActivateFromOnlineMenu()
    {
        // Activate clears the flag, so it has to be set after the call.
        Activate();
        _openedFromOnlineMenu = true;
    }

    public void CloseOnlineOptions()
    {
        if (_openedFromOnlineMenu)
        {
            //enable Multiplayer Lobby
            UICamera.selectedObject = OnlineMenu.Instance.createRoomButton.gameObject;
            OnlineMenu.Instance.SetOnlineMenuEnabled(true);
            LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.OnlineMenu;
            OnlineMenu.Instance.createRoomButton.GetComponent<LobbyOptionButton>().SelectUponClosingSubMenu();

            BlackDefocus.Out();
        }
        else
        {
            UICamera.selectedObject = LobbyController.Instance.lobbyBrowserCreateButton.gameObject;
            LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.LobbyBrowser;
            LobbyBrowser.Instance.active = true;
            BlackDefocus.SetDepth(9);
        }
        // Browser key navigation comes back on whenever the browser object is active, on either
        // close path.
        if(LobbyBrowser.Instance != null && LobbyBrowser.Instance.gameObject.activeSelf)
            LobbyBrowser.Instance.EnableKeyNavs(true);

        // Clearing the flag here lets a later opening send a new request even if the earlier one
        // never reported back.
        creatingRoom = false;
        gameObject.SetActive(false);
    }

    void Update()
    {
        // The start key confirms only while this window is the current sub-menu, so pressing it
        // elsewhere in the lobby does nothing here.
        if(InputManagerController.IsStartKeyDown() && LobbyController.Instance.CurrentSubMenu == LobbyController.SubMenu.OnlineOptions)
        {
            OnConfirmButton();
        }
    }

    System.Collections.IEnumerator CloseNextFrame()
    {
        // Waits one frame before closing.
        yield return null;
        CloseOnlineOptions();
    }

    public bool ValidateName()
    {
        nameWarningLabel.ResetWarning();

        // Only an empty name is rejected; any other string, even one made only of spaces, passes.
        // The warning is reset first so an old warning goes away once the name is fixed.
        if (serverName.value.Length == 0)
        {
            nameWarningLabel.ShowWarning(ScriptLocalization.Menu_Lobby_ProfileMenu_NameCantEmpty);
            nameWarningLabel.gameObject.SetActive(true);
            return false;
        }
        return true;
    }

    public void OnConfirmButton()
    {
        AudioManager.ClickSound();
        // A request is sent only when the name is valid, the player is not already in a room and
        // no request is pending. Friends-only counts as false when no toggle is assigned.
        if(ValidateName() && !NetworkManager.InRoom && !creatingRoom)
        {
            OnlineMenu.Instance.CreateRoom(serverName.value, _optionsList.friendsOnly != null && _optionsList.friendsOnly.value, serverPassword.value);
            creatingRoom = true;
            confirmButton.isEnabled = false;
        }
    }

    protected void OnPhotonCreateRoomFailed()
    {
        // Undoes what OnConfirmButton set up: it closes the pending notification, re-enables
        // confirm and makes this window the current sub-menu again. It then shows an info prompt
        // that returns focus to the server name field.
        _notification.ClosePriorityNotification(null, true);
        confirmButton.isEnabled = true;
        creatingRoom = false;
        OnlineMenu.Instance.creatingRoom = false; // Turn of this flag in case JoinRoom is called in the meantime
        LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.OnlineOptions;

        ConfirmPrompt.ShowInfo(ScriptLocalization.Menu_Lobby_Online_CreateFail, serverName.gameObject);
    }

    protected void OnGenericJoinedRoom()
    {
        // Runs for any joined room, created or joined. It resets the request state and hides the
        // window.
        confirmButton.isEnabled = true;
        creatingRoom = false;
        gameObject.SetActive(false);
        if (NetworkManager.IsAuthority)
        {
            if (NetworkManager.IsMatchmaking)
            {
                // Matchmaking rooms store -1 as the bot count; ServerSlot shows that as every slot
                // not taken by a human.
                RoomSetting.SetProperty(RoomSetting.Setting.BotCount, -1);
            }
            else
            {
                RoomSetting.SetProperty(RoomSetting.Setting.BotCount, _botOptionsList.numberBots);
                RoomSetting.SetProperty(RoomSetting.Setting.BotDifficulty, _botOptionsList.difficulty);
            }
            // Called only on the authority, after the bot settings are written.
            LobbyController.UpdateBotSlotting(false, false);
        }
    }

    public void SelectFirst()
    {
        // Passes the call on to the player-count list.
        _optionsList.SelectFirst();
    }
}
