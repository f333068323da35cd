/*
 * Shows the lobby settings window, whose layout depends on whether multiplayer and Photon are in
 * use. ResizeMenu sets the static flags UsePhotonOptions and CanConfirm and switches between the
 * fixed height and the full height. Activate rebuilds the options list before wiring key
 * navigation. With Photon options it also shows the name and password fields, loaded from room
 * properties. Saving writes the password, friends-only flag and lobby size back only while in a
 * room, then closes through CloseOnlineSettings.
 */
using UnityEngine;

public class LobbyOnlineSettings : MonoBehaviour {
    public UILabel serverName;
    public UIInput serverPassword;

    private LobbyOnlineSettingsOptionsList _optionsList;

    private TweenPosition _windowTween;
    private TweenAlpha _alphaTween;
    private int _fullHeight;

    public GameObject confirmButton;

    /// <summary>
    /// LobbyOnlineSettingsOptionsList.InitButtons reads this flag, so ResizeMenu has to run before
    /// the list is rebuilt.
    /// </summary>
    public static bool UsePhotonOptions;
    public static bool CanConfirm = false;

    protected void Awake() {
        _windowTween = GetComponent<TweenPosition>();
        _alphaTween = GetComponent<TweenAlpha>();
        // The height is captured before ResizeMenu can change it, so the full size can be restored
        // later.
        _fullHeight = GetComponent<UIWidget>().height;
        _optionsList = GetComponentInChildren<LobbyOnlineSettingsOptionsList>();
    }

    protected void Start() {
        LobbyController.Instance.OnConfirmOnlineLobbySettings += SaveAndCloseOnlineSettings;
        LobbyController.Instance.OnCloseLobbySettings += CloseOnlineSettings;
        ResizeMenu();
        gameObject.SetActive(false);
    }

    void ResizeMenu() {
        UsePhotonOptions = OnlineMenu.useMultiplayer && NetworkManager.UsePhoton;
        CanConfirm = OnlineMenu.useMultiplayer;
       
        // Both no multiplayer and non-Photon multiplayer use the fixed height; only multiplayer
        // over Photon restores the height recorded in Awake.
        if (!OnlineMenu.useMultiplayer || !NetworkManager.UsePhoton) {
            GetComponent<UIWidget>().height = 328;
        } else {
            GetComponent<UIWidget>().height = _fullHeight;
        }
    }

    public void SetUpKeyNavs() {
        // Links the first option slot and the password field in both directions; slot 0 is created
        // by InitButtons, so this call must follow it.
        _optionsList.GetSlot(0).GetComponent<UIKeyNavigation>().onUp = serverPassword.gameObject;
        serverPassword.GetComponent<UIKeyNavigation>().onDown = _optionsList.GetSlot(0);
    }

    public void Activate() {
        // When OnlineMenu.ShowLobbySettings is false, the window does not open at all.
        if (!OnlineMenu.ShowLobbySettings) {
            return;
        }

        gameObject.SetActive(true);
        ResizeMenu();

        _optionsList.Clear();
        _optionsList.InitButtons();
        SetUpKeyNavs();

        LobbyController.Instance.SetMainMenuEnabled(false);

        if (UsePhotonOptions) {
            serverPassword.gameObject.SetActive(true);
            serverName.enabled = true;
            confirmButton.SetActive(CanConfirm);
            // Uses the current room's name when in a room, otherwise the localized default name
            // formatted with the platform user name.
            serverName.text = PhotonNetwork.room != null ? PhotonNetwork.room.name : string.Format(I2.Loc.ScriptLocalization.Menu_Lobby_Online_DefaultServerName, PlatformUtils.DefaultUserName);
            UICamera.selectedObject = serverPassword.gameObject;
            if (_optionsList.friendsOnly != null) {
                // FriendsOnly is stored as an int room property, 1 for on, and defaults to 0.
                _optionsList.friendsOnly.value = RoomSetting.GetProperty<int>(RoomSetting.Setting.FriendsOnly, 0) == 1;
            }
            serverPassword.value = RoomSetting.GetProperty<string>(RoomSetting.Setting.Password, string.Empty);
        } else {
            _optionsList.SelectFirst();
            serverPassword.gameObject.SetActive(false);
            serverName.enabled = false;
            confirmButton.SetActive(CanConfirm);
        }

        LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.LobbySettings;
        _windowTween.ResetToBeginning();
        _alphaTween.ResetToBeginning();
        _windowTween.PlayForward();
        _alphaTween.PlayForward();
        BlackDefocus.In(GetComponent<UIWidget>().depth, -1f, -1f, 0.6f);

        if (TutorialManager.Instance != null) {
            TutorialManager.Instance.DismissTutorial(TutorialManager.Tutorial.LobbySettings);
        }
    }

    public void SaveAndCloseOnlineSettings() {
        // Outside a room nothing is saved, but the window still closes and plays the click.
        if (NetworkManager.InRoom) {
            RoomSetting.SetProperty(RoomSetting.Setting.Password, serverPassword.value);
            if (_optionsList.friendsOnly != null) {
                RoomSetting.SetProperty(RoomSetting.Setting.FriendsOnly, _optionsList.friendsOnly.value ? 1 : 0);
            }
            _optionsList.SaveLobbySize();
        }
        CloseOnlineSettings();
        AudioManager.ClickSound();
    }

    public void CloseOnlineSettings() {
        LobbyController.Instance.SetMainMenuEnabled(true);
        UICamera.selectedObject = LobbyController.Instance.lobbySettings.gameObject;
        LobbyController.Instance.lobbySettings.GetComponent<LobbyOptionButton>().SelectUponClosingSubMenu();
        LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.None;
        BlackDefocus.Out();
        gameObject.SetActive(false);

    }

}
