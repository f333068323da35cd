/*
 * A singleton panel of options for one lobby character, used in the lobby and on the post-game
 * screens where GameSystem exists. Activate remembers the focused button, fills in the name and
 * the connected-with label, disables the menu behind it and builds the option rows. Close undoes
 * this for whichever screen opened it. It also runs the kick vote: VoteToKickPlayer records the
 * local vote and raises OnVoteToKickPlayer, which Start binds to GameSystem or LobbyController.
 * VoteToKickPlayerInternal counts incoming votes and makes the local player leave once a majority
 * is reached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerOptions : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awoken instance wins.
    /// </summary>
    public static PlayerOptions Instance { get; private set; }

    private PlayerOptionsOptionsList optionsList;

    public UILabel playerName;
    public LobbyCharacter lobbyCharacter;
    public GameObject botIcon;
    public GameObject invokingButton;
    public int playerID = -1;

    private TweenPosition _windowTween;
    private TweenAlpha _alphaTween;

    public UILabel connectedWithLabel;

    /// <summary>
    /// Bound in Start to GameSystem's handler when a GameSystem exists, otherwise to
    /// LobbyController's.
    /// </summary>
    private System.Action<int> OnVoteToKickPlayer;

    public static bool CanConfirm
    {
        get
        {
            // True only while the confirm button is active, which InitList does only for editable
            // bots. Throws if Instance is null.
            return Instance.optionsList != null && Instance.optionsList.confirmButton != null && Instance.optionsList.confirmButton.activeSelf;
        }
    }

    void Awake()
    {
        Instance = this;

        optionsList = GetComponentInChildren<PlayerOptionsOptionsList>();
        _windowTween = GetComponent<TweenPosition>();
        _alphaTween = GetComponent<TweenAlpha>();
    }

    void Start()
    {
        if (LobbyController.Instance != null)
        {
            LobbyController.Instance.OnClosePlayerOptions += Close;
        }
        if (GameSystem.Instance != null)
        {
            OnVoteToKickPlayer += GameSystem.Instance.VoteToKickPlayer;
        }
        else if(LobbyController.Instance != null)
        {
            OnVoteToKickPlayer += LobbyController.Instance.VoteToKickPlayer;
        }
        // Hidden after the subscriptions are made, so Update does not run until Activate.
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        // Unsubscribes from the same source Start chose, as long as that singleton still exists.
        if (GameSystem.Instance != null)
        {
            OnVoteToKickPlayer -= GameSystem.Instance.VoteToKickPlayer;
        }
        else if (LobbyController.Instance != null)
        {
            OnVoteToKickPlayer -= LobbyController.Instance.VoteToKickPlayer;
        }
    }

    protected void Update()
    {
        // Escape closes the panel only in-game, and only while no confirm prompt is showing.
        if (GameSystem.Instance != null)
        {
            if (!ConfirmPrompt.IsActive)
            {
                if (InputManagerController.IsEscapeKeyDown())
                {
                    Close();
                }
            }
        }
    }

    public void Activate(LobbyCharacter character)
    {
        gameObject.SetActive(true);

        if (LobbyController.Instance != null)
        {
            LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.PlayerOptions;
            LobbyController.Instance.SetMainMenuEnabled(false);
        }
        if (GameSystem.Instance != null)
        {
            if (GameSystem.Instance.state == GameSystem.GameState.Scoreboard)
            {
                ScoreboardScreen.Instance.Active = false;
                ScoreboardScreen.Instance.EnableButtons(false);
            }
            else
            {
                EndGameScreen.Instance.EnableButtons(false);
                GameSystem.Instance.state = GameSystem.GameState.GameOverPlayerOptions;
            }
        }

        // Remembered so Close can give focus back to the button that opened the panel.
        invokingButton = UICamera.selectedObject;

        lobbyCharacter = character;
        playerName.text = character.Name;
        playerID = character.PlayerID;

        if (!lobbyCharacter.isBot)
        {
            playerName.enabled = true;
            botIcon.SetActive(false);

            List<LobbyCharacter> otherChars = LobbyCharacter.GetLobbyCharactersWithPlayerID(character.PlayerID);
            connectedWithLabel.gameObject.SetActive(NetworkManager.InRoom && otherChars != null && otherChars.Count > 1);

            if (connectedWithLabel.gameObject.activeSelf)
            {
                // The flag puts ", " between names. Example: A, B and C share a player ID and A is
                // opened, so the label reads "B, C". Characters named the same as the opened one
                // are left out.
                bool first = false;
                connectedWithLabel.text = string.Empty;

                foreach (LobbyCharacter otherChar in otherChars)
                {
                    if (otherChar.Name != character.Name)
                    {
                        if (!first)
                        {
                            first = true;
                        }
                        else
                        {
                            connectedWithLabel.text += ", ";
                        }
                        connectedWithLabel.text += otherChar.Name;
                    }
                }
            }
        }
        else
        {
            connectedWithLabel.gameObject.SetActive(false);
            // The bot's name label shows when UGC is restricted, this client is not the authority,
            // or a game is running; otherwise it is hidden.
            playerName.enabled = (LobbyController.ugcRestricted || !NetworkManager.IsAuthority || GameSystem.Instance != null);
            botIcon.SetActive(true);
        }

        _windowTween.ResetToBeginning();
        _alphaTween.ResetToBeginning();
        _windowTween.PlayForward();
        _alphaTween.PlayForward();

        BlackDefocus.In(GetComponent<UIWidget>().depth, -1f, -1f, 0.6f);

        optionsList.InitList();
        optionsList.SelectFirst();

        // The Hover state on the first option is applied one frame later through the coroutine.
        StartCoroutine(HighlightFirstNextFrame());
    }

    private IEnumerator HighlightFirstNextFrame()
    {
        yield return null;

        GameObject firstSlot = optionsList.GetSlot(0);
        if(firstSlot != null)
        {
            firstSlot.GetComponent<UIButton>().state = UIButtonColor.State.Hover;
        }
    }

    /// <summary>
    /// True for the local human player and for any human outside a room; false for bots and when no
    /// character is set.
    /// </summary>
    public bool HideFullPlayerOptions
    {
        get
        {
            if (lobbyCharacter != null)
            {
                if (!lobbyCharacter.isBot && IsPlayerSelf(lobbyCharacter.PlayerID))
                {
                    return true;
                }
                return !lobbyCharacter.isBot && !NetworkManager.InRoom;
            }
            return false;
        }
    }

    public void Close()
    {
        // While the options list is validating, the panel refuses to close.
        if (optionsList.validating)
        {
            return;
        }

        gameObject.SetActive(false);
        // -1 marks that no character is shown.
        playerID = -1;
        optionsList.Clear();
        // Focus returns to the opening button only for controller users.
        if (ControllerEmoteButton.UsingController && invokingButton)
        {
            UICamera.selectedObject = invokingButton;
        }

        if (GameSystem.Instance != null)
        {
            if (GameSystem.Instance.state == GameSystem.GameState.Scoreboard)
            {
                ScoreboardScreen.Instance.Active = true;
                ScoreboardScreen.Instance.EnableButtons(true);
                BlackDefocus.SetDepth(ScoreboardScreen.Instance.GetComponent<UIWidget>().depth);

                if (invokingButton == null)
                {
                    ScoreboardScreen.Instance.HighlightFirst();
                }
            }
            else
            {
                EndGameScreen.Instance.EnableButtons(true);
                GameSystem.Instance.state = GameSystem.GameState.GameOver;
                BlackDefocus.Out();

                // The first end-game entry is highlighted when there is no opening button, or when
                // that button is a score slot whose player has left.
                ScoreSlot invokingSlot = invokingButton != null ? invokingButton.GetComponent<ScoreSlot>() : null;
                if (invokingButton == null || (invokingSlot != null && invokingSlot.playerLeft))
                {
                    EndGameScreen.Instance.HighlightFirst();
                }
            }
        }
        else if (LobbyController.Instance != null)
        {
            LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.None;
            LobbyController.Instance.SetMainMenuEnabled(true);
            BlackDefocus.Out();
        }
    }

    public bool IsPlayerSelf(int id)
    {
        return id == NetworkManager.LocalID;
    }

    public bool IsPlayerMasterClient(int id)
    {
        return id == NetworkManager.MasterClientID;
    }

    public GameObject KickButton
    {
        get
        {
            return optionsList.kickButton;
        }
    }

    private static int NumPlayers
    {
        get
        {
            return NetworkManager.playerList.Count;
        }
    }

    public static int MajorityVotesRequiredToKick
    {
        get
        {
            // Examples: 0 to 2 players need 1 vote; 3 need 2; 4 need 3; 5 need 3; 6 need 4.
            return NumPlayers <= 2 ? 1 : (NumPlayers / 2) + 1;
        }
    }

    /// <summary>
    /// hasVotedAgainst stops the local player voting twice against the same character. A repeat
    /// vote shows an error prompt instead and leaves the panel open.
    /// </summary>
    public void VoteToKickPlayer(int playerID)
    {
        LobbyCharacter target = LobbyCharacter.GetLobbyCharacterWithPlayerID(playerID);

        if (!target.hasVotedAgainst)
        {
            target.hasVotedAgainst = true;
            if (OnVoteToKickPlayer != null)
            {
                OnVoteToKickPlayer(playerID);
            }
            Instance.Close();
        }
        else
        {
            ConfirmPrompt.ShowInfo(I2.Loc.ScriptLocalization.Menu_PlayerOptions_KickError, KickButton, GameSystem.Instance != null ? GetComponent<UIWidget>().depth : -1);
        }
    }

    /// <summary>
    /// Adds the voter to the target's kickVotes. Only the client whose own ID is the target acts on
    /// reaching the threshold; with exactly two players one vote is enough. The vote's expiry is
    /// then handed to GameSystem if it exists, otherwise to LobbyController.
    /// </summary>
    public void VoteToKickPlayerInternal(int voterPlayerID, int targetPlayerID)
    {
        LobbyCharacter target = LobbyCharacter.GetLobbyCharacterWithPlayerID(targetPlayerID);
        if (target != null)
        {
            target.kickVotes.Add(voterPlayerID);

            if (target.kickVotes.Count >= MajorityVotesRequiredToKick || NumPlayers == 2)
            {
                if (targetPlayerID == NetworkManager.LocalID)
                {
                    GetKicked();
                }
            }
            if (GameSystem.Instance == null)
            {
                if (LobbyController.Instance != null)
                {
                    LobbyController.Instance.KickVoteExpiry(target, voterPlayerID);
                }
            }
            else
            {
                GameSystem.Instance.KickVoteExpiry(target, voterPlayerID);
            }
        }
    }

    /// <summary>
    /// Removes this player's vote from every character's kickVotes.
    /// </summary>
    public static void RetractVotesByPlayer(int playerID)
    {
        foreach (LobbyCharacter lc in LobbyCharacter.characters)
        {
            lc.kickVotes.Remove(playerID);
        }
    }

    /// <summary>
    /// Sets the kicked flag, bans the player from the room through OnlineMenu, then leaves the
    /// room.
    /// </summary>
    public void GetKicked()
    {
        LobbyController.KickedByHost = true;
        OnlineMenu.Instance.BanFromRoom();
        NetworkManager.LeaveRoom();
    }

    public void ConfirmPlayerOptions()
    {
        AudioManager.ClickSound();
        // The panel closes only if the bot name passes validation, since CompleteSaveBotOptions is
        // what calls Close.
        optionsList.SaveBotOptions();
    }
}
