/*
 * Runs the pre-match lobby. It owns the static LobbyCharacter slot array, reads each input device
 * every frame to join, leave, switch team or pick a profile, and chooses the map and game mode the
 * match will load. Selection methods write a RoomSetting property inside a network room and
 * otherwise call their Internal counterpart directly; OnRoomPropertiesChanged replays those
 * Internal methods when properties arrive. Slot state travels as RPCs through the NetView, with
 * the authority granting slots through RequestSlot and TakeSlot. The SubMenu value and its history
 * stack decide whether input may join players, and StartGameCoroutine finally hands GameMode and
 * SelectedMap to the static LoadLevel path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using InControl;
using UnityEngine;
using Random = UnityEngine.Random;

public class LobbyController : MonoBehaviour
{
	/// <summary>
	/// Each member is one bit, so values combine into a mask. The shuffle code below tests bit i
	/// against maps[i] by array position, so a mask bit picks whichever map sits at that index in
	/// the maps array.
	/// </summary>
	[Flags]
	public enum MapEnum
	{
		Museum = 0x1,
		Trifold = 0x2,
		Garden = 0x4,
		Highpoint = 0x8,
		CustomHouse = 0x10,
		JumpParty = 0x20,
		PodLand = 0x40,
		Helix = 0x80,
		Temple = 0x100,
		Spin = 0x200,
		MuseumTwo = 0x400
	}

	/// <summary>
	/// Which overlay the lobby is showing. None and OnlineMenu are the two root states: the
	/// CurrentSubMenu setter, ReturnToPreviousSubmenuState and ReturnToRootMenu allow slot joining
	/// only in them, and most input handlers check for them before acting.
	/// </summary>
	public enum SubMenu
	{
		None,
		Lobby = None, MainMenu = None, RootMenu = None, // the lobby itself, with no submenu open
		/// <summary>
		/// The aliases above reuse 0 without advancing the count, so MapSelect is 1 and each later
		/// member counts up from there; a switch case on None therefore also covers Lobby, MainMenu
		/// and RootMenu.
		/// </summary>
		MapSelect,
		ModeSelect,
		GameSettings,
		LobbySettings,
		PasswordEntry,
		ExitPrompt,
		LobbyBrowser,
		OnlineOptions,
		OnlineMenu,
		ProfileOptions,
		ControlCustomisation,
		Options,
		MapSwitch,
		WeaponSwitch,
		KeyBinding,
		SaveGameMode,
		PlayerOptions,
		BotSettings,
		JoinLAN,
		HostLAN
	}

	/// <summary>
	/// One colour choice. The name also serves as a localisation key suffix, read as "Quickplay_"
	/// plus the name for convention-mode player names, and the color is copied onto
	/// LobbyCharacter.color.
	/// </summary>
	[Serializable]
	public class PlayerNameCol
	{
		public string name;

		public Color color;
	}

	/// <summary>
	/// An ordered set of colour entries; for teams, entry 0 is the team colour and
	/// LobbyCharacter.teamPlayer picks the player's own entry.
	/// </summary>
	[Serializable]
	public class PlayerTeam
	{
		public PlayerNameCol[] players;
	}

	/// <summary>
	/// Network IDs of remote players the authority has already sent full slot state to in
	/// OnGenericPlayerConnected. It is static, so it survives a scene reload; Start walks the
	/// room's player list after a reload and pushes state only to remote players missing here, and
	/// disconnects remove the ID.
	/// </summary>
	public static readonly List<int> SyncedPlayers = new List<int>();

	/// <summary>
	/// Free-for-all colours and names indexed by slot: UpdatePlayerColorsWithoutUpdate gives slot l
	/// the colour of entry l, JoinSlot names convention players from the entry at their slot index,
	/// and InitialiseAttractBotCharacters builds its bots from the first four.
	/// </summary>
	public PlayerTeam freeForAllPlayers = new PlayerTeam
	{
		players = new PlayerNameCol[]
		{
			new PlayerNameCol
			{
				color = Color.red,
				name = "RED"
			},
			new PlayerNameCol
			{
				color = Color.blue,
				name = "BLUE"
			},
			new PlayerNameCol
			{
				color = Color.green,
				name = "GREEN"
			},
			new PlayerNameCol
			{
				color = Color.yellow,
				name = "YELLOW"
			}
		}
	};

	/// <summary>
	/// Two teams of two colour entries each. A character's team indexes this array and its
	/// teamPlayer indexes that team's players, with entry 0 also used as teamColor;
	/// IncrementTeamForPlayer wraps team numbers using this array's length, so another team here
	/// adds a step to the bumper cycle.
	/// </summary>
	public PlayerTeam[] teamPlayers = new PlayerTeam[2]
	{
		new PlayerTeam
		{
			players = new PlayerNameCol[]
			{
				new PlayerNameCol
				{
					color = Color.red,
					name = "RED"
				},
				new PlayerNameCol
				{
					color = new Color(1f, 0.5f, 0f),
					name = "ORANGE"
				}
			}
		},
		new PlayerTeam
		{
			players = new PlayerNameCol[]
			{
				new PlayerNameCol
				{
					color = Color.blue,
					name = "BLUE"
				},
				new PlayerNameCol
				{
					color = new Color(0.4f, 0f, 1f),
					name = "PURPLE"
				}
			}
		}
	};

	/// <summary>
	/// Local characters to carry into a match already in progress. JoinRunning and
	/// JoiningImmediateAddSpectators fill it; the next lobby's Awake copies it into
	/// _previousLobbyCharacters and clears it, and JoinGame then rejoins those characters into
	/// slots.
	/// </summary>
	public static readonly List<LobbyCharacter> SpectatorCharacters = new List<LobbyCharacter>();

	public static LobbyCharacter[] ConventionRealCharacters;

	/// <summary>
	/// Ready bot characters built by InitialiseAttractBotCharacters when convention mode is on;
	/// static, so the list outlives the lobby scene.
	/// </summary>
	public static List<LobbyCharacter> AttractBotCharacters = new List<LobbyCharacter>();

	/// <summary>
	/// Set in Awake. Static helpers such as UpdateBotSlotting, StartMatchmakingRoutine and
	/// RefreshBotNamesForTranslation reach the lobby through it, and several of them skip their
	/// lobby work when it is null.
	/// </summary>
	public static LobbyController Instance { get; private set; }

	/// <summary>
	/// Bit mask over GameModes indices for random mode selection; bit i allows GameModes[i]. 0
	/// turns party mode off and -1 sets every bit. It is static, so Start and Initialise can
	/// restore it after a match.
	/// </summary>
	public static int partyMode;
	public static class PartyMode { public const int Off = 0, None = 0; }

	/// <summary>
	/// Bit mask over maps indices for random map selection, bit i allowing maps[i]; 0 means a fixed
	/// map. Static, so Initialise can reshuffle on return, and while it is non-zero
	/// StartGameCoroutine on the authority picks a new random map at each start.
	/// </summary>
	public static int shuffleMaps;
	public static class ShuffleMaps { public const int Off = 0; }

	/// <summary>
	/// Switches the lobby to training: TrainingGameModes replaces GameModes in
	/// SelectGameModeInternal and Initialise, bots stop counting as ready players, only one human
	/// may join, and several host buttons and the slot navigation stay hidden.
	/// </summary>
	public static bool trainingMode;

	/// <summary>
	/// Playable maps; an index into this array is what the Map room property and SelectedMapIndex
	/// store. Awake may shorten it to scenes that can be loaded, which shifts the indices of the
	/// maps after a removed one.
	/// </summary>
	public Map[] maps;

	/// <summary>
	/// Whether input may put players into slots or change their profile choice; written by the
	/// CurrentSubMenu setter and the return-to-menu methods, and cleared by ShowExitPrompt.
	/// </summary>
	public bool allowJoinGame = true;

	/// <summary>
	/// Shared built-in mode instances. The array index is the value stored in the Gamemode room
	/// property and the bit used in partyMode; custom modes are numbered from GameModes.Length
	/// upward, so index 9 means custom mode 0. SelectGameModeInternal compares against these
	/// instances by reference, and custom settings are applied to a Clone rather than to the shared
	/// entry.
	/// </summary>
	public static readonly GameMode[] GameModes = new GameMode[9]
	{
		new DeathMatch(),
		new CaptureTheFun(),
		new KingOfTheHill(),
		new CoinBattle(),
		new Juggernaut(),
		new Elimination(),
		new BombAssault(),
		new OneShot(),
		new MurderMystery()
	};

	/// <summary>
	/// Used instead of GameModes while trainingMode is set; SelectInitialMissionForTraining picks
	/// index 0 for a basic run and 1 for an advanced one.
	/// </summary>
	public static readonly GameMode[] TrainingGameModes = new GameMode[]
	{
		new TargetMode(),
		new TargetModeAdvanced(),
		new TargetModeEndless()
	};

	/// <summary>
	/// Map that the last static LoadLevel(Map) call or SetMapFromLoad recorded as being loaded.
	/// </summary>
	public static Map CurrentlyLoadedMap { get; private set; }

	/// <summary>
	/// Value last passed to NetworkManager.SetLevelPrefix by LoadLevel, which is SelectedMapIndex
	/// plus 4.
	/// </summary>
	public static int LastSetMapPrefix { get; private set; }

	/// <summary>
	/// While true, CloseCurrentSubMenu and ShowExitPrompt return at once. Awake resets it to false,
	/// since a static value otherwise carries over between scenes.
	/// </summary>
	public static bool BlockClosingCurrentSubMenu { get; set; }

	public GameMode GameMode { get; private set; }

	public Map SelectedMap { get; private set; }

	/// <summary>
	/// Name pool GetUniqueBotName uses when the current language matches none of the localised
	/// pools below; each pick may be wrapped in the Menu_Bots_BotName template.
	/// </summary>
	public static readonly string[] BotNames = new string[]
	{
		"Nick", "Justin", "Winston", "Josh", "Rob", "Tront", "Rizzo", "Andrew", "Emma", "Liam",
		"Paul", "Charlie", "Jonathan", "Wragg", "Mako", "Annie", "Harold Holt", "Obama", "Alice", "Hillary",
		"Tony Ab", "Ro", "i", "Hal", "Jeff", "Cheesoid", "Malcolm Turn", "Christine", "Lynne", "Farnie",
		"Edison", "Adhi", "Julia", "Eggs", "Tom", "Lawrence", "Kevin", "Bag", "Sam", "Dean",
		"Jon", "Jason", "Vivien", "Selina", "Jenny", "Johnny", "Fiona", "Sylvia", "Alex", "Adam",
		"David", "Lucas", "Sharon", "Kektrick", "Tob", "Hipster", "MLG", "Rekt", "Jake", "Christina",
		"Kate", "Yoghurt", "Apple", "Goblin", "Fire", "Beethoven"
	};

	/// <summary>
	/// Localised pools chosen by GetUniqueBotName through a substring match on
	/// LocalizationManager.CurrentLanguage.
	/// </summary>
	public static readonly string[] RussianBotNames = new string[8] { "Влад", "Альберт", "Марк", "Никита", "Валентина", "Наталья", "Ева", "Татьяна" };

	public static readonly string[] KoreanBotNames = new string[10] { "진눈이", "금동이", "고구미", "삼순이", "아롱별", "악바리", "꽃빛남", "뽀글이", "우주인", "귀요미" };

	public static readonly string[] ChineseBotNames = new string[10] { "小明", "小红", "小智", "小圆", "小梅", "小兰", "小海", "小布", "小胖", "小雪" };

	public static readonly string[] JapaneseBotNames = new string[20]
	{
		"バリオ", "グラウド", "ジェルダ", "ロセゴット", "ギザード", "芥川", "按針", "ベートーヴェン", "ヨーグルト", "ゴブリン",
		"ファイヤー", "りんご", "タナカ", "サトウ", "ヤマナカ", "モリタ", "ホンダ", "ウィンストン", "ニコラス", "ジャスティン"
	};

	/// <summary>
	/// How many of the slots in LobbyCharacter.characters are usable. Static, so it persists
	/// between lobby visits; CompactToPlayerCount is the only place here that writes it, and the
	/// loops that fill slots use Mathf.Min(lobbySize, characters.Length) or stop at it.
	/// </summary>
	public static int lobbySize = 4;

	/// <summary>
	/// Index last applied by SelectGameModeInternal. Starting at -1 means the first selection never
	/// takes the unchanged early return; static, so a return from a match still remembers it.
	/// </summary>
	private static int _currentGamemode = -1;

	public UIButton selectMap;

	public UIButton selectGameMode;

	public UIButton gameSettings;

	public UIButton lobbySettings;

	public UIButton botSettings;

	public UIButton startGame;

	public UIButton exitButton;

	public UIWidget unslotButton;

	public ControllerTextField chatNavigation;

	public static LobbyOptionButton previouslySelectedLobbyButton;

	public GameObject countdownSprite;

	/// <summary>
	/// Set by FadeAndQuit; once true, CloseExitPrompt only hides the prompt, so the menu is not
	/// reactivated during the scene change.
	/// </summary>
	private bool _exiting;

	public UIButton lobbyBrowserButton;

	public UIButton lobbyBrowserCreateButton;

	public UILabel selectGameModeLabel;

	public GameObject lobbyChatbox;

	/// <summary>
	/// True from the start of the countdown until CancelCountdownInternal. While set, LeaveSlot
	/// does nothing, UpdateStartButtonEnabled skips its refresh, and Action2 (B) cancels the
	/// countdown instead of closing a menu.
	/// </summary>
	private bool _startedCountdown;

	/// <summary>
	/// Set when the countdown reaches its last second and the screen fade starts; CancelCountdown
	/// refuses to cancel in a room once this is set, and CancelCountdownInternal fades back in when
	/// it is set.
	/// </summary>
	private bool _startedFading;

	/// <summary>
	/// Device whose B press closed the root menu. ShowExitPrompt keeps it only if it is on the
	/// ignore list, and CloseExitPrompt puts it back there when no ready local slot owns it, so a
	/// spare controller that answered the prompt stays ignored afterwards.
	/// </summary>
	private InputDevice _pressedBController;

	/// <summary>
	/// Backing field; direct writes to it, as in ReturnToRootMenu and ReturnToPreviousSubmenuState,
	/// skip the history push that the CurrentSubMenu setter performs.
	/// </summary>
	private SubMenu _currentSubMenu;

	private LobbyMapSwitch _mapSwitch;

	private LobbyWeaponSwitch _weaponSwitch;

	private NetView _netView;

	public GameObject botsLeaveInfoBubble;

	/// <summary>
	/// Seconds shown on the play button by SetMatchmakingPlayButtonText; above 0.5 it is printed as
	/// a rounded countdown, otherwise the game-ready text is shown.
	/// </summary>
	private float _matchmakingCountdown;

	public static bool ugcRestricted;

	/// <summary>
	/// False after the slot array is rebuilt in Awake; JoinGame then calls IgnoreControllers once,
	/// which sets it back to true.
	/// </summary>
	private bool _hasIgnoredControllers;

	private static bool _showGuestWarning = true;

	/// <summary>
	/// Static, so the controller limit warning from
	/// OnUnityInputDeviceManagerOnIgnoredControllerConnected appears at most once per run.
	/// </summary>
	private static bool ShownXInputWarningOnce;

	public LobbySlots lobbySlots;

	/// <summary>
	/// Raised after changes in slot contents, team, colour or name. Awake subscribes the start
	/// button and host icon refresh and Start subscribes the _slotsHaveChanged flag, so one raise
	/// also schedules UpdateJoinableSlots on the next full JoinGame pass.
	/// </summary>
	public event Action OnSlotChange;

	public event Action<GameMode.GameModeInfo> OnUpdateGameMode;

	public event Action<Map> OnUpdateMap;

	public event Action<GameMode.GameModeInfo> OnUpdateGameSettings;

	/// <summary>
	/// The close events below are raised by CloseCurrentSubMenu for the matching SubMenu value; the
	/// menu components that subscribe to them do the actual closing.
	/// </summary>
	public event Action OnCloseLobbyBrowser;

	public event Action OnCloseOnlineOptions;

	public event Action OnCloseLobbySettings;

	public event Action OnClosePasswordEntry;

	public event Action OnCloseControlCustomisation;

	public event Action OnOpenOptionsMenu;

	public event Action OnCloseOptionsMenu;

	public event Action OnCloseMapSwitch;

	public event Action OnCloseWeaponSwitch;

	public event Action OnCloseSaveGameMode;

	public event Action OnConfirmOnlineLobbySettings;

	public event Action OnClosePlayerOptions;

	public event Action OnCloseJoinLAN;

	public event Action OnCloseHostLAN;

	public event Action OnCloseBotSettings;

	/// <summary>
	/// One-shot callback run at the end of OnRoomPropertiesChanged, after the room state has been
	/// applied locally. SelectGameMode uses it to adjust the mode only once its own property write
	/// has come back. It is cleared before it is invoked, so a handler that subscribes again waits
	/// for the next change.
	/// </summary>
	public event Action OnPostRoomPropertiesChangedOnce;

	/// <summary>
	/// Characters kept from before a room join (JoinRoomResetPlayers) or from a match (spectators
	/// copied in Awake). JoinGame rejoins the ready local ones once and then sets this to null.
	/// </summary>
	private LobbyCharacter[] _previousLobbyCharacters;

	private bool _remotePlayersJoined;

	/// <summary>
	/// History of SubMenu values: the CurrentSubMenu setter pushes the old value on every set, even
	/// an unchanged one. ReturnToPreviousSubmenuState pops but keeps the last entry, so once a
	/// value has been set, Peek in ReactivateMenu and DeactivateMenu has something to read.
	/// </summary>
	private Stack<SubMenu> _exitPromptPreviousSubMenu = new Stack<SubMenu>();

	/// <summary>
	/// Static, so Initialise can re-select the same map after a match when shuffling is off;
	/// written by SelectMapInternal and SetMapFromLoad.
	/// </summary>
	private static int _lastMapIndex = 0;

	/// <summary>
	/// Starts true so the first full JoinGame pass computes which empty slots can be joined; the
	/// OnSlotChange handler added in Start sets it again after each change.
	/// </summary>
	private bool _slotsHaveChanged = true;

	/// <summary>
	/// Time of the last frame in which something was selected or no local player was ready. Update
	/// auto-selects a widget once more than 0.5 seconds pass after it with nothing selected.
	/// </summary>
	private float _nonNullSelected;

	/// <summary>
	/// Per-slot time of the last profile scroll in JoinGame, one entry for each of the eight slots.
	/// A held stick scrolls again only after 0.2 seconds; the 0 written when the stick returns near
	/// the centre lets the next tilt act at once.
	/// </summary>
	private readonly float[] _lastVertInput = new float[8];

	/// <summary>
	/// Devices and profiles of local players whose slot request is still with the authority.
	/// TakeSlot dequeues one of each for every local human slot it fills, so both queues must be
	/// filled in the same order as the requests.
	/// </summary>
	private Queue<InputDevice> _controllersJoining = new Queue<InputDevice>();

	private Queue<Profile> _profilesJoining = new Queue<Profile>();

	public static bool KickedByHost = false;

	public static bool JoinedRunningEnsureCorrectMap = false;

	/// <summary>
	/// Mode info shown through OnUpdateGameMode while party mode is on; SetPartyModeInternal sends
	/// its teamInfo when the current mode uses teams.
	/// </summary>
	public GameMode.GameModeInfo partyModeInfo = new GameMode.GameModeInfo
	{
		LoggingName = "PartyMode",
		teamInfo = new GameMode.GameModeInfo
		{
			LoggingName = "PartyMode",
			useTeams = true
		}
	};

	/// <summary>
	/// Placeholder sent through OnUpdateMap while map shuffling is on, in place of a concrete map.
	/// </summary>
	public Map randomMapInfo = new Map();

	private bool _roomPropertiesChanged = false;

	/// <summary>
	/// Set by UpdatePlayerCount on a client in a room, so its own call to CompactToPlayerCount only
	/// resizes the lobby without moving or resetting slots; the authority's later RPC arrives with
	/// the flag cleared and performs the compaction. CompactToPlayerCount clears it at its end.
	/// </summary>
	private bool _ignoreLocalCompact = false;

	/// <summary>
	/// Set by LoadLevel; from then on OnRoomPropertiesChanged ignores property changes, so the
	/// selection being loaded is not replaced.
	/// </summary>
	private bool _isLoading;

	/// <summary>
	/// JoinGame returns without reading input on its first call while this is false, then sets it.
	/// JoinRoomResetPlayers sets it to true so input is read on the very next frame after joining a
	/// room.
	/// </summary>
	private bool _joinGameFirstFrameDelayed = false;

	/// <summary>
	/// True while an UpdatePresenceNextFrame coroutine is waiting, so several UpdatePresence calls
	/// in one frame send a single presence update.
	/// </summary>
	private bool _updatingPresence = false;

	private int _numModesToValidate = 0;

	/// <summary>
	/// While true, StartGame does nothing.
	/// </summary>
	public bool validatingUserPrivileges = false;

	/// <summary>
	/// The setter pushes the old value onto the history stack, then allows slot joining only for
	/// None and OnlineMenu. Example: setting MapSelect from None pushes None and clears
	/// allowJoinGame, so JoinGame stops joining players while the map list is open.
	/// </summary>
	public SubMenu CurrentSubMenu
	{
		get
		{
			return _currentSubMenu;
		}
		set
		{
			_exitPromptPreviousSubMenu.Push(_currentSubMenu);
			if (value == SubMenu.None || value == SubMenu.OnlineMenu)
			{
				allowJoinGame = true;
			}
			else
			{
				allowJoinGame = false;
			}
			_currentSubMenu = value;
		}
	}

	/// <summary>
	/// Ready slots counted for the start checks. In the pre-join lobby only this peer's players
	/// count; in training mode bots are excluded, so a training lobby with one human and bots
	/// reports 1.
	/// </summary>
	public static int PlayersReady
	{
		get
		{
			if (OnlineMenu.InPreJoinLobby)
			{
				return LocalPlayersReady;
			}
			int readyCount = 0;
			if (LobbyCharacter.characters != null)
			{
				foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
				{
					if ((!trainingMode && lobbyCharacter != null && lobbyCharacter.Ready) || (trainingMode && lobbyCharacter != null && lobbyCharacter.Ready && !lobbyCharacter.isBot))
					{
						readyCount++;
					}
				}
			}
			return readyCount;
		}
	}

	/// <summary>
	/// Ready non-bot slots, local or remote; used for the room's HumanPlayersInLobby property, the
	/// single-human rule in training and the Escape handling during the countdown.
	/// </summary>
	public static int HumanPlayersReady
	{
		get
		{
			int readyCount = 0;
			if (LobbyCharacter.characters != null)
			{
				foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
				{
					if (lobbyCharacter != null && lobbyCharacter.Ready && !lobbyCharacter.isBot)
					{
						readyCount++;
					}
				}
			}
			return readyCount;
		}
	}

	/// <summary>
	/// Outside training, ready slots owned by this peer; in training mode the same rule as
	/// PlayersReady, counting every ready non-bot slot whether local or not.
	/// </summary>
	public static int LocalPlayersReady
	{
		get
		{
			int readyCount = 0;
			if (LobbyCharacter.characters != null)
			{
				foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
				{
					if ((!trainingMode && lobbyCharacter != null && lobbyCharacter.Ready && lobbyCharacter.Local) || (trainingMode && lobbyCharacter != null && lobbyCharacter.Ready && !lobbyCharacter.isBot))
					{
						readyCount++;
					}
				}
			}
			return readyCount;
		}
	}

	public static bool IgnoreNextWorldInput { get; set; }

	public static bool ShowBotSettings
	{
		get
		{
			return !PlatformUtils.ConventionSettings;
		}
	}

	public static int SelectedMapIndex { get; private set; }

	/// <summary>
	/// Ready local humans among the characters kept from before the last join or match; 0 when
	/// there is no lobby or nothing was kept.
	/// </summary>
	public static int PreviousLocalHumanLobbyCharacterCount
	{
		get
		{
			if (Instance == null || Instance._previousLobbyCharacters == null)
			{
				return 0;
			}
			int count = 0;
			foreach (LobbyCharacter lobbyCharacter in Instance._previousLobbyCharacters)
			{
				if (lobbyCharacter.Ready && lobbyCharacter.LocalHuman)
				{
					count++;
				}
			}
			return count;
		}
	}

	public bool SuppressCloseMenus { get; private set; }

	/// <summary>
	/// Steps back one history entry without pushing a new one. With more than one entry the top is
	/// popped; with one it is only read, so the bottom entry stays and later Peek calls still work.
	/// Example: in LobbySettings with history None then MapSelect, the call pops MapSelect, makes
	/// it current and leaves only None.
	/// </summary>
	public void ReturnToPreviousSubmenuState()
	{
		if (_exitPromptPreviousSubMenu.Count > 1)
		{
			_currentSubMenu = _exitPromptPreviousSubMenu.Pop();
		}
		else
		{
			_currentSubMenu = _exitPromptPreviousSubMenu.Peek();
		}
		if (_currentSubMenu == SubMenu.None || _currentSubMenu == SubMenu.OnlineMenu)
		{
			allowJoinGame = true;
		}
		else
		{
			allowJoinGame = false;
		}
	}

	/// <summary>
	/// True only while an overlay other than the two root states is open.
	/// </summary>
	public static bool InSubmenu()
	{
		if (Instance._currentSubMenu != SubMenu.None)
		{
			return Instance._currentSubMenu != SubMenu.OnlineMenu;
		}
		return false;
	}

	/// <summary>
	/// Runs before Start. Later steps use what earlier ones set: Instance and the components found
	/// here are needed by the button handlers and subscriptions, and the profile and custom mode
	/// lists are loaded before any slot or mode is chosen.
	/// </summary>
	protected void Awake()
	{
		// Restores normal time; the countdown loop in StartGameCoroutine advances by
		// Time.deltaTime and would not finish if time were still scaled to 0 from a previous
		// scene.
		Time.timeScale = 1f;
		_netView = GetComponent<NetView>();
		_onlineMenu = ((OnlineMenu.Instance != null) ? OnlineMenu.Instance : UnityEngine.Object.FindObjectOfType<OnlineMenu>());
		lobbySlots = UnityEngine.Object.FindObjectOfType<LobbySlots>();
		_mapSwitch = UnityEngine.Object.FindObjectOfType<LobbyMapSwitch>();
		_weaponSwitch = UnityEngine.Object.FindObjectOfType<LobbyWeaponSwitch>();
		Instance = this;
		JoinedRunningEnsureCorrectMap = false;
		Profile.LoadProfiles();
		CustomGamemodes.LoadCustomGamemodes();
		foreach (Profile profile in Profile.profiles)
		{
			print("Loaded profile: " + profile.name);
		}
		MouseControl.ShowMouse(true);
		// Runs before the slot array may be rebuilt below; CompactToPlayerCount returns early
		// while LobbyCharacter.characters is still null.
		UpdatePlayerCount(lobbySize);
		if (AudioManager.Instance != null)
		{
			AudioManager.Instance.inMenu = true;
		}
		MapList mapList = UnityEngine.Object.FindObjectOfType<MapList>();
		GameModeList gameModeList = UnityEngine.Object.FindObjectOfType<GameModeList>();
		LobbyGameSettings gameSettingsMenu = UnityEngine.Object.FindObjectOfType<LobbyGameSettings>();
		LobbyOnlineSettings lobbySettingsMenu = UnityEngine.Object.FindObjectOfType<LobbyOnlineSettings>();
		BotSettings botSettingsMenu = UnityEngine.Object.FindObjectOfType<BotSettings>();
		// Each click handler acts only while its button's isEnabled is true, which
		// SetMainMenuEnabled and UpdateStartButtonEnabled control; the menus it opens are the ones
		// captured from the FindObjectOfType calls above.
		UIEventListener.Get(startGame.gameObject).onClick += delegate
		{
			if (startGame.isEnabled)
			{
				StartGame();
			}
		};
		UIEventListener.Get(selectMap.gameObject).onClick += delegate
		{
			if (selectMap.isEnabled)
			{
				mapList.Activate();
			}
		};
		UIEventListener.Get(selectGameMode.gameObject).onClick += delegate
		{
			if (selectGameMode.isEnabled)
			{
				gameModeList.Activate();
			}
		};
		UIEventListener.Get(gameSettings.gameObject).onClick += delegate
		{
			if (gameSettings.isEnabled)
			{
				gameSettingsMenu.Activate();
			}
		};
		UIEventListener.Get(lobbySettings.gameObject).onClick += delegate
		{
			if (lobbySettings.isEnabled)
			{
				lobbySettingsMenu.Activate();
			}
		};
		UIEventListener.Get(botSettings.gameObject).onClick += delegate
		{
			if (botSettings.isEnabled)
			{
				botSettingsMenu.Activate();
			}
		};
		// Platform-specific online layout: the lobby settings button is hidden and the start
		// button is anchored to the bot settings button instead.
		if (OnlineMenu.IsPS4 && OnlineMenu.useMultiplayer)
		{
			UISprite startGameSprite = startGame.GetComponent<UISprite>();
			lobbySettings.gameObject.SetActive(false);
			startGameSprite.topAnchor.target = botSettings.gameObject.transform;
			startGameSprite.topAnchor.Set(0f, 3f);
			startGameSprite.bottomAnchor.target = botSettings.gameObject.transform;
			startGameSprite.bottomAnchor.Set(0f, -72f);
		}
		// Without bot settings (convention settings), the lobby settings button takes the bottom
		// anchor offsets and the bot settings button is hidden.
		if (!ShowBotSettings)
		{
			UISprite lobbySettingsSprite = lobbySettings.GetComponent<UISprite>();
			lobbySettingsSprite.topAnchor.absolute = 0;
			lobbySettingsSprite.bottomAnchor.absolute = -51;
			botSettings.gameObject.SetActive(false);
		}
		// Training hides the buttons between the mode selector and the start button, so the start
		// button is anchored directly under selectGameMode.
		if (trainingMode)
		{
			UISprite startGameSprite = startGame.GetComponent<UISprite>();
			startGameSprite.topAnchor.target = selectGameMode.gameObject.transform;
			startGameSprite.topAnchor.Set(0f, 3f);
			startGameSprite.bottomAnchor.target = selectGameMode.gameObject.transform;
			startGameSprite.bottomAnchor.Set(0f, -72f);
		}
		if (OnlineMenu.useMultiplayer)
		{
			InitMainMenuOnline(false);
		}
		// Host controls start disabled; Start enables them after the room and mode state have been
		// restored.
		SetMainMenuEnabled(false);
		// Both branches send local names to the room; the authority also writes the ready counts
		// into the room properties first.
		if (NetworkManager.InRoom && !NetworkManager.IsAuthority)
		{
			SyncNames();
		}
		else if (NetworkManager.InRoom)
		{
			UpdatePlayerCounts();
			SyncNames();
		}
		OnSlotChange += UpdateStartButtonEnabled;
		OnSlotChange += UpdateHostIcon;
		// Drops maps whose scene cannot be loaded, using Name when sceneName is empty. The array
		// is only replaced when at least one map remains, so maps never ends up empty; if every
		// map fails, the full list is kept.
		List<Map> loadableMaps = new List<Map>(maps);
		bool anyMapUnloadable = false;
		foreach (Map map in maps)
		{
			string sceneName = map.sceneName;
			if (sceneName.Length == 0)
			{
				sceneName = map.Name;
			}
			if (!Application.CanStreamedLevelBeLoaded(sceneName))
			{
				loadableMaps.Remove(map);
				anyMapUnloadable = true;
			}
		}
		if (anyMapUnloadable && loadableMaps.Count > 0)
		{
			maps = loadableMaps.ToArray();
		}
		// The slot array is static and survives scene loads together with its players; it is only
		// rebuilt when missing or shorter than four, which also makes the next JoinGame run
		// IgnoreControllers again.
		if (LobbyCharacter.characters == null || LobbyCharacter.characters.Length < 4)
		{
			InitLobbyCharacters();
			_hasIgnoredControllers = false;
		}
		UpdatePlayerColors();
		// Spectators from a running match become the previous characters that JoinGame rejoins
		// into slots, and the static list is emptied for the next match.
		_previousLobbyCharacters = SpectatorCharacters.ToArray();
		SpectatorCharacters.Clear();
		// The subscriptions from here through the UnityInputDeviceManager line are removed again
		// in OnDestroy; keep the two lists in step.
		InputManager.OnDeviceAttached += OnDeviceAttached;
		InputManager.OnDeviceDetached += OnDeviceDetatch;
		NetworkManager.OnGenericPlayerConnected += OnGenericPlayerConnected;
		NetworkManager.OnGenericPlayerDisconnected += OnGenericPlayerDisconnected;
		NetworkManager.OnNetworkAuthorityChanged += OnNetworkAuthorityChanged;
		NetworkManager.OnLeftRoom += OnGenericLeftRoom;
		RoomSetting.Instance.OnPropertiesChanged += OnRoomPropertiesChanged;
		// Closing the options menu rebuilds the ignore list, so only devices owned by local slots
		// stay active.
		OnCloseOptionsMenu = (Action)Delegate.Combine(OnCloseOptionsMenu, new Action(IgnoreControllers));
		UnityInputDeviceManager.IgnoredControllerConnected += OnUnityInputDeviceManagerOnIgnoredControllerConnected;
		// Returning from a match without visiting the main menu keeps the mode that was played, so
		// team colours are applied before Start runs.
		if (!MainMenuController.hasVisitedMenu && GameSystem.gameMode != null)
		{
			GameMode = GameSystem.gameMode;
			UpdatePlayerColors();
		}
		BlockClosingCurrentSubMenu = false;
		DataPlatformWrapper.EndSession(0);
		UpdatePresence();
		if (NetworkStateHandler.Instance != null)
		{
			NetworkStateHandler.Instance.InLobby();
		}
		// Presence depends on mode and map; UpdatePresence merges these calls into one update per
		// frame.
		OnUpdateGameMode += delegate
		{
			UpdatePresence();
		};
		OnUpdateMap += delegate
		{
			UpdatePresence();
		};
		// Convention mode hides the exit button and widens the unslot button into its space.
		if (PlatformUtils.ConventionMode)
		{
			exitButton.gameObject.SetActive(false);
			unslotButton.leftAnchor.absolute = 104;
			unslotButton.rightAnchor.absolute = 302;
		}
		botsLeaveInfoBubble.SetActive(false);
		InputManagerController.allowAny = false;
		if (PlatformUtils.ConventionMode)
		{
			InitialiseAttractBotCharacters();
		}
	}

	/// <summary>
	/// Builds four ready bots from the first four free-for-all colour entries, each with a new
	/// profile named after its colour and online player 0. Each call appends four more entries to
	/// the static list.
	/// </summary>
	public void InitialiseAttractBotCharacters()
	{
		for (int i = 0; i < 4; i++)
		{
			PlayerNameCol playerNameCol = freeForAllPlayers.players[i];
			AttractBotCharacters.Add(new LobbyCharacter
			{
				color = playerNameCol.color,
				isBot = true,
				profile = new Profile
				{
					name = playerNameCol.name
				}
			});
			AttractBotCharacters[i].SetReady(true);
			AttractBotCharacters[i].SetOnlinePlayer(0);
		}
	}

	public void RefreshForTranslation()
	{
		if (selectGameModeLabel != null)
		{
			selectGameModeLabel.text = (trainingMode ? ScriptLocalization.Training_Menu_SelectMission_Button : ScriptLocalization.Menu_Lobby_ModeButton);
		}
	}

	/// <summary>
	/// Schedules one presence update at the end of the frame; calls made while one is pending are
	/// dropped, since the pending update reads the state as it is at that point.
	/// </summary>
	public void UpdatePresence()
	{
		if (!_updatingPresence)
		{
			StartCoroutine(UpdatePresenceNextFrame());
		}
	}

	/// <summary>
	/// Picks the first matching state in priority order: in a room, searching for a match, in
	/// another matchmaking step, in the online menu, and otherwise local play or training. The flag
	/// is cleared only after sending, so calls made during the wait are merged.
	/// </summary>
	private IEnumerator UpdatePresenceNextFrame()
	{
		_updatingPresence = true;
		yield return new WaitForEndOfFrame();
		if (NetworkManager.InRoom)
		{
			PlatformManager.UpdatePresence(PlatformManager.PresenceState.AboutToPlay);
		}
		else if (OnlineMenu.Instance != null && (OnlineMenu.Instance.xboxMatchmakingState == OnlineMenu.XboxMatchmakingState.SearchingForGame || OnlineMenu.Instance.xboxMatchmakingState == OnlineMenu.XboxMatchmakingState.SearchingForGameInParty))
		{
			PlatformManager.UpdatePresence(PlatformManager.PresenceState.MatchmakingSearching);
		}
		else if (OnlineMenu.Instance != null && OnlineMenu.Instance.xboxMatchmakingState != OnlineMenu.XboxMatchmakingState.None)
		{
			PlatformManager.UpdatePresence(PlatformManager.PresenceState.MatchmakingMenu);
		}
		else if (OnlineMenu.useMultiplayer)
		{
			PlatformManager.UpdatePresence(PlatformManager.PresenceState.InMenu);
		}
		else
		{
			PlatformManager.UpdatePresence((!trainingMode) ? PlatformManager.PresenceState.Playing : PlatformManager.PresenceState.Training);
		}
		_updatingPresence = false;
	}

	/// <summary>
	/// Removes the handlers Awake added and clears KickedByHost so the next lobby does not show the
	/// kicked prompt again.
	/// </summary>
	protected void OnDestroy()
	{
		InputManager.OnDeviceAttached -= OnDeviceAttached;
		InputManager.OnDeviceDetached -= OnDeviceDetatch;
		NetworkManager.OnGenericPlayerConnected -= OnGenericPlayerConnected;
		NetworkManager.OnGenericPlayerDisconnected -= OnGenericPlayerDisconnected;
		NetworkManager.OnNetworkAuthorityChanged -= OnNetworkAuthorityChanged;
		NetworkManager.OnLeftRoom -= OnGenericLeftRoom;
		RoomSetting.Instance.OnPropertiesChanged -= OnRoomPropertiesChanged;
		UnityInputDeviceManager.IgnoredControllerConnected -= OnUnityInputDeviceManagerOnIgnoredControllerConnected;
		KickedByHost = false;
	}

	/// <summary>
	/// Only the online authority writes the ready counts into the room properties.
	/// </summary>
	public static void UpdatePlayerCounts()
	{
		if (NetworkManager.InRoom && NetworkManager.IsAuthorityOnline)
		{
			RoomSetting.SetProperty(RoomSetting.Setting.PlayersInLobby, PlayersReady);
			RoomSetting.SetProperty(RoomSetting.Setting.HumanPlayersInLobby, HumanPlayersReady);
		}
	}

	/// <summary>
	/// First gives the new device to a local slot whose controller is InputDevice.Null, which is
	/// how OnDeviceDetatch marks a slot that lost its controller, so the first such slot gets the
	/// new device. If no slot is waiting and no local slot owns the device, the ignore list is
	/// rebuilt and the emote prompts refreshed.
	/// </summary>
	private void OnDeviceAttached(InputDevice device)
	{
		foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
		{
			if (lobbyCharacter.Local && lobbyCharacter.Controller == InputDevice.Null)
			{
				lobbyCharacter.Controller = device;
				return;
			}
		}
		foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
		{
			if (lobbyCharacter.Local && lobbyCharacter.Controller == device)
			{
				return;
			}
		}
		IgnoreControllers();
		lobbySlots.RefreshEmotes();
	}

	/// <summary>
	/// Marks each local slot using the device with InputDevice.Null rather than null;
	/// OnDeviceAttached looks for that value to hand the next attached device to the slot.
	/// </summary>
	private void OnDeviceDetatch(InputDevice device)
	{
		foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
		{
			if (lobbyCharacter.Local && lobbyCharacter.Controller == device)
			{
				lobbyCharacter.Controller = InputDevice.Null;
			}
		}
		lobbySlots.RefreshEmotes();
	}

	/// <summary>
	/// Shows the controller limit info prompt the first time more than four ignored controllers are
	/// counted while InputManager.EnableXInput is set, returning focus to the current selection
	/// afterwards.
	/// </summary>
	public void OnUnityInputDeviceManagerOnIgnoredControllerConnected(int i = 0)
	{
		if (!ShownXInputWarningOnce && InputManager.EnableXInput && UnityInputDeviceManager.IgnoredControllerCount > 4)
		{
			GameObject selectedObject = UICamera.selectedObject;
			ShownXInputWarningOnce = true;
			StartCoroutine(ConfirmPrompt.ShowInfoNextFrameCoroutine(ScriptLocalization.Menu_Xinput_ControllerLimitWarning, selectedObject));
		}
	}

	/// <summary>
	/// Creates eight empty slots; slot i starts on team i / 2, so slots 0 and 1 share team 0 and
	/// slots 2 and 3 share team 1. IgnoreControllers then ignores every device, as no new slot
	/// holds one.
	/// </summary>
	private void InitLobbyCharacters()
	{
		LobbyCharacter.characters = new LobbyCharacter[8];
		for (int i = 0; i < 8; i++)
		{
			LobbyCharacter.characters[i] = new LobbyCharacter();
			LobbyCharacter.characters[i].team = i / 2;
		}
		IgnoreControllers();
	}

	public void ValidateCustomGameModeNames()
	{
	}

	/// <summary>
	/// Copies the custom mode's stored name and description into the current mode info, using
	/// UNKNOWN for a missing key, then re-raises the mode update. Nothing happens for built-in
	/// modes (index -1) or an index past the custom list.
	/// </summary>
	public void RefreshCustomGameModeName()
	{
		if (GameMode.info.customModeIndex != -1 && GameMode.info.customModeIndex < CustomGamemodes.Gamemodes.Count)
		{
			object nameValue;
			if (!CustomGamemodes.Gamemodes[GameMode.info.customModeIndex].TryGetValue(GameSetting.Setting.Name, out nameValue))
			{
				nameValue = "UNKNOWN";
			}
			object descriptionValue;
			if (!CustomGamemodes.Gamemodes[GameMode.info.customModeIndex].TryGetValue(GameSetting.Setting.CustomDescription, out descriptionValue))
			{
				descriptionValue = "UNKNOWN";
			}
			GameMode.info.Name = (string)nameValue;
			GameMode.info.Description = (string)descriptionValue;
			UpdateGameModeInfo();
		}
	}

	/// <summary>
	/// Runs after Awake, so the menus found there exist. Offline play sets mode and map through
	/// Initialise; online play starts in the online menu and, when the authority comes back to a
	/// room after a match, reopens the room for the next round.
	/// </summary>
	protected void Start()
	{
		ScreenFader.Instance.FadeInDelayed();
		if (!OnlineMenu.useMultiplayer)
		{
			Initialise();
		}
		else
		{
			CurrentSubMenu = SubMenu.OnlineMenu;
		}
		// The authority returning to a room destroys leftover network objects, marks the room as
		// not started, restores the played mode and party mode, and sends slot state to any remote
		// player not yet in SyncedPlayers.
		if (NetworkManager.InRoom && NetworkManager.IsAuthorityOnline)
		{
			print("Reopening room");
			NetworkManager.DestroyAll();
			if (GameSystem.gameMode != null)
			{
				GameMode = GameSystem.gameMode;
			}
			RoomSetting.SetProperty(RoomSetting.Setting.Started, 0);
			CurrentSubMenu = SubMenu.None;
			if (partyMode != PartyMode.Off)
			{
				SetPartyMode(partyMode, GameMode.info.useTeams);
			}
			foreach (GenericNetworkPlayer player in NetworkManager.playerList)
			{
				if (!SyncedPlayers.Contains(player.ID) && !player.IsLocal)
				{
					OnGenericPlayerConnected(player);
				}
			}
		}
		else if (NetworkManager.InRoom)
		{
			CurrentSubMenu = SubMenu.None;
		}
		if (NetworkManager.IsAuthority && _currentSubMenu == SubMenu.None && PlayersReady > 0)
		{
			StartCoroutine(selectMap.GetComponent<LobbyOptionButton>().SetSelectedNextFrame());
		}
		// Online but not in a room: no mode, four slots and party mode off.
		if (OnlineMenu.useMultiplayer && !NetworkManager.InRoom)
		{
			GameMode = null;
			int maxPlayers = 4;
			UpdatePlayerCount(maxPlayers);
			partyMode = PartyMode.Off;
		}
		SetMainMenuEnabled(true);
		// Registered after the start-up slot changes above, so only later changes mark the slots
		// for UpdateJoinableSlots; the field already starts true for the first pass.
		OnSlotChange += delegate
		{
			_slotsHaveChanged = true;
		};
		MouseControl.DisableMouse();
		StartCoroutine(UpdateLobbySlotsDelayed());
		if (KickedByHost)
		{
			StartCoroutine(KickedPromptDelayed());
		}
		if (trainingMode)
		{
			MutatorManager.UpdateMutatorsEnabled(MutatorManager.ReasonForValidating.None);
		}
		Profile.RefreshDefaultProfileNames();
		RefreshForTranslation();
		OnUnityInputDeviceManagerOnIgnoredControllerConnected();
		TutorialManager.TrackLobbyUsage();
	}

	/// <summary>
	/// Waits one frame before showing the kicked prompt, then clears the flag.
	/// </summary>
	private IEnumerator KickedPromptDelayed()
	{
		yield return null;
		ConfirmPrompt.ShowInfo(ScriptLocalization.Menu_Lobby_Online_Kicked, _onlineMenu.KickedReturnDefaultbutton);
		KickedByHost = false;
	}

	/// <summary>
	/// Applies lobbySize again through UpdatePlayerCount one frame after Start, which also re-sends
	/// it to clients when this peer is the room authority.
	/// </summary>
	public IEnumerator UpdateLobbySlotsDelayed()
	{
		yield return null;
		UpdatePlayerCount(lobbySize);
	}

	/// <summary>
	/// Suggests the first unfinished training mission for slot 0's profile: a map whose basic best
	/// time is missing (below 0.1) or slower than bronze gets basic mode 0, otherwise one whose
	/// advanced time is missing or slower gets mode 1. Example: basic 12 with bronze 15 passes,
	/// advanced 0 then selects that map with mode 1. If every map is beaten, the last map's
	/// advanced mode is chosen. The profile arrays are read by map index, so they need at least
	/// maps.Length entries.
	/// </summary>
	private void SelectInitialMissionForTraining()
	{
		Profile profile = LobbyCharacter.characters[0].profile;
		if (profile == null)
		{
			return;
		}
		int mapIndex = maps.Length - 1;
		int gameModeIndex = 1;
		for (int i = 0; i < maps.Length; i++)
		{
			float bestTime = profile.bestTrainingTime[i];
			if (bestTime < 0.1f || bestTime > maps[i].basicTrainingMode.bronzeTime)
			{
				mapIndex = i;
				gameModeIndex = 0;
				break;
			}
			float bestAdvancedTime = profile.bestTrainingTimeAdvanced[i];
			if (bestAdvancedTime < 0.1f || bestAdvancedTime > maps[i].advancedTrainingMode.bronzeTime)
			{
				mapIndex = i;
				gameModeIndex = 1;
				break;
			}
		}
		SelectMap(maps[mapIndex]);
		SelectGameMode(gameModeIndex);
	}

	/// <summary>
	/// Sets the offline starting selection. After a match that did not pass through the main menu
	/// it restores the played mode together with the last map or a new random one; in convention
	/// settings it turns on a fixed shuffle mask with mode 0; otherwise it uses map 0 and mode 0.
	/// </summary>
	public void Initialise()
	{
		CurrentSubMenu = SubMenu.None;
		if (!MainMenuController.hasVisitedMenu && GameSystem.gameMode != null)
		{
			GameMode = GameSystem.gameMode;
			if (shuffleMaps == ShuffleMaps.Off)
			{
				SelectMap(maps[_lastMapIndex]);
			}
			else
			{
				SetRandomMap(shuffleMaps);
			}
			GameMode[] modes = (trainingMode ? TrainingGameModes : GameModes);
			// A mode not in the table is a custom mode, numbered after the built-in ones. Example:
			// custom mode 2 with nine built-in modes gives 11, which SelectGameMode turns back
			// into custom 2; a customModeIndex of -1 gives the table's last index.
			int modeIndex = Array.IndexOf(modes, GameMode);
			if (modeIndex == -1)
			{
				modeIndex = GameMode.info.customModeIndex + modes.Length;
			}
			if (partyMode == PartyMode.Off)
			{
				SelectGameMode((modeIndex >= 0) ? modeIndex : 0, GameMode.info.useTeams);
			}
			else
			{
				SetPartyMode(partyMode, GameMode.info.useTeams);
			}
			SelectMenuItemOnJoin();
			UpdatePlayerColors();
		}
		else if (PlatformUtils.ConventionSettings)
		{
			shuffleMaps = 1027;
			SelectMap(null);
			SelectGameMode(0);
		}
		else
		{
			SelectMap(maps[0]);
			SelectGameMode(0);
		}
		MainMenuController.hasVisitedMenu = false;
	}

	/// <summary>
	/// Applies the room's mode, map, party mask and shuffle mask on this peer. The mode goes first
	/// because SetPartyModeInternal reads the new mode's useTeams, and the shuffle mask goes after
	/// the map so the shuffle placeholder replaces the concrete map for OnUpdateMap listeners.
	/// Ignored once loading has started or outside a room.
	/// </summary>
	public void OnRoomPropertiesChanged()
	{
		if (_isLoading || !NetworkManager.InRoom)
		{
			return;
		}
		int gameModeIndex = RoomSetting.GetProperty(RoomSetting.Setting.Gamemode, 0);
		SelectGameModeInternal(gameModeIndex);
		int mapIndex = RoomSetting.GetProperty(RoomSetting.Setting.Map, 0);
		SelectMapInternal(mapIndex);
		int randomModeMask;
		if (RoomSetting.TryGetProperty(RoomSetting.Setting.RandomModeMask, out randomModeMask))
		{
			SetPartyModeInternal(randomModeMask);
		}
		int randomMapMask;
		if (RoomSetting.TryGetProperty(RoomSetting.Setting.RandomMapMask, out randomMapMask))
		{
			SetRandomMapInternal(randomMapMask);
		}
		// Copied and cleared before invoking, so the handler runs once and may queue another for
		// the next change.
		if (this.OnPostRoomPropertiesChangedOnce != null)
		{
			Action onPostRoomPropertiesChangedOnce = this.OnPostRoomPropertiesChangedOnce;
			this.OnPostRoomPropertiesChangedOnce = null;
			onPostRoomPropertiesChangedOnce();
		}
	}

	/// <summary>
	/// Guards slot indices that arrive by RPC or from callers, so an index outside the slot array
	/// is dropped instead of throwing.
	/// </summary>
	private static bool IsSlotIndex(int index)
	{
		return LobbyCharacter.characters != null && index >= 0 && index < LobbyCharacter.characters.Length;
	}

	/// <summary>
	/// Records one kick vote against a slot; OnGenericPlayerConnected replays a slot's votes to
	/// newcomers through this RPC.
	/// </summary>
	[RPC]
	public void SetKickVote(int lobbyCharIndex, int kickVote)
	{
		if (!IsSlotIndex(lobbyCharIndex))
		{
			return;
		}
		LobbyCharacter lobbyCharacter = LobbyCharacter.characters[lobbyCharIndex];
		if (lobbyCharacter != null)
		{
			lobbyCharacter.kickVotes.Add(kickVote);
		}
	}

	/// <summary>
	/// Sent to all peers including this one, so each peer's PlayerOptions records the same vote.
	/// </summary>
	public void VoteToKickPlayer(int targetPlayerID)
	{
		_netView.RPC("VoteToKickPlayerInternal", PhotonTargets.All, NetworkManager.LocalID, targetPlayerID);
	}

	[RPC]
	private void VoteToKickPlayerInternal(int voterPlayerID, int targetPlayerID)
	{
		PlayerOptions.Instance.VoteToKickPlayerInternal(voterPlayerID, targetPlayerID);
	}

	/// <summary>
	/// Each vote is removed 90 seconds of real time later, unaffected by Time.timeScale.
	/// </summary>
	public void KickVoteExpiry(LobbyCharacter lobbyChar, int voterPlayerID)
	{
		StartCoroutine(KickVoteExpiryCoroutine(lobbyChar, voterPlayerID));
	}

	private IEnumerator KickVoteExpiryCoroutine(LobbyCharacter lobbyChar, int voterPlayerID)
	{
		yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(90f));
		lobbyChar.kickVotes.Remove(voterPlayerID);
	}

	/// <summary>
	/// Disables host controls, then either shows the kicked prompt and returns to the Lobby scene
	/// on confirm, or on the non-Photon transport returns at once; with Photon and no kick the
	/// scene stays. Kick votes are reset in every case.
	/// </summary>
	protected void OnGenericLeftRoom()
	{
		SetMainMenuEnabled(false);
		if (KickedByHost)
		{
			ConfirmPrompt.ShowPrompt(ScriptLocalization.Menu_Lobby_Online_Kicked, ScriptLocalization.Menu_Generic_ConfirmPromptOkay, null, delegate
			{
				StartCoroutine(FadeAndQuit("Lobby"));
			}, null, true);
		}
		else if (!NetworkManager.UsePhoton)
		{
			StartCoroutine(FadeAndQuit("Lobby"));
		}
		KickedByHost = false;
		LobbyCharacter.ResetKickVotesForAll();
	}

	/// <summary>
	/// Index -1 selects party mode, indices at or past GameModes.Length are custom modes, and the
	/// rest are built-in. Inside a room the choice is only written to the room properties and
	/// applied when OnRoomPropertiesChanged echoes it back; offline it is applied directly.
	/// </summary>
	public void SelectGameMode(int index, bool useTeams = false)
	{
		GameModeList.CloseMenu();
		// Party request. With party mode off it clears the mode, shuffles the map and enables
		// every mode (-1). With party mode already on, the mask is kept unless useTeams changed,
		// in which case every mode is enabled again.
		if (index == -1)
		{
			bool teamsChanged = GameMode.info.useTeams != useTeams;
			if (partyMode == PartyMode.Off)
			{
				GameMode = null;
				SelectMap(null);
				SetPartyMode(-1, useTeams);
			}
			else
			{
				SetPartyMode((!teamsChanged) ? partyMode : (-1), useTeams);
			}
			return;
		}
		// Turns party mode off before a concrete choice. When SetPartyMode itself picked this
		// index, this inner call writes mask 0 first and the outer call then writes the real mask,
		// so the mask ends up set.
		SetPartyMode(0, useTeams);
		if (index >= GameModes.Length)
		{
			// Example: index 11 with nine built-in modes is custom mode 2. Choosing the current
			// custom mode again only refreshes listeners.
			index -= GameModes.Length;
			if (GameMode != null && GameMode.info.customModeIndex == index)
			{
				this.OnUpdateGameMode(GameMode.info);
				return;
			}
			GameMode.GameModeInfo gameModeInfo = CustomGamemodes.InfoFromMode(index);
			int baseGameMode = gameModeInfo.baseGameMode;
			// A custom mode without a base falls back to built-in mode 0.
			if (baseGameMode == -1)
			{
				baseGameMode = 0;
			}
			// The base mode travels through the room property; once it comes back the mode is
			// cloned and the custom settings applied to the clone, leaving the shared GameModes
			// entry unchanged.
			if (NetworkManager.InRoom)
			{
				OnPostRoomPropertiesChangedOnce += delegate
				{
					GameMode = GameMode.Clone();
					CustomGamemodes.ApplyGamemode(index);
					GameMode.info.customModeIndex = index;
				};
				RoomSetting.SetProperty(RoomSetting.Setting.Gamemode, baseGameMode);
				RoomSetting.SetProperty(RoomSetting.Setting.TeamMode, useTeams ? 1 : 0);
			}
			else
			{
				SelectGameModeInternal(baseGameMode);
				GameMode = GameMode.Clone();
				CustomGamemodes.ApplyGamemode(index);
				GameMode.info.customModeIndex = index;
			}
			return;
		}
		// Leaving a custom mode or toggling teams clears the current mode, so
		// SelectGameModeInternal skips its unchanged shortcut and calls LobbySelected on the
		// shared instance.
		if (GameMode != null && (GameMode.info.customModeIndex != -1 || GameMode.info.useTeams != useTeams))
		{
			GameMode = null;
			GameSystem.gameMode = null;
		}
		if (NetworkManager.InRoom)
		{
			// Applied after the echo: LobbySelected is called again with the requested team
			// setting only when the selected mode differs from it.
			OnPostRoomPropertiesChangedOnce += delegate
			{
				if (GameMode != null && GameMode.info.useTeams != useTeams)
				{
					GameMode.LobbySelected(this, useTeams);
				}
			};
			RoomSetting.SetProperty(RoomSetting.Setting.Gamemode, index);
			RoomSetting.SetProperty(RoomSetting.Setting.TeamMode, useTeams ? 1 : 0);
		}
		else
		{
			SelectGameModeInternal(index);
			if (GameMode != null && GameMode.info.useTeams != useTeams)
			{
				GameMode.LobbySelected(this, useTeams);
			}
		}
	}

	/// <summary>
	/// Applies a built-in mode index on this peer. A mode carried back from a match is adopted
	/// first, then GameSystem.gameMode is cleared. The same index with a mode already set only
	/// refreshes listeners. Otherwise the shared instance for the index is taken from the table for
	/// the current training state, and LobbySelected(this, false) runs only when it is a different
	/// instance from the current one.
	/// </summary>
	protected void SelectGameModeInternal(int index)
	{
		if (GameMode == null && !MainMenuController.hasVisitedMenu && GameSystem.gameMode != null)
		{
			GameMode = GameSystem.gameMode;
		}
		GameSystem.gameMode = null;
		if (_currentGamemode == index && GameMode != null)
		{
			this.OnUpdateGameMode(GameMode.info);
			return;
		}
		_currentGamemode = index;
		GameMode[] modes = (trainingMode ? TrainingGameModes : GameModes);
		bool modeChanged = GameMode != modes[index];
		GameMode = modes[index];
		if (modeChanged)
		{
			GameMode.LobbySelected(this, false);
		}
		Debug.Log("Set gamemode to " + GameMode.info.Name);
		this.OnUpdateGameMode(GameMode.info);
	}

	/// <summary>
	/// A non-zero mask picks a random allowed mode: bit i must be set, the mode info (its team
	/// variant when teams are wanted and the base info is not a team mode) must exist, and the
	/// ready count, treated as at least 2, must fit its player range. Example: with one player
	/// ready, a mode for 2 to 4 players is allowed. If nothing qualifies, mode 0 is chosen. The
	/// mask is then stored through the room or directly.
	/// </summary>
	public void SetPartyMode(int modeMask, bool useTeams)
	{
		if (modeMask != 0)
		{
			List<int> allowedModes = new List<int>();
			GameMode[] gameModes = GameModes;
			for (int i = 0; i < gameModes.Length; i++)
			{
				int modeIndex = i;
				GameMode.GameModeInfo info = gameModes[i].info;
				if (useTeams && !info.useTeams)
				{
					info = info.teamInfo;
				}
				if (info == null)
				{
					continue;
				}
				int playerCount = Mathf.Max(2, PlayersReady);
				if ((1 << modeIndex & modeMask) != 0 && playerCount >= info.minPlayerCount && playerCount <= info.maxPlayerCount)
				{
					allowedModes.Add(modeIndex);
				}
			}
			SelectGameMode((allowedModes.Count <= 0) ? 0 : allowedModes[Random.Range(0, allowedModes.Count)], useTeams);
		}
		// This write comes after SelectGameMode, whose inner SetPartyMode(0) already wrote 0, so
		// the mask stored last is this one.
		if (NetworkManager.InRoom)
		{
			RoomSetting.SetProperty(RoomSetting.Setting.RandomModeMask, modeMask);
		}
		else
		{
			SetPartyModeInternal(modeMask);
		}
		UpdateStartButtonEnabled();
	}

	/// <summary>
	/// Stores the mask and, when it is on, shows the party placeholder info (its team variant if
	/// the current mode uses teams) instead of the mode picked at random.
	/// </summary>
	private void SetPartyModeInternal(int modeMask)
	{
		partyMode = modeMask;
		if (modeMask != 0)
		{
			this.OnUpdateGameMode(GameMode.info.useTeams ? partyModeInfo.teamInfo : partyModeInfo);
		}
	}

	/// <summary>
	/// Bit i of mapMask allows maps[i] and -1 allows every map. Example: mask 5 (binary 101) allows
	/// maps 0 and 2. A random allowed map is selected through SelectMap, whose inner
	/// SetRandomMap(0) runs first, so the mask written afterwards here is the one that stays.
	/// </summary>
	public void SetRandomMap(int mapMask)
	{
		if (mapMask != 0)
		{
			List<Map> allowedMaps = new List<Map>();
			for (int i = 0; i < maps.Length; i++)
			{
				if ((1 << i & mapMask) != 0)
				{
					allowedMaps.Add(maps[i]);
				}
			}
			SelectMap((allowedMaps.Count <= 0) ? null : allowedMaps[Random.Range(0, allowedMaps.Count)]);
		}
		if (NetworkManager.InRoom)
		{
			RoomSetting.SetProperty(RoomSetting.Setting.RandomMapMask, mapMask);
		}
		else
		{
			SetRandomMapInternal(mapMask);
		}
	}

	/// <summary>
	/// Stores the shuffle mask and, when it is non-zero, sends the placeholder map to OnUpdateMap
	/// listeners.
	/// </summary>
	private void SetRandomMapInternal(int modeMask)
	{
		shuffleMaps = modeMask;
		if (modeMask != 0 && this.OnUpdateMap != null)
		{
			this.OnUpdateMap(randomMapInfo);
		}
	}

	/// <summary>
	/// A null map, or one not in maps, turns on shuffling: convention settings force a fixed mask,
	/// a lobby without a mask shuffles every map (-1), and an existing mask is reused. A listed map
	/// turns shuffling off and is stored by index through the room or directly, then the map list
	/// closes.
	/// </summary>
	public void SelectMap(Map map)
	{
		int mapIndex = Array.IndexOf(maps, map);
		if (mapIndex == -1)
		{
			if (PlatformUtils.ConventionSettings)
			{
				shuffleMaps = 1027;
			}
			if (shuffleMaps == ShuffleMaps.Off)
			{
				SetRandomMap(-1);
			}
			else
			{
				SetRandomMap(shuffleMaps);
			}
			return;
		}
		SetRandomMap(0);
		if (NetworkManager.InRoom)
		{
			RoomSetting.SetProperty(RoomSetting.Setting.Map, mapIndex);
		}
		else
		{
			SelectMapInternal(mapIndex);
		}
		MapList.CloseMenu();
	}

	/// <summary>
	/// Applies a map index on this peer and remembers it in the static _lastMapIndex for the next
	/// return from a match.
	/// </summary>
	protected void SelectMapInternal(int map)
	{
		SelectedMap = maps[map];
		SelectedMapIndex = map;
		_lastMapIndex = map;
		if (this.OnUpdateMap != null)
		{
			this.OnUpdateMap(maps[map]);
		}
	}

	/// <summary>
	/// Returns whether any slot is ready and, as a side effect, shows or hides the lobby buttons:
	/// host buttons only for a non-matchmaking authority, the start button for anyone once a player
	/// is slotted. With no player every button is hidden and the selection cleared, so no hidden
	/// widget stays selected.
	/// </summary>
	public bool HasPlayerSlotted()
	{
		if (PlayersReady > 0)
		{
			if (NetworkManager.IsAuthority && !NetworkManager.IsMatchmaking)
			{
				selectMap.gameObject.SetActive(true);
				selectGameMode.gameObject.SetActive(true);
				gameSettings.gameObject.SetActive(!trainingMode);
				lobbySettings.gameObject.SetActive(OnlineMenu.ShowLobbySettings);
				botSettings.gameObject.SetActive(!trainingMode && ShowBotSettings);
			}
			startGame.gameObject.SetActive(true);
			_onlineMenu.joinSlotLabel.SetActive(false);
			return true;
		}
		selectMap.gameObject.SetActive(false);
		selectGameMode.gameObject.SetActive(false);
		gameSettings.gameObject.SetActive(false);
		lobbySettings.gameObject.SetActive(false);
		startGame.gameObject.SetActive(false);
		botSettings.gameObject.SetActive(false);
		if (_onlineMenu != null)
		{
			_onlineMenu.joinSlotLabel.SetActive(true);
		}
		UICamera.selectedObject = null;
		return false;
	}

	private IEnumerator StartKeyDownDelayed()
	{
		yield return null;
		if (_currentSubMenu == SubMenu.GameSettings)
		{
			LobbyGameSettings.ConfirmSettingsStatic();
		}
		else if (_currentSubMenu == SubMenu.LobbySettings && LobbyOnlineSettings.CanConfirm)
		{
			this.OnConfirmOnlineLobbySettings();
		}
		else if (_currentSubMenu == SubMenu.PlayerOptions && PlayerOptions.CanConfirm)
		{
			PlayerOptions.Instance.ConfirmPlayerOptions();
		}
	}

	/// <summary>
	/// Per-frame driver: does nothing while a room is being created; the Start key confirms the
	/// open settings menu; then JoinGame handles slot input, the chat key focuses chat, a started
	/// room makes this peer load, and an empty selection is refilled.
	/// </summary>
	protected void Update()
	{
		if (_onlineMenu.creatingRoom)
		{
			return;
		}
		if (InputManagerController.IsStartKeyDown())
		{
			if (_currentSubMenu == SubMenu.GameSettings)
			{
				LobbyGameSettings.ConfirmSettingsStatic();
				return;
			}
			if (_currentSubMenu == SubMenu.LobbySettings && LobbyOnlineSettings.CanConfirm)
			{
				this.OnConfirmOnlineLobbySettings();
				return;
			}
			if (_currentSubMenu == SubMenu.PlayerOptions && PlayerOptions.CanConfirm)
			{
				PlayerOptions.Instance.ConfirmPlayerOptions();
				return;
			}
		}
		JoinGame();
		if (!ConventionModeOptions.DisableTextChat && _currentSubMenu == SubMenu.None && Input.GetKeyDown(KeyboardProfile.Chat))
		{
			StartCoroutine(SelectChatNextFrame());
		}
		// The authority sets Started when its countdown finishes; a peer still in the lobby that
		// sees it loads the level, except in the pre-join lobby.
		if (NetworkManager.InRoom && RoomSetting.GetProperty(RoomSetting.Setting.Started, 0) != 0 && !OnlineMenu.InPreJoinLobby)
		{
			StartCoroutine(LoadLevelSoon());
		}
		bool anyLocalReady = false;
		foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
		{
			if (lobbyCharacter.Local && lobbyCharacter.Ready)
			{
				anyLocalReady = true;
			}
		}
		// After half a second with a ready local player and nothing selected, the widget nearest
		// the top-left is selected so controller navigation has a starting point.
		if (UICamera.selectedObject != null || !anyLocalReady)
		{
			_nonNullSelected = Time.time;
		}
		else if (Time.time - _nonNullSelected > 0.5f && !SaveGamemodePopup.Instance.Validating)
		{
			if (UIKeyNavigation.list.size == 0)
			{
				_nonNullSelected = Time.time;
			}
			else
			{
				// The smallest x - y is the furthest left and highest. Example: positions (0, 10)
				// and (5, 5) give -10 and 0, so the first is chosen.
				float lowestXMinusY = float.MaxValue;
				UIKeyNavigation topLeftKeyNavigation = null;
				foreach (UIKeyNavigation keyNavigation in UIKeyNavigation.list)
				{
					Vector3 position = keyNavigation.transform.position;
					if (position.x - position.y < lowestXMinusY)
					{
						lowestXMinusY = position.x - position.y;
						topLeftKeyNavigation = keyNavigation;
					}
				}
				if (topLeftKeyNavigation != null)
				{
					Debug.Log("Nothing was selected, selecting " + topLeftKeyNavigation.gameObject.name, topLeftKeyNavigation);
					UICamera.selectedObject = topLeftKeyNavigation.gameObject;
				}
			}
		}
		MouseControl.MouseBailoutCheck();
		// The O key opens options only from a root menu and not while the chat box has focus.
		if ((_currentSubMenu == SubMenu.None || _currentSubMenu == SubMenu.OnlineMenu) && UICamera.selectedObject != lobbyChatbox && Input.GetKeyDown(KeyCode.O))
		{
			OnOpenOptionsMenu();
		}
	}

	/// <summary>
	/// Waits two frames, then records local players as spectators and loads the started match.
	/// </summary>
	private IEnumerator LoadLevelSoon()
	{
		yield return null;
		yield return null;
		JoiningImmediateAddSpectators();
		LoadLevel();
	}

	/// <summary>
	/// Chooses the characters that enter the running match as spectators: the set JoinGame last
	/// rejoined, or the kept previous set if there is none. Each ready local character is added
	/// with its old slot index unless a ready local slot or spectator already uses the same
	/// profile.
	/// </summary>
	private void JoiningImmediateAddSpectators()
	{
		if (_lastJoinedCharacterSet == null)
		{
			_lastJoinedCharacterSet = _previousLobbyCharacters;
		}
		if (_lastJoinedCharacterSet != null)
		{
			Debug.Log("Attempting to add spectators via JoinImmediate");
			for (int i = 0; i < _lastJoinedCharacterSet.Length; i++)
			{
				LobbyCharacter lobbyCharacter = _lastJoinedCharacterSet[i];
				if (!lobbyCharacter.Ready || !lobbyCharacter.Local)
				{
					continue;
				}
				bool alreadyJoined = false;
				foreach (LobbyCharacter slottedCharacter in LobbyCharacter.characters)
				{
					if (slottedCharacter.Ready && slottedCharacter.Local && slottedCharacter.profile == lobbyCharacter.profile)
					{
						alreadyJoined = true;
					}
				}
				foreach (LobbyCharacter spectatorCharacter in SpectatorCharacters)
				{
					if (spectatorCharacter.Ready && spectatorCharacter.Local && spectatorCharacter.profile == lobbyCharacter.profile)
					{
						alreadyJoined = true;
					}
				}
				if (!alreadyJoined)
				{
					print("Spectating with " + lobbyCharacter.Name);
					lobbyCharacter.lastSlotIndex = i;
					SpectatorCharacters.Add(lobbyCharacter);
				}
			}
		}
	}

	private IEnumerator SelectChatNextFrame()
	{
		yield return null;
		UICamera.selectedObject = lobbyChatbox;
	}

	/// <summary>
	/// Marks a slot as taken by a player ID on each peer that receives it. For a local human it
	/// takes the next queued controller and profile from the request queues. It then readies the
	/// slot, un-ignores the local controller a frame later, and refreshes counts, presence, host
	/// icon, names and bots.
	/// </summary>
	[RPC]
	protected void TakeSlot(int slotIndex, bool isBot, int id)
	{
		if (!IsSlotIndex(slotIndex))
		{
			return;
		}
		print("Slot " + slotIndex + " taken, isBot " + isBot);
		LobbyCharacter lobbyCharacter = LobbyCharacter.characters[slotIndex];
		lobbyCharacter.isBot = isBot;
		lobbyCharacter.SetOnlinePlayer(id);
		bool dequeuedProfile = false;
		if (lobbyCharacter.Local && !isBot)
		{
			if (_controllersJoining.Count > 0)
			{
				lobbyCharacter.Controller = _controllersJoining.Dequeue();
			}
			if (_profilesJoining.Count > 0)
			{
				lobbyCharacter.profile = _profilesJoining.Dequeue();
				dequeuedProfile = true;
				print("Dequeued a profile");
			}
			else
			{
				print("No profiles to dequeue");
			}
		}
		if (NetworkManager.InRoom && id != NetworkManager.LocalID)
		{
			lobbyCharacter.SetReady(true);
		}
		else
		{
			lobbyCharacter.SetReady(true);
		}
		if (lobbyCharacter.Local && !isBot)
		{
			StartCoroutine(StopIgnoringController(lobbyCharacter.Controller));
		}
		else
		{
			// Remote and bot slots never use the keyboard; this also records that a remote player
			// joined.
			lobbyCharacter.keyboardPlayer = false;
			_remotePlayersJoined = true;
		}
		lobbyCharacter.SetOnlinePlayer(id);
		if (NetworkManager.InRoom && NetworkManager.IsAuthorityOnline)
		{
			// SuppressCloseMenus is true only during the room-property write, so code reacting to
			// that write can tell it comes from a slot change.
			SuppressCloseMenus = true;
			UpdatePlayerCounts();
			SuppressCloseMenus = false;
		}
		this.OnSlotChange();
		UpdatePresence();
		lobbySlots.PlayJoinedAnimationForPlayer(slotIndex);
		UpdateHostIcon();
		if (dequeuedProfile)
		{
			SyncNames();
		}
		SelectMenuItemOnJoin();
		UpdateBotSlotting();
		StartCoroutine(EnableKeyNavsNextFrame());
		// Joining with the default guest profile makes the guest display names be recalculated.
		if (lobbyCharacter.profile.defaultGuestProfile)
		{
			LobbyCharacter.SetScreencheatGuestNames();
		}
		StartCoroutine(ShowTutorialsNextFrame());
	}

	/// <summary>
	/// Shows the root menu tutorials only when exactly one player is ready a frame after the join.
	/// </summary>
	private IEnumerator ShowTutorialsNextFrame()
	{
		yield return null;
		if (TutorialManager.Instance != null && PlayersReady == 1)
		{
			TutorialManager.Instance.ShowTutorialsInRootMenu();
		}
	}

	/// <summary>
	/// Shows one host icon: on the first ready human slot owned by the master client, or by the
	/// party leader when matchmaking. Every other slot, including later slots of the same player,
	/// has the icon cleared.
	/// </summary>
	private void UpdateHostIcon()
	{
		bool hostIconShown = false;
		for (int i = 0; i < LobbyCharacter.characters.Length; i++)
		{
			LobbyCharacter lobbyCharacter = LobbyCharacter.characters[i];
			if (!hostIconShown && lobbyCharacter.Ready && ((!NetworkManager.IsMatchmaking && lobbyCharacter.PlayerID == NetworkManager.MasterClientID) || (NetworkManager.IsMatchmaking && lobbyCharacter.mmPartyLeader)) && !lobbyCharacter.isBot)
			{
				hostIconShown = true;
				lobbySlots.SetHostIcon(i, true);
			}
			else
			{
				lobbySlots.SetHostIcon(i, false);
			}
		}
	}

	/// <summary>
	/// Set in Awake from OnlineMenu.Instance, or by searching the scene when that is not yet set.
	/// </summary>
	private OnlineMenu _onlineMenu;

	/// <summary>
	/// The previous character set JoinGame last rejoined; JoiningImmediateAddSpectators reads it
	/// when a match starts.
	/// </summary>
	private LobbyCharacter[] _lastJoinedCharacterSet;

	/// <summary>
	/// Restores a selection after a join: the online start widget in the pre-join lobby, otherwise
	/// only if nothing active is selected. Non-host controller users at the root go to the first
	/// free slot; others get the map button, or the online menu's start widget while in that menu.
	/// </summary>
	public void SelectMenuItemOnJoin()
	{
		if (OnlineMenu.InPreJoinLobby)
		{
			_onlineMenu.selectOnStart.GetComponent<LobbyOptionButton>().SetSelected();
			lobbySlots.HideSlotsForTraining(false);
		}
		else if (UICamera.selectedObject == null || !UICamera.selectedObject.activeInHierarchy)
		{
			GameObject toSelect = selectMap.gameObject;
			if (_currentSubMenu == SubMenu.None && (!NetworkManager.IsAuthority || NetworkManager.IsMatchmaking) && ControllerEmoteButton.UsingController)
			{
				lobbySlots.SelectFirstAvailableSlot();
			}
			else
			{
				if (_currentSubMenu == SubMenu.OnlineMenu)
				{
					toSelect = _onlineMenu.selectOnStart;
				}
				toSelect.GetComponent<LobbyOptionButton>().SetSelected();
			}
		}
	}

	/// <summary>
	/// Removal waits one frame, so the device stays ignored for the rest of the frame in which it
	/// joined.
	/// </summary>
	private static IEnumerator StopIgnoringController(InputDevice controller)
	{
		yield return null;
		InputManagerController.ignoreControllers.Remove(controller);
	}

	/// <summary>
	/// Runs on the authority. -1 asks for the first closed or bot slot; a request beyond lobbySize
	/// or with none free is dropped. A closed or bot slot is given to the requester, readied and
	/// sent to the other peers with TakeSlot; an occupied human slot is left alone and nothing is
	/// sent back.
	/// </summary>
	[RPC]
	protected void RequestSlot(int slotIndex, bool isBot, int id)
	{
		if (slotIndex == -1)
		{
			for (int i = 0; i < LobbyCharacter.characters.Length; i++)
			{
				LobbyCharacter lobbyCharacter = LobbyCharacter.characters[i];
				if (lobbyCharacter.Closed || lobbyCharacter.isBot)
				{
					slotIndex = i;
					break;
				}
			}
			print("Recieved request for first free slot from id " + id + ", giving them slot " + slotIndex);
			if (slotIndex == -1 || slotIndex >= lobbySize)
			{
				return;
			}
		}
		if (!IsSlotIndex(slotIndex))
		{
			return;
		}
		LobbyCharacter slotCharacter = LobbyCharacter.characters[slotIndex];
		if (slotCharacter.Closed || slotCharacter.isBot)
		{
			print("slot taken by player id = " + id);
			slotCharacter.SetOnlinePlayer(id);
			slotCharacter.SetReady(true);
			slotCharacter.keyboardPlayer = false;
			slotCharacter.isBot = false;
			_netView.RPC("TakeSlot", PhotonTargets.Others, slotIndex, isBot, id);
			this.OnSlotChange();
			UpdateBotSlotting();
		}
	}

	/// <summary>
	/// Prepares the lobby after joining a room: the current slot array is kept as the previous
	/// characters, with its ready local players stamped with the local ID, and a fresh slot array
	/// is built. JoinGame then requests slots for those players on the next frame, since the
	/// first-frame skip is turned off here.
	/// </summary>
	public void JoinRoomResetPlayers()
	{
		print("reset players");
		_previousLobbyCharacters = LobbyCharacter.characters;
		if (_previousLobbyCharacters != null)
		{
			foreach (LobbyCharacter lobbyCharacter in _previousLobbyCharacters)
			{
				if (lobbyCharacter != null && lobbyCharacter.Ready && lobbyCharacter.Local)
				{
					lobbyCharacter.SetOnlinePlayer(NetworkManager.LocalID);
				}
			}
		}
		_remotePlayersJoined = false;
		_joinGameFirstFrameDelayed = true;
		InitLobbyCharacters();
		InitMainMenuOnline();
		if (!NetworkManager.IsAuthority || NetworkManager.IsMatchmaking)
		{
			SetMainMenuEnabled(false);
		}
		CurrentSubMenu = SubMenu.None;
	}

	/// <summary>
	/// Online only: host controls are shown to a non-matchmaking authority, and the start button is
	/// re-anchored to fill the space when they are hidden. inRootMenu false skips moving the
	/// selection to the map button.
	/// </summary>
	public void InitMainMenuOnline(bool inRootMenu = true)
	{
		if (!OnlineMenu.useMultiplayer)
		{
			return;
		}
		bool showHostButtons = NetworkManager.IsAuthority && !NetworkManager.IsMatchmaking;
		CurrentSubMenu = SubMenu.None;
		gameSettings.gameObject.SetActive(showHostButtons);
		selectMap.gameObject.SetActive(showHostButtons);
		selectGameMode.gameObject.SetActive(showHostButtons);
		lobbySettings.gameObject.SetActive(showHostButtons && OnlineMenu.ShowLobbySettings);
		botSettings.gameObject.SetActive(showHostButtons && ShowBotSettings);
		if (!showHostButtons)
		{
			UISprite startGameSprite = startGame.GetComponent<UISprite>();
			startGameSprite.topAnchor.target = startGame.gameObject.transform.parent;
			startGameSprite.topAnchor.relative = 1f;
			startGameSprite.bottomAnchor.target = selectMap.gameObject.transform;
			startGameSprite.bottomAnchor.absolute = -60;
			startGameSprite.rightAnchor.absolute = 130;
			startGameSprite.ResetAnchors();
			startGameSprite.UpdateAnchors();
		}
		else
		{
			UISprite startGameSprite = startGame.GetComponent<UISprite>();
			// Anchored under the last visible host button, which depends on the platform layout
			// chosen in Awake.
			startGameSprite.bottomAnchor.target = (OnlineMenu.IsPS4 ? botSettings.gameObject.transform : lobbySettings.gameObject.transform);
			startGameSprite.topAnchor.target = startGameSprite.bottomAnchor.target;
			startGameSprite.topAnchor.relative = 0f;
			startGameSprite.bottomAnchor.absolute = -72;
			startGameSprite.rightAnchor.absolute = -20;
			startGameSprite.ResetAnchors();
			startGameSprite.UpdateAnchors();
			if (OnlineMenu.InPreJoinLobby)
			{
				StartCoroutine(_onlineMenu.selectOnStart.GetComponent<LobbyOptionButton>().SetSelectedNextFrame());
			}
			else if (inRootMenu)
			{
				StartCoroutine(selectMap.GetComponent<LobbyOptionButton>().SetSelectedNextFrame());
			}
		}
	}

	/// <summary>
	/// Refreshes the start button only at the root, with no countdown, no matchmaking and someone
	/// slotted. It is enabled for the authority when the player count fits and, for team modes, two
	/// teams have players. The vertical navigation is rewired so the widget above the map button is
	/// the start button when enabled and lobby settings otherwise.
	/// </summary>
	private void UpdateStartButtonEnabled()
	{
		if (!_startedCountdown && _currentSubMenu == SubMenu.None && HasPlayerSlotted() && !NetworkManager.IsMatchmaking)
		{
			bool ready = Ready();
			if (GameMode != null && GameMode.info.useTeams)
			{
				startGame.isEnabled = TeamsReady() && ready && NetworkManager.IsAuthority;
			}
			else
			{
				startGame.isEnabled = ready && NetworkManager.IsAuthority;
			}
			startGame.GetComponent<UIKeyNavigation>().enabled = startGame.isEnabled;
			UIButton buttonAboveMap = startGame;
			if (startGame.isEnabled && startGame.gameObject.activeInHierarchy)
			{
				UILabel playLabel = startGame.GetComponentInChildren<UILabel>();
				playLabel.maxLineCount = 1;
				playLabel.text = ScriptLocalization.Menu_Lobby_PlayButton;
				lobbySettings.GetComponent<UIKeyNavigation>().onDown = startGame.gameObject;
				// The bots-leave note shows only for an enabled start button in online play with
				// at least one bot in use.
				if (BotSettings.UseBots && OnlineMenu.useMultiplayer && BotSettings.UsingAtLeastOneBot)
				{
					botsLeaveInfoBubble.gameObject.SetActive(true);
				}
				else
				{
					botsLeaveInfoBubble.gameObject.SetActive(false);
				}
			}
			else
			{
				SetPlayButtonWaitingText();
				buttonAboveMap = lobbySettings;
				botsLeaveInfoBubble.gameObject.SetActive(false);
			}
			selectMap.GetComponent<UIKeyNavigation>().onUp = buttonAboveMap.gameObject;
			buttonAboveMap.GetComponent<UIKeyNavigation>().onDown = selectMap.gameObject;
		}
	}

	/// <summary>
	/// Whether the ready count fits a player range. In party mode any enabled mode whose range fits
	/// is enough; with a chosen mode its own range decides; with no mode at least 2 are needed.
	/// Example: 3 ready with a range of 2 to 4 gives true, 5 gives false.
	/// </summary>
	private bool Ready()
	{
		int charactersReady = LobbyCharacter.CharactersReady;
		bool result = false;
		if (partyMode != PartyMode.Off)
		{
			for (int i = 0; i < GameModes.Length; i++)
			{
				if ((1 << i & partyMode) != 0 && charactersReady >= GameModes[i].info.minPlayerCount && charactersReady <= GameModes[i].info.maxPlayerCount)
				{
					result = true;
				}
			}
		}
		else if (GameMode != null)
		{
			result = charactersReady >= GameMode.info.minPlayerCount && charactersReady <= GameMode.info.maxPlayerCount;
		}
		else
		{
			result = charactersReady >= 2;
		}
		return result;
	}

	/// <summary>
	/// Counts teams that have at least one ready slot anywhere in the slot array.
	/// </summary>
	private int NumTeamsReady()
	{
		bool[] teamReady = new bool[teamPlayers.Length];
		for (int i = 0; i < teamPlayers.Length; i++)
		{
			foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
			{
				teamReady[i] = false;
				if (lobbyCharacter.team == i && lobbyCharacter.Ready)
				{
					teamReady[i] = true;
					break;
				}
			}
		}
		int readyTeams = 0;
		foreach (bool isTeamReady in teamReady)
		{
			if (isTeamReady)
			{
				readyTeams++;
			}
		}
		return readyTeams;
	}

	/// <summary>
	/// True only in a team mode with at least two teams holding a ready player.
	/// </summary>
	private bool TeamsReady()
	{
		return GameMode != null && GameMode.info.useTeams && NumTeamsReady() >= 2;
	}

	/// <summary>
	/// Turns host controls on or off. Slot navigation follows the requested value, but for a
	/// non-authority or during matchmaking the host buttons are forced off after that. Enabling
	/// refreshes the start button and tutorials; disabling also disables the start button and shows
	/// the waiting text when fewer than two are ready.
	/// </summary>
	public void SetMainMenuEnabled(bool isEnabled)
	{
		if (isEnabled)
		{
			StartCoroutine(EnableKeyNavsNextFrame());
		}
		else
		{
			lobbySlots.EnableKeyNavs(false);
		}
		if (!NetworkManager.IsAuthority || NetworkManager.IsMatchmaking)
		{
			isEnabled = false;
		}
		gameSettings.isEnabled = isEnabled && !trainingMode;
		selectMap.isEnabled = isEnabled;
		selectGameMode.isEnabled = isEnabled;
		botSettings.isEnabled = isEnabled;
		gameSettings.GetComponent<UIKeyNavigation>().enabled = isEnabled && !trainingMode;
		selectMap.GetComponent<UIKeyNavigation>().enabled = isEnabled;
		selectGameMode.GetComponent<UIKeyNavigation>().enabled = isEnabled;
		botSettings.GetComponent<UIKeyNavigation>().enabled = isEnabled;
		lobbySettings.isEnabled = isEnabled && OnlineMenu.ShowLobbySettings;
		lobbySettings.GetComponent<UIKeyNavigation>().enabled = isEnabled && OnlineMenu.ShowLobbySettings;
		chatNavigation.ForceDisabled = !isEnabled;
		print("Main menu enabled: " + isEnabled);
		if (isEnabled)
		{
			UpdateStartButtonEnabled();
			if (TutorialManager.Instance != null)
			{
				TutorialManager.Instance.ShowTutorialsInRootMenu();
			}
		}
		else
		{
			startGame.isEnabled = false;
			startGame.GetComponent<UIKeyNavigation>().enabled = false;
			if (PlayersReady < 2 && startGame.gameObject.activeInHierarchy)
			{
				SetPlayButtonWaitingText();
			}
			if (TutorialManager.Instance != null)
			{
				TutorialManager.Instance.HideTutorial();
			}
		}
	}

	/// <summary>
	/// Slot navigation is allowed at the root outside training, or in the matchmaking menu while a
	/// matchmaking step is under way.
	/// </summary>
	private IEnumerator EnableKeyNavsNextFrame()
	{
		yield return null;
		lobbySlots.EnableKeyNavs((!trainingMode && _currentSubMenu == SubMenu.None) || (OnlineMenu.Instance != null && OnlineMenu.Instance.inXboxMatchmakingMenu && OnlineMenu.Instance.xboxMatchmakingState != OnlineMenu.XboxMatchmakingState.None));
	}

	/// <summary>
	/// The {0:0} format rounds to whole seconds, so 2.6 shows as 3.
	/// </summary>
	private void SetMatchmakingPlayButtonText()
	{
		UILabel playLabel = startGame.GetComponentInChildren<UILabel>();
		if (playLabel == null)
		{
			return;
		}
		playLabel.maxLineCount = 1;
		if (_matchmakingCountdown > 0.5f)
		{
			playLabel.text = string.Format(ScriptLocalization.Menu_Game_StartingIn + " {0:0}", _matchmakingCountdown);
		}
		else
		{
			playLabel.text = ScriptLocalization.Menu_Lobby_OnlineMenu_Matchmaking_GameReady;
		}
	}

	/// <summary>
	/// Builds the play button's waiting text and resizes the button for one or two lines. Hosts see
	/// how many more players are needed, a too-many message, or nothing when only the team rule
	/// blocks; clients see a waiting-for-host text; an unmet team rule adds a second line.
	/// </summary>
	private void SetPlayButtonWaitingText()
	{
		if (trainingMode)
		{
			return;
		}
		UILabel playLabel = startGame.GetComponentInChildren<UILabel>();
		if (playLabel == null)
		{
			return;
		}
		string neededCountText = string.Empty;
		string playersWord = ScriptLocalization.Menu_Lobby_PlayButton_PlayerPlural;
		int minPlayers = 8;
		int maxPlayers = 2;
		// Party mode takes the widest range over the enabled modes, starting from min 8 and max 2.
		// Example: enabled ranges 2 to 4 and 3 to 8 give 2 to 8.
		if (partyMode != PartyMode.Off)
		{
			for (int i = 0; i < GameModes.Length; i++)
			{
				if ((1 << i & partyMode) != 0)
				{
					minPlayers = Mathf.Min(minPlayers, GameModes[i].info.minPlayerCount);
					maxPlayers = Mathf.Max(maxPlayers, GameModes[i].info.maxPlayerCount);
				}
			}
		}
		else if (GameMode != null)
		{
			minPlayers = GameMode.info.minPlayerCount;
			maxPlayers = GameMode.info.maxPlayerCount;
		}
		else
		{
			minPlayers = 2;
			maxPlayers = 8;
		}
		// The count appears only with a chosen mode whose minimum is not 2, and the singular word
		// only for one missing player when more than two are needed. Example: minimum 3 with 1
		// ready gives a count of 2 and the plural word.
		int playersNeeded = minPlayers - PlayersReady;
		if (GameMode != null && minPlayers != 2)
		{
			neededCountText = " " + playersNeeded;
		}
		if (playersNeeded == 1 && minPlayers > 2)
		{
			playersWord = ScriptLocalization.Menu_Lobby_PlayButton_PlayerSingular;
		}
		bool teamsReady = TeamsReady();
		int lineCount = 1;
		if (NetworkManager.IsAuthority)
		{
			if (playersNeeded > 0)
			{
				playLabel.text = string.Format(ScriptLocalization.Menu_Lobby_PlayButton_WaitingFor, neededCountText, playersWord);
			}
			else if (GameMode != null && GameMode.info.useTeams && !teamsReady)
			{
				playLabel.text = string.Empty;
				lineCount = 0;
			}
			else
			{
				playLabel.text = string.Format(ScriptLocalization.Menu_Lobby_PlayButton_TooMany, PlayersReady, maxPlayers);
			}
		}
		else
		{
			playLabel.text = ScriptLocalization.Menu_Lobby_PlayButton_WaitingHost;
		}
		// The argument 2 is the number of teams required, matching TeamsReady.
		if (GameMode != null && GameMode.info.useTeams && !teamsReady)
		{
			playLabel.text += string.Format(((!string.IsNullOrEmpty(playLabel.text)) ? "\n" : string.Empty) + ScriptLocalization.Menu_Lobby_PlayButton_WaitingForTeams, 2);
			lineCount++;
		}
		// Two lines grow the button (right 100 and bottom -100 for the host, bottom -60 for
		// clients); one line restores the normal anchors.
		UISprite startGameSprite = startGame.GetComponent<UISprite>();
		if (NetworkManager.IsAuthority)
		{
			if (lineCount > 1)
			{
				startGameSprite.rightAnchor.absolute = 100;
				startGameSprite.bottomAnchor.absolute = -100;
				startGameSprite.ResetAnchors();
				startGameSprite.UpdateAnchors();
			}
			else
			{
				startGameSprite.rightAnchor.absolute = -20;
				startGameSprite.bottomAnchor.absolute = -73;
				startGameSprite.ResetAnchors();
				startGameSprite.UpdateAnchors();
			}
		}
		else if (lineCount > 1)
		{
			startGameSprite.bottomAnchor.absolute = -60;
			startGameSprite.ResetAnchors();
			startGameSprite.UpdateAnchors();
		}
		else
		{
			startGameSprite.bottomAnchor.absolute = -13;
			startGameSprite.ResetAnchors();
			startGameSprite.UpdateAnchors();
		}
		// UILabel treats 0 as no line limit, so the two-line text can wrap.
		playLabel.maxLineCount = ((lineCount <= 1) ? 1 : 0);
	}

	/// <summary>
	/// Runs on the authority only: remembers the new player and sends it each occupied slot other
	/// than its own, as TakeSlot plus team, colour entry, wins, name and level, and the slot's kick
	/// votes, then re-syncs names to all. On the non-Photon transport the lobby size is also
	/// re-sent.
	/// </summary>
	protected void OnGenericPlayerConnected(GenericNetworkPlayer newPlayer)
	{
		if (!NetworkManager.IsAuthority || newPlayer.IsLocal)
		{
			Debug.Log("Ignoring new player; I am not host");
			return;
		}
		SyncedPlayers.Add(newPlayer.ID);
		int sentCount = 0;
		for (int i = 0; i < LobbyCharacter.characters.Length; i++)
		{
			LobbyCharacter lobbyCharacter = LobbyCharacter.characters[i];
			if (!lobbyCharacter.Closed && newPlayer.ID != lobbyCharacter.PlayerID)
			{
				sentCount++;
				_netView.RPC("TakeSlot", newPlayer, i, lobbyCharacter.isBot, lobbyCharacter.PlayerID);
				_netView.RPC("SetTeamForPlayer", newPlayer, i, lobbyCharacter.team);
				_netView.RPC("SetTeamPlayerColor", newPlayer, i, lobbyCharacter.teamPlayer);
				_netView.RPC("SetWinsForPlayer", newPlayer, i, lobbyCharacter.wins);
				_netView.RPC("SyncNameXp", newPlayer, i, lobbyCharacter.profile.OnlineSyncName, lobbyCharacter.Ragdoll, lobbyCharacter.profile.level, lobbyCharacter.profile.levelProgress, lobbyCharacter.isBot);
				foreach (int kickVote in lobbyCharacter.kickVotes)
				{
					_netView.RPC("SetKickVote", newPlayer, i, kickVote);
				}
			}
		}
		Debug.LogFormat("Sent player {0} {1} sets of info", newPlayer.ID, sentCount);
		SyncNames();
		lobbySlots.ResetKeyNavsAndSelectSlot();
		if (!NetworkManager.UsePhoton && NetworkManager.InRoom && NetworkManager.IsAuthority)
		{
			_netView.RPC("CompactToPlayerCount", PhotonTargets.Others, lobbySize);
		}
	}

	/// <summary>
	/// Closes player options if they show the leaving player, then frees that player's slots here
	/// and on the other peers.
	/// </summary>
	protected void OnGenericPlayerDisconnected(GenericNetworkPlayer otherPlayer)
	{
		if (PlayerOptions.Instance.gameObject.activeSelf && PlayerOptions.Instance.playerID == otherPlayer.ID)
		{
			PlayerOptions.Instance.Close();
		}
		SyncedPlayers.Remove(otherPlayer.ID);
		print("Player left " + otherPlayer.ID);
		PlayerDisconnected(otherPlayer.ID);
		_netView.RPC("PlayerDisconnected", PhotonTargets.Others, otherPlayer.ID);
	}

	/// <summary>
	/// Frees each slot the player held, since one peer can hold several local players, clears their
	/// kick state and retracts their votes, then refreshes counts and slot navigation.
	/// </summary>
	[RPC]
	protected void PlayerDisconnected(int playerID)
	{
		LobbyCharacter[] characters = LobbyCharacter.characters;
		for (int i = 0; i < characters.Length; i++)
		{
			LobbyCharacter lobbyCharacter = characters[i];
			if (lobbyCharacter.PlayerID == playerID)
			{
				print("LobbyCharacter " + i + " disconnect");
				LeaveSlotInt(i);
				lobbyCharacter.kickVotes.Clear();
				lobbyCharacter.hasVotedAgainst = false;
				PlayerOptions.RetractVotesByPlayer(playerID);
			}
		}
		SuppressCloseMenus = true;
		UpdatePlayerCounts();
		SuppressCloseMenus = false;
		this.OnSlotChange();
		lobbySlots.ResetKeyNavsAndSelectSlot();
	}

	/// <summary>
	/// The submenu is read first because InitMainMenuOnline sets CurrentSubMenu to None. If this
	/// peer is now the online authority, it enables host controls at the root or restores the
	/// submenu it was in, which pushes another history entry.
	/// </summary>
	protected void OnNetworkAuthorityChanged(GenericNetworkPlayer newAuthority)
	{
		SubMenu currentSubMenu = CurrentSubMenu;
		InitMainMenuOnline(currentSubMenu == SubMenu.None);
		if (NetworkManager.IsAuthorityOnline)
		{
			if (currentSubMenu == SubMenu.None)
			{
				SetMainMenuEnabled(true);
				UICamera.selectedObject = selectMap.gameObject;
			}
			else
			{
				CurrentSubMenu = currentSubMenu;
			}
		}
	}

	/// <summary>
	/// Reads the input devices once per frame for slot handling, in this order: menu open and close
	/// keys, the options guard, rejoining previous characters, profile-select confirm and cancel,
	/// joining from free devices, per-slot actions, and finally Escape or the joinable-slot
	/// refresh. Most branches return after acting, so one frame handles at most one join or close.
	/// </summary>
	private void JoinGame()
	{
		if (!_joinGameFirstFrameDelayed)
		{
			_joinGameFirstFrameDelayed = true;
			return;
		}
		if (InputManagerController.IgnoreAllInput)
		{
			return;
		}
		bool conventionJoin = ConventionModeOptions.ConventionMode && !OnlineMenu.useMultiplayer;
		List<InputDevice> unslottedDevices = new List<InputDevice>();
		// Loops that fill slots stop at lobbySize; loops that only read slot state cover the whole
		// array.
		int slotCount = Mathf.Min(lobbySize, LobbyCharacter.characters.Length);
		for (int i = 0; i < InputManager.Devices.Count; i++)
		{
			unslottedDevices.Add(InputManager.Devices[i]);
			InputDevice inputDevice = InputManager.Devices[i];
			if (!_startedCountdown)
			{
				// Before any countdown, Back or Select at a root menu opens options and Action2
				// while options are open closes them; either ends this frame's input handling.
				if ((_currentSubMenu == SubMenu.None || _currentSubMenu == SubMenu.OnlineMenu) && (inputDevice.GetControl(InputControlType.Back).WasPressed || inputDevice.GetControl(InputControlType.Select).WasPressed))
				{
					OnOpenOptionsMenu();
					return;
				}
				if (_currentSubMenu == SubMenu.Options && inputDevice.Action2.WasPressed)
				{
					OnCloseOptionsMenu();
					return;
				}
			}
		}
		if (_currentSubMenu == SubMenu.Options)
		{
			return;
		}
		if (!_hasIgnoredControllers)
		{
			IgnoreControllers();
		}
		// Characters kept from before joining a room each take the first closed or bot slot, with
		// controller, profile and profile index copied and queued for the TakeSlot reply. If no
		// slot is free the online session is reset as full. The set is then kept as
		// _lastJoinedCharacterSet and cleared, so this runs once.
		if (_previousLobbyCharacters != null)
		{
			foreach (LobbyCharacter previousCharacter in _previousLobbyCharacters)
			{
				if (!previousCharacter.Ready || !previousCharacter.Local)
				{
					continue;
				}
				bool joined = false;
				for (int k = 0; k < slotCount; k++)
				{
					LobbyCharacter slotCharacter = LobbyCharacter.characters[k];
					if (slotCharacter.Closed || slotCharacter.isBot)
					{
						Debug.Log("Attempting to join previous character into slot " + k);
						slotCharacter.SetController(previousCharacter.Controller);
						slotCharacter.LastControllerID = previousCharacter.LastControllerID;
						slotCharacter.SetOnlinePlayer(NetworkManager.LocalID);
						slotCharacter.profileIndex = previousCharacter.profileIndex;
						slotCharacter.profile = previousCharacter.profile;
						_profilesJoining.Enqueue(previousCharacter.profile);
						_controllersJoining.Enqueue(previousCharacter.Controller);
						TryTakeSlot(k, -1);
						joined = true;
						break;
					}
				}
				if (!joined)
				{
					NetworkHandler.ResetOnline(ScreencheatErrorCode.SessionWasFull);
				}
			}
			Debug.Log("Finished joining previous characters: should have joined " + _previousLobbyCharacters.Length);
			_lastJoinedCharacterSet = _previousLobbyCharacters;
			_previousLobbyCharacters = null;
		}
		// Devices owned by open local slots are removed, leaving only devices that could still
		// join.
		for (int l = 0; l < slotCount; l++)
		{
			LobbyCharacter lobbyCharacter = LobbyCharacter.characters[l];
			if (!lobbyCharacter.Closed && !lobbyCharacter.Remote)
			{
				unslottedDevices.Remove(lobbyCharacter.Controller);
			}
		}
		bool keyboardPlayerReady = false;
		for (int m = 0; m < LobbyCharacter.characters.Length; m++)
		{
			LobbyCharacter lobbyCharacter = LobbyCharacter.characters[m];
			// A slot in profile select confirms with Return for a keyboard player, Action1 or
			// Menu, unless its keyboard owner is typing in chat; Action2 or Escape cancels back to
			// an empty slot.
			if (allowJoinGame && lobbyCharacter.localState == LobbyCharacter.LocalState.ProfileSelect)
			{
				if (lobbyCharacter.keyboardPlayer && Input.GetKeyDown(KeyCode.Return) || lobbyCharacter.Controller.Action1.WasPressed || lobbyCharacter.Controller.MenuWasPressed)
				{
					if (!LobbyChat.IsTyping || !lobbyCharacter.keyboardPlayer)
					{
						JoinSlot(m);
						return;
					}
				}
				if (lobbyCharacter.Controller.Action2.WasPressed || (lobbyCharacter.keyboardPlayer && Input.GetKeyDown(KeyCode.Escape)))
				{
					lobbyCharacter.Reset();
					UpdateBotSlotting();
					return;
				}
			}
		}
		// Each free device is attached to the first closed slot without a controller, with the
		// scan stopping at a slot already in profile select; Action1 or Menu then starts profile
		// select in the first empty slot. Action2 on a free pad at a root menu opens the exit
		// prompt.
		if (allowJoinGame && !_startedCountdown)
		{
			foreach (InputDevice device in unslottedDevices)
			{
				if (_controllersJoining.Contains(device))
				{
					Debug.LogWarning("Ignoring controller as it appears to be queued for joining");
					continue;
				}
				bool isKeyboard = device is UnityInputDevice && ((UnityInputDevice)device).Profile is KeyboardProfile;
				for (int n = 0; n < slotCount; n++)
				{
					LobbyCharacter lobbyCharacter = LobbyCharacter.characters[n];
					if (lobbyCharacter.Closed && lobbyCharacter.Controller == null)
					{
						lobbyCharacter.SetController(device);
						break;
					}
					if (lobbyCharacter.localState == LobbyCharacter.LocalState.ProfileSelect)
					{
						break;
					}
				}
				if (OnlineMenu.XboxAllowJoinGame && (device.Action1.WasPressed || device.MenuWasPressed) && (!LobbyChat.IsTyping || !isKeyboard) && JoinFirstEmptySlot(device, conventionJoin))
				{
					return;
				}
				if ((_currentSubMenu == SubMenu.None || _currentSubMenu == SubMenu.OnlineMenu) && !isKeyboard && !InputManagerController.IgnoreAllInput && device.Action2.WasPressed)
				{
					AudioManager.CancelSound();
					ShowExitPrompt();
				}
			}
		}
		for (int slotIndex = 0; slotIndex < LobbyCharacter.characters.Length; slotIndex++)
		{
			LobbyCharacter lobbyCharacter = LobbyCharacter.characters[slotIndex];
			if (lobbyCharacter.keyboardPlayer && lobbyCharacter.Local && lobbyCharacter.Ready)
			{
				keyboardPlayerReady = true;
			}
			// Vertical stick movement steps through the profile choices, where choice 0 means a
			// new profile and choice n means Profile.profiles[n - 1]. Up subtracts one. Example:
			// with 3 profiles there are 4 choices, so going up from 0 gives -1 and (-1 + 4) % 4 =
			// 3.
			if (allowJoinGame && !NetworkManager.IsMatchmakingLockedProfiles && (!LobbyChat.IsTyping || !lobbyCharacter.keyboardPlayer) && lobbyCharacter.localState == LobbyCharacter.LocalState.ProfileSelect)
			{
				InputDevice controller = lobbyCharacter.Controller;
				if (Mathf.Abs(controller.Direction.y) > 0.5f)
				{
					if (Time.time - _lastVertInput[slotIndex] > 0.2f)
					{
						lobbyCharacter.profileIndex += -(int)Mathf.Sign(controller.Direction.y);
						int profileChoiceCount = Profile.profiles.Count + 1;
						lobbyCharacter.profileIndex = (lobbyCharacter.profileIndex + profileChoiceCount) % profileChoiceCount;
						_lastVertInput[slotIndex] = Time.time;
						this.OnSlotChange();
					}
					continue;
				}
				if (Mathf.Abs(controller.Direction.y) < 0.1f)
				{
					_lastVertInput[slotIndex] = 0f;
				}
			}
			// The actions below apply only to local slots that are fully joined (localState None)
			// and have a controller.
			if (!lobbyCharacter.Local || lobbyCharacter.localState != LobbyCharacter.LocalState.None || lobbyCharacter.Controller == null)
			{
				continue;
			}
			InputDevice slotController = lobbyCharacter.Controller;
			if (slotController == null)
			{
				continue;
			}
			// Action4 toggles inversion, Start opens profile editing outside the countdown, and in
			// team modes the bumpers move the player to the previous or next team.
			if (allowJoinGame)
			{
				if (slotController.Action4.WasPressed)
				{
					lobbyCharacter.Inverted = !lobbyCharacter.Inverted;
					this.OnSlotChange();
					AudioManager.ClickSound();
				}
				if (!_startedCountdown && lobbyCharacter.Local && lobbyCharacter.Ready && slotController.GetControl(InputControlType.Start).WasPressed)
				{
					CustomiseProfile.Activate(lobbyCharacter.profile);
				}
				if (GameMode != null && GameMode.info.useTeams && !LobbyChat.IsTyping)
				{
					if (slotController.LeftBumper.WasPressed)
					{
						IncrementTeamForPlayer(lobbyCharacter, -1);
					}
					else if (slotController.RightBumper.WasPressed)
					{
						IncrementTeamForPlayer(lobbyCharacter, 1);
					}
				}
			}
			// Action2 cancels a running countdown; otherwise it remembers the device for the exit
			// prompt and closes the current submenu.
			if (slotController.Action2.WasPressed && !InputManagerController.IgnoreAllInput)
			{
				if (_startedCountdown)
				{
					CancelCountdown();
				}
				else
				{
					_pressedBController = lobbyCharacter.Controller;
					print("pressed B to close");
					CloseCurrentSubMenu();
					return;
				}
			}
			// Action3, or the X key for a keyboard player not typing, leaves the slot at a root
			// menu unless matchmaking is being attempted.
			if ((!lobbyCharacter.keyboardPlayer && slotController.Action3.WasPressed) || (lobbyCharacter.keyboardPlayer && Input.GetKeyDown(KeyCode.X) && !LobbyChat.IsTyping))
			{
				if (!InputManagerController.IgnoreAllInput && (_currentSubMenu == SubMenu.None || _currentSubMenu == SubMenu.OnlineMenu))
				{
					if (OnlineMenu.Instance != null && OnlineMenu.Instance.attemptingMatchmaking)
					{
						return;
					}
					AudioManager.CancelSound();
					LeaveSlot(slotIndex);
					return;
				}
			}
			// Trigger or stick clicks play the slot's feedback animation for pads only, and the
			// RPC repeats it on the other peers.
			if (slotController.RightTrigger.WasPressed || slotController.LeftStickButton.WasPressed || slotController.RightStickButton.WasPressed)
			{
				if (!lobbyCharacter.keyboardPlayer)
				{
					TriggerFeedbackForPlayer(slotIndex, true);
				}
			}
		}
		// Escape with no ready keyboard player cancels a countdown when no human is ready and
		// otherwise closes the current submenu; without Escape, a pending slot change recomputes
		// which slots can be joined.
		if (!keyboardPlayerReady && Input.GetKeyDown(KeyCode.Escape))
		{
			if (_startedCountdown && HumanPlayersReady == 0)
			{
				CancelCountdown();
			}
			else
			{
				CloseCurrentSubMenu();
			}
		}
		else if (_slotsHaveChanged)
		{
			_slotsHaveChanged = false;
			UpdateJoinableSlots();
		}
	}

	/// <summary>
	/// Frees the first local keyboard slot.
	/// </summary>
	public void KeyboardPlayerLeaveSlot()
	{
		for (int i = 0; i < LobbyCharacter.characters.Length; i++)
		{
			LobbyCharacter lobbyCharacter = LobbyCharacter.characters[i];
			if (lobbyCharacter.Local && lobbyCharacter.keyboardPlayer)
			{
				LeaveSlot(i);
				break;
			}
		}
	}

	/// <summary>
	/// Closes whatever overlay is open; the control and save menus are closed without saving first,
	/// then the generic close runs and any prompt is hidden.
	/// </summary>
	public void ForceQuitAllMenus()
	{
		if (_currentSubMenu != SubMenu.None && _currentSubMenu != SubMenu.OnlineMenu)
		{
			if (_currentSubMenu == SubMenu.ControlCustomisation)
			{
				ControlPresetMenu.Instance.CloseWithoutSaving();
			}
			else if (_currentSubMenu == SubMenu.SaveGameMode)
			{
				SaveGamemodePopup.Instance.ForceClose();
			}
			CloseCurrentSubMenu();
			if (ConfirmPrompt.IsActive)
			{
				ConfirmPrompt.HidePrompt();
			}
		}
	}

	/// <summary>
	/// The peer that triggered it re-broadcasts with invoker false, so receivers play the animation
	/// without sending it again.
	/// </summary>
	[RPC]
	private void TriggerFeedbackForPlayer(int index, bool invoker)
	{
		if (!IsSlotIndex(index))
		{
			return;
		}
		lobbySlots.TriggerFeedbackForPlayer(index);
		if (NetworkManager.InRoom && invoker)
		{
			_netView.RPC("TriggerFeedbackForPlayer", PhotonTargets.Others, index, false);
		}
	}

	/// <summary>
	/// Looks through the usable slots for the first closed or bot slot not already in profile
	/// select or join pending. Convention play outside training joins immediately; otherwise the
	/// slot enters profile select owned by this peer. Returns false when every usable slot is
	/// taken.
	/// </summary>
	public bool JoinFirstEmptySlot(InputDevice unusedController, bool conventionMode = false)
	{
		int slotCount = Mathf.Min(lobbySize, LobbyCharacter.characters.Length);
		for (int i = 0; i < slotCount; i++)
		{
			LobbyCharacter lobbyCharacter = LobbyCharacter.characters[i];
			if (!lobbyCharacter.Closed && !lobbyCharacter.isBot)
			{
				continue;
			}
			if ((lobbyCharacter.localState & (LobbyCharacter.LocalState.ProfileSelect | LobbyCharacter.LocalState.JoinPending)) == 0)
			{
				lobbySlots.RefreshEmotes();
				if (conventionMode && !trainingMode)
				{
					lobbyCharacter.SetController(unusedController);
					JoinSlot(i);
				}
				else
				{
					lobbyCharacter.ProfileSelect(unusedController);
					lobbyCharacter.SetOnlinePlayer(NetworkManager.LocalID);
					this.OnSlotChange();
					UpdatePresence();
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Moves the player one team along and wraps. Example with two teams: team 1 plus 1 becomes 0,
	/// team 0 minus 1 becomes 1. In a room the change goes to all peers, this one included.
	/// </summary>
	private void IncrementTeamForPlayer(LobbyCharacter lobbyChar, int increment)
	{
		int teamCount = teamPlayers.Length;
		int team = lobbyChar.team;
		team += increment;
		if (team > teamCount - 1)
		{
			team = 0;
		}
		else if (team < 0)
		{
			team = teamCount - 1;
		}
		if (!NetworkManager.InRoom)
		{
			SetTeamForPlayer(Array.IndexOf(LobbyCharacter.characters, lobbyChar), team);
		}
		else
		{
			_netView.RPC("SetTeamForPlayer", PhotonTargets.All, Array.IndexOf(LobbyCharacter.characters, lobbyChar), team);
		}
	}

	/// <summary>
	/// A real team change resets teamPlayer to -1, so UpdatePlayerColors picks a free colour entry
	/// in the new team.
	/// </summary>
	[RPC]
	private void SetTeamForPlayer(int lobbyChar, int team)
	{
		if (!IsSlotIndex(lobbyChar) || team < 0 || team >= teamPlayers.Length)
		{
			return;
		}
		if (LobbyCharacter.characters[lobbyChar].team != team)
		{
			LobbyCharacter.characters[lobbyChar].team = team;
			LobbyCharacter.characters[lobbyChar].teamPlayer = -1;
		}
		UpdatePlayerColors();
	}

	/// <summary>
	/// Sets the shown win count for a slot and raises OnSlotChange.
	/// </summary>
	[RPC]
	private void SetWinsForPlayer(int lobbyChar, int wins)
	{
		if (!IsSlotIndex(lobbyChar))
		{
			return;
		}
		LobbyCharacter.characters[lobbyChar].wins = wins;
		SlotsChanged();
	}

	/// <summary>
	/// Assigns join hints to empty slots. controllersInUse starts at 0 when a keyboard device
	/// exists and at -1 otherwise, so comparing it with Devices.Count - 1 counts pads but not the
	/// keyboard; unrecognised devices and pads held by local slots use up places. Example with no
	/// unrecognised device: keyboard plus two pads gives the first two empty slots a controller
	/// hint and the third a keyboard hint; two pads without a keyboard give two controller hints.
	/// </summary>
	private void UpdateJoinableSlots()
	{
		int controllersInUse = -1;
		bool keyboardUnavailable = true;
		foreach (InputDevice device in InputManager.Devices)
		{
			UnityInputDevice unityInputDevice = device as UnityInputDevice;
			if (unityInputDevice != null && unityInputDevice.Profile is KeyboardProfile)
			{
				keyboardUnavailable = false;
				controllersInUse = 0;
			}
		}
		foreach (InputDevice device in InputManager.Devices)
		{
			if (ControllerConfig.Unrecognised(device))
			{
				controllersInUse++;
			}
		}
		foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
		{
			if (lobbyCharacter.Local && lobbyCharacter.Controller != null || (!trainingMode && lobbyCharacter.isBot && lobbyCharacter.localState == LobbyCharacter.LocalState.ProfileSelect))
			{
				if (lobbyCharacter.keyboardPlayer)
				{
					keyboardUnavailable = true;
				}
				else
				{
					controllersInUse++;
				}
			}
		}
		int lastControllerSlot = -1;
		// Skips slots that are occupied (bots count as empty outside training) or already joining.
		for (int j = 0; j < LobbyCharacter.characters.Length; j++)
		{
			if ((!LobbyCharacter.characters[j].Closed && (!LobbyCharacter.characters[j].isBot || trainingMode)) || (LobbyCharacter.characters[j].localState & (LobbyCharacter.LocalState.ProfileSelect | LobbyCharacter.LocalState.JoinPending)) != 0)
			{
				continue;
			}
			LobbyCharacter.characters[j].localState = LobbyCharacter.LocalState.None;
			if (controllersInUse < InputManager.Devices.Count - 1)
			{
				LobbyCharacter.characters[j].localState = LobbyCharacter.LocalState.CanJoinController;
				controllersInUse++;
				lastControllerSlot = j;
			}
			else if (!keyboardUnavailable)
			{
				LobbyCharacter.characters[j].localState = LobbyCharacter.LocalState.CanJoinKeyboad;
				keyboardUnavailable = true;
			}
		}
		// If the keyboard is still free after the loop, the last controller hint also offers the
		// keyboard.
		if (lastControllerSlot != -1 && !keyboardUnavailable)
		{
			LobbyCharacter.characters[lastControllerSlot].localState |= LobbyCharacter.LocalState.CanJoinKeyboad;
		}
		this.OnSlotChange();
	}

	private IEnumerator UpdatePlayerColorsNextFrame()
	{
		yield return null;
		UpdatePlayerColors();
	}

	/// <summary>
	/// Completes a join request for a slot. Joins are refused during room matchmaking or when the
	/// session allows one local player and one is ready; training allows a single human. Convention
	/// play names the slot from its colour; otherwise the platform profile or the chosen profile
	/// index decides, and CompleteSignIn takes the slot.
	/// </summary>
	private void JoinSlot(int lobbyIndex, InputDevice controller = null, Profile instantSignInProfile = null, bool showSignInForGuest = false)
	{
		bool conventionMode = ConventionModeOptions.ConventionMode && !OnlineMenu.useMultiplayer;
		LobbyCharacter thisChar = LobbyCharacter.characters[lobbyIndex];
		thisChar.localState = LobbyCharacter.LocalState.JoinPending;
		if ((NetworkManager.IsMatchmaking && NetworkManager.InRoom) || (OnlineMenu.Instance.inXboxMatchmakingMenu && OnlineMenu.MatchmakingOnlyAllowOneInSession && LocalPlayersReady > 0))
		{
			thisChar.Reset();
			return;
		}
		if (trainingMode && HumanPlayersReady > 0)
		{
			return;
		}
		if (conventionMode && !trainingMode)
		{
			if (GameMode != null && GameMode.info.useTeams)
			{
				UpdatePlayerColors();
			}
			else
			{
				thisChar.profile.name = ScriptLocalization.Get("Quickplay_" + freeForAllPlayers.players[lobbyIndex].name);
			}
			if (CheckForControllerRepair(thisChar, controller))
			{
				return;
			}
		}
		else
		{
			Profile profile = instantSignInProfile;
			if (OnlineMenu.useMultiplayer)
			{
				showSignInForGuest = true;
			}
			// When the platform lookup returns false this call stops, and the callback joins again
			// later: into the first empty slot, or back into this slot when showSignInForGuest is
			// set, which online play always sets.
			if (instantSignInProfile == null && !PlatformUtils.GetProfile(controller, out profile, delegate(InputDevice id)
			{
				if (!showSignInForGuest)
				{
					JoinFirstEmptySlot(id);
				}
				else
				{
					JoinSlot(lobbyIndex, controller);
					LobbyCharacter.characters[lobbyIndex].SetController(controller);
					thisChar.screencheatGuest = false;
				}
			}, showSignInForGuest, true, true, false, null))
			{
				return;
			}
			// A platform profile wins; otherwise choice 0 creates a new profile in the editor and
			// choice n uses Profile.profiles[n - 1].
			if (profile != null)
			{
				thisChar.profile = profile;
			}
			else if (thisChar.profileIndex == 0)
			{
				thisChar.profile = CreateProfile();
			}
			else
			{
				profile = Profile.profiles[thisChar.profileIndex - 1];
				// The default guest profile always yields a new guest copy for this slot.
				if (profile.defaultGuestProfile)
				{
					thisChar.screencheatGuest = true;
					thisChar.profile = profile.CreateDefaultGuest();
					CompleteSignIn(lobbyIndex, conventionMode);
					return;
				}
				// A profile already used in another slot becomes a numbered guest. Example: the
				// profile in slot 0 and one guest of it in slot 1 gives guestCount 1, so this slot
				// gets guest 2, and the guests are renamed afterwards.
				bool profileInUse = false;
				int guestCount = 0;
				for (int i = 0; i < LobbyCharacter.characters.Length; i++)
				{
					if (i == lobbyIndex)
					{
						continue;
					}
					LobbyCharacter lobbyCharacter = LobbyCharacter.characters[i];
					if (lobbyCharacter.profile == profile)
					{
						profileInUse = true;
					}
					else if (lobbyCharacter.profile.BaseProfile == profile)
					{
						guestCount++;
					}
				}
				if (profileInUse && !thisChar.screencheatGuest)
				{
					thisChar.profile = profile.CreateGuest(guestCount + 1);
					LobbyCharacter.RenameGuestProfiles(profile);
				}
				else
				{
					thisChar.profile = profile;
				}
			}
		}
		CompleteSignIn(lobbyIndex, conventionMode);
	}

	private static bool CheckForControllerRepair(LobbyCharacter thisChar, InputDevice controller = null)
	{
		return false;
	}

	private static bool IdenticalSignIn(int lobbyIndex, LobbyCharacter thisChar, Profile profile, InputDevice controller = null)
	{
		return false;
	}

	private static void IdenticalSignInRequestSignIn(int lobbyIndex, InputDevice controller)
	{
	}

	/// <summary>
	/// In a room a client queues the slot's profile and controller for the authority's TakeSlot
	/// reply, requests a slot and sends names; offline the slot is taken directly with player ID 0.
	/// Training then picks the first unfinished mission.
	/// </summary>
	private void CompleteSignIn(int lobbyIndex, bool conventionMode)
	{
		if (NetworkManager.InRoom)
		{
			if (!NetworkManager.IsAuthority)
			{
				_profilesJoining.Enqueue(LobbyCharacter.characters[lobbyIndex].profile);
				_controllersJoining.Enqueue(LobbyCharacter.characters[lobbyIndex].Controller);
			}
			TryTakeSlot(lobbyIndex, -1);
			SyncNames();
		}
		else
		{
			TakeSlot(lobbyIndex, false, 0);
		}
		AudioManager.ClickSound();
		if (conventionMode && GameMode != null && GameMode.info.useTeams)
		{
			UpdatePlayerColors();
		}
		if (NetworkManager.IsAuthority && UICamera.selectedObject == startGame.gameObject && startGame.isEnabled)
		{
			UICamera.Notify(UICamera.selectedObject, "OnHover", true);
		}
		if (trainingMode)
		{
			MapList.InvalidateMaps = true;
			SelectInitialMissionForTraining();
		}
	}

	/// <summary>
	/// Refused during matchmaking and, in a room, once the screen fade has begun; otherwise the
	/// other peers are told first and this peer cancels too.
	/// </summary>
	private void CancelCountdown()
	{
		if ((!_startedFading || !NetworkManager.InRoom) && !NetworkManager.IsMatchmaking)
		{
			if (NetworkManager.InRoom)
			{
				_netView.RPC("CancelCountdownInternal", PhotonTargets.Others);
			}
			CancelCountdownInternal();
		}
	}

	/// <summary>
	/// Reverses the countdown overlay, re-enables host controls and moves the selection (start
	/// button for the authority, first free slot otherwise); a fade already begun is reversed
	/// whether or not a countdown was running.
	/// </summary>
	[RPC]
	private void CancelCountdownInternal()
	{
		if (_startedCountdown)
		{
			_startedCountdown = false;
			countdownSprite.GetComponent<TweenAlpha>().PlayReverse();
			SetMainMenuEnabled(true);
			if (NetworkManager.IsAuthority)
			{
				StartCoroutine(startGame.GetComponent<LobbyOptionButton>().SetSelectedNextFrame());
			}
			else
			{
				lobbySlots.SelectFirstAvailableSlot();
			}
		}
		if (_startedFading)
		{
			ScreenFader.Instance.FadeIn();
			_startedFading = false;
		}
		ChatSlotList.Instance.Disable();
	}

	/// <summary>
	/// Rebuilds the ignore list as every attached device minus those held by local slots.
	/// </summary>
	public void IgnoreControllers()
	{
		InputManagerController.ignoreControllers.Clear();
		foreach (InputDevice device in InputManager.Devices)
		{
			InputManagerController.ignoreControllers.Add(device);
		}
		_hasIgnoredControllers = true;
		foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
		{
			if (lobbyCharacter.Local)
			{
				InputManagerController.ignoreControllers.Remove(lobbyCharacter.Controller);
			}
		}
	}

	/// <summary>
	/// A placeholder profile named with the creating text is opened in the profile editor in
	/// creation mode and returned at once.
	/// </summary>
	private Profile CreateProfile()
	{
		Profile profile = new Profile
		{
			name = ScriptLocalization.Menu_Lobby_ProfileMenu_CreatingProfile
		};
		CustomiseProfile.Activate(profile, true);
		print("create profile");
		return profile;
	}

	/// <summary>
	/// Opens the editor for the last local keyboard slot's profile, if there is one.
	/// </summary>
	public void CustomiseKeyboardProfile()
	{
		Profile profile = null;
		foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
		{
			if (lobbyCharacter.keyboardPlayer && lobbyCharacter.Local)
			{
				profile = lobbyCharacter.profile;
			}
		}
		if (profile != null)
		{
			CustomiseProfile.Activate(profile);
		}
	}

	/// <summary>
	/// Sends name, ragdoll, level and progress for each local slot, and for ready bots when this
	/// peer is the authority, to the other peers.
	/// </summary>
	public void SyncNames()
	{
		if (!NetworkManager.InRoom)
		{
			return;
		}
		print("Syncing Names");
		for (int i = 0; i < LobbyCharacter.characters.Length; i++)
		{
			LobbyCharacter lobbyCharacter = LobbyCharacter.characters[i];
			if (lobbyCharacter.Local || (lobbyCharacter.Ready && lobbyCharacter.isBot && NetworkManager.IsAuthority))
			{
				_netView.RPC("SyncNameXp", PhotonTargets.Others, i, lobbyCharacter.profile.OnlineSyncName, lobbyCharacter.Ragdoll, lobbyCharacter.profile.level, lobbyCharacter.profile.levelProgress, lobbyCharacter.isBot);
			}
		}
	}

	[RPC]
	public void SyncName(int player, string playerName, int ragdoll)
	{
		SyncNameXp(player, playerName, ragdoll, 1, 0, false);
	}

	/// <summary>
	/// Each call replaces the slot's profile with a new Profile holding only the synced fields, so
	/// a remote slot never keeps a local profile object.
	/// </summary>
	[RPC]
	public void SyncNameXp(int player, string playerName, int ragdoll, int level, int xp, bool bot)
	{
		if (!IsSlotIndex(player))
		{
			return;
		}
		print("Recieved player " + player + " name : " + playerName);
		Profile profile = (LobbyCharacter.characters[player].profile = new Profile());
		profile.OnlineSyncName = playerName;
		profile.ragdoll = ragdoll;
		profile.level = level;
		profile.levelProgress = xp;
		LobbyCharacter.characters[player].isBot = bot;
		this.OnSlotChange();
		StartCoroutine(EnableKeyNavsNextFrame());
	}

	/// <summary>
	/// Skipped in party mode so the party placeholder stays shown.
	/// </summary>
	public void UpdateGameModeInfo()
	{
		if (partyMode == PartyMode.Off && this.OnUpdateGameMode != null)
		{
			this.OnUpdateGameMode(GameMode.info);
		}
	}

	public void CloseCurrentSubMenuFromBackCollider()
	{
		if (_currentSubMenu != SubMenu.None && _currentSubMenu != SubMenu.OnlineMenu)
		{
			CloseCurrentSubMenu();
		}
	}

	/// <summary>
	/// At a root menu this offers the exit prompt; any other listed submenu is closed through its
	/// own static close method or the matching close event.
	/// </summary>
	public void CloseCurrentSubMenu()
	{
		if (!BlockClosingCurrentSubMenu)
		{
			print("Close menu " + _currentSubMenu);
			AudioManager.CancelSound();
			switch (_currentSubMenu)
			{
			case SubMenu.None:
				QuitPlayerOrQuit();
				break;
			case SubMenu.OnlineMenu:
				QuitPlayerOrQuit();
				break;
			case SubMenu.ProfileOptions:
				CustomiseProfile.Cancel(true);
				break;
			case SubMenu.MapSelect:
				MapList.CloseMenu();
				break;
			case SubMenu.ModeSelect:
				GameModeList.CloseMenu();
				break;
			case SubMenu.GameSettings:
				LobbyGameSettings.CloseMenu();
				break;
			case SubMenu.LobbyBrowser:
				this.OnCloseLobbyBrowser();
				break;
			case SubMenu.OnlineOptions:
				this.OnCloseOnlineOptions();
				break;
			case SubMenu.LobbySettings:
				this.OnCloseLobbySettings();
				break;
			case SubMenu.PasswordEntry:
				this.OnClosePasswordEntry();
				break;
			case SubMenu.ControlCustomisation:
				this.OnCloseControlCustomisation();
				break;
			case SubMenu.Options:
				this.OnCloseOptionsMenu();
				break;
			case SubMenu.MapSwitch:
				this.OnCloseMapSwitch();
				break;
			case SubMenu.WeaponSwitch:
				this.OnCloseWeaponSwitch();
				break;
			case SubMenu.SaveGameMode:
				this.OnCloseSaveGameMode();
				break;
			case SubMenu.PlayerOptions:
				this.OnClosePlayerOptions();
				break;
			case SubMenu.BotSettings:
				this.OnCloseBotSettings();
				break;
			case SubMenu.JoinLAN:
				this.OnCloseJoinLAN();
				break;
			case SubMenu.HostLAN:
				this.OnCloseHostLAN();
				break;
			}
		}
	}

	/// <summary>
	/// Only at a root menu, outside matchmaking and while input is accepted.
	/// </summary>
	private void QuitPlayerOrQuit()
	{
		if (!_onlineMenu.attemptingMatchmaking && (_currentSubMenu == SubMenu.None || _currentSubMenu == SubMenu.OnlineMenu) && !InputManagerController.IgnoreAllInput)
		{
			ShowExitPrompt();
		}
	}

	/// <summary>
	/// Frees every slot on this peer without sending any RPC.
	/// </summary>
	public void UnslotAllPlayers()
	{
		for (int i = 0; i < LobbyCharacter.characters.Length; i++)
		{
			LeaveSlotInt(i);
		}
	}

	public void UserSignedOut(int index, int playerID)
	{
	}

	/// <summary>
	/// Ignored during the countdown; in a room each peer, this one included, frees the slot.
	/// </summary>
	public void LeaveSlot(int index)
	{
		if (!_startedCountdown)
		{
			if (!NetworkManager.InRoom)
			{
				LeaveSlotInt(index);
			}
			else
			{
				_netView.RPC("LeaveSlotInt", PhotonTargets.All, index);
			}
		}
	}

	/// <summary>
	/// A local human's controller goes back on the ignore list before the slot is reset.
	/// </summary>
	[RPC]
	protected void LeaveSlotInt(int index)
	{
		if (!IsSlotIndex(index))
		{
			return;
		}
		LobbyCharacter lobbyCharacter = LobbyCharacter.characters[index];
		Debug.Log("Leave slot " + index);
		if (lobbyCharacter.LocalHuman)
		{
			InputManagerController.ignoreControllers.Add(lobbyCharacter.Controller);
		}
		CompleteLeave(index);
	}

	/// <summary>
	/// The guest flag is read before Reset so guest names can be recalculated after the slot
	/// empties. Training returns to map 0 and mode 0, and bot filling is delayed by a frame.
	/// </summary>
	private void CompleteLeave(int index)
	{
		LobbyCharacter lobbyCharacter = LobbyCharacter.characters[index];
		bool screencheatGuest = lobbyCharacter.screencheatGuest;
		lobbyCharacter.Reset();
		if (screencheatGuest)
		{
			LobbyCharacter.SetScreencheatGuestNames();
		}
		if (NetworkManager.InRoom && NetworkManager.IsAuthorityOnline)
		{
			UpdatePlayerCounts();
		}
		if (this.OnSlotChange != null)
		{
			this.OnSlotChange();
		}
		UpdatePresence();
		if (trainingMode)
		{
			SelectMap(maps[0]);
			SelectGameMode(0);
		}
		StartCoroutine(EnableKeyNavsNextFrame());
		UpdateBotSlotting(true);
		if (TutorialManager.Instance != null)
		{
			TutorialManager.Instance.HideTutorial();
		}
	}

	/// <summary>
	/// Dismisses the exit prompt. While leaving the scene, or after cancelled graphics settings, it
	/// only hides the prompt. Otherwise the menu behind is reactivated, the B-pressing device is
	/// ignored again if no ready local slot owns it, and the prompt is hidden, keeping a fade for
	/// submenus.
	/// </summary>
	public void CloseExitPrompt()
	{
		if (_exiting)
		{
			ConfirmPrompt.HidePromptNoDefocusOut();
			return;
		}
		if (GraphicsOptions.CancelledGraphicsSettings)
		{
			GraphicsOptions.CancelledGraphicsSettings = false;
			ConfirmPrompt.HidePrompt();
			return;
		}
		ReactivateMenu();
		if (_pressedBController != null)
		{
			bool controllerInUse = false;
			foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
			{
				if (lobbyCharacter.Local && lobbyCharacter.Ready && lobbyCharacter.Controller == _pressedBController)
				{
					controllerInUse = true;
					break;
				}
			}
			if (!controllerInUse)
			{
				InputManagerController.ignoreControllers.Add(_pressedBController);
			}
		}
		if (CurrentSubMenu == SubMenu.None || CurrentSubMenu == SubMenu.OnlineMenu)
		{
			ConfirmPrompt.HidePrompt();
		}
		else if (CurrentSubMenu == SubMenu.OnlineOptions)
		{
			ConfirmPrompt.HidePromptKeepingFade(13);
			OnlineOptions.Instance.SelectFirst();
		}
		else
		{
			ConfirmPrompt.HidePromptKeepingFade(6);
		}
	}

	/// <summary>
	/// The top history entry is the menu in place before the current state; it decides which
	/// controls are re-enabled and selected before ReturnToPreviousSubmenuState restores it.
	/// </summary>
	public void ReactivateMenu()
	{
		if (_exitPromptPreviousSubMenu.Peek() == SubMenu.None)
		{
			SetMainMenuEnabled(true);
			if (OnlineMenu.InPreJoinLobby)
			{
				OnlineMenu.Instance.selectOnStart.GetComponent<LobbyOptionButton>().SetSelected();
			}
			else if (NetworkManager.IsAuthority)
			{
				selectMap.GetComponent<LobbyOptionButton>().SetSelected();
			}
			else
			{
				lobbySlots.SelectFirstAvailableSlot();
			}
		}
		else if (_exitPromptPreviousSubMenu.Peek() == SubMenu.OnlineMenu)
		{
			OnlineMenu.Instance.SetOnlineMenuEnabled(true);
			if (_onlineMenu.attemptedMatchmaking)
			{
				_onlineMenu.createRoomButton.GetComponent<LobbyOptionButton>().SetSelected();
			}
			else
			{
				lobbyBrowserButton.GetComponent<LobbyOptionButton>().SetSelected();
			}
			OnlineMenu.Instance.attemptedMatchmaking = false;
		}
		print("Go to submenu " + _exitPromptPreviousSubMenu.Peek());
		ReturnToPreviousSubmenuState();
	}

	/// <summary>
	/// Goes straight to the online menu or the lobby root, writing the field directly so no history
	/// entry is added, and allows joining.
	/// </summary>
	public void ReturnToRootMenu()
	{
		if (OnlineMenu.Instance.gameObject.activeSelf)
		{
			OnlineMenu.Instance.SetOnlineMenuEnabled(true);
			if (PlayersReady > 0)
			{
				if (OnlineMenu.Instance.selectOnStart == null)
				{
					lobbySlots.SelectFirstAvailableSlot();
				}
				else
				{
					OnlineMenu.Instance.selectOnStart.GetComponent<LobbyOptionButton>().SetSelected();
				}
			}
			else
			{
				OnlineMenu.Instance.matchmakingButton.GetComponent<LobbyOptionButton>().SetSelected();
			}
			_currentSubMenu = SubMenu.OnlineMenu;
			allowJoinGame = true;
			return;
		}
		_currentSubMenu = SubMenu.None;
		SetMainMenuEnabled(true);
		if (NetworkManager.IsAuthority)
		{
			if (PlayersReady > 0)
			{
				selectMap.GetComponent<LobbyOptionButton>().SetSelected();
			}
		}
		else
		{
			lobbySlots.SelectFirstAvailableSlot();
		}
		allowJoinGame = true;
	}

	/// <summary>
	/// Disables whichever root menu is on top of the history.
	/// </summary>
	public void DeactivateMenu()
	{
		if (_exitPromptPreviousSubMenu.Peek() == SubMenu.None)
		{
			SetMainMenuEnabled(false);
		}
		else if (_exitPromptPreviousSubMenu.Peek() == SubMenu.OnlineMenu)
		{
			_onlineMenu.SetOnlineMenuEnabled(false);
		}
	}

	/// <summary>
	/// Refused while closing is blocked or input is ignored, and when the MainMenu scene cannot be
	/// loaded unless online at the root. The B device is un-ignored next frame if it was ignored,
	/// so it can answer the prompt. Online at the root the prompt returns to the online menu;
	/// otherwise it quits to the main menu.
	/// </summary>
	public void ShowExitPrompt()
	{
		if (BlockClosingCurrentSubMenu || InputManagerController.IgnoreAllInput)
		{
			return;
		}
		if (!Application.CanStreamedLevelBeLoaded("MainMenu") && (!OnlineMenu.useMultiplayer || _currentSubMenu != SubMenu.None))
		{
			return;
		}
		if (InputManagerController.ignoreControllers.Contains(_pressedBController))
		{
			StartCoroutine(StopIgnoringController(_pressedBController));
		}
		else
		{
			_pressedBController = null;
		}
		allowJoinGame = false;
		if (OnlineMenu.useMultiplayer && _currentSubMenu == SubMenu.None)
		{
			ConfirmPrompt.ShowPrompt(ScriptLocalization.Menu_Lobby_ReturnToOnlineMenu, ReturnToOnlineMenu, null, true);
		}
		else
		{
			ConfirmPrompt.ShowPrompt(ScriptLocalization.Menu_ExitPrompt_ExitToMainMenu, QuitToMenu, null, true);
		}
		SetMainMenuEnabled(false);
		_onlineMenu.SetOnlineMenuEnabled(false);
	}

	/// <summary>
	/// Leaves the room and reloads the Lobby scene, whose Start opens the online menu again.
	/// </summary>
	public void ReturnToOnlineMenu()
	{
		KickedByHost = false;
		NetworkManager.LeaveRoom();
		StartCoroutine(FadeAndQuit("Lobby"));
	}

	public void QuitToMenu()
	{
		InputManagerController.allowAny = false;
		StartCoroutine(FadeAndQuit("MainMenu"));
	}

	/// <summary>
	/// Waits half a second of scaled time for the fade, drops remote players and resets the level
	/// prefix to 0 before loading the scene.
	/// </summary>
	private IEnumerator FadeAndQuit(string scene)
	{
		_exiting = true;
		AudioManager.ClickSound();
		ScreenFader.Instance.FadeOut();
		yield return new WaitForSeconds(0.5f);
		LobbyCharacter.RemoveRemotePlayers();
		NetworkManager.SetLevelPrefix(0);
		PlatformUtils.LoadLevel(scene);
	}

	/// <summary>
	/// controllerNumber -1 keeps the slot's controller; a number past the device count gives null.
	/// The online authority takes the slot for itself on all peers. A client marks the request,
	/// queues the device and asks the master client for the first free slot (-1), so it may be
	/// granted a different index than slotIndex. Offline the slot is taken directly.
	/// </summary>
	protected void TryTakeSlot(int slotIndex, int controllerNumber, bool isBot = false)
	{
		if (controllerNumber >= 0)
		{
			LobbyCharacter.characters[slotIndex].Controller = ((controllerNumber < InputManager.Devices.Count) ? InputManager.Devices[controllerNumber] : null);
		}
		if (NetworkManager.InRoom)
		{
			if (NetworkManager.IsAuthorityOnline)
			{
				_netView.RPC("TakeSlot", PhotonTargets.All, slotIndex, isBot, NetworkManager.LocalID);
			}
			else
			{
				LobbyCharacter.characters[slotIndex].localRequest = true;
				if (controllerNumber >= 0)
				{
					_controllersJoining.Enqueue((controllerNumber < InputManager.Devices.Count) ? InputManager.Devices[controllerNumber] : null);
				}
				if (_profilesJoining.Count > 0)
				{
					Profile joiningProfile = _profilesJoining.Peek();
					if (joiningProfile != null)
					{
						Debug.Log("JoiningProfile:" + joiningProfile.name);
					}
					else
					{
						Debug.Log("JoiningProfile is NULL");
					}
				}
				else
				{
					Debug.Log("There's no enqueued profile. Badness?");
				}
				_netView.RPC("RequestSlot", PhotonTargets.MasterClient, -1, isBot, NetworkManager.LocalID);
			}
		}
		else
		{
			TakeSlot(slotIndex, isBot, 0);
		}
	}

	private IEnumerator DisableMenuDelayed()
	{
		yield return null;
		SetMainMenuEnabled(false);
		UICamera.selectedObject = null;
	}

	/// <summary>
	/// Does nothing while user privileges are being checked; in a room the other peers start their
	/// countdown first.
	/// </summary>
	public void StartGame()
	{
		if (!validatingUserPrivileges)
		{
			if (NetworkManager.InRoom)
			{
				_netView.RPC("StartGameInternal", PhotonTargets.Others);
			}
			StartGameInternal();
		}
	}

	[RPC]
	protected void StartGameInternal()
	{
		StartCoroutine(StartGameCoroutine());
	}

	/// <summary>
	/// Three-second countdown. Open menus are closed, the authority re-rolls a shuffled map, and
	/// host controls are disabled. timeLeft drops each time more than a second has built up: after
	/// about 1 s it shows 2, after about 2 s it shows 1 and starts a 0.5 s fade. After 3 s it shows
	/// 0, waits one more second, marks the room started and loads. Clearing _startedCountdown ends
	/// it early.
	/// </summary>
	private IEnumerator StartGameCoroutine()
	{
		if (_startedCountdown)
		{
			yield break;
		}
		print("Start Game Countdown");
		if (CurrentSubMenu == SubMenu.KeyBinding)
		{
			KeyBindingMenu.Instance.CloseWithoutSaving();
		}
		if (CurrentSubMenu != SubMenu.None)
		{
			CloseCurrentSubMenu();
		}
		if (CurrentSubMenu == SubMenu.ProfileOptions)
		{
			CustomiseProfile.ForceCancel();
		}
		if (shuffleMaps != ShuffleMaps.Off && NetworkManager.IsAuthority)
		{
			SetRandomMap(shuffleMaps);
		}
		ChatSlotList.Instance.Enable();
		UILabel countdownLabel = countdownSprite.GetComponentInChildren<UILabel>();
		countdownSprite.GetComponent<TweenAlpha>().PlayForward();
		_startedCountdown = true;
		SetMainMenuEnabled(false);
		UICamera.selectedObject = null;
		float secondTimer = 0f;
		int timeLeft = 3;
		countdownLabel.text = string.Format(ScriptLocalization.Menu_Lobby_Countdown, timeLeft);
		for (float timer = 0f; timer < 3f; timer += Time.deltaTime)
		{
			if (!_startedCountdown)
			{
				break;
			}
			secondTimer += Time.deltaTime;
			if (secondTimer > 1f)
			{
				timeLeft--;
				countdownLabel.text = string.Format(ScriptLocalization.Menu_Lobby_Countdown, timeLeft);
				secondTimer = 0f;
				AudioManager.ClickSound();
				if (timeLeft == 1)
				{
					_startedFading = true;
					ScreenFader.Instance.FadeOut(0.5f);
				}
			}
			yield return null;
		}
		if (_startedCountdown)
		{
			countdownLabel.text = string.Format(ScriptLocalization.Menu_Lobby_Countdown, 0);
			AudioManager.ClickSound();
			yield return new WaitForSeconds(1f);
			if (NetworkManager.InRoom && NetworkManager.IsAuthorityOnline)
			{
				RoomSetting.SetProperty(RoomSetting.Setting.Started, 1);
				print("Closing room");
			}
			LoadLevel();
		}
	}

	/// <summary>
	/// Moves ready local characters from before the join into the spectators with their old slot
	/// indices, pauses network message handling, closes menus and fades into the running match.
	/// </summary>
	public void JoinRunning()
	{
		SpectatorCharacters.Clear();
		for (int i = 0; i < _previousLobbyCharacters.Length; i++)
		{
			LobbyCharacter lobbyCharacter = _previousLobbyCharacters[i];
			if (lobbyCharacter.Ready && lobbyCharacter.Local)
			{
				print("Spectating with " + lobbyCharacter.Name);
				lobbyCharacter.lastSlotIndex = i;
				SpectatorCharacters.Add(lobbyCharacter);
			}
		}
		JoinedRunningEnsureCorrectMap = true;
		NetworkManager.isMessageQueueRunning = false;
		ForceQuitAllMenus();
		StartCoroutine(FadeToJoinRunning());
	}

	private IEnumerator FadeToJoinRunning()
	{
		ScreenFader.Instance.FadeOut(0.5f);
		yield return new WaitForSeconds(0.5f);
		LoadLevel();
	}

	/// <summary>
	/// Hands the mode to GameSystem and sets _isLoading so later room property changes are ignored.
	/// </summary>
	public void LoadLevel()
	{
		GameSystem.gameMode = GameMode;
		_isLoading = true;
		LoadLevel(SelectedMap);
	}

	/// <summary>
	/// Uses Name when sceneName is empty; a nextMap other than -1 replaces SelectedMapIndex before
	/// the level prefix is derived from it.
	/// </summary>
	public static void LoadLevel(Map map, int nextMap = -1)
	{
		string sceneName = map.sceneName;
		if (sceneName.Length == 0)
		{
			sceneName = map.Name;
		}
		if (nextMap != -1)
		{
			SelectedMapIndex = nextMap;
		}
		if (NetworkStateHandler.Instance != null)
		{
			NetworkStateHandler.Instance.SetNextRoundData();
		}
		CurrentlyLoadedMap = map;
		LoadLevel(sceneName);
	}

	/// <summary>
	/// Records a map chosen while loading, read from the lobby controller held by HookManager.
	/// </summary>
	public static void SetMapFromLoad(int map)
	{
		SelectedMapIndex = map;
		_lastMapIndex = map;
		CurrentlyLoadedMap = HookManager.Singleton.lobbyController.maps[map];
	}

	/// <summary>
	/// Stores the target name in LoadingController.selectedMapName and loads the loading screen
	/// scene. In a room incoming messages are paused, and the level prefix is the map index plus 4,
	/// so map 2 uses 6.
	/// </summary>
	public static void LoadLevel(string sceneName)
	{
		print("LoadLevel " + sceneName);
		LoadingController.selectedMapName = sceneName;
		if (NetworkManager.InRoom)
		{
			NetworkManager.isMessageQueueRunning = false;
		}
		LastSetMapPrefix = SelectedMapIndex + 4;
		NetworkManager.SetLevelPrefix(SelectedMapIndex + 4);
		PlatformUtils.LoadLevel("LoadingScreen");
		LobbyBackgroundController lobbyBackgroundController = UnityEngine.Object.FindObjectOfType<LobbyBackgroundController>();
		if (lobbyBackgroundController != null)
		{
			lobbyBackgroundController.DestroyMenuBackground();
		}
	}

	/// <summary>
	/// Applies team or free-for-all colours, shows the switch-teams label in team modes, and raises
	/// OnSlotChange.
	/// </summary>
	public void UpdatePlayerColors()
	{
		bool useTeamColors = GameMode != null && GameMode.info.useTeams;
		UpdatePlayerColorsWithoutUpdate(useTeamColors);
		if (lobbySlots != null && GameMode != null)
		{
			lobbySlots.switchTeamsLabel.enabled = GameMode.info.useTeams;
		}
		StartCoroutine(EnableKeyNavsNextFrame());
		if (this.OnSlotChange != null)
		{
			this.OnSlotChange();
		}
	}

	/// <summary>
	/// In team modes only characters this peer owns (local ones, or bots on the authority outside
	/// training) choose a colour entry. A clash with an earlier ready teammate's entry resets it to
	/// -1, and -1 takes the lowest entry free among ready teammates, which is then broadcast.
	/// Example: a teammate holding entry 0 gives mask 1, so entry 1 is chosen.
	/// </summary>
	public void UpdatePlayerColorsWithoutUpdate(bool useTeamColors)
	{
		if (useTeamColors)
		{
			for (int i = 0; i < LobbyCharacter.characters.Length; i++)
			{
				LobbyCharacter lobbyCharacter = LobbyCharacter.characters[i];
				int team = lobbyCharacter.team;
				string teamName = teamPlayers[team].players[0].name;
				if (lobbyCharacter.Local || (lobbyCharacter.isBot && NetworkManager.IsAuthority && !trainingMode))
				{
					for (int j = 0; j < i; j++)
					{
						LobbyCharacter earlierCharacter = LobbyCharacter.characters[j];
						if (earlierCharacter != lobbyCharacter && earlierCharacter.team == lobbyCharacter.team && earlierCharacter.Ready && earlierCharacter.teamPlayer == lobbyCharacter.teamPlayer)
						{
							lobbyCharacter.teamPlayer = -1;
						}
					}
				}
				if (lobbyCharacter.teamPlayer == -1 && (lobbyCharacter.Local || (lobbyCharacter.isBot && NetworkManager.IsAuthority && !trainingMode)))
				{
					int takenTeamPlayers = 0;
					foreach (LobbyCharacter teammate in LobbyCharacter.characters)
					{
						if (teammate != lobbyCharacter && teammate.team == lobbyCharacter.team && teammate.Ready)
						{
							takenTeamPlayers |= 1 << teammate.teamPlayer;
						}
					}
					for (int k = 0; k < 8; k++)
					{
						if ((1 << k & takenTeamPlayers) == 0)
						{
							lobbyCharacter.teamPlayer = k;
							if (NetworkManager.InRoom)
							{
								_netView.RPC("SetTeamPlayerColor", PhotonTargets.Others, Array.IndexOf(LobbyCharacter.characters, lobbyCharacter), lobbyCharacter.teamPlayer);
							}
							break;
						}
					}
				}
				// Entry -1 falls back to entry 0, and teamColor is always the team's entry 0;
				// convention names number the players from 1.
				lobbyCharacter.color = teamPlayers[team].players[(lobbyCharacter.teamPlayer != -1) ? lobbyCharacter.teamPlayer : 0].color;
				lobbyCharacter.teamColor = teamPlayers[team].players[0].color;
				if (ConventionModeOptions.ConventionMode && !OnlineMenu.useMultiplayer && !trainingMode)
				{
					lobbyCharacter.profile.name = ScriptLocalization.Get("Quickplay_" + teamName) + " " + (lobbyCharacter.teamPlayer + 1);
				}
			}
			return;
		}
		// Free-for-all colours follow the slot index.
		for (int l = 0; l < LobbyCharacter.characters.Length; l++)
		{
			LobbyCharacter.characters[l].color = freeForAllPlayers.players[l].color;
			if (ConventionModeOptions.ConventionMode && !OnlineMenu.useMultiplayer && !trainingMode)
			{
				LobbyCharacter.characters[l].profile.name = ScriptLocalization.Get("Quickplay_" + freeForAllPlayers.players[l].name);
			}
		}
	}

	/// <summary>
	/// Receives another peer's colour entry choice and applies colours again.
	/// </summary>
	[RPC]
	protected void SetTeamPlayerColor(int player, int teamPlayer)
	{
		if (!IsSlotIndex(player))
		{
			return;
		}
		LobbyCharacter.characters[player].teamPlayer = teamPlayer;
		UpdatePlayerColors();
	}

	public void SlotsChanged()
	{
		if (this.OnSlotChange != null)
		{
			this.OnSlotChange();
		}
	}

	/// <summary>
	/// Sets the usable slot count. A client in a room only resizes locally and waits for the
	/// authority's RPC to compact; the authority also sends the count to the others and sets the
	/// room's player limit.
	/// </summary>
	public void UpdatePlayerCount(int maxPlayers)
	{
		_ignoreLocalCompact = NetworkManager.InRoom && !NetworkManager.IsAuthority;
		CompactToPlayerCount(maxPlayers);
		if (NetworkManager.InRoom && NetworkManager.IsAuthority)
		{
			_netView.RPC("CompactToPlayerCount", PhotonTargets.Others, maxPlayers);
		}
		if (NetworkManager.InRoom && NetworkManager.IsAuthority)
		{
			NetworkManager.maxPlayers = maxPlayers;
		}
		StartCoroutine(EnableKeyNavsNextFrame());
	}

	/// <summary>
	/// If a human sits beyond the limit (outside training), each empty or bot slot below it takes
	/// the next human from a later slot, which is replaced by an empty one. Example: limit 2, slot
	/// 1 empty and a human in slot 3 moves that human to slot 1. Slots past the limit are then
	/// reset, with their local controllers ignored again.
	/// </summary>
	[RPC]
	private void CompactToPlayerCount(int maxPlayers)
	{
		if (LobbyCharacter.characters == null)
		{
			return;
		}
		if (!_ignoreLocalCompact)
		{
			bool humanBeyondLimit = false;
			for (int i = maxPlayers; i < LobbyCharacter.characters.Length; i++)
			{
				LobbyCharacter lobbyCharacter = LobbyCharacter.characters[i];
				if (!lobbyCharacter.Closed && !lobbyCharacter.isBot)
				{
					humanBeyondLimit = true;
				}
			}
			if (humanBeyondLimit && !trainingMode)
			{
				for (int j = 0; j < maxPlayers && j < LobbyCharacter.characters.Length; j++)
				{
					LobbyCharacter lobbyCharacter = LobbyCharacter.characters[j];
					if (!lobbyCharacter.Closed && !lobbyCharacter.isBot)
					{
						continue;
					}
					for (int k = j + 1; k < LobbyCharacter.characters.Length; k++)
					{
						if (!LobbyCharacter.characters[k].Closed && !LobbyCharacter.characters[k].isBot)
						{
							LobbyCharacter.characters[j] = LobbyCharacter.characters[k];
							LobbyCharacter.characters[k] = new LobbyCharacter();
							break;
						}
					}
				}
			}
			for (int l = maxPlayers; l < LobbyCharacter.characters.Length; l++)
			{
				LobbyCharacter lobbyCharacter = LobbyCharacter.characters[l];
				if (lobbyCharacter.Local)
				{
					InputManagerController.ignoreControllers.Add(lobbyCharacter.Controller);
				}
				lobbyCharacter.Reset();
			}
		}
		lobbySize = maxPlayers;
		lobbySlots.UpdatePlayerCount(maxPlayers);
		UpdateBotSlotting(true);
		if (this.OnSlotChange != null)
		{
			this.OnSlotChange();
		}
		UpdatePresence();
		_ignoreLocalCompact = false;
	}

	public void OpenOptionsMenu()
	{
		this.OnOpenOptionsMenu();
	}

	public void OpenMapSwitch()
	{
		_mapSwitch.Activate();
	}

	/// <summary>
	/// Crate swap modes edit the crate mask; other swap types edit the weapon mask.
	/// </summary>
	public void OpenStandardWeaponSwitch()
	{
		if (GameMode.info.weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.WeaponCrates)
		{
			_weaponSwitch.Activate(GameMode.info.weaponSwapType, GameMode.info.weaponCrateMask, GameSetting.Setting.WeaponCrateMask, ScriptLocalization.Menu_Lobby_WeaponSwitch_CratesTitle);
		}
		else
		{
			_weaponSwitch.Activate(GameMode.info.weaponSwapType, GameMode.info.weaponMask, GameSetting.Setting.WeaponMask, ScriptLocalization.Menu_Lobby_WeaponSwitch_Title);
		}
	}

	public void OpenJuggernautWeaponSwitch()
	{
		_weaponSwitch.Activate(GameMode.GameModeInfo.WeaponSwapType.NoSwitching, GameMode.info.juggernautWeaponMask, GameSetting.Setting.JuggernautWeaponMask, ScriptLocalization.Menu_Lobby_WeaponSwitch_JuggernautTitle);
	}

	/// <summary>
	/// Counts masked modes usable with the current team setting, skipping those with no team
	/// variant in team play, and shows an error when none remain.
	/// </summary>
	public int NumberOfGameModesEnabled(int modeMask)
	{
		int enabledCount = 0;
		for (int i = 0; i < GameModes.Length; i++)
		{
			int modeIndex = i;
			GameMode.GameModeInfo info = GameModes[i].info;
			if (info == null || (GameMode.info.useTeams && !info.useTeams && info.teamInfo == null))
			{
				continue;
			}
			if ((modeMask & (1 << modeIndex)) != 0)
			{
				enabledCount++;
			}
		}
		if (enabledCount <= 0)
		{
			GameObject selectedObject = UICamera.selectedObject;
			ConfirmPrompt.ShowInfo(ScriptLocalization.Menu_Lobby_PartyMode_GameModeError, selectedObject);
		}
		return enabledCount;
	}

	/// <summary>
	/// Runs NetworkManager.RoomPropertiesChanged on all peers, this one included.
	/// </summary>
	public void CallRoomPropertiesChanged()
	{
		_netView.RPC("CallRoomPropertiesChangedInternal", PhotonTargets.All);
	}

	[RPC]
	protected void CallRoomPropertiesChangedInternal()
	{
		NetworkManager.RoomPropertiesChanged();
	}

	/// <summary>
	/// A null player sends the property data to all peers; otherwise only to that player.
	/// </summary>
	public void SendPropertiesUpdate(byte[] data, GenericNetworkPlayer player)
	{
		if (player == null)
		{
			_netView.RPC("SendPropertiesUpdateInternal", PhotonTargets.All, data);
		}
		else
		{
			_netView.RPC("SendPropertiesUpdateInternal", player, data);
		}
	}

	[RPC]
	protected void SendPropertiesUpdateInternal(byte[] data)
	{
		NetworkManager.RecievePropertiesUpdate(data);
	}

	public static void StartMatchmakingRoutine()
	{
		Instance.StartCoroutine(Instance.MatchmakingRoutine());
	}

	/// <summary>
	/// Matchmaking start sequence: no mode, random map, every mode allowed, host controls off; wait
	/// up to 4 unscaled seconds or until 4 are ready; poll party readiness every 0.5 s for up to 6
	/// s; pause 0.5 s; wait up to 15 s for a valid player count, leaving the room if it never
	/// comes; wait up to 8 s for open slots to have names; then start.
	/// </summary>
	private IEnumerator MatchmakingRoutine()
	{
		GameMode = null;
		SelectMap(null);
		SetPartyMode(-1, false);
		SetMainMenuEnabled(false);
		float t = 0f;
		while (t < 4f)
		{
			if (PlayersReady == 4)
			{
				break;
			}
			yield return null;
			t += Time.unscaledDeltaTime;
		}
		float startWaitTime = Time.time;
		while (!NetworkManager.IsMatchmakingPartyReady(Time.time - startWaitTime) && Time.time - startWaitTime < 6f)
		{
			yield return new WaitForSeconds(0.5f);
		}
		yield return new WaitForSeconds(0.5f);
		startWaitTime = Time.time;
		while (!Ready())
		{
			yield return null;
			if (Time.time - startWaitTime > 15f)
			{
				NetworkManager.LeaveRoom();
				yield break;
			}
		}
		startWaitTime = Time.time;
		bool namesConfirmed = false;
		while (!namesConfirmed && Time.time - startWaitTime < 8f)
		{
			namesConfirmed = true;
			foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
			{
				if (!lobbyCharacter.Closed && lobbyCharacter.Name.Length == 0)
				{
					namesConfirmed = false;
				}
			}
			yield return null;
		}
		StartGame();
	}

	public void ShowFilledSlotsForPreJoinLobby()
	{
		print("show filled slots");
	}

	private static IEnumerator UpdateBotSlottingDelayed()
	{
		yield return null;
		UpdateBotSlotting();
	}

	public static void SetMatchmakingPartyLeader()
	{
	}

	/// <summary>
	/// Authority only. Convention play renames through the colour names; otherwise each bot gets a
	/// new name in the current language, in-game bot players take it upper-cased, and names are
	/// synced in the game and the lobby.
	/// </summary>
	public static void RefreshBotNamesForTranslation()
	{
		if (!NetworkManager.IsAuthority || trainingMode)
		{
			return;
		}
		if (ConventionModeOptions.ConventionMode && !OnlineMenu.useMultiplayer)
		{
			if (Instance != null)
			{
				Instance.UpdatePlayerColors();
			}
		}
		else
		{
			if (LobbyCharacter.characters == null)
			{
				return;
			}
			foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
			{
				if (lobbyCharacter.isBot)
				{
					lobbyCharacter.profile.name = GetUniqueBotName();
				}
			}
			if (GameSystem.Instance != null)
			{
				foreach (Player player in GameSystem.Instance.players)
				{
					if (player == null) continue;
					if (player.IsBot)
					{
						player.playerName = player.LobbyCharacter.profile.name.ToUpper();
					}
				}
				GameSystem.Instance.SyncBotNames();
			}
			if (Instance != null)
			{
				Instance.SyncNames();
			}
		}
	}

	/// <summary>
	/// Guards against re-entry, since LeaveSlot and TryTakeSlot lead back into UpdateBotSlotting
	/// through CompleteLeave and TakeSlot.
	/// </summary>
	private static bool _isUpdatingBotSlotting;

	/// <summary>
	/// Brings the bot count to the BotCount room property, where -1 means fill the lobby. Bots past
	/// the target leave their slots; missing bots fill closed slots now or a frame later. In
	/// matchmaking, bot difficulty follows the lowest human level. Runs only on the authority,
	/// outside training and the pre-join lobby.
	/// </summary>
	public static void UpdateBotSlotting(bool delaySlotting = false, bool isHostMigration = false)
	{
		if (!NetworkManager.IsAuthority || _isUpdatingBotSlotting || trainingMode || OnlineMenu.InPreJoinLobby)
		{
			return;
		}
		if (GameSystem.Instance == null && Instance == null)
		{
			return;
		}
		Debug.Log("Update Bot Slotting");
		_isUpdatingBotSlotting = true;
		int botsToAdd = RoomSetting.GetProperty(RoomSetting.Setting.BotCount, 0);
		if (botsToAdd == -1)
		{
			botsToAdd = lobbySize;
		}
		int targetBotCount = botsToAdd;
		// Example: target 2 with bots in slots 1, 3 and 5 counts down to -1 at slot 5, so that bot
		// leaves and none are added.
		for (int i = 0; i < LobbyCharacter.characters.Length; i++)
		{
			LobbyCharacter lobbyCharacter = LobbyCharacter.characters[i];
			if (lobbyCharacter.isBot)
			{
				botsToAdd--;
			}
			else
			{
				continue;
			}
			if (botsToAdd < 0)
			{
				if (Instance != null)
				{
					Instance.LeaveSlot(i);
				}
				else
				{
					Debug.LogError("Attempting to remove bot when not in lobby is unsupported!");
				}
			}
		}
		Debug.LogFormat("Adding bots: detected {0}, try adding {1}", targetBotCount - botsToAdd, botsToAdd);
		bool addedBots = false;
		if (botsToAdd > 0 && delaySlotting)
		{
			MonoBehaviour networkHandler = NetworkHandler.Instance;
			if (networkHandler == null)
			{
				networkHandler = Instance;
			}
			networkHandler.StartCoroutine(UpdateBotSlottingDelayed());
		}
		else if (botsToAdd > 0)
		{
			for (int j = 0; j < LobbyCharacter.characters.Length && j < lobbySize; j++)
			{
				LobbyCharacter lobbyCharacter = LobbyCharacter.characters[j];
				if (!lobbyCharacter.Closed)
				{
					continue;
				}
				// A closed bot slot whose join was granted less than 5 seconds ago is skipped.
				if (lobbyCharacter.isBot && Time.time <= 5f + lobbyCharacter.LastJoinGranted)
				{
					continue;
				}
				lobbyCharacter.Reset();
				lobbyCharacter.profile.name = GetUniqueBotName();
				lobbyCharacter.profile.tempProfile = true;
				// In the lobby the slot is taken as a bot; in a running game GameSystem fills it
				// with AI.
				if (Instance != null)
				{
					Instance.TryTakeSlot(j, -1, true);
				}
				else if (GameSystem.Instance != null)
				{
					GameSystem.Instance.FillSlotAI(j, isHostMigration);
				}
				botsToAdd--;
				addedBots = true;
				if (botsToAdd <= 0)
				{
					break;
				}
			}
			Debug.Log("Finishd adding bots: still wanted to add " + botsToAdd + " more");
		}
		if (addedBots && Instance != null)
		{
			Instance.SyncNames();
		}
		// Easy when the lowest human level is under 16, Hard otherwise, written only when it
		// differs from the room value. Example: lowest level 12 with Hard stored switches to Easy
		// and updates the live bots. With no humans the level stays 100, giving Hard.
		if (NetworkManager.InRoom && NetworkManager.IsMatchmaking)
		{
			int lowestLevel = 100;
			foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
			{
				if (!lobbyCharacter.Closed && !lobbyCharacter.isBot && lowestLevel > lobbyCharacter.profile.level)
				{
					lowestLevel = lobbyCharacter.profile.level;
				}
			}
			AIDifficulty difficulty = (AIDifficulty)RoomSetting.GetProperty(RoomSetting.Setting.BotDifficulty, 0);
			if (difficulty == AIDifficulty.Easy != lowestLevel < 16)
			{
				difficulty = ((lowestLevel < 16) ? AIDifficulty.Easy : AIDifficulty.Hard);
				RoomSetting.SetProperty(RoomSetting.Setting.BotDifficulty, (int)difficulty);
				if (GameSystem.Instance != null && GameSystem.Instance.players != null)
				{
					foreach (Player player in GameSystem.Instance.players)
					{
						if (player != null && player.IsBot)
						{
							AIWeaponHandler aiWeaponHandler = player.GetComponent<AIWeaponHandler>();
							if (aiWeaponHandler != null)
							{
								aiWeaponHandler.difficulty = difficulty;
							}
						}
					}
				}
			}
		}
		_isUpdatingBotSlotting = false;
		if (OnlineMenu.useMultiplayer || !ConventionModeOptions.ConventionMode)
		{
			return;
		}
		Instance.UpdatePlayerColors();
	}

	/// <summary>
	/// Picks a pool by language, wraps names in the localised template when one exists, and tries
	/// up to 50 random picks for a name no slot or pending GameSystem join uses. After 50 clashes
	/// the last pick is returned anyway.
	/// </summary>
	private static string GetUniqueBotName()
	{
		string[] botNames;
		if (LocalizationManager.CurrentLanguage.Contains("Russian"))
		{
			botNames = RussianBotNames;
		}
		else if (LocalizationManager.CurrentLanguage.Contains("Chinese"))
		{
			botNames = ChineseBotNames;
		}
		else if (LocalizationManager.CurrentLanguage.Contains("Korean"))
		{
			botNames = KoreanBotNames;
		}
		else if (LocalizationManager.CurrentLanguage.Contains("Japanese"))
		{
			botNames = JapaneseBotNames;
		}
		else
		{
			botNames = BotNames;
		}
		string translation = ScriptLocalization.Menu_Bots_BotName;
		string botName = string.Empty;
		int triesLeft = 50;
		while (triesLeft-- > 0)
		{
			botName = botNames[UnityEngine.Random.Range(0, botNames.Length)];
			if (!string.IsNullOrEmpty(translation))
			{
				botName = string.Format(translation, botName);
			}
			bool nameTaken = false;
			foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
			{
				if (lobbyCharacter != null && lobbyCharacter.Name == botName)
				{
					nameTaken = true;
				}
			}
			if (GameSystem.Instance != null)
			{
				Queue<LobbyCharacter> pendingJoin = GameSystem.Instance.GetPendingJoin();
				if (pendingJoin != null)
				{
					foreach (LobbyCharacter pendingCharacter in pendingJoin)
					{
						if (pendingCharacter != null && pendingCharacter.Name == botName)
						{
							nameTaken = true;
						}
					}
				}
			}
			if (!nameTaken)
			{
				break;
			}
		}
		return botName;
	}

	public void UpdatePing(GenericNetworkPlayer player, int id, int lastPing)
	{
		if (player != null)
		{
			_netView.RPC("UpdatePingInternal", player, id, lastPing);
		}
		else
		{
			_netView.RPC("UpdatePingInternal", PhotonTargets.Others, id, lastPing);
		}
	}

	[RPC]
	protected void UpdatePingInternal(int id, int lastPing)
	{
		NetworkStateHandler.RecievedUpdatePing(id, lastPing);
	}

	/// <summary>
	/// On the non-Photon transport in a room, polls for up to 5 seconds until the LAN address
	/// property replaces the default title, switching to the address font once it does.
	/// </summary>
	public void SetLANTitleDelayed()
	{
		StartCoroutine(SetLANTitleDelayedCoroutine());
	}

	private IEnumerator SetLANTitleDelayedCoroutine()
	{
		if (!NetworkManager.UsePhoton && NetworkManager.InRoom)
		{
			UILabel titleLabel = OnlineMenu.Instance.titleLabel;
			float timeout = Time.time + 5f;
			do
			{
				titleLabel.text = RoomSetting.GetProperty(RoomSetting.Setting.LanIpAddressAndPort, ScriptLocalization.Menu_Lobby_Title_LAN);
				if (titleLabel.text != ScriptLocalization.Menu_Lobby_Title_LAN)
				{
					titleLabel.trueTypeFont = OnlineMenu.Instance.ipFont;
				}
				yield return null;
			}
			while (titleLabel.text == ScriptLocalization.Menu_Lobby_Title_LAN && Time.time < timeout);
		}
	}

	/// <summary>
	/// True while any local join still waits for the authority's reply.
	/// </summary>
	public static bool AreUsersAboutToJoin()
	{
		if (Instance == null)
		{
			return false;
		}
		return Instance._profilesJoining.Count > 0;
	}

	/// <summary>
	/// Matches the platform user object by reference among the queued profiles.
	/// </summary>
	public static bool IsUserAboutToJoin(object user)
	{
		if (Instance != null)
		{
			foreach (Profile profileJoining in Instance._profilesJoining)
			{
				if (profileJoining.user == user)
				{
					return true;
				}
			}
		}
		return false;
	}

	public void GameModeWasDeleted()
	{
		GameMode = null;
	}

	public LobbyCharacter[] GetPreviousLobbyCharacters()
	{
		return _previousLobbyCharacters;
	}
}
