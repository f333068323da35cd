// The lobby's online menu (quick match, create room, browse rooms, LAN) and its windows.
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
		View.Label(join, "Label", "Join a slot to play");

		GameObject go = View.Obj("OnlineMenu", ui, typeof(UIWidget));
		OnlineMenu online = go.Add<OnlineMenu>();
		online.joinSlotLabel = join;
		online.titleLabel = View.Label(go, "Title", "ONLINE");
		online.matchmakingButton = LobbyViews.MenuButton(go, "QuickMatch", "QUICK MATCH");
		online.createRoomButton = LobbyViews.MenuButton(go, "CreateRoom", "CREATE ROOM");
		lobby.lobbyBrowserButton = LobbyViews.MenuButton(go, "BrowseRooms", "BROWSE ROOMS");
		online.joinLANButton = LobbyViews.MenuButton(go, "JoinLAN", "JOIN LAN GAME");
		View.Column(online.matchmakingButton, online.createRoomButton, lobby.lobbyBrowserButton, online.joinLANButton);
		online.selectOnStart = online.matchmakingButton.gameObject;
		online.KickedReturnDefaultbutton = online.matchmakingButton.gameObject;
		online.notification = Common.Notification(go, "OnlineNotification");
		Browser(go, lobby);
	}

	/// <summary>The list of rooms; shown (faded in) by the browse button, hidden (transparent) until then.</summary>
	private static void Browser(GameObject parent, LobbyController lobby)
	{
		GameObject go = View.Obj("LobbyBrowser", parent);
		go.Add<UIWidget>().alpha = 0f;
		View.Move(go);
		View.Fade(go, 0f, 1f);
		LobbyBrowser browser = go.Add<LobbyBrowser>();
		View.Label(go, "Title", "ROOMS");
		GameObject list = View.Obj("List", go);
		list.Add<UIWidget>().width = 800;
		browser.lobbyList = list.Add<ObjectList>();
		browser.lobbyList.type = ObjectList.ListType.Generic;
		browser.lobbyList.incOffset = 60f;
		browser.lobbyList.slotPrefab = LobbyViews.ServerSlot();
		browser.friendsOnly = Toggle(go, "FriendsOnly", "Friends only");
		browser.hideLocked = Toggle(go, "HideLocked", "Hide locked rooms");
		browser.serverPage = View.Label(go, "Page", "");
		browser.pageLeft = View.Label(go, "PageLeft", "");
		browser.pageRight = View.Label(go, "PageRight", "");
		UIButton create = View.Button(go, "Create", "CREATE ROOM");
		create.transform.localPosition = new Vector3(0f, -1000f, 0f);
		browser.createButton = create.GetComponent<UIWidget>();
		lobby.lobbyBrowserCreateButton = create;
	}

	private static UIToggle Toggle(GameObject parent, string name, string text)
	{
		GameObject go = View.Obj(name, parent, typeof(UISprite), typeof(BoxCollider), typeof(UIKeyNavigation));
		UIToggle toggle = go.Add<UIToggle>();
		View.Label(go, "Label", text);
		return toggle;
	}
}
