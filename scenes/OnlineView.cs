// The lobby's online menu (quick match, create room, browse rooms, LAN) and its lobby browser; the windows they open
// (room creation, password, join by address) are in OnlineWindows.cs.
using UnityEngine;

public static class OnlineView
{
	/// <summary>
	/// The online menu (quick match, create room, browse rooms, LAN) and its lobby browser. Offline it hides itself,
	/// so the "press to join" hint lives beside it.
	/// </summary>
	public static void Build(GameObject ui, LobbyController lobby)
	{
		GameObject join = View.Obj("JoinSlotHint", ui);
		View.Label(join, "Label", "Menu_Lobby_JoinSlotToPlay");

		GameObject go = View.Obj("OnlineMenu", ui, typeof(UIWidget));
		OnlineMenu online = go.Add<OnlineMenu>();
		online.joinSlotLabel = join;
		View.Label(go, "Title", "Menu_Main_Online");
		// The lobby's own title shows the room's name once in a room (the online menu is hidden there).
		online.titleLabel = ui.transform.Find("Title").GetComponent<UILabel>();
		online.matchmakingButton = LobbyViews.MenuButton(go, "QuickMatch", "Menu_Lobby_OnlineMenu_QuickMatch");
		online.createRoomButton = LobbyViews.MenuButton(go, "CreateRoom", "Menu_Lobby_OnlineMenu_CreateRoom");
		lobby.lobbyBrowserButton = LobbyViews.MenuButton(go, "BrowseRooms", "Menu_Lobby_OnlineMenu_BrowseRooms");
		online.joinLANButton = LobbyViews.MenuButton(go, "JoinLAN", "Menu_Lobby_OnlineMenu_JoinLAN");
		View.Column(online.matchmakingButton, online.createRoomButton, lobby.lobbyBrowserButton, online.joinLANButton);
		online.selectOnStart = online.matchmakingButton.gameObject;
		online.KickedReturnDefaultbutton = online.matchmakingButton.gameObject;
		// "Creating the room...", "Joining...": shown at once with its spinner, faded out when the answer comes.
		online.notification = Common.Notification(go, "OnlineNotification", 40);
		Browser(go, lobby);

		// The windows lie over the whole lobby (not inside the online menu, which hides itself in a room).
		OnlineOptions create = OnlineWindows.CreateRoom(ui);
		lobby.lobbyBrowserCreateButton.onClick.Add(View.Call(create, "Activate"));
		online.passwordEntry = OnlineWindows.Password(ui);
		OnlineWindows.JoinLAN(ui);
	}

	/// <summary>
	/// The list of rooms; it slides in and fades in when the browse button opens it, and waits below the screen,
	/// transparent, until then (so its fields are far from the lobby's when the arrow keys look for a neighbour).
	/// </summary>
	private static void Browser(GameObject parent, LobbyController lobby)
	{
		GameObject go = View.Obj("LobbyBrowser", parent);
		go.transform.localPosition = new Vector3(0f, -3000f, 0f);
		go.Add<UIWidget>().alpha = 0f;
		TweenPosition slide = View.Move(go);
		slide.from = go.transform.localPosition;
		slide.to = Vector3.zero;
		View.Fade(go, 0f, 1f);
		LobbyBrowser browser = go.Add<LobbyBrowser>();
		View.Label(go, "Title", "Menu_Lobby_Browser_Title");
		GameObject list = View.Obj("List", go);
		list.Add<UIWidget>().width = 800;
		browser.lobbyList = list.Add<ObjectList>();
		browser.lobbyList.type = ObjectList.ListType.Generic;
		browser.lobbyList.incOffset = 60f;
		browser.lobbyList.slotPrefab = LobbyViews.ServerSlot();
		browser.friendsOnly = Toggle(go, "FriendsOnly", "Menu_Lobby_Online_FriendsOnly");
		browser.friendsOnly.transform.localPosition = new Vector3(-200f, 300f, 0f);
		browser.hideLocked = Toggle(go, "HideLocked", "Menu_Lobby_Browser_HideLocked");
		browser.hideLocked.transform.localPosition = new Vector3(200f, 300f, 0f);
		// Either filter lists the rooms again.
		browser.friendsOnly.onChange.Add(View.Call(browser, "ToggleFriendsOnly"));
		browser.hideLocked.onChange.Add(View.Call(browser, "ToggleFriendsOnly"));
		browser.serverPage = View.Label(go, "Page", "");
		browser.pageLeft = View.Label(go, "PageLeft", "");
		browser.pageRight = View.Label(go, "PageRight", "");
		UIButton create = View.Button(go, "Create", "Menu_Lobby_OnlineMenu_CreateRoom");
		create.transform.localPosition = new Vector3(0f, -1000f, 0f);
		browser.createButton = create.GetComponent<UIWidget>();
		lobby.lobbyBrowserCreateButton = create;
	}

	/// <summary>A checkbox that a click flips; "(ON)" shows while it is on.</summary>
	internal static UIToggle Toggle(GameObject parent, string name, string term)
	{
		GameObject go = View.Obj(name, parent, typeof(UISprite), typeof(BoxCollider), typeof(UIKeyNavigation));
		UIToggle toggle = go.Add<UIToggle>();
		View.Label(go, "Label", term);
		toggle.activeSprite = View.Label(go, "Check", "Menu_Lobby_Online_CheckboxOn");
		return toggle;
	}
}
