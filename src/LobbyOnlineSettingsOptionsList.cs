/*
 * Fills the lobby settings list. Without multiplayer it offers one button that switches the lobby
 * between 4 and 8 players. With multiplayer it offers a player-count setting that steps
 * _playerCount, which is committed on save. The list's top anchor moves with
 * LobbyOnlineSettings.UsePhotonOptions, and after a conversion the list is rebuilt and key
 * navigation re-linked.
 */
using UnityEngine;

public class LobbyOnlineSettingsOptionsList : OptionsList {
    private LobbyOnlineSettings _lobbySettings;
    public UIToggle friendsOnly;
    private UIWidget _myWidget;
    public GameObject convertButton;

    private int _playerCount;
    private int _fullTopAnchor;
        

    protected override void Awake() {
        _myWidget = GetComponent<UIWidget>();
        // The full top anchor is recorded before InitButtons can overwrite it with 65.
        _fullTopAnchor = _myWidget.topAnchor.absolute;
        _lobbySettings = FindObjectOfType<LobbyOnlineSettings>();
        base.Awake();
    }

    public void InitButtons() {
        if (!LobbyOnlineSettings.UsePhotonOptions) {
            _myWidget.topAnchor.absolute = 65;
        } else {
            _myWidget.topAnchor.absolute = _fullTopAnchor;
        }

        if (!OnlineMenu.useMultiplayer) {
            // The button offers the size the lobby is not at: below 8 it offers 8 players,
            // otherwise 4.
            if (LobbyController.lobbySize < 8) {
                convertButton = AddButton(I2.Loc.ScriptLocalization.Menu_Setting_8Player, ConvertToEightPlayer).gameObject;
            } else {
                convertButton = AddButton(I2.Loc.ScriptLocalization.Menu_Setting_4Player, ConvertToFourPlayer).gameObject;
            }
        } else {
            _playerCount = LobbyController.lobbySize;
            AddSetting(I2.Loc.ScriptLocalization.Menu_Lobby_Online_PlayerCount, IncrementLobbySize, () => { return _playerCount.ToString(); });
        }
    }

    void IncrementLobbySize(int i) {
        _playerCount += i;
        // Values wrap around. Stepping below 2 or below the ready human count jumps to 8, and
        // stepping above 8 jumps to the larger of 2 and the ready count. With 3 ready, 3 - 1 gives
        // 8, and 8 + 1 gives 3.
        if (_playerCount < 2 || _playerCount < LobbyController.HumanPlayersReady) {
            _playerCount = 8;
        } else if (_playerCount > 8) {
            _playerCount = Mathf.Max(2, LobbyController.HumanPlayersReady);
        }
    }

    public void SaveLobbySize() {
        // Never commits fewer slots than there are humans already ready.
        if (_playerCount < LobbyController.HumanPlayersReady) {
            _playerCount = LobbyController.HumanPlayersReady;
        }
        LobbyController.Instance.UpdatePlayerCount(_playerCount);
    }

    void ConvertToEightPlayer() {
        LobbyController.Instance.OnUnityInputDeviceManagerOnIgnoredControllerConnected(0);
        LobbyController.Instance.UpdatePlayerCount(8);
        RefreshAfterConvert();
        if (!LobbyOnlineSettings.UsePhotonOptions) {
            _lobbySettings.CloseOnlineSettings();
        }
    }

    void ConvertToFourPlayer() {
        // Shrinking to 4 is refused with an info prompt while more than 4 humans are ready.
        if (LobbyController.HumanPlayersReady > 4) {
            ConfirmPrompt.ShowInfo(I2.Loc.ScriptLocalization.Menu_Lobby_ConvertPlayersError, convertButton);
        } else {
            LobbyController.Instance.UpdatePlayerCount(4);
            RefreshAfterConvert();
            if (!LobbyOnlineSettings.UsePhotonOptions) {
                _lobbySettings.CloseOnlineSettings();
            }
        }
    }

    void RefreshAfterConvert() {
        Clear();
        InitButtons();
        _lobbySettings.SetUpKeyNavs();
        UICamera.selectedObject = convertButton;
    }

    public void Clear() {
        ClearAll();
    }
}
