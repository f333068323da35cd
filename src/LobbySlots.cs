/*
 * Drives the lobby's player slots, which are held in the sibling ObjectList and indexed in step
 * with LobbyCharacter.characters, so slot i shows character i. UpdateSlots runs on every
 * LobbyController slot change and after each player-count change, and rewrites each slot from its
 * character's state. Closed slots show join prompts, profile-select slots show a list of
 * neighbouring profiles, and ready slots get colour, team, level, wins, kick votes and an
 * edit-profile button. Other methods toggle key navigation and colliders, the host icon and slot
 * animations, and LateUpdate rewrites the team-switch hint each frame while it is enabled. The
 * whole panel is shown and hidden through the parent's position and alpha tweens, driven by a
 * coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InControl;

public class LobbySlots : MonoBehaviour
{
    /// <summary>
    /// Holds the slot GameObjects; its slot count bounds every per-slot loop, so
    /// LobbyCharacter.characters must have at least that many entries.
    /// </summary>
    private ObjectList _objectList;

    public UILabel switchTeamsLabel;
    /// <summary>
    /// Both tweens sit on the parent and move or fade the whole slot panel; _tweeningLobbySlots
    /// keeps a second show/hide coroutine from running alongside the first.
    /// </summary>
    private TweenPosition _tweenPosition;
    private TweenAlpha _tweenAlpha;
    private bool _tweeningLobbySlots;

    public int largeFontSize = 28;
    public int smallFontSize = 28;

    /// <summary>
    /// Starts at 4 and is applied in Start; the layout branches compare it with 4 and 6.
    /// </summary>
    private int _playerCount = 4;

    protected void Awake()
    {
        _objectList = GetComponent <ObjectList>();
        _tweenPosition = transform.parent.GetComponent<TweenPosition>();
        _tweenAlpha = transform.parent.GetComponent<TweenAlpha>();
        switchTeamsLabel.enabled = false;
    }

    protected void Start()
    {
        LobbyController lobbyControl = LobbyController.Instance;
        lobbyControl.OnSlotChange += UpdateSlots;
        // Marks the panel as shown, so a first ActivateLobbySlots(true) is ignored and only a
        // change to false starts a tween.
        _visible = true;
        UpdatePlayerCount(_playerCount);
    }

    public void UpdatePlayerCount(int newCount)
    {
        if (_objectList == null)
        {
            // Fetched here as well in case this runs before Awake has set it.
            _objectList = GetComponent<ObjectList>();
        }

        _playerCount = newCount;
        // Rebuilds the slot objects for the new count before they are refreshed.
        _objectList.Init(_playerCount,true);

        UpdateSlots();

        if( LobbyController.trainingMode )
        {
            // In training only the first slot stays visible.
            HideSlotsForTraining(true);
        }
    }

    void UpdateInvertedStatus(int playerNum)
    {
        LobbyCharacter lobbyChar = LobbyCharacter.characters[playerNum];
        UILabel label = _objectList.slots[playerNum].GetComponentInChildren<LobbyPlayerSlot>().invertedLabel;
        string platformEmoteString;

        // The button prefix starts from the platform default; a Steam controller forces the Steam
        // style, and a Unity-driven device uses its profile's style.
        ControllerEmoteButton.ControllerEmoteType emoteType = ControllerEmoteButton.PlatformEmoteType();
        UnityInputDevice unityInputDevice = lobbyChar.Controller as UnityInputDevice;


        if ( lobbyChar.Controller is SteamControllerInputDevice )
        {
            emoteType = ControllerEmoteButton.ControllerEmoteType.Steam;
        }
        else
        if ( unityInputDevice != null )
        {
            emoteType = unityInputDevice.Profile.emoteType;
        }

        platformEmoteString = ControllerEmoteButton.PlatformModifier( emoteType );

        // Keyboard, remote, pre-join dummy and controller-less characters get an empty label; the
        // rest show the prefix followed by the on or off text.
        if ( lobbyChar.keyboardPlayer || lobbyChar.Remote || lobbyChar.Controller == InputDevice.Null || lobbyChar.prejoinDummyCharacter )
        {
            label.text = string.Empty;
        }
        else if (lobbyChar.Inverted)
        {
            label.text = platformEmoteString + I2.Loc.ScriptLocalization.Menu_Lobby_PlayerSlot_InvertOn;
        }
        else
        {
                label.text = platformEmoteString + I2.Loc.ScriptLocalization.Menu_Lobby_PlayerSlot_InvertOff;
        }

        // With six or more slots the label gets smaller anchor offsets.
        if (_playerCount >= 6)
        {
            label.topAnchor.absolute = 25;
            label.bottomAnchor.absolute = 5;
        }
        else
        {
            label.topAnchor.absolute = 36;
            label.bottomAnchor.absolute = 10;
        }
    }

    void LateUpdate()
    {
        if (switchTeamsLabel.enabled)
        {
            // These defaults stay as they are for a Steam controller; other controllers get the
            // platform prefix, and keyboards get the bound switch keys.
            string leftTrigger      = "(LBs)";
            string rightTrigger     = "(RBs)";

            // steam controller has left trigger animation - non-steam knows what's assigned
            
            if ( ControllerEmoteButton.EmoteType == ControllerEmoteButton.ControllerEmoteType.Steam && ControllerEmoteButton.UsingController )
            {
                // nothing but the left trigger animation
            }
            else
            if (ControllerEmoteButton.UsingController)
            {
                leftTrigger             = ControllerEmoteButton.PlatformModifier() + "(LBs)";
                rightTrigger            = ControllerEmoteButton.PlatformModifier() + "(RBs)";
            }
            else
            {
                leftTrigger             = KeyboardProfile.SwitchLKeyString();
                rightTrigger            = KeyboardProfile.SwitchRKeyString();
            }
            // The localized text takes the left key in {0} and the right key in {1}.
            switchTeamsLabel.text = string.Format(I2.Loc.ScriptLocalization.Menu_Lobby_Players_SwitchTeams, leftTrigger, rightTrigger);
        }
    }

    public void UpdateNameFontForAll()
    {
        for (int i = 0; i < _objectList.slots.Length; ++i)
        {
            LobbyPlayerSlot lps = _objectList.slots[i].GetComponentInChildren<LobbyPlayerSlot>();
            // Fonts are reapplied to every name label before the texts are rewritten.
            lps.nameLabel.SetFont();
        }
        UpdateSlots();
    }

    public void UpdateSlots()
    {
        // Nothing is drawn until the characters array exists; after that, every slot index is
        // assumed to be valid in it.
        if (LobbyCharacter.characters == null)
            return;

        for (int i = 0; i < _objectList.slots.Length; ++i)
        {
            LobbyCharacter lobbyChar = LobbyCharacter.characters[i];
            LobbyPlayerSlot slot = _objectList.slots[i].GetComponentInChildren<LobbyPlayerSlot>();
            UILabel name = slot.nameLabel;
            UnityInputDevice unityInputDevice = LobbyCharacter.characters[i].Controller as UnityInputDevice;

            name.symbolStyle = NGUIText.SymbolStyle.Normal;

            // A closed slot has no player. It shows which input can join it, chosen from the
            // CanJoin flags in localState, and the host icon is turned off.
            if (lobbyChar.Closed)
            {
                SetHostIcon(i, false);

                bool joinWithController = (lobbyChar.localState & LobbyCharacter.LocalState.CanJoinController) != 0;
                bool joinWithKeyboard = (lobbyChar.localState & LobbyCharacter.LocalState.CanJoinKeyboad) != 0;

                bool cloneController = false;

                // In training mode with more than one input device, the slot shows the combined
                // controller-and-keyboard prompt even if its flags say otherwise.
                if( LobbyController.trainingMode && InputManager.Devices.Count > 1 )
                {
                    cloneController = true;
                    joinWithController = true;
                }

                string joinString = string.Empty;

                // The join button text is built only for Unity or XInput devices. With any other
                // controller it stays empty, and the controller prompts below then leave the name
                // text unchanged.
                if (unityInputDevice != null)
                {
                    joinString = ControllerEmoteButton.PlatformModifier(unityInputDevice.Profile.emoteType) + "(A)";
                }
                else if ( LobbyCharacter.characters[i].Controller is XInputDevice )
                {
                    joinString = ControllerEmoteButton.PlatformModifier(ControllerEmoteButton.ControllerEmoteType.Xbox360) + "(A)";
                }

                // A Steam controller that is not a Unity device skips all prompt branches and
                // keeps its current text.
                if (unityInputDevice == null && lobbyChar.Controller is SteamControllerInputDevice)
                {
                    // nothing, steam handles it under keycodes
                }
                else
                if (joinWithController && joinWithKeyboard || cloneController)
                {
                    if (joinString != string.Empty)
                    {

                        // The localized text gets the jump key in {0}, and its (A) token is
                        // replaced with the device's button text, a prefix followed by (A).
                        name.text = string.Format( I2.Loc.ScriptLocalization.Menu_Lobby_PlayerSlot_JoinControllerKeyboard,  KeyboardProfile.JumpKeyString()).Replace("(A)",joinString);
                    }
                }
                else if (joinWithController)
                {
                    if (joinString != string.Empty)
                    {
                        name.text = I2.Loc.ScriptLocalization.Menu_Lobby_PlayerSlot_JoinController.Replace("(A)", joinString);
                    }
                }
                else if (joinWithKeyboard)
                {
                    name.text = string.Format(I2.Loc.ScriptLocalization.Menu_Lobby_PlayerSlot_JoinKeyboard, KeyboardProfile.JumpKeyString());
                }
                else if( ! NetworkManager.InRoom )
                {
                    name.text = OnlineMenu.Instance != null && OnlineMenu.Instance.creatingRoom ? I2.Loc.ScriptLocalization.Menu_Lobby_LobbySlot_SlotClosed : I2.Loc.ScriptLocalization.Menu_Lobby_PlayerSlot_ConnectController;
                }
                else
                {
                    name.text = I2.Loc.ScriptLocalization.Menu_Lobby_PlayerSlot_Empty;
                }

                slot.EnableSelectProfileLabel(false);
                slot.chatLabel.text = string.Empty;
            }
            else if (lobbyChar.localState == LobbyCharacter.LocalState.ProfileSelect)
            {
                // Symbol rendering is turned off for the profile list, and with more than four
                // slots the select label gets a smaller offset of -20 instead of -32.
                name.symbolStyle = NGUIText.SymbolStyle.None;
                ProfileSelect(lobbyChar, name);

                int selectProfileOffset = -32;
                if ( _playerCount > 4 )
                {
                    selectProfileOffset = -20;
                }

                slot.EnableSelectProfileLabel(true, selectProfileOffset);
            }
            else if (lobbyChar.Local)
            {
                name.text = lobbyChar.Name;
                UpdateInvertedStatus(i);
            }
            else if (lobbyChar.Remote)
            {
                name.text = lobbyChar.Name;
                UpdateInvertedStatus(i);
            }

            // Ready slots get the full display; a slot in profile select takes the empty-slot
            // branch below even when ready.
            if ( lobbyChar.Ready && lobbyChar.localState != LobbyCharacter.LocalState.ProfileSelect)
            {
                // Names keep the symbol rendering set at the top of the loop only for
                // screencheatGuest characters.
                if (!lobbyChar.screencheatGuest)
                {
                    name.symbolStyle = NGUIText.SymbolStyle.None;
                }

                slot.slotted = true;
                slot.lobbyCharacter = lobbyChar;

                slot.TutorialText();                
                slot.EnableSelectProfileLabel(false);

                slot.backgroundSprite.color = lobbyChar.color;

                // The team marker is shown only when a game mode is set and that mode uses teams.
                slot.teamSprite.enabled = LobbyController.Instance.GameMode != null ? LobbyController.Instance.GameMode.info.useTeams : false;
                slot.teamSprite.color = lobbyChar.teamColor;

                name.effectStyle = UILabel.Effect.Shadow;
                name.fontSize = largeFontSize;
                name.color = Color.white;

                // The disconnected marker appears only for a local, non-dummy player whose
                // controller is null or the null device.
                slot.controllerDisconnected.SetActive(!lobbyChar.prejoinDummyCharacter && lobbyChar.Local && (lobbyChar.Controller == null || lobbyChar.Controller == InputDevice.Null));

                // The level label is shown for non-dummy players when level progression is on.
                // Bots also take this branch and get the same name offset of 70, but the label
                // stays hidden for them.
                if ((ConventionModeOptions.UseLevelProgression && !lobbyChar.prejoinDummyCharacter) || lobbyChar.isBot)
                {
                    slot.levelLabel.gameObject.SetActive(!lobbyChar.isBot);
                    slot.levelLabel.text = string.Format("{0}",lobbyChar.profile.level);
                    slot.levelLabel.color = lobbyChar.color;
                    name.leftAnchor.absolute = 70;
                }
                else                
                {
                    // Without a level, the name gets a font size of 60 and a left offset of 15.
                    name.fontSize = (int)(60);
                    name.leftAnchor.absolute = 15;
                    slot.levelLabel.gameObject.SetActive(false);
                }

                slot.botIcon.enabled = lobbyChar.isBot;
                if ( lobbyChar.isBot )
                {
                    // The bot icon sprite is named "bot" followed by the AI difficulty value.
                    slot.botIcon.spriteName = "bot" + lobbyChar.GetAIDifficulty();
                }

                if( lobbyChar.prejoinDummyCharacter )
                {
                    slot.winsLabel.text = string.Empty;
                }
                else
                {
                    slot.winsLabel.text = string.Format("(TROPHY) {0}", lobbyChar.wins);
                }

                // Votes show only once someone has voted and more than one vote is needed; two
                // votes out of three needed reads "(KICKVOTES) 2/3".
                int numKicksRequired = PlayerOptions.MajorityVotesRequiredToKick;
                if (lobbyChar.kickVotes.Count > 0 && numKicksRequired > 1)
                {
                    slot.kickVotesLabel.enabled = true;
                    slot.kickVotesLabel.text = string.Format("(KICKVOTES) {0}/{1}", lobbyChar.kickVotes.Count, numKicksRequired);
                }
                else
                {
                    slot.kickVotesLabel.enabled = false;
                }

                // Four or fewer slots give the name a taller band, -70 to 70, than larger lobbies,
                // -28 to 33.
                if ( _playerCount <= 4 )
                {
                    name.topAnchor.absolute = -70;
                    name.bottomAnchor.absolute = 70;
                }
                else
                {
                    name.topAnchor.absolute = -28;
                    name.bottomAnchor.absolute = 33;
                }

                var profileButton = slot.editProfileButton;
                var profileButtonSprite = profileButton.GetComponent<UISprite>();

                // Local players get an active edit-profile button, but its button and click sound
                // are enabled only for keyboard players; controller players see a hint built from
                // their device's button prefix.
                if (lobbyChar.Local)
                {
                    profileButton.gameObject.SetActive(true);
                    profileButton.GetComponent<BoxCollider>().enabled = true;
                    profileButtonSprite.alpha = 1f;
                    // The sprite's bottom offset changes only when there are more than six slots.
                    if (_playerCount > 6)
                    {
                        profileButtonSprite.bottomAnchor.absolute = -27;
                    }
                    else
                    {
                        profileButtonSprite.bottomAnchor.absolute = -42;
                    }
                    profileButton.enabled = lobbyChar.keyboardPlayer;
                    profileButton.GetComponent<UIPlaySound>().enabled = lobbyChar.keyboardPlayer;
                    UILabel profileLabel = profileButton.GetComponentInChildren<UILabel>();

                    if (lobbyChar.keyboardPlayer)
                    {
                        profileLabel.text = I2.Loc.ScriptLocalization.Menu_Lobby_PlayerSlot_EditKeyboard;
                    }
                    else
                    {
                        ControllerEmoteButton.ControllerEmoteType emoteType = ControllerEmoteButton.PlatformEmoteType();

                        if ( unityInputDevice != null )
                        {
                            emoteType = unityInputDevice.Profile.emoteType;
                        }
                        profileLabel.text = ControllerEmoteButton.PlatformModifier(emoteType) + I2.Loc.ScriptLocalization.Menu_Lobby_PlayerSlot_EditController;
                    }


                    // During matchmaking the label is restyled: with locked slots it reads as
                    // locked on the highlight sprite, otherwise it returns to white text on the
                    // default sprite.
                    if ( NetworkManager.IsMatchmaking )
                    {
                        if ( OnlineMenu.MatchmakingLockedSlots )
                        {
                            profileLabel.text               = I2.Loc.ScriptLocalization.Menu_Lobby_OnlineMenu_Matchmaking_SlotLocked;
                            profileLabel.color              = Color.black;
                            profileLabel.effectStyle        = UILabel.Effect.None;
                            profileButton.normalSprite      = "MenuButtonHighlight";
                        }
                        else
                        {
                            profileLabel.color              = Color.white;
                            profileLabel.effectStyle        = UILabel.Effect.Shadow;
                            profileButton.normalSprite      = "MenuButtonDefault";
                        }
                    }
                }
                else if (lobbyChar.prejoinDummyCharacter || lobbyChar.isBot)
                {
                    slot.editProfileButton.gameObject.SetActive(true);

                    UILabel profileLabel = slot.editProfileButton.GetComponentInChildren<UILabel>();
                    if (lobbyChar.prejoinDummyCharacter)
                    {
                        if ( NetworkManager.IsMatchmaking && !OnlineMenu.InPreJoinLobby )
                        {
                            profileLabel.text = lobbyChar.mmPartyLeader ? I2.Loc.ScriptLocalization.Matchmaking_Party_PartyLeader : I2.Loc.ScriptLocalization.Matchmaking_Party_PartyMember;
                        }
                        else
                        {
                            profileLabel.text = I2.Loc.ScriptLocalization.Menu_Lobby_PreJoin_AlreadyPlaying;
                        }
                    }
                    else
                    {
                        bool joinWithController = (lobbyChar.localState & LobbyCharacter.LocalState.CanJoinController) != 0;
                        bool joinWithKeyboard = (lobbyChar.localState & LobbyCharacter.LocalState.CanJoinKeyboad) != 0;
                        string joinString = string.Empty;

                        // With both flags the prompt reads as the jump key, a slash, then the
                        // controller prefix and (A).
                        if ( joinWithController && joinWithKeyboard )
                        {
                            // this is dumb, 2-player has "jump or jump?"
                            joinString = KeyboardProfile.JumpKeyString() + " / " + ControllerEmoteButton.PlatformModifier() + "(A)";
                        }
                        else
                        if ( joinWithKeyboard )
                        {
                            joinString = KeyboardProfile.JumpKeyString();
                        }
                        else
                        if ( joinWithController )
                        {
                            joinString = ControllerEmoteButton.PlatformModifier() + "(A)";
                        }
                        // During matchmaking, or when neither flag is set, the bot's label is
                        // empty.
                        if( ! NetworkManager.IsMatchmaking && ( joinWithController || joinWithKeyboard ) )
                        {
                            profileLabel.text =  string.Format( I2.Loc.ScriptLocalization.Menu_Bots_LobbySlot_Join, joinString );
                        }
                        else
                        { 
                        profileLabel.text = string.Empty;
                    }
                    }
                    slot.editProfileButton.GetComponent<BoxCollider>().enabled = false;
                    profileButtonSprite.alpha = 1f;
                }
                else
                {
                    slot.editProfileButton.gameObject.SetActive(false);                    
                }
            }
            else
            {
                // Slots without a ready player, or in profile select, are reset to an unowned,
                // dark background with the extra labels and the edit button hidden.
                slot.controllerDisconnected.SetActive(false);

                slot.slotted = false;
                slot.lobbyCharacter = null;
                

                slot.tutorialAlpha.gameObject.SetActive(false);
                slot.botIcon.enabled = false;
                slot.hoverFrame.SetActive(false);
                // Each channel is 15/255, a near-black background.
                slot.backgroundSprite.color = new Color(15f / 255f, 15f / 255f, 15f / 255f);

                name.fontSize = (int)(smallFontSize);
                name.leftAnchor.absolute = 15;

                slot.levelLabel.gameObject.SetActive(false);
                slot.kickVotesLabel.enabled = false;
                slot.teamSprite.enabled = false;

                if (_playerCount <= 4)
                {
                    name.topAnchor.absolute = -30;
                    name.bottomAnchor.absolute = 30;
                }
                else if (_playerCount > 4)
                {
                    // In larger lobbies a profile-select row uses a top offset of -25 instead of
                    // -5.
                    if (lobbyChar.localState == LobbyCharacter.LocalState.ProfileSelect) {
                        name.topAnchor.absolute = -25;
                    } else {
                        name.topAnchor.absolute = -5;
                    }
                    name.bottomAnchor.absolute = 5;
                }

                slot.invertedLabel.text = string.Empty;

                slot.winsLabel.text = string.Empty;

                slot.editProfileButton.gameObject.SetActive(false);
            }

        }
    }

    public void SetHostIcon(int playerNum, bool on)
    {
        // Indices past the slot count are ignored. This reads LobbyPlayerSlot from the slot object
        // itself, not from its children.
        if (playerNum < _objectList.slots.Length)
        {
            _objectList.slots[playerNum].GetComponent<LobbyPlayerSlot>().EnableHostIcon(on);
        }
    }

    void ProfileSelect(LobbyCharacter lobbyChar, UILabel label)
    {
        string profileString = string.Empty;
        // Up to six slots show two profiles on each side of the current one; more slots show one.
        int neighbourCount = _playerCount <= 6 ? 2 : 1;
        for (int j = -neighbourCount; j <= neighbourCount; ++j)
        {
            // Index 0 is the create-profile entry and index n is profile n-1; other indices give a
            // blank row. For example, profileIndex 0 with two neighbours gives two blank rows,
            // then Create, then profiles 0 and 1.
            int index = lobbyChar.profileIndex + j;
            // Rows dim with distance, since every channel is divided by 1+|j|: half strength one
            // step out and a third two steps out.
            Color color = Color.white / (1 + Mathf.Abs(j));
            string name = string.Empty;
            if (index == 0)
            {
                name = I2.Loc.ScriptLocalization.Menu_Lobby_PlayerSlot_CreateProfile;
            }
            if (index > 0 && index < Profile.profiles.Count + 1)
            {
                name = Profile.profiles[index - 1].name;
            }
            // Every row but the last ends with a newline; showing 2 a side gives five rows, from j
            // -2 to 2.
            profileString += string.Format("[{0}]{1}[-]{2}", LobbyChat.ColToHex(color), name.ToUpper(), j < neighbourCount / 1 ? "\n" : string.Empty);
        }

        label.text = profileString;
    }

    public void TriggerFeedbackForPlayer(int playerNum)
    {
        // Only ready characters get feedback; the component is read from the slot object itself.
        if (LobbyCharacter.characters[playerNum].Ready)
        {
            _objectList.slots[playerNum].GetComponent<LobbyPlayerSlot>().TriggerPlayerFeedback();
        }
    }

    public void PlayJoinedAnimationForPlayer(int playerNum)
    {
        // Checks the list, the bounds and the slot for null, so it can be called before the slots
        // are built.
        if (_objectList != null && playerNum < _objectList.slots.Length && _objectList.slots[playerNum] != null)
        {
            LobbyPlayerSlot lps = _objectList.slots[playerNum].GetComponentInChildren<LobbyPlayerSlot>();
            if (lps != null)
            {
                lps.PlayJoinedAnimation();
            }
        }
    }

    public void ResetKeyNavsAndSelectSlot()
    {
        // Any selected slot is deselected first so that it clears its selected state.
        GameObject selected = UICamera.selectedObject;
        if (selected != null)
        {
            LobbyPlayerSlot item = selected.GetComponent<LobbyPlayerSlot>();
            if (item != null)
            {
                item.OnSelect(false);
            }
        }

        // Navigation is restored only in the lobby and online sub-menus. There, if nothing is
        // selected or the selection's key navigation is off, the first slot is selected.
        if (LobbyController.Instance.CurrentSubMenu == LobbyController.SubMenu.Lobby || LobbyController.Instance.CurrentSubMenu == LobbyController.SubMenu.OnlineMenu)
        {
            //This is required to move to top corner in unity 4.5 + NGUI 3.5
            EnableKeyNavs(true);

            GameObject selection = UICamera.selectedObject;
            if (selection != null)
            {
                UIKeyNavigation navigation = selection.GetComponent<UIKeyNavigation>();
                if (navigation != null && !navigation.enabled)
                {
                    SelectFirstAvailableSlot();
                }
            }
            else
            {
                SelectFirstAvailableSlot();
            }
        }
    }

    public void EnableKeyNavs(bool on)
    {
        if (_objectList == null)
        {
            _objectList = GetComponent<ObjectList>();
        }
        if( LobbyCharacter.characters == null || LobbyCharacter.characters.Length == 0 )
        {
            return;
        }

        for (int i = 0; i < _objectList.slots.Length; ++i)
        {
            LobbyCharacter slot = LobbyCharacter.characters[i];

            // A slot is navigable and clickable only when on is true and its character is ready.
            bool enableKeynav = on && slot.Ready;

            _objectList.slots[i].GetComponent<UIKeyNavigation>().enabled = enableKeynav;
            _objectList.slots[i].GetComponent<Collider>().enabled = enableKeynav;

            // Clearing the selection when its slot is disabled leaves no focus on a slot that
            // cannot be reached.
            if (_objectList.slots[i] == UICamera.selectedObject && !enableKeynav) {
                UICamera.selectedObject = null;
            }

        }
    }

    public GameObject GetFirstSlot()
    {
        if (_objectList == null || _objectList.slots == null || _objectList.slots.Length == 0)
        {
            return null;
        }
        return _objectList.slots[0];
    }

    public void SelectFirstAvailableSlot()
    {
        // Selects slot 0 whether or not its key navigation is enabled.
        UICamera.selectedObject = _objectList.slots[0];
    }

    public void RefreshEmotes()
    {
        // Clears the controller of every closed character.
        foreach (LobbyCharacter lobbyChar in LobbyCharacter.characters)
        {
            if (lobbyChar.Closed)
            {
                lobbyChar.Controller = null;
            }
        }
    }

    private IEnumerator SetControllerNullDelayed(LobbyCharacter lobbyChar)
    {
        yield return null;
        if (lobbyChar.Closed)
        {
            lobbyChar.Controller = null;
        }
    }

    public void HideSlotsForTraining( bool hide = true )
    {
        print( "hide slots for training!" + hide );
        // disable only the other player's slot
        for ( int i = 1; i < _objectList.slots.Length; ++i )
        {
            _objectList.slots[i].GetComponent<UIWidget>().alpha = hide ? 0f : 1;
        }
    }

    public void HideAllSlots( bool hide )
    {
    }

    private bool _visible = true;

    public void ActivateLobbySlots(bool on)
    {
        // Only a change in requested visibility starts the coroutine.
        if (_visible == on)
        {
            return;
        }
        _visible = on;
        StartCoroutine(ActivateLobbySlotsCoroutine());
    }

    IEnumerator ActivateLobbySlotsCoroutine()
    {
        // A coroutine that is already running is left alone; its loop compares against _visible
        // and so picks up the new value.
        if (_tweeningLobbySlots)
        {
            yield break;
        }
        _tweeningLobbySlots = true;
        bool shown = !_visible;
        while (shown != _visible)
        {
            // Waits until neither tween on the parent is still playing.
            while (_tweenAlpha.isActiveAndEnabled || _tweenPosition.isActiveAndEnabled)
            {
                yield return null;
            }
            // Showing plays both tweens forward. Hiding plays them in reverse only when no players
            // are ready; otherwise the panel is not changed on this pass.
            if (_visible)
            {
                _tweenAlpha.PlayForward();
                _tweenPosition.PlayForward();

                _tweenAlpha.ResetToBeginning();
                _tweenPosition.ResetToBeginning();
            }
            else if( LobbyController.PlayersReady == 0 )
            {
                _tweenAlpha.PlayReverse();
                _tweenPosition.PlayReverse();
                _tweenAlpha.ResetToBeginning();
                _tweenPosition.ResetToBeginning();
            }
            shown = _visible;
            // After a one-second pause the flag is cleared, and the loop runs again if _visible
            // changed in the meantime.
            yield return new WaitForSeconds(1f);
            _tweeningLobbySlots = false;
        }
    }

}
