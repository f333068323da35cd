// The windows of the lobby's online menu: the room creation window (OnlineOptions: name, password, lobby size,
// friends only, bots), the password prompt of a locked room (OnlinePasswordEntry) and the join-by-address window
// (LobbyJoinLAN). Each is active when the scene loads, so its Awake runs, and hides itself (the creation window
// stays open when the main menu's HOST GAME asked for it). A window lies over the lobby's middle, where the lobby
// menu is; its fields are linked for the arrow keys, the rows its lists make at run time are found by position.
// A text field keeps the keys while selected: Return in the room creation window's fields goes on to its options,
// Return in the other windows' fields submits them, as their buttons do; Escape closes a window through the lobby.
using UnityEngine;

public static class OnlineWindows
{
	/// <summary>The room creation window, opened by CREATE ROOM (or the browser's create button, or HOST GAME).</summary>
	public static OnlineOptions CreateRoom(GameObject ui)
	{
		GameObject go = View.Window(ui, "OnlineOptions", 20);
		UILabel title = View.Label(go, "Title", "Menu_Lobby_OnlineMenu_CreateRoom");
		title.transform.localPosition = new Vector3(0f, 420f, 0f);

		UIInput serverName = Field(go, "ServerName", "Menu_Lobby_Online_EmptyServerNameField", 300f);
		UIInput serverPassword = Field(go, "ServerPassword", "Menu_Lobby_Online_PasswordOptional", 180f);

		// The lobby size row (OnlineOptionsList), then friends only, then the bot rows (ServerBotSettings).
		GameObject options = View.Obj("Options", go);
		options.transform.localPosition = new Vector3(0f, 60f, 0f);
		options.Add<UIWidget>().width = 600;
		GameObject sizeList = View.Obj("List", options);
		sizeList.Add<UIWidget>().width = 600;
		OnlineOptionsList optionsList = sizeList.Add<OnlineOptionsList>();
		optionsList.settingPrefab = Common.OptionRowPrefab();
		optionsList.friendsOnly = OnlineView.Toggle(go, "FriendsOnly", "Menu_Lobby_Online_FriendsOnly");
		optionsList.friendsOnly.transform.localPosition = new Vector3(0f, -60f, 0f);
		optionsList.friendsOnly.GetComponent<UIKeyNavigation>().constraint = UIKeyNavigation.Constraint.Vertical;

		GameObject bots = View.Obj("Bots", go);
		bots.transform.localPosition = new Vector3(0f, -180f, 0f);
		ServerBotSettings botList = bots.Add<ServerBotSettings>();
		bots.Add<UIWidget>().width = 600;
		botList.settingPrefab = Common.OptionRowPrefab();
		botList.botSettingsTitle = View.Label(go, "BotsTitle", "");
		botList.botSettingsTitle.transform.localPosition = new Vector3(-400f, -180f, 0f);

		UIButton confirm = View.Button(go, "Create", "Menu_Lobby_Online_CreateButton");
		confirm.transform.localPosition = new Vector3(0f, -420f, 0f);

		GameObject info = View.Obj("ConnectionInfo", go);
		info.transform.localPosition = new Vector3(0f, -500f, 0f);
		UILabel connectionInfo = info.Add<UILabel>();
		WarningBubble warning = Common.Warning(go);

		// Added last: it reads its lists when it wakes.
		OnlineOptions window = go.Add<OnlineOptions>();
		window.titleLabel = title;
		window.serverName = serverName;
		window.serverPassword = serverPassword;
		window.confirmButton = confirm;
		window.connectionInfo = connectionInfo;
		window.nameWarningLabel = warning;
		confirm.onClick.Add(View.Call(window, "OnConfirmButton"));
		// A text field keeps the keys while it is selected: Return leaves it for the first option row.
		serverName.onSubmit.Add(View.Call(window, "SelectFirst"));
		serverPassword.onSubmit.Add(View.Call(window, "SelectFirst"));

		// Name ↔ password; the window links the password to the lobby size row. The button wraps to the name.
		UIKeyNavigation nameNav = serverName.GetComponent<UIKeyNavigation>();
		nameNav.onDown = serverPassword.gameObject;
		nameNav.onUp = confirm.gameObject;
		serverPassword.GetComponent<UIKeyNavigation>().onUp = serverName.gameObject;
		UIKeyNavigation confirmNav = confirm.GetComponent<UIKeyNavigation>();
		confirmNav.constraint = UIKeyNavigation.Constraint.Vertical;
		confirmNav.onDown = serverName.gameObject;
		return window;
	}

	/// <summary>The password prompt of a locked room in the lobby browser.</summary>
	public static OnlinePasswordEntry Password(GameObject ui)
	{
		GameObject go = View.Window(ui, "OnlinePasswordEntry", 30);
		View.Label(go, "Title", "Menu_Lobby_Password_Title").transform.localPosition = new Vector3(0f, 120f, 0f);
		OnlinePasswordEntry entry = go.Add<OnlinePasswordEntry>();
		entry.serverPassword = Field(go, "Password", "Menu_Lobby_Password_EnterPassword", 0f);
		UIButton ok = View.Button(go, "Join", "Menu_Lobby_Online_JoinButton", View.Call(entry, "SubmitPassword"));
		ok.transform.localPosition = new Vector3(0f, -120f, 0f);
		entry.serverPassword.onSubmit.Add(View.Call(entry, "SubmitPassword"));
		entry.warning = Common.Warning(go);
		View.Column(entry.serverPassword, ok);
		return entry;
	}

	/// <summary>The join-by-address window of JOIN LAN GAME: address, port (the window fills in 2500), join.</summary>
	public static LobbyJoinLAN JoinLAN(GameObject ui)
	{
		GameObject go = View.Window(ui, "LobbyJoinLAN", 20);
		View.Label(go, "Title", "Menu_Lobby_OnlineMenu_JoinLAN").transform.localPosition = new Vector3(0f, 240f, 0f);
		LobbyJoinLAN window = go.Add<LobbyJoinLAN>();
		window.ipAddress = Field(go, "IpAddress", "Menu_Lobby_LAN_IpAddress", 120f);
		window.port = Field(go, "Port", "Menu_Lobby_LAN_Port", 0f);
		UIButton join = View.Button(go, "Join", "Menu_Lobby_Online_JoinButton", View.Call(window, "JoinLobby"));
		join.transform.localPosition = new Vector3(0f, -120f, 0f);
		window.ipAddress.onSubmit.Add(View.Call(window, "JoinLobby"));
		window.port.onSubmit.Add(View.Call(window, "JoinLobby"));
		View.Column(window.ipAddress, window.port, join);
		return window;
	}

	/// <summary>A text field with its hint's term (the field's label shows the value, or the hint while empty).</summary>
	private static UIInput Field(GameObject parent, string name, string hint, float y)
	{
		GameObject go = View.Obj(name, parent, typeof(UISprite), typeof(BoxCollider));
		go.transform.localPosition = new Vector3(0f, y, 0f);
		UIInput input = go.Add<UIInput>();
		input.label = View.Label(go, "Label", "");
		View.Term(input, hint);
		input.characterLimit = 32;
		UIKeyNavigation nav = go.Add<UIKeyNavigation>();
		nav.constraint = UIKeyNavigation.Constraint.Vertical;
		return input;
	}
}
