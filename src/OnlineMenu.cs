using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// The lobby scene's online menu: quick match, create room, lobby browser and join by address.
/// Its windows are OnlineOptions (create room), LobbyBrowser, OnlinePasswordEntry and LobbyJoinLAN.
/// The static state carries the main menu's choice (multiplayer, open in matchmaking or in room
/// creation, lobby size) into the lobby scene and survives scene loads, as does a ban from a room.
/// Joining any room hands over to the lobby (LobbyController) and hides this menu.
/// </summary>
public class OnlineMenu : MonoBehaviour
{
	public enum XboxMatchmakingState
	{
		None,
		SearchingForGame,
		SearchingForGameInParty
	}

	/// <summary>
	/// The other name the code uses for XboxMatchmakingState.
	/// </summary>
	public static class XBOX_MATCHMAKING_STATE
	{
		public const XboxMatchmakingState None = XboxMatchmakingState.None;
	}

	private const string GameVersion = "1.0";
	/// <summary>
	/// Seconds a kicked player stays barred from the room that kicked them.
	/// </summary>
	private const float BanDuration = 300f;
	/// <summary>
	/// Real seconds to wait for the connection before a quick match or a room creation gives up.
	/// </summary>
	private const float ConnectTimeout = 10f;

	public static OnlineMenu Instance { get; private set; }

	public static bool useMultiplayer;
	public static bool openInMatchmaking;
	public static bool openInCustomGame;
	/// <summary>
	/// Set by NetworkHandler once Photon has joined its lobby; the main menu clears it.
	/// </summary>
	public static bool photonIsReady;
	/// <summary>
	/// Number of slots of a room created here (2 to 8).
	/// </summary>
	public static int lobbySize = 4;
	/// <summary>
	/// Names of the platform friends to look up in the lobby browser. No platform friends service
	/// is connected, so this stays null.
	/// </summary>
	public static string[] Friends;

	/// <summary>
	/// The console pre-join lobby; never entered on this platform.
	/// </summary>
	public static bool InPreJoinLobby { get; set; }

	private static string _bannedRoomName;
	private static float _banEndTime;

	public GameObject selectOnStart;
	/// <summary>
	/// "Join a slot" hint, shown by the lobby while nobody is slotted (also offline).
	/// </summary>
	public GameObject joinSlotLabel;
	public GameObject KickedReturnDefaultbutton;
	public UIButton matchmakingButton;
	public UIButton createRoomButton;
	public UIButton joinLANButton;
	/// <summary>
	/// The lobby's title; shows the room's name (or the LAN address) once in a room.
	/// </summary>
	public UILabel titleLabel;
	public Font ipFont;
	public QuadrantNotification notification;
	public OnlinePasswordEntry passwordEntry;

	public static bool IsPS4
	{
		get { return false; }
	}

	public static bool ShowLobbySettings
	{
		get { return !NetworkManager.IsMatchmaking && !(IsPS4 && useMultiplayer); }
	}

	/// <summary>
	/// Players may take lobby slots unless a console matchmaking search holds them.
	/// </summary>
	public static bool XboxAllowJoinGame
	{
		get { return Instance == null || Instance.xboxMatchmakingState == XboxMatchmakingState.None; }
	}

	public static bool MatchmakingOnlyAllowOneInSession
	{
		get { return false; }
	}

	public static bool MatchmakingLockedSlots
	{
		get { return false; }
	}

	/// <summary>
	/// Seconds left of the ban from the room this player was kicked from; 0 when not banned.
	/// </summary>
	public static float BannedTimer
	{
		get { return Mathf.Max(0f, _banEndTime - Time.realtimeSinceStartup); }
	}

	public XboxMatchmakingState xboxMatchmakingState { get; private set; }
	public bool inXboxMatchmakingMenu { get; private set; }
	/// <summary>
	/// True from asking for a room until it is joined or the creation fails. The lobby waits while
	/// it is set.
	/// </summary>
	public bool creatingRoom { get; set; }
	/// <summary>
	/// True while a quick match looks for a room, joins it or creates one.
	/// </summary>
	public bool attemptingMatchmaking { get; private set; }
	/// <summary>
	/// Set when a quick match starts; the lobby clears it once it has used it.
	/// </summary>
	public bool attemptedMatchmaking { get; set; }

	protected void Awake()
	{
		// Instance is not cleared on destroy: BanFromRoom may still be reached through it from the
		// game scene, and it only touches static state.
		Instance = this;
		NetworkManager.OnJoinedRoom += OnGenericJoinedRoom;
		NetworkManager.OnJoinRoomFailed += OnGenericJoinRoomFailed;
	}

	protected void OnDestroy()
	{
		NetworkManager.OnJoinedRoom -= OnGenericJoinedRoom;
		NetworkManager.OnJoinRoomFailed -= OnGenericJoinRoomFailed;
	}

	protected void Start()
	{
		ListenForClick(matchmakingButton, StartMatchmaking);
		ListenForClick(createRoomButton, OpenCreateRoom);
		ListenForClick(joinLANButton, OpenJoinLAN);
		if (LobbyController.Instance != null)
		{
			ListenForClick(LobbyController.Instance.lobbyBrowserButton, OpenLobbyBrowser);
		}

		SetOnlineLobbyLabels();

		// Offline, or back in the lobby from a match of a room, the lobby itself is the menu.
		if (!useMultiplayer || NetworkManager.InRoom)
		{
			if (NetworkManager.InRoom && !NetworkManager.UsePhoton && LobbyController.Instance != null)
			{
				LobbyController.Instance.SetLANTitleDelayed();
			}
			gameObject.SetActive(false);
			return;
		}

		ConnectToNetwork();
		StartCoroutine(OpenNextFrame());
	}

	/// <summary>
	/// Waits for the lobby's Start, which puts it in the OnlineMenu sub-menu, then opens what the
	/// main menu asked for. A prompt showing then (the kicked notice) keeps the selection; its
	/// closing enables the menu.
	/// </summary>
	private IEnumerator OpenNextFrame()
	{
		yield return null;
		if (NetworkManager.InRoom)
		{
			yield break;
		}
		if (openInMatchmaking)
		{
			openInMatchmaking = false;
			StartMatchmaking();
		}
		else if (openInCustomGame)
		{
			openInCustomGame = false;
			OpenCreateRoom();
		}
		else if (!ConfirmPrompt.IsActive)
		{
			SetOnlineMenuEnabled(true);
			SelectDefaultButton();
		}
	}

	private static void ListenForClick(UIButton button, System.Action action)
	{
		if (button == null)
		{
			return;
		}
		UIEventListener.Get(button.gameObject).onClick += delegate
		{
			if (button.isEnabled)
			{
				action();
			}
		};
	}

	private IEnumerable<UIButton> MenuButtons()
	{
		yield return matchmakingButton;
		yield return createRoomButton;
		if (LobbyController.Instance != null)
		{
			yield return LobbyController.Instance.lobbyBrowserButton;
		}
		yield return joinLANButton;
	}

	public void SetOnlineMenuEnabled(bool isEnabled)
	{
		foreach (UIButton button in MenuButtons())
		{
			if (button == null)
			{
				continue;
			}
			button.isEnabled = isEnabled;
			UIKeyNavigation keyNavigation = button.GetComponent<UIKeyNavigation>();
			if (keyNavigation != null)
			{
				keyNavigation.enabled = isEnabled;
			}
		}
	}

	/// <summary>
	/// The same choice as the lobby's return to this menu: selectOnStart once someone is slotted,
	/// otherwise the quick match button.
	/// </summary>
	private void SelectDefaultButton()
	{
		GameObject target = (selectOnStart != null && LobbyController.PlayersReady > 0) ? selectOnStart : (matchmakingButton != null ? matchmakingButton.gameObject : selectOnStart);
		if (target == null)
		{
			return;
		}
		LobbyOptionButton optionButton = target.GetComponent<LobbyOptionButton>();
		if (optionButton != null)
		{
			optionButton.SetSelected();
		}
		else
		{
			UICamera.selectedObject = target;
		}
	}

	private void OpenCreateRoom()
	{
		if (OnlineOptions.Instance == null)
		{
			return;
		}
		SetOnlineMenuEnabled(false);
		OnlineOptions.Instance.ActivateFromOnlineMenu();
	}

	private void OpenLobbyBrowser()
	{
		if (LobbyBrowser.Instance != null)
		{
			LobbyBrowser.Instance.Activate();
		}
	}

	private void OpenJoinLAN()
	{
		if (LobbyJoinLAN.Instance == null)
		{
			return;
		}
		SetOnlineMenuEnabled(false);
		LobbyJoinLAN.Instance.Activate();
	}

	/// <summary>
	/// Connects to Photon unless it is connected or on the way; Photon then joins its lobby, which
	/// sets photonIsReady and sends the room list to the lobby browser.
	/// </summary>
	public void ConnectToNetwork()
	{
		if (!NetworkManager.UsePhoton || PhotonNetwork.connectionState != ConnectionState.Disconnected)
		{
			return;
		}
		NetworkManager.ConnectUsingSettings(GameVersion);
	}

	private static bool ReadyForRoomOperation
	{
		get { return PhotonNetwork.connectedAndReady && !PhotonNetwork.inRoom; }
	}

	/// <summary>
	/// Creates a visible, open Photon room of lobbySize slots. Its custom properties start with what
	/// the lobby browser lists (mode and map 0, not started, the slotted players, password,
	/// friends-only, the server-creation bot count) and all of RoomSetting's Photon keys are listed
	/// in the lobby. When Photon is not ready yet it connects first and creates the room once it is.
	/// </summary>
	public void CreateRoom(string roomName, bool friendsOnly, string password)
	{
		creatingRoom = true;
		if (notification != null)
		{
			notification.ShowProgressSpinner(ScriptLocalization.Get("Menu_Lobby_Online_CreatingRoom"));
		}

		RoomOptions options = new RoomOptions();
		options.maxPlayers = lobbySize;
		options.isVisible = true;
		options.isOpen = true;
		options.customRoomProperties = InitialRoomProperties(friendsOnly, password);
		options.customRoomPropertiesForLobby = new List<string>(RoomSetting.PhotonValues.Values).ToArray();

		if (ReadyForRoomOperation)
		{
			PhotonNetwork.CreateRoom(roomName, options, TypedLobby.Default);
		}
		else
		{
			ConnectToNetwork();
			RunCoroutine(CreateRoomWhenReady(roomName, options));
		}
	}

	private IEnumerator CreateRoomWhenReady(string roomName, RoomOptions options)
	{
		float timeout = Time.realtimeSinceStartup + ConnectTimeout;
		while (!ReadyForRoomOperation && Time.realtimeSinceStartup < timeout)
		{
			yield return null;
		}
		if (!creatingRoom)
		{
			yield break;
		}
		if (ReadyForRoomOperation)
		{
			PhotonNetwork.CreateRoom(roomName, options, TypedLobby.Default);
		}
		else
		{
			// Fails the way Photon does, so an open room creation window resets itself too.
			if (OnlineOptions.Instance != null && OnlineOptions.Instance.gameObject.activeInHierarchy)
			{
				OnlineOptions.Instance.SendMessage("OnPhotonCreateRoomFailed", SendMessageOptions.DontRequireReceiver);
			}
			OnPhotonCreateRoomFailed();
		}
	}

	private static Hashtable InitialRoomProperties(bool friendsOnly, string password)
	{
		Hashtable properties = new Hashtable();
		properties[PhotonPropertyStrings.GameMode] = 0;
		properties[PhotonPropertyStrings.Map] = 0;
		properties[PhotonPropertyStrings.TeamMode] = 0;
		properties[PhotonPropertyStrings.Started] = 0;
		properties[PhotonPropertyStrings.PlayersNotSpectating] = LobbyController.PlayersReady;
		properties[PhotonPropertyStrings.HumanPlayersNotSpectating] = LobbyController.HumanPlayersReady;
		properties[PhotonPropertyStrings.Password] = password ?? string.Empty;
		properties[PhotonPropertyStrings.FriendsOnly] = friendsOnly ? 1 : 0;
		// The count the room creation window's bot list saves (-1 fills the empty slots).
		properties[PhotonPropertyStrings.BotCount] = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.ServerCreationBotCount, -1);
		return properties;
	}

	/// <summary>
	/// Quick match: joins the first listed room that is open to anyone and has room for the local
	/// players, preferring rooms still in their lobby; hosts a room when there is none.
	/// </summary>
	private void StartMatchmaking()
	{
		if (attemptingMatchmaking || NetworkManager.InRoom)
		{
			return;
		}
		attemptingMatchmaking = true;
		attemptedMatchmaking = true;
		SetOnlineMenuEnabled(false);
		if (notification != null)
		{
			notification.ShowProgressSpinner(ScriptLocalization.Get("Menu_Lobby_OnlineMenu_Matchmaking_Searching"));
		}
		ConnectToNetwork();
		RunCoroutine(MatchmakingRoutine());
	}

	/// <summary>
	/// On this menu while it is shown, otherwise on the network handler, which outlives scenes.
	/// </summary>
	private void RunCoroutine(IEnumerator routine)
	{
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(routine);
		}
		else
		{
			NetworkHandler.EnsureInstance();
			NetworkHandler.Instance.StartCoroutine(routine);
		}
	}

	private IEnumerator MatchmakingRoutine()
	{
		float timeout = Time.realtimeSinceStartup + ConnectTimeout;
		while (!(ReadyForRoomOperation && PhotonNetwork.insideLobby) && Time.realtimeSinceStartup < timeout)
		{
			yield return null;
		}
		if (!attemptingMatchmaking)
		{
			yield break;
		}
		if (!ReadyForRoomOperation)
		{
			EndMatchmaking();
			CloseNotification();
			ConfirmPrompt.ShowInfo(ScriptLocalization.Menu_Lobby_Online_ConnectionLost, matchmakingButton != null ? matchmakingButton.gameObject : null);
			yield break;
		}

		RoomInfo room = FindRoomToJoin();
		if (room != null)
		{
			PhotonNetwork.JoinRoom(room.name);
		}
		else
		{
			CreateRoom(string.Format(ScriptLocalization.Menu_Lobby_Online_DefaultServerName, PlatformUtils.DefaultUserName), false, string.Empty);
		}
	}

	private RoomInfo FindRoomToJoin()
	{
		int localPlayers = Mathf.Max(1, LobbyController.LocalPlayersReady);
		RoomInfo best = null;
		bool bestStarted = false;
		foreach (RoomInfo room in PhotonNetwork.GetRoomList())
		{
			Hashtable properties = room.customProperties;
			if (!string.IsNullOrEmpty(properties[PhotonPropertyStrings.Password] as string))
			{
				continue;
			}
			if (properties[PhotonPropertyStrings.FriendsOnly] is int && (int)properties[PhotonPropertyStrings.FriendsOnly] == 1)
			{
				continue;
			}
			if (IsBannedFromRoom(room.name))
			{
				continue;
			}
			int humans = properties[PhotonPropertyStrings.HumanPlayersNotSpectating] is int ? (int)properties[PhotonPropertyStrings.HumanPlayersNotSpectating] : room.playerCount;
			if (room.maxPlayers > 0 && (room.playerCount >= room.maxPlayers || humans + localPlayers > room.maxPlayers))
			{
				continue;
			}
			bool started = properties[PhotonPropertyStrings.Started] is int && (int)properties[PhotonPropertyStrings.Started] != 0;
			if (best == null || (bestStarted && !started))
			{
				best = room;
				bestStarted = started;
			}
		}
		return best;
	}

	private void EndMatchmaking()
	{
		attemptingMatchmaking = false;
		if (gameObject.activeInHierarchy)
		{
			SetOnlineMenuEnabled(true);
			if (matchmakingButton != null)
			{
				LobbyOptionButton optionButton = matchmakingButton.GetComponent<LobbyOptionButton>();
				if (optionButton != null)
				{
					optionButton.SetSelected();
				}
			}
		}
	}

	private void CloseNotification()
	{
		if (notification != null)
		{
			notification.ClosePriorityNotification();
		}
		else
		{
			BlackDefocus.Out();
		}
	}

	/// <summary>
	/// Shows the "joining" notice over the menu until the join succeeds or fails.
	/// </summary>
	public static void JoinRoomNotification()
	{
		if (Instance == null || Instance.notification == null)
		{
			return;
		}
		Instance.notification.ShowProgressSpinner(ScriptLocalization.Get("Menu_Lobby_Online_Joining"));
	}

	/// <summary>
	/// Hands the joined room (created, browsed, quick-matched or LAN) over to the lobby: the local
	/// players are slotted into it, the host picks the map and mode, a client reads them from the
	/// room, and this menu and its windows close.
	/// </summary>
	private void OnGenericJoinedRoom()
	{
		creatingRoom = false;
		attemptingMatchmaking = false;
		CloseNotification();

		if (passwordEntry != null && passwordEntry.gameObject.activeSelf)
		{
			passwordEntry.gameObject.SetActive(false);
		}
		if (LobbyJoinLAN.Instance != null && LobbyJoinLAN.Instance.gameObject.activeSelf)
		{
			LobbyJoinLAN.Instance.CloseOnJoin();
		}

		LobbyController lobby = LobbyController.Instance;
		if (lobby != null)
		{
			lobby.JoinRoomResetPlayers();
			// On LAN the host sends its lobby size when the client connects.
			if (NetworkManager.UsePhoton)
			{
				lobby.UpdatePlayerCount(NetworkManager.maxPlayers);
			}
			if (NetworkManager.IsAuthority)
			{
				lobby.Initialise();
			}
			else
			{
				NetworkManager.RoomPropertiesChanged();
				// The room's match runs: join it in its map, the room's messages held until the map is loaded.
				if (RoomSetting.GetProperty(RoomSetting.Setting.Started, 0) != 0)
				{
					lobby.JoinRunning();
				}
			}
			if (!NetworkManager.UsePhoton)
			{
				lobby.SetLANTitleDelayed();
			}
			lobby.SelectMenuItemOnJoin();
		}

		SetOnlineLobbyLabels();
		gameObject.SetActive(false);
	}

	private void OnGenericJoinRoomFailed()
	{
		if (attemptingMatchmaking)
		{
			// The room filled or closed since the list came: host one instead.
			CreateRoom(string.Format(ScriptLocalization.Menu_Lobby_Online_DefaultServerName, PlatformUtils.DefaultUserName), false, string.Empty);
			return;
		}
		creatingRoom = false;
		CloseNotification();
		ConfirmPrompt.ShowInfo(ScriptLocalization.Menu_Lobby_Online_JoiningFailed);
	}

	/// <summary>
	/// Photon's answer to a failed CreateRoom. The room creation window handles its own failure;
	/// a quick match or a creation without that window open is reported here.
	/// </summary>
	protected void OnPhotonCreateRoomFailed()
	{
		creatingRoom = false;
		bool optionsWindowOpen = OnlineOptions.Instance != null && OnlineOptions.Instance.gameObject.activeInHierarchy;
		if (attemptingMatchmaking)
		{
			EndMatchmaking();
		}
		if (!optionsWindowOpen)
		{
			CloseNotification();
			ConfirmPrompt.ShowInfo(ScriptLocalization.Menu_Lobby_Online_CreateFail);
		}
	}

	/// <summary>
	/// Bars this player from the current room (the one kicking them) for BanDuration seconds.
	/// </summary>
	public void BanFromRoom()
	{
		if (!NetworkManager.UsePhoton || PhotonNetwork.room == null)
		{
			return;
		}
		_bannedRoomName = PhotonNetwork.room.name;
		_banEndTime = Time.realtimeSinceStartup + BanDuration;
	}

	public bool IsBannedFromRoom(string roomName)
	{
		return _bannedRoomName != null && _bannedRoomName == roomName && BannedTimer > 0f;
	}

	/// <summary>
	/// Rewrites the title texts that are not fixed terms: the room's name in a Photon room, the LAN
	/// title in a LAN room whose address has not arrived. Elsewhere the scene's own translated text
	/// stays.
	/// </summary>
	public void SetOnlineLobbyLabels()
	{
		if (titleLabel == null || !useMultiplayer || !NetworkManager.InRoom)
		{
			return;
		}
		if (NetworkManager.UsePhoton)
		{
			if (PhotonNetwork.room != null)
			{
				titleLabel.text = PhotonNetwork.room.name;
			}
		}
		else if (ipFont == null || titleLabel.trueTypeFont != ipFont)
		{
			titleLabel.text = ScriptLocalization.Menu_Lobby_Title_LAN;
		}
	}
}
