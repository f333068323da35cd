/*
 * Holds per-slot lobby state (profile, controller, readiness, network owner, votes) for each entry
 * in the shared static characters array. Static helpers scan that array for lookups, counts,
 * renaming and clearing of slots. Reset returns a slot to its closed, empty defaults, and
 * SetReady, SetOnlinePlayer and SetDummyPreJoinPlayer reopen it. SetController stores the input
 * device and rebinds any Player using this character, while ControllerDisconnected drops it. The
 * static constructor remaps PlayerIDs when the network reports an online index change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using InControl;
using UnityEngine;

public class LobbyCharacter
{
    /// <summary>
    /// Most static helpers iterate this without null checks, so it must be assigned and filled
    /// before they run; CharactersReady and the two ValidateControllers methods tolerate a null
    /// array.
    /// </summary>
    public static LobbyCharacter[] characters;
    /// <summary>
    /// This character is a local player wanting to join the game, but we haven't verified this yet.
    /// It's something that a non-authority player (AKA client) does.
    /// It's up to the authority player to verify the join, and set localRequest back to false.
    /// </summary>
    public bool localRequest;
    /// <summary>
    /// SetReady(true) clears it to None, ProfileSelect replaces it with ProfileSelect, and Reset
    /// clears it.
    /// </summary>
    public LocalState localState;

    public static event Action OnSlotsChanged;

    public event Action<ChatTalkingMode> OnChatModeChanged;
    /// <summary>
    /// Controllet <-> Player assignment is complex:
    /// NetworkStateHandler.RemoteRequestPlayerJoinGameRpc checks if input control is already taken, as well as other checks
    /// and it grants the join, deniyng if controller is not found etc.
    /// ControllerDisconnected and ControllerConnected events we attempt to connect previously disconnected controllers.
    /// </summary>
    public int GamePadId = -1;
    /// <summary>
    /// Written through ChatUserTalkingMode so that OnChatModeChanged fires only on a real change.
    /// </summary>
    private ChatTalkingMode _chatUserTalkingMode;
    /// <summary>
    /// Writing this field directly skips SetController, so keyboardPlayer, GamePadId and the bound
    /// Players are left as they were.
    /// </summary>
    public InputDevice _controller;

    /// <summary>
    /// LobbyCharacter is Local if there is a local player whose controller belongs to us
    /// OR if there is AI belonging to us.
    /// </summary>
    private bool _local;
    /// <summary>
    /// Worked out in SetController; it chooses which inversion setting Inverted reads and writes.
    /// </summary>
    public bool keyboardPlayer;
    public int team;
    public int teamPlayer = -1;
    public Color color;
    public Profile profile = new Profile();
    public int wins;
    public bool hasVotedAgainst;
    public bool isBot;
    /// <summary>
    /// Each character is either bot or a player.
    /// LobbyCharacter always corresponds to a Slot.
    /// isBot can be changed by AddBot or AddPlayer commands.
    /// </summary>
    public bool Local
    {
        // A bot counts as local only when no LobbyController instance exists; a human counts
        // whenever _local is set.
        get { return _local && (!isBot || LobbyController.Instance == null); } 
        private set { _local = value; }
    }
    public bool LocalHuman
    {
        // Unlike Local, this ignores LobbyController and excludes every bot.
        get { return _local && !isBot; }
    }

    public bool Remote
    {
        get
        {
            // A slot that is neither local nor ready counts as neither local nor remote; a
            // pre-join dummy counts as remote.
            return !Local && Ready;
        }
    }

    /// <summary>
    /// Only valid if LobbyCharacter is a player, not a bot.
    /// </summary>
    public bool Ready { get; private set; }

    /// <summary>
    /// Reset sets this to true; SetReady, SetOnlinePlayer and SetDummyPreJoinPlayer clear it.
    /// </summary>
    public bool Closed { get; private set; }

    /// <summary>
    /// Reset leaves this at 0, so closed slots share PlayerID 0.
    /// </summary>
    public int PlayerID { get; private set; }

    public UnityEngine.Color teamColor = new UnityEngine.Color(1f, 0.5f, 1f, 1f);
    public bool screencheatGuest;
    public bool prejoinDummyCharacter;
    public bool mmPartyLeader;
    public int lastPing;
    public int profileIndex = 1;
    public float attemptJoinTime;
    public bool joinSessionInProgress;

    /// <summary>
    /// Cleared by SetOnlinePlayer, Reset and ResetKickVotesForAll.
    /// </summary>
    public readonly List<int> kickVotes = new List<int>();

    public int lastSlotIndex;
    public bool joinedAtEndGame;
	public float timeAfk;

	public AIDifficulty botDifficultyOverride = AIDifficulty.UseDefault;

	public string tutorialText = "";

    public AIDifficulty GetAIDifficulty()
    {
		if(botDifficultyOverride == AIDifficulty.UseDefault)
		{
			// With no override, reads the room's BotDifficulty setting and passes Easy as the
			// default.
			return RoomSetting.GetProperty(RoomSetting.Setting.BotDifficulty, AIDifficulty.Easy);
		}

		return botDifficultyOverride;
    }

    public bool Inverted
    {
        // Controller players read and write profile.inverted; for keyboard players the getter
        // reads ConventionModeOptions.MouseLookInverted while the setter writes
        // profile.invertedMouse.
        get { return (profile.inverted && !keyboardPlayer) || (ConventionModeOptions.MouseLookInverted && keyboardPlayer); }
        set
        {
            if (!keyboardPlayer)
                profile.inverted = value;
            else
                profile.invertedMouse = value;
        }
    }

    public InputDevice Controller
    {
        get { return _controller; }
        set { SetController(value); }
    }

    public void ControllerDisconnected()
    {
        // Uses the InputDevice.Null sentinel rather than null and leaves GamePadId and
        // keyboardPlayer unchanged; each Player bound to this character is then told of the loss
        // and given the Null device.
        _controller = InputDevice.Null;
        
        if (GameSystem.Instance != null && GameSystem.Instance.players != null)
        {
            foreach (Player p in GameSystem.Instance.players)
            {
                if (p != null && p.LobbyCharacter == this)
                {
                    p.ControllerDisconnected(true);
                    p.PlayerInput.SetInputDevice(p.LobbyCharacter.Controller);
                }
            }
        }
    }

    public void SetReady(bool ready)
    {
        // Also reopens the slot and clears the join timestamp; passing false leaves localState
        // untouched.
        Ready = ready;
        Closed = false;
        LastJoinGranted = 0;
        if (ready)
            localState = LocalState.None;
    }

    public void SetOnlinePlayer(int controller)
    {
        PlayerID = controller;
        Closed = false;
        // Offline, every slot set here is local; online, only slots owned by
        // NetworkManager.LocalID are.
        Local = !NetworkManager.InRoom || PlayerID == NetworkManager.LocalID;
        LastJoinGranted = 0;
        kickVotes.Clear();
        
        // Uses the cached ping for this ID if one exists, otherwise 2.
        if( NetworkStateHandler.cachedPings.ContainsKey( controller ) )
        {
            lastPing = NetworkStateHandler.cachedPings[controller];
        }

        else lastPing = 2;
    }

    /// <summary>
    /// Ready and open but not local, so Remote returns true and DummyCharacterCount includes it.
    /// </summary>
    public void SetDummyPreJoinPlayer()
    {
        Local = false;
        Ready = true;
        Closed = false;
        prejoinDummyCharacter = true;        
    }

    public string Name
    {
        get { return profile.name.ToUpper(); }
    }

    public int Ragdoll
    {
        get { return profile.ragdoll; }
        set { profile.ragdoll = value; }
    }

    public ChatTalkingMode ChatUserTalkingMode
    {
        get { return _chatUserTalkingMode; }
        set
        {
            // Assigning the current value again raises no event.
            if (_chatUserTalkingMode != value)
            {
                _chatUserTalkingMode = value;
                if (OnChatModeChanged != null)
                    OnChatModeChanged(value);
            }
        }
    }

    public void ResetChatUser()
    {
        ChatUserTalkingMode = ChatTalkingMode.NotTalking;
    }

    public override string ToString()
    {
        return string.Format("Name={0}State={1},Controller={2},keyboardPlayer={3}", Name, localState, Controller, keyboardPlayer);
    }

    /// <summary>
    /// Values are single bits and can be combined; CanJoinKeyboad | CanJoinController is 12.
    /// </summary>
    [Flags]
    public enum LocalState
    {
        None = 0,
        ProfileSelect = 1 << 0,
        JoinPending = 1 << 1,
        CanJoinKeyboad = 1 << 2,
        CanJoinController = 1 << 3,
    }

    public enum ChatTalkingMode
    {
        NotTalking,
        /// <summary>
        /// An alias with the same value as NotTalking, 0.
        /// </summary>
        None = NotTalking,
        TalkingOverHeadset,
        TalkingOverKinect,
        Muted,
        MutedTalking,
        NotInChatSystem
    }




    public LobbyCharacter()
    {
        // Every new character starts closed, not ready, with PlayerID 0 and LastControllerID at
        // ulong.MaxValue.
        Reset();
    }


    static LobbyCharacter()
    {
        // Runs whenever the network renumbers a player, and needs characters to be assigned by
        // then; every slot with the old ID gets the new one.
        NetworkManager.OnOnlineIndexChanged += (oldIndex, newIndex) =>
                                               {
                                                   foreach (LobbyCharacter character in characters)
                                                   {
                                                       if (character.PlayerID == oldIndex)
                                                           character.PlayerID = newIndex;
                                                   }
                                               };
    }

    public static int CharactersReady
    {
        get
        {
            // Skips null entries as well as a null array.
            int count = 0;
            if (characters != null)
                foreach (LobbyCharacter character in characters)
                {
                    if (character != null && character.Ready)
                        count++;
                }
            return count;
        }
    }

    public LobbyCharacter Clone()
    {
        // MemberwiseClone is shallow, so the clone shares profile, kickVotes, the controller and
        // event subscribers with the original.
        return (LobbyCharacter) MemberwiseClone();
    }

    /// <summary>
    /// Called when a ControllerDisconnected or ControllerConnected event are received.
    /// </summary>
    public void ValidateController()
    {
    }

    public void AttemptConnectUnusedController(InputDevice device)
    {
    }

    public void JoinGranted()
    {
        // Stores Time.time; a value of 0 means no grant is recorded.
        LastJoinGranted = Time.time;
    }

    public void ResetLastJoinGranted()
    {
        LastJoinGranted = 0;
    }

    float _lastJoinGranted;
    public float LastJoinGranted
    {
        get { return _lastJoinGranted; }
        private set
        {
            // Logs every write, including the resets to 0 from SetReady, SetOnlinePlayer and
            // Reset.
            Debug.Log("set LastJoinGranted to " + value);
            _lastJoinGranted = value;
        }
    }

    public void CheckJoinAtEndGame()
    {
        
    }

    public static void RemoveNonLocalPlayersInPlace()
    {
        // Slots stay where they are; every slot that is not a local human, local bots included, is
        // reset.
        foreach (LobbyCharacter character in characters)
        {
            if (!character.LocalHuman)
                character.Reset();
        }
    }
    public static void RemoveRemotePlayers()
    {
        // Moves Local characters to the front in their existing order and fills the rest with new
        // characters; [L,R,L,R] becomes [L,L,new,new].
        LobbyCharacter[] oldChars = characters;
        characters = new LobbyCharacter[oldChars.Length];
        int i = 0;
        for (int j = 0; j < characters.Length; j++) {
            LobbyCharacter character = oldChars[j];
            if (character.Local)
                characters[i++] = character;
        }
        for (int j = i; j < characters.Length; j++)
            characters[j] = new LobbyCharacter();

        // Tells the lobby UI only when a LobbyController exists.
        if (LobbyController.Instance != null)
            LobbyController.Instance.SlotsChanged();
    }

    public static LobbyCharacter GetLobbyCharacterWithProfile(Profile profile)
    {
        foreach (LobbyCharacter character in characters)
        {
            // Returns the first slot in array order whose profile matches.
            if (character.profile == profile)
                return character;
        }
        return null;
    }

    /// <summary>
    /// Match with playerID.
    /// isBot is not considered here.
    /// </summary>
    /// <param name="playerID"></param>
    /// <returns></returns>
    public static LobbyCharacter GetLobbyCharacterWithPlayerID(int playerID)
    {
        foreach (LobbyCharacter character in characters)
        {
            // Returns the first match, closed slots included; because Reset sets PlayerID to 0, a
            // lookup for 0 may return an empty slot.
            if (character.PlayerID == playerID)
                return character;
        }
        return null;
    }

	public static void ResetKickVotesForAll()
	{
		foreach(LobbyCharacter character in characters)
		{
			character.kickVotes.Clear();
			character.hasVotedAgainst = false;
			// Votes are retracted once per slot, so a PlayerID shared by several slots is
			// retracted several times.
			PlayerOptions.RetractVotesByPlayer(character.PlayerID);
		}
	}

    public static List<LobbyCharacter> GetLobbyCharactersWithPlayerID(int playerID)
    {
        List<LobbyCharacter> lobbyCharacters = new List<LobbyCharacter>();
        foreach (LobbyCharacter character in characters)
        {
            // Closed slots and bots are left out, and null is returned instead of an empty list.
            if (character.PlayerID == playerID && !character.Closed && !character.isBot)
                lobbyCharacters.Add(character);
        }
        return lobbyCharacters.Count > 0 ? lobbyCharacters : null;
    }

    public static void RenameGuestProfiles(Profile baseProfile)
    {
        int index = 1;
        foreach (LobbyCharacter character in characters)
        {
            if (character.profile.BaseProfile == baseProfile && character.profile.tempProfile)
            {
                // Numbers guests in array order: base name "P1" yields "P1 (1)", then "P1 (2)".
                character.profile.name = baseProfile.name + " (" + (index++) + ")";
            }
        }
    }

    public static int GetHighestPlayerLevel()
    {
        // Starts at 0, so the result is never negative; closed slots with fresh profiles take part
        // too.
        int highest = 0;
        foreach (LobbyCharacter character in characters)
        {
            if (character.profile.level > highest)
                highest = character.profile.level;
        }
        return highest;

    }

    public static int ScreencheatGuestCount
    {
        get
        {
            int count = 0;
            foreach (LobbyCharacter character in characters)
            {
                if (character.screencheatGuest)
                    count++;
            }
            return count;
        }
    }

    public static int DummyCharacterCount
    {
        get
        {
            int count = 0;
            foreach (LobbyCharacter character in characters)
            {
                if (character.prejoinDummyCharacter)
                    count++;
            }
            return count;
        }
    }

    public static void SetScreencheatGuestNames()
    {
        // Numbering follows array order and skips guests without a profile.
        int i = 1;
        foreach (LobbyCharacter character in characters)
        {
            if (character.screencheatGuest && character.profile != null)
                character.profile.name = string.Format(ScriptLocalization.Menu_Lobby_LobbySlots_Guest, i++);
        }
    }

    public void Reset()
    {
        // A fresh Profile is made, so the old one is not shared with this slot after reset.
        profile = new Profile();
        keyboardPlayer = false;
        SetReady(false);
        // SetReady and SetOnlinePlayer both reopen the slot and recompute Local, so Closed and
        // Local must be set after them.
        SetOnlinePlayer(0);
        Closed = true;
        Local = false;
        kickVotes.Clear();
        hasVotedAgainst = false;
        localState = LocalState.None;
        LastJoinGranted = 0;
        teamPlayer = -1;
        isBot = false;
        wins = 0;
        screencheatGuest = false;
        prejoinDummyCharacter = false;
        joinSessionInProgress = false;
        mmPartyLeader = false;
        tutorialText = "";
		timeAfk = 0;
        // Passing null also sets GamePadId to -1.
        SetController(null);
        // ulong.MaxValue makes DisconnectedControllerMatches return false until a real controller
        // ID is stored.
        LastControllerID = ulong.MaxValue;
		botDifficultyOverride = AIDifficulty.UseDefault;
        ResetChatUser();
    }

    public void ProfileSelect(InputDevice newCon)
    {
        SetController(newCon);
        // Replaces all existing flags instead of adding one.
        localState = LocalState.ProfileSelect;
    }

    public void SetController(InputDevice newCon)
    {
        _controller = newCon;
        
        // Only a real device triggers keyboard detection and Player rebinding; null or
        // InputDevice.Null sets GamePadId to -1.
        if (_controller != null && _controller != InputDevice.Null)
        {
            // True only for a UnityInputDevice whose profile is a KeyboardProfile.
            keyboardPlayer = Controller is UnityInputDevice && ((UnityInputDevice) Controller).Profile is KeyboardProfile;
            
            //check for sign-in
            //We need to reload player properties when player changes controller
            //This is how they sign in using controllers (to save/load profiles)
            if (GameSystem.Instance != null && GameSystem.Instance.players != null)
            {
                foreach (Player p in GameSystem.Instance.players)
                {
                    if (p != null && p.LobbyCharacter == this)
                    {
                        // Passes false, unlike ControllerDisconnected, then gives the Player the
                        // new device.
                        p.ControllerDisconnected(false);
                        p.PlayerInput.SetInputDevice(p.LobbyCharacter.Controller);
                    }
                }
            }
        }
        else
            GamePadId = -1;
    }

    /// <summary>
    /// LastControllerID is ulong.MaxValue for PlayerID == 0 (OfflinePlayer).
    /// This way we avoid a local player (which is waiting for join confirmation)
    /// from being reassigned to the offline player.
    /// </summary>
    public ulong LastControllerID { get; set; }

    public bool DisconnectedControllerMatches(ulong id)
    {
        // Matches only when a real ID was stored, the incoming ID is not uint.MaxValue, this slot
        // has no device now, and the IDs are equal.
        if (LastControllerID == ulong.MaxValue || id == uint.MaxValue)
            return false;
        return (_controller == InputDevice.Null || _controller == null) && LastControllerID == id;
    }

    public static void ValidateControllers()
    {
        // Visits only Local characters and skips null entries.
        if (characters != null)
            foreach (LobbyCharacter character in characters)
            {
                if (character != null && character.Local)
                    character.ValidateController();
            }
    }

    public static void ValidateControllersOnAttachedDevice(InputDevice device)
    {
        // Passes the newly attached device to each Local character and skips null entries.
        if (characters != null)
            foreach (LobbyCharacter character in characters)
            {
                if (character != null && character.Local)
                    character.AttemptConnectUnusedController(device);
            }
    }
}
