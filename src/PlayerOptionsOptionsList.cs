/*
 * Builds the option rows for the PlayerOptions panel from the selected character. A human gets a
 * "no options" row when options are hidden; otherwise a Set Host row when this client is the
 * online authority and not matchmaking, plus a Kick row. A bot gets a name field, a difficulty row
 * and, in team modes, a team row, but only for the authority in the lobby outside convention mode.
 * Edits are held in _team and _difficulty and copied to the character only after confirm and name
 * validation.
 */
using UnityEngine;

public class PlayerOptionsOptionsList : OptionsList
{
    public GameObject kickButton;
    public UIInput botName;
    public WarningBubble nameWarningLabel;
    public GameObject confirmButton;
    private int _team;
    private int _difficulty;
    private bool _botNameChanged;
    /// <summary>
    /// PlayerOptions.Close returns without closing while this is true.
    /// </summary>
    public bool validating;
    private QuadrantNotification _notification;

    protected override void Awake()
    {
        base.Awake();
        _notification = FindObjectOfType<QuadrantNotification>();
    }

    /// <summary>
    /// Marks the name field as edited. ValidateName skips its checks unless this is set, and
    /// InitList clears it.
    /// </summary>
    public void BotNameChanged()
    {
        _botNameChanged = true;
    }

    void NoOptions()
    {
        AddButton(I2.Loc.ScriptLocalization.Menu_PlayerOptions_NoOptions, () => { });
    }

    public void InitList()
    {
        if (!PlayerOptions.Instance.lobbyCharacter.isBot)
        {
            botName.gameObject.SetActive(false);
            confirmButton.SetActive(false);

            if (PlayerOptions.Instance.HideFullPlayerOptions)
            {
                NoOptions();
                return;
            }

            if (PlayerOptions.Instance.IsPlayerSelf(PlayerOptions.Instance.lobbyCharacter.PlayerID))
            {
                return;
            }
            
            if (NetworkManager.IsAuthorityOnline && !NetworkManager.IsMatchmaking)
            {
                AddButton(I2.Loc.ScriptLocalization.Menu_PlayerOptions_SetHost, SetHost);
            }
            
            // Kept so the kick error prompts can anchor to this button.
            kickButton = AddButton(I2.Loc.ScriptLocalization.Menu_PlayerOptions_Kick, VoteToKickPlayer).gameObject;
        }
        else
        {
            LobbyCharacter lobbyCharacter = PlayerOptions.Instance.lobbyCharacter;
            // && binds tighter than ||, so this reads as (bot and (not authority or in game)) or
            // convention mode.
            if (lobbyCharacter.isBot && (!NetworkManager.IsAuthority || GameSystem.Instance != null) || ConventionModeOptions.ConventionMode)
            {
                botName.gameObject.SetActive(false);
                confirmButton.SetActive(false);
                nameWarningLabel.ResetWarning();
                NoOptions();
                return;
            }

            botName.gameObject.SetActive(true);
            confirmButton.SetActive(true);
            nameWarningLabel.ResetWarning();
            botName.value = lobbyCharacter.Name;
            _team = lobbyCharacter.team;
            // Uses the bot's own difficulty override when set, otherwise the room's BotDifficulty
            // setting. The value becomes an int index 0 to 2, which DifficultyValue maps to a
            // label.
            _difficulty = (int)(lobbyCharacter.botDifficultyOverride != AIDifficulty.UseDefault ? lobbyCharacter.botDifficultyOverride : (AIDifficulty)RoomSetting.GetProperty<AIDifficulty>(RoomSetting.Setting.BotDifficulty));
            OptionListSetting setting = AddSetting(I2.Loc.ScriptLocalization.Menu_Bots_CustomiseBot_Difficulty, IncrementDifficulty, DifficultyValue);

            if (!LobbyController.ugcRestricted)
            {
                // Up and down links between the name field and the difficulty row, so controller
                // navigation can reach the field.
                setting.GetComponent<UIKeyNavigation>().onUp = botName.gameObject;
                botName.GetComponent<UIKeyNavigation>().onDown = setting.gameObject;
                botName.GetComponent<UIKeyNavigation>().enabled = true;
            }
            else
            {
                botName.gameObject.SetActive(false);
                botName.GetComponent<UIKeyNavigation>().enabled = false;
            }
            botName.Deselect();

            if (LobbyController.Instance != null && LobbyController.Instance.GameMode != null && LobbyController.Instance.GameMode.info.useTeams)
            {
                AddSetting(I2.Loc.ScriptLocalization.Menu_Bots_CustomiseBot_Team, IncrementBotTeam, BotTeamValue);
            }
            _botNameChanged = false;
        }
    }

    /// <summary>
    /// Wraps at both ends: team 3 plus 1 gives 0, and 0 minus 1 gives 3. A step of 2 from 3 gives
    /// 5, which wraps to 0 rather than 1.
    /// </summary>
    void IncrementBotTeam(int i)
    {
        _team += i;
        if (_team < 0)
        {
            _team = 3;
        }
        else if (_team > 3)
        {
            _team = 0;
        }
    }

    string BotTeamValue()
    {
        // Shows the first player's name in teamPlayers at the current team index, so teamPlayers
        // needs an entry for each team from 0 to 3.
        return LobbyController.Instance.teamPlayers[_team].players[0].name;
    }

    void IncrementDifficulty(int i)
    {
        _difficulty += i;
        if (_difficulty < 0)
        {
            _difficulty = 2;
        }
        else if (_difficulty > 2)
        {
            _difficulty = 0;
        }
    }

    string DifficultyValue()
    {
        switch (_difficulty)
        {
            case 0:
                return I2.Loc.ScriptLocalization.Menu_Bots_Difficulty_Easy;
            case 1:
                return I2.Loc.ScriptLocalization.Menu_Bots_Difficulty_Medium;
            case 2:
                return I2.Loc.ScriptLocalization.Menu_Bots_Difficulty_Hard;
        }
        // Any index outside 0 to 2 is shown as Easy.
        return I2.Loc.ScriptLocalization.Menu_Bots_Difficulty_Easy;
    }

    /// <summary>
    /// Names that were not edited pass. Otherwise the name is trimmed back into the field and fails
    /// if it is empty, matches any profile name ignoring case, or equals the creating-profile text.
    /// Empty returns at once; a name clash shows its warning but carries on, so the reserved-name
    /// warning can replace it.
    /// </summary>
    private bool ValidateName(bool trim = true)
    {
        if (!_botNameChanged)
        {
            return true;
        }

        if (trim)
        {
            botName.value = botName.value.Trim();
        }

        bool nameExists = false;
        foreach (Profile p in Profile.profiles)
        {
            if (string.Compare(p.name, botName.value, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                nameExists = true;
            }
        }

        nameWarningLabel.ResetWarning();
        if (botName.value.Length == 0)
        {
            nameWarningLabel.ShowWarning(I2.Loc.ScriptLocalization.Menu_Lobby_ProfileMenu_NameCantEmpty);
            nameWarningLabel.gameObject.SetActive(true);
            return false;
        }

        if (nameExists)
        {
            nameWarningLabel.ShowWarning(I2.Loc.ScriptLocalization.Menu_Lobby_ProfileMenu_NameExists);
            nameWarningLabel.gameObject.SetActive(true);
        }

        if (string.Compare(botName.value, I2.Loc.ScriptLocalization.Menu_Lobby_ProfileMenu_CreatingProfile, System.StringComparison.OrdinalIgnoreCase) == 0)
        {
            nameWarningLabel.ShowWarning(I2.Loc.ScriptLocalization.Menu_CustomiseProfile_CantUseName);
            nameWarningLabel.gameObject.SetActive(true);
            return false;
        }
        
        return !nameExists;
    }

    public void SaveBotOptions()
    {
        if (ValidateName())
        {
            CompleteSaveBotOptions();
        }
    }

    private void CompleteSaveBotOptions()
    {
        // Writes the name, difficulty and team onto the character, closes the panel, then
        // refreshes the player colours because the team may have changed.
        PlayerOptions.Instance.lobbyCharacter.profile.name = botName.value;
        PlayerOptions.Instance.lobbyCharacter.botDifficultyOverride = (AIDifficulty)_difficulty;
        PlayerOptions.Instance.lobbyCharacter.team = _team;
        PlayerOptions.Instance.Close();
        LobbyController.Instance.UpdatePlayerColors();
    }

    void VoteToKickPlayer()
    {
        // Voting is allowed with three or more players, or when this client is the online
        // authority. Otherwise, with two or fewer players and no host rights, a host-only error is
        // shown.
        if (PlayerOptions.MajorityVotesRequiredToKick > 1 || NetworkManager.IsAuthorityOnline)
        {
            PlayerOptions.Instance.VoteToKickPlayer(PlayerOptions.Instance.lobbyCharacter.PlayerID);
        }
        else
        {
            ConfirmPrompt.ShowInfo(I2.Loc.ScriptLocalization.Menu_PlayerOptions_KickHostError, kickButton, GameSystem.Instance != null ? PlayerOptions.Instance.GetComponent<UIWidget>().depth : -1);
        }
    }

    void SetHost()
    {
        // Passes the master client role to the selected player and closes the panel; does nothing
        // unless this client is the online authority.
        if (NetworkManager.IsAuthorityOnline)
        {
            NetworkManager.SetMasterClient(NetworkManager.GetPlayerByID(PlayerOptions.Instance.lobbyCharacter.PlayerID));
            PlayerOptions.Instance.Close();
        }
    }

    public void ViewProfile()
    {
    }

    /// <summary>
    /// Removes every row through the base list; PlayerOptions.Close calls this.
    /// </summary>
    public void Clear()
    {
        ClearAll();
    }
}
