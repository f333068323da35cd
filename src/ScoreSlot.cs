/*
 * Fills one scoreboard row for a player or a lobby character and controls whether the row can be
 * selected. SetPlayer and SetLobbyCharacter write the name, stats, background colour and status
 * icon. SetPlayerLeft and CheckInUse hide rows that are empty. EnableButton turns key navigation
 * and the collider on only if both its argument and canSelect allow it. In an online room, Update
 * refreshes the ping icon every frame for human entries. OnClick opens the player options for the
 * row's lobby character.
 */
using System.Globalization;
using UnityEngine;

public class ScoreSlot : MonoBehaviour
{
    public UILabel playerName;
    public UISprite slotBG;
    public UILabel score;
    public UILabel kills;
    public UILabel deaths;
    public UILabel wins;

    public UISprite latencySprite;
    public LevelSlot levelSlot;

    public UISprite highlightFrame;
    private Player _player;
    private LobbyCharacter _lobbyCharacter;
    public bool canSelect;
    public UISprite micSprite;
    public bool playerLeft;

    public void SetLobbyCharacter(LobbyCharacter lobbyChar)
    {
        GetComponent<UIWidget>().alpha = 1;
        _lobbyCharacter = lobbyChar;
        playerName.text = _lobbyCharacter.Name;
        playerLeft = false;
        slotBG.color = new Color(0.15294118f, 0.15294118f, 0.15294118f, 1.0f);

        // A lobby-only entry shows just its name, so on rows with a level slot every stat label is
        // blanked.
        if (levelSlot != null)
        {
            levelSlot.HideLevelProgress();
            wins.text = string.Empty;
            kills.text = string.Empty;
            score.text = string.Empty;
            deaths.text = string.Empty;
        }

        canSelect = true;
        EnableButton(true);

        latencySprite.enabled = true;
        SetPingIndicator(_lobbyCharacter.isBot ? SPRITE_BOT : SPRITE_COUCH);
    }

    public void SetPlayer(Player player)
    {
        GetComponent<UIWidget>().alpha = 1;
        playerName.text = player.LobbyCharacter != null ? player.LobbyCharacter.Name : player.playerName;
        playerLeft = false;
        playerName.leftAnchor.absolute = 47;
        micSprite.enabled = false;
        slotBG.color = player.col;

        // Column use depends on the mode. With separate kills, score and kills each get a label.
        // In training, the kills label shows kills. Otherwise the kills label shows the score. The
        // score label is hidden in both of the last two cases.
        if (GameSystem.gameMode.info.showKillsSeparate)
        {
            score.text = player.score.ToString(CultureInfo.InvariantCulture);
            kills.text = player.kills.ToString(CultureInfo.InvariantCulture);
            score.enabled = true;
        }
		else if (LobbyController.trainingMode)
		{
			kills.text = player.kills.ToString(CultureInfo.InvariantCulture);
			score.enabled = false;
		}
        else
        {
            kills.text = player.score.ToString(CultureInfo.InvariantCulture);
            score.enabled = false;
        }

        deaths.text = player.deaths.ToString(CultureInfo.InvariantCulture);
        // Without a lobby character there is no win count, so the label is left blank.
        wins.text = player.LobbyCharacter != null ? player.LobbyCharacter.wins.ToString(CultureInfo.InvariantCulture) : string.Empty;

        if (levelSlot != null)
        {
            if (ConventionModeOptions.UseLevelProgression && player.LobbyCharacter != null && !player.LobbyCharacter.isBot)
            {
                levelSlot.LevelProgress(player);
            }
            else
            {
                levelSlot.HideLevelProgress();
            }

            // Rows for a character who joined at the end of the game are blanked like lobby-only
            // rows, overriding the values set above.
            if (player.LobbyCharacter != null && player.LobbyCharacter.joinedAtEndGame)
            {
                wins.text = string.Empty;
                kills.text = string.Empty;
                score.text = string.Empty;
                deaths.text = string.Empty;
            }
        }

        _player = player;
        _lobbyCharacter = player.LobbyCharacter;
        canSelect = true;
        EnableButton(true);

        latencySprite.enabled = true;
        SetPingIndicator(_lobbyCharacter != null && _lobbyCharacter.isBot ? SPRITE_BOT : SPRITE_COUCH);
    }

    public void EnableButton(bool on)
    {
        // An empty or departed row is never selectable, whatever the caller passes.
        if ((_player == null && _lobbyCharacter == null) || playerLeft)
            on = false;

        GetComponent<UIKeyNavigation>().enabled = on && canSelect;
        gameObject.GetComponent<Collider>().enabled = on && canSelect;
    }

    public void OnClick()
    {
        if (_lobbyCharacter != null)
        {
            // _player is used in the past to check if player object is null or not to allow click player
            // Now _lobbyCharacter will always exist regardless of player object exist
            PlayerOptions.Instance.Activate(_lobbyCharacter);
        }
    }

    public void OnHover(bool selected)
    {
        if (highlightFrame != null)
            highlightFrame.enabled = selected;
    }

    public void OnSelect(bool selected)
    {
        OnHover(selected);
    }

    public int GetPlayerID()
    {
        // Returns -1 when the row has no lobby character.
        return _lobbyCharacter != null ? _lobbyCharacter.PlayerID : -1;
    }

    public void SetPlayerLeft()
    {
        // The references are cleared before EnableButton so it sees an empty row. Alpha 0 hides
        // the row without deactivating it.
        _player = null;
        _lobbyCharacter = null;
        GetComponent<UIWidget>().alpha = 0f;
        EnableButton(false);
        playerLeft = true;
    }

    public void Update()
    {
        // Only human entries in an online room have a live ping. Bots and couch players keep the
        // icon set by SetPlayer or SetLobbyCharacter.
        if (NetworkManager.InRoom && _lobbyCharacter != null && !_lobbyCharacter.isBot)
        {
            SetPingIndicator(_lobbyCharacter.lastPing);
        }
    }

    /// <summary>
    /// Negative codes select icons that are not about the network; 1 to 3 are ping strengths from
    /// low to strong.
    /// </summary>
    public const int SPRITE_BOT = -2;
    public const int SPRITE_COUCH = -1;
    public const int SPRITE_LOW_PING = 1;
    public const int SPRITE_MED_PING = 2;
    public const int SPRITE_HIGH_PING = 3;

    public void SetPingIndicator(int strength)
    {
        if (latencySprite == null || _lobbyCharacter == null)
        {
            return;
        }

        // Any value outside these codes hides the latency icon instead of choosing a sprite.
        switch (strength)
        {
            case SPRITE_HIGH_PING:
                latencySprite.spriteName = "latencyStrong";
                break;
            case SPRITE_MED_PING:
                latencySprite.spriteName = "latencyMedium";
                break;
            case SPRITE_LOW_PING:
                latencySprite.spriteName = "latencyLow";
                break;
            case SPRITE_COUCH:
                latencySprite.spriteName = "couchIcon";
                break;
            case SPRITE_BOT:
                // The bot icon name is built from the character's AI difficulty, so each
                // difficulty needs its own sprite.
                latencySprite.spriteName = "bot" + _lobbyCharacter.GetAIDifficulty();
                break;
            default:
                latencySprite.enabled = false;
                break;
        }
    }

    public void UpdateChatIcon(LobbyCharacter.ChatTalkingMode mode)
    {
        // Headset and Kinect talking share one icon; modes not listed leave the icon as it is.
        switch (mode)
        {
            case LobbyCharacter.ChatTalkingMode.NotTalking:
                micSprite.enabled = false;
                break;
            case LobbyCharacter.ChatTalkingMode.TalkingOverHeadset:
                micSprite.spriteName = "micIcon";
                micSprite.enabled = true;
                break;
            case LobbyCharacter.ChatTalkingMode.Muted:
                micSprite.spriteName = "micIconMuted";
                micSprite.enabled = true;
                break;
            case LobbyCharacter.ChatTalkingMode.MutedTalking:
                micSprite.spriteName = "micIconMutedTalking";
                micSprite.enabled = true;
                break;
            case LobbyCharacter.ChatTalkingMode.TalkingOverKinect:
                micSprite.spriteName = "micIcon";
                micSprite.enabled = true;
                break;
            case LobbyCharacter.ChatTalkingMode.NotInChatSystem:
                micSprite.enabled = false;
                break;
        }
    }

    public void CheckInUse()
    {
        // A row bound to neither a player nor a lobby character is made invisible and cannot be
        // selected.
        var inUse = _player != null || _lobbyCharacter != null;
        if (!inUse)
        {
            GetComponent<UIWidget>().alpha = 0f;
            EnableButton(false);
        }
    }
}
