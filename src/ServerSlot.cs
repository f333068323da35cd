/*
 * Fills one row of the lobby browser. Setup reads a Photon RoomInfo's custom properties to fill
 * the labels, chooses the join button's text and enabled state from free space, and stores the
 * room name and password. JoinServer then joins directly, opens password entry, or reports a ban.
 * Rows whose map or mode index is past the known lists are marked disabled, and JoinServer ignores
 * them.
 */
using UnityEngine;
using I2.Loc;

public class ServerSlot : MonoBehaviour
{
    public UILabel lobbyName; //Name of lobby
    public UILabel mapModeLabel; //map and mode
    public UILabel playersReady;//Players in lobby
    public UILabel pingLabel;
    public UIButton joinButton;
    public UILabel botCount;
    public UIWidget UIWidget { get; private set; }

    private string _roomName;
    private UIKeyNavigation _uiKeyNavigation;
    /// <summary>
    /// Set false by Setup when the map or mode index cannot be resolved.
    /// </summary>
    private bool _enabled = true;
    private string _password;
    public UISprite lockedIcon; 

    protected void Awake()
    {
        UIWidget = GetComponent<UIWidget>();
        _uiKeyNavigation = GetComponent<UIKeyNavigation>();
    }

    public void Setup(RoomInfo roomInfo)
    {
        gameObject.SetActive(true);
        // Setup clears the row's navigation neighbours and does not link rows itself.
        _uiKeyNavigation.onUp = null;
        _uiKeyNavigation.onDown = null;

        _roomName = roomInfo.name;

        lobbyName.text = _roomName;

        // An index at or past the end of the array gives null, which leads to the unknown map/mode
        // label.
        Map map = ((int)roomInfo.customProperties[PhotonPropertyStrings.Map] < LobbyController.Instance.maps.Length) ?
            LobbyController.Instance.maps[(int)roomInfo.customProperties[PhotonPropertyStrings.Map]] : null;
        GameMode gameMode = ((int)roomInfo.customProperties[PhotonPropertyStrings.GameMode] < LobbyController.GameModes.Length) ?
            LobbyController.GameModes[(int)roomInfo.customProperties[PhotonPropertyStrings.GameMode]] : null;

        if (map != null && gameMode != null)
        {
            string modeName = gameMode.info.Name;
            bool team = roomInfo.customProperties[PhotonPropertyStrings.TeamMode] != null && (int)roomInfo.customProperties[PhotonPropertyStrings.TeamMode] == 1;
            // Mode name precedence: a nonzero random-mode mask shows party mode (the team version
            // when TeamMode is 1), otherwise team mode shows the team name, and otherwise the
            // plain mode name is used.
            if (roomInfo.customProperties[PhotonPropertyStrings.RandomModeMask] != null && (int)roomInfo.customProperties[PhotonPropertyStrings.RandomModeMask] != 0)
                modeName = team ? ScriptLocalization.Gamemode_TeamPartyMode_Name : ScriptLocalization.Gamemode_PartyMode_Name;
            else if (team)
                modeName = gameMode.info.teamInfo.Name;

            // A nonzero random-map mask shows the random label instead of the map name.
            string mapName = roomInfo.customProperties[PhotonPropertyStrings.RandomMapMask] != null && (int)roomInfo.customProperties[PhotonPropertyStrings.RandomMapMask] != 0 ? 
                ScriptLocalization.Menu_Generic_Random : 
                map.Name;
            mapModeLabel.text = string.Format(ScriptLocalization.Menu_Lobby_Browser_MapModeFormat, modeName, mapName);
            _enabled = true;
        }
        else
        {
            mapModeLabel.text = ScriptLocalization.Menu_Lobby_Browser_Unknown;
            _enabled = false;
        }

        int humanCount = (int)roomInfo.customProperties[RoomSetting.PhotonValues[RoomSetting.Setting.HumanPlayersInLobby]];
        // A room is open when both humans and all players are below the maximum. It has space when
        // every locally ready player fits in the human slots left. For example, with a maximum of
        // 8, 6 humans and 3 ready players, the room is open but has no space, so it shows "not
        // enough room".
        bool roomOpen = (humanCount < roomInfo.maxPlayers) && (roomInfo.playerCount < roomInfo.maxPlayers);
        bool roomHasSpace = (LobbyController.PlayersReady <= roomInfo.maxPlayers - humanCount);

        if (!roomHasSpace) 
        {
            joinButton.GetComponentInChildren<UILabel>().text = ScriptLocalization.Menu_Lobby_Browser_NotEnoughRoom;
        }
        else if (roomOpen)
        {
            // A Started value of 0 offers Join; any other state offers Spectate.
            joinButton.GetComponentInChildren<UILabel>().text = (int) roomInfo.customProperties[PhotonPropertyStrings.Started] == 0 ? 
                ScriptLocalization.Menu_Lobby_Browser_Join : 
                ScriptLocalization.Menu_Lobby_Browser_Spectate;
        }
        else
        {
            joinButton.GetComponentInChildren<UILabel>().text = ScriptLocalization.Menu_Lobby_Browser_RoomFull;
        }
        bool both = roomOpen && roomHasSpace;
        // The button is clickable and navigable only when the room is both open and has space.
        joinButton.isEnabled = both;
        joinButton.GetComponent<UIKeyNavigation>().enabled = both;

        playersReady.text = humanCount + "/" + roomInfo.maxPlayers;

        int bots = (int)roomInfo.customProperties[PhotonPropertyStrings.BotCount];
        if (bots == -1)
        {
            // A count of -1 means the bots fill every slot not taken by humans; for example, a
            // maximum of 8 with 5 humans shows 3.
            bots = roomInfo.maxPlayers - humanCount;
        }
        botCount.text = bots.ToString();
        
        _password = (string)roomInfo.customProperties[PhotonPropertyStrings.Password];
        // In the editor only, the password is added to the displayed name.
        if (Application.isEditor && _password.Length > 0)
            lobbyName.text += " (pw:\"" + _password + "\")";
        lockedIcon.enabled = !string.IsNullOrEmpty(_password);
    }

    public void JoinServer()
    {
        if(_enabled)
        {
            // A banned room shows the ban timer, truncated to an int, instead of joining.
            if (!OnlineMenu.Instance.IsBannedFromRoom(_roomName))
            {
                if(!string.IsNullOrEmpty(_password))
                {
                    // Password rooms go to password entry, which receives the room name and the
                    // expected password.
                    OnlineMenu.Instance.passwordEntry.Activate(_roomName, _password);
                }
                else
                {
                    // Rooms without a password show the join notification and join at once.
                    OnlineMenu.JoinRoomNotification();
                    PhotonNetwork.JoinRoom(_roomName);
                }
            }
            else
            {
                ConfirmPrompt.ShowInfo(string.Format(ScriptLocalization.Menu_Lobby_Browser_KickedError, (int)OnlineMenu.BannedTimer));
            }
        }
    }

    public void EnableKeyNav(bool on)
    {
        _uiKeyNavigation.enabled = on;
    }
}
