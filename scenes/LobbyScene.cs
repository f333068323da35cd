// The "Lobby" scene: the player slots, the lobby menu (map, game mode, settings, bots, start), the lists and windows
// it opens (maps, modes, bots), the game info panel, the start countdown, the exit prompt and the online menu with
// its lobby browser. The LobbyController object comes before the map list, which reads its characters when it wakes,
// and every window it looks up when it wakes is active at that moment (the windows hide themselves afterwards).
using UnityEngine;

public static class LobbyScene
{
	public static void Build()
	{
		Common.Persistent();

		// The UI camera reads the keys before the lobby does: the Return that picks a profile in a slot selects the
		// map button (LobbyController.SelectMenuItemOnJoin) and must not also click it.
		GameObject ui = View.UIRoot();
		// The mode list fills itself when it starts, before the lobby's start closes it (started later, when the
		// list is first opened, it would fill itself a second time and lose its rows: see GameModeList.InitialiseList).
		// In training the list (of missions) reads the map the lobby chooses when it starts, so there it comes after.
		GameModeList modes = LobbyController.trainingMode ? null : Modes(ui);

		// The room and game settings wake before the lobby, which subscribes to them; were they added on demand, the
		// first one added while a room's settings are sent would change NetworkManager's listener list as it is read.
		GameObject lobbyObject = View.Obj("Lobby", null, typeof(PhotonView), typeof(NetworkView), typeof(NetView), typeof(RoomSetting), typeof(GameSetting));
		LobbyController lobby = lobbyObject.Add<LobbyController>();
		LobbyPrefabs.SetValues(lobby);
		lobby.randomMapInfo = new Map { sceneName = "Random", basicTrainingMode = new Map.TrainingModeInfo(), advancedTrainingMode = new Map.TrainingModeInfo() };
		if (modes == null) modes = Modes(ui);

		Common.Fader(ui);
		Common.Defocus(ui);
		View.Obj<LobbyBackgroundController>("LobbyBackground");
		View.Label(ui, "Title", "Menu_Lobby_Title");

		Slots(ui);
		Info(ui);

		// The menu, top to bottom; the lobby links Start below LobbySettings and above SelectMap once it is enabled.
		GameObject menu = View.Obj("Menu", ui, typeof(UIWidget));
		lobby.selectMap = LobbyViews.MenuButton(menu, "SelectMap", "Menu_Lobby_MapButton");
		// The mode and play buttons' labels are the lobby's to set.
		lobby.selectGameMode = LobbyViews.MenuButton(menu, "SelectGameMode", "");
		lobby.selectGameModeLabel = lobby.selectGameMode.GetComponentInChildren<UILabel>();
		lobby.selectGameModeLabel.text = "GAME MODE";
		lobby.gameSettings = LobbyViews.MenuButton(menu, "GameSettings", "Menu_Lobby_GameSettingsButton");
		lobby.botSettings = LobbyViews.MenuButton(menu, "BotSettings", "Menu_Lobby_BotsButton");
		lobby.lobbySettings = LobbyViews.MenuButton(menu, "LobbySettings", "Menu_Lobby_LobbySettingsButton");
		lobby.startGame = LobbyViews.MenuButton(menu, "StartGame", "");
		lobby.startGame.GetComponentInChildren<UILabel>().text = "PLAY";
		View.Column(lobby.selectMap, lobby.selectGameMode, lobby.gameSettings, lobby.botSettings, lobby.lobbySettings, lobby.startGame);
		lobby.startGame.GetComponent<UIKeyNavigation>().onDown = lobby.selectMap.gameObject;
		// The menu sits right of the player slots: Left finds a joined slot by position, Up and Down keep to the links.
		menu.transform.localPosition = new Vector3(400f, 0f, 0f);
		foreach (UIButton b in new[] { lobby.selectMap, lobby.selectGameMode, lobby.gameSettings, lobby.botSettings, lobby.lobbySettings, lobby.startGame })
		{
			b.GetComponent<UIKeyNavigation>().constraint = UIKeyNavigation.Constraint.Horizontal;
		}
		// Convention settings hide BOTS (LobbyController.ShowBotSettings): Down from GAME SETTINGS goes on to LOBBY SETTINGS.
		if (!LobbyController.ShowBotSettings)
		{
			lobby.gameSettings.GetComponent<UIKeyNavigation>().onDown = lobby.lobbySettings.gameObject;
			lobby.lobbySettings.GetComponent<UIKeyNavigation>().onUp = lobby.gameSettings.gameObject;
		}
		lobby.exitButton = View.Button(menu, "Exit", "Menu_Lobby_BackButton", View.Call(lobby, "ShowExitPrompt"));
		lobby.exitButton.GetComponent<UIKeyNavigation>().enabled = false;
		// The convention build moves this widget into the room the hidden exit button leaves.
		lobby.unslotButton = View.Obj<UIWidget>("Unslot", menu);

		GameObject countdown = View.Obj("Countdown", ui);
		countdown.Add<UISprite>().alpha = 0f;
		View.Fade(countdown, 0f, 1f, 0.3f);
		View.Label(countdown, "Label", "");
		lobby.countdownSprite = countdown;

		lobby.botsLeaveInfoBubble = View.Obj("BotsLeaveInfo", ui, typeof(UISprite));
		View.Label(lobby.botsLeaveInfoBubble, "Label", "Menu_Lobby_BotsLeaveInfo");

		Chat(ui, lobby);

		// The save popup takes the first notification of the scene: the lobby's own, not the online menu's.
		LobbySettingsView.Notification(ui);
		OnlineView.Build(ui, lobby);
		Common.SpecialXPDay(ui);
		MapList maps = Maps(ui);
		Bots(ui);
		LobbySettingsView.Build(ui, lobby);
		ProfileView.Lobby(ui, lobby);
		TrainingView.Lobby(ui, lobby);

		View.Obj<ChatSlotList>("ChatSlotList", ui);
		SaveGamemode(ui);
		Common.Prompt(ui);
		OptionsView.Build(ui);
		// In the hierarchy the mode list sits with the other windows, over the lobby.
		modes.transform.SetSiblingIndex(maps.transform.GetSiblingIndex() + 1);
	}

	/// <summary>
	/// The chat panel (LobbyChat), which the game hides as a whole (LobbyChat, ConventionModeOptions): the messages, and
	/// the box that T selects, with its hint; Return sends what is typed there.
	/// </summary>
	private static void Chat(GameObject ui, LobbyController lobby)
	{
		GameObject panel = View.Obj("Chat", ui, typeof(PhotonView), typeof(NetworkView), typeof(NetView));
		UIPlaySound sound = panel.Add<UIPlaySound>();
		sound.trigger = UIPlaySound.Trigger.Custom;
		sound.audioClip = View.Clip("ChatMessage", 0.3f);
		LobbyChat lobbyChat = panel.Add<LobbyChat>();
		UILabel messages = View.Label(panel, "Messages", "");
		lobbyChat.textList = messages.Add<UITextList>();
		lobbyChat.textList.textLabel = messages;
		GameObject chat = View.Obj("ChatInput", panel, typeof(UISprite), typeof(BoxCollider));
		lobbyChat.Input = chat.Add<UIInput>();
		lobbyChat.Input.label = lobbyChat.label = View.Label(chat, "Label", "");
		lobbyChat.Input.onSubmit.Add(View.Call(lobbyChat, "OnSubmit"));
		lobbyChat.Input.onChange.Add(View.Call(lobbyChat, "OnChange"));
		lobbyChat.defaultLabel = View.Label(chat, "Hint", "");
		lobby.chatNavigation = chat.Add<ControllerTextField>();
		lobby.lobbyChatbox = chat;
	}

	/// <summary>The four player slots (LobbySlots lays them out from the slot prefab).</summary>
	private static void Slots(GameObject ui)
	{
		GameObject slots = View.Obj("Slots", ui, typeof(UIWidget));
		View.Move(slots, 0.5f);
		View.Fade(slots, 0f, 1f, 0.5f);
		GameObject list = View.Obj("List", slots);
		list.Add<UIWidget>().height = 400;
		ObjectList objects = list.Add<ObjectList>();
		objects.type = ObjectList.ListType.Player;
		objects.slotPrefab = LobbyViews.PlayerSlot();
		LobbySlots lobbySlots = list.Add<LobbySlots>();
		lobbySlots.switchTeamsLabel = View.Label(slots, "SwitchTeams", "");
	}

	/// <summary>The chosen mode, its description and score, the mutators and the chosen map.</summary>
	private static void Info(GameObject ui)
	{
		GameObject go = View.Obj("GameInfo", ui, typeof(UIWidget));
		LobbyGameInfo info = go.Add<LobbyGameInfo>();
		info.gameModeName = View.Label(go, "ModeName", "");
		info.gameModeDesc = View.Label(go, "ModeDescription", "");
		info.scoreToWin = View.Label(go, "ScoreToWin", "");
		info.mapName = View.Label(go, "MapName", "");
		info.mutatorsLabel = View.Label(go, "Mutators", "");
		info.mapPreview = View.Obj<UITexture>("MapPreview", go);
		info.spinner = View.Obj("Spinner", go, typeof(UISprite));
		info.spinnerLabel = View.Label(go, "SpinnerLabel", "");
	}

	/// <summary>The map grid (MapList makes a button per map and one for a random map, then hides itself).</summary>
	private static MapList Maps(GameObject ui)
	{
		GameObject go = View.Window(ui, "MapList", 10);
		MapList maps = go.Add<MapList>();
		maps.previewImage = View.Sprite(go, "Preview");
		maps.mapTitle = View.Label(go, "MapTitle", "");
		maps.description = View.Label(go, "Description", "");
		GameObject grid = View.Obj("Grid", go);
		grid.Add<UIWidget>().width = 1200;
		ObjectList objects = grid.Add<ObjectList>();
		objects.type = ObjectList.ListType.Map;
		objects.slotPrefab = LobbyViews.MapButton();
		return maps;
	}

	/// <summary>The game mode list with its default / team / custom tabs; the lobby closes it when it starts.</summary>
	private static GameModeList Modes(GameObject ui)
	{
		GameObject go = View.Window(ui, "GameModeList", 10);
		UIPanel panel = go.Add<UIPanel>();
		go.Add<UIScrollView>();
		GameModeList modes = go.Add<GameModeList>();
		modes.listPanel = panel;
		modes.titleLabel = View.Label(go, "Title", "");
		modes.description = View.Label(go, "Description", "");
		modes.defaultTabButton = View.Button(go, "DefaultTab", "Menu_Lobby_GamemodeSelect_DefaultTab", View.Call(modes, "SelectDefaultTabFromButton"));
		modes.teamTabButton = View.Button(go, "TeamTab", "Menu_Lobby_GamemodeSelect_TeamTab", View.Call(modes, "SelectTeamTabFromButton"));
		modes.customTabButton = View.Button(go, "CustomTab", "Menu_Lobby_GamemodeSelect_CustomModesTab", View.Call(modes, "SelectCustomTabFromButton"));
		foreach (UIButton tab in new[] { modes.defaultTabButton, modes.teamTabButton, modes.customTabButton })
		{
			tab.GetComponent<UIKeyNavigation>().enabled = false;
		}
		modes.tabActiveColor = Color.white;
		modes.tabInactiveColor = Color.grey;
		modes.infoWidget = View.Obj<UIWidget>("Info", go);
		GameObject list = View.Obj("List", go);
		modes.listWidget = list.Add<UIWidget>();
		modes.listWidget.width = 578;
		ObjectList objects = list.Add<ObjectList>();
		objects.type = ObjectList.ListType.Mode;
		objects.incOffset = 70f;
		objects.slotPrefab = LobbyViews.ModeButton();
		list.Add<PageScrollView>().itemsPerPage = 6;
		return modes;
	}

	/// <summary>The bot window: number of bots (or "fill slots") and difficulty; it hides itself when it starts.</summary>
	private static void Bots(GameObject ui)
	{
		GameObject go = View.Window(ui, "BotSettings", 10);
		go.Add<BotSettings>();
		GameObject list = View.Obj("List", go);
		list.Add<UIWidget>().width = 600;
		ServerBotSettings bots = list.Add<ServerBotSettings>();
		bots.settingPrefab = Common.OptionRowPrefab();
		bots.botSettingsTitle = View.Label(go, "Title", "");
	}

	/// <summary>The "save game mode" popup of the game settings; the lobby asks it whether it is validating.</summary>
	private static void SaveGamemode(GameObject ui)
	{
		GameObject go = View.Obj("SaveGamemodePopup", ui, typeof(UIWidget));
		View.Move(go);
		View.Fade(go, 0f, 1f);
		SaveGamemodePopup popup = go.Add<SaveGamemodePopup>();
		popup.primaryUserLabel = View.Label(go, "PrimaryUser", "");
		popup.promptLabel = View.Label(go, "Prompt", "");
		LobbySettingsView.SavePopup(go, popup);
	}
}
