// The lobby's prefabs, which its lists make their rows from: a player slot (LobbySlots), a map button (MapList),
// a game mode button (GameModeList) and a room row of the lobby browser (LobbyBrowser); and the lobby's menu buttons.
using UnityEngine;

public static class LobbyViews
{
	/// <summary>One player's slot: name, level, wins, the edit-profile button, bot and host icons.</summary>
	public static GameObject PlayerSlot()
	{
		return Engine.Asset(() =>
		{
			GameObject go = View.Obj("PlayerSlot", null, typeof(UIWidget), typeof(BoxCollider), typeof(UIKeyNavigation), typeof(AudioSource));
			LobbyPlayerSlot slot = go.Add<LobbyPlayerSlot>();
			slot.backgroundSprite = View.Sprite(go, "Background");
			slot.teamSprite = View.Sprite(go, "Team");
			slot.nameLabel = View.Label(go, "Name", "");
			slot.invertedLabel = View.Label(go, "Inverted", "");
			slot.levelLabel = View.Label(go, "Level", "");
			View.Sprite(slot.levelLabel.gameObject, "LevelBackground");
			slot.winsLabel = View.Label(go, "Wins", "");
			slot.kickVotesLabel = View.Label(go, "KickVotes", "");
			slot.chatLabel = View.Label(go, "Chat", "");
			slot.selectProfileLabel = View.Sprite(go, "SelectProfile");
			slot.hostIcon = View.Sprite(go, "HostIcon");
			slot.botIcon = View.Sprite(go, "BotIcon");
			// The keyboard player's "Edit keys" (clicked with the mouse in the game): Right from the slot selects it.
			GameObject edit = View.Obj("EditProfile", go, typeof(UISprite), typeof(BoxCollider), typeof(UIPlaySound));
			go.GetComponent<UIKeyNavigation>().onRight = edit;
			slot.editProfileButton = edit.Add<UIButton>();
			slot.editProfileButton.onClick.Add(View.Call(slot, "CustomiseKeyboardProfile"));
			slot.editProfileButtonLabel = View.Label(edit, "Label", "");
			slot.feedbackTween = View.Move(go, 0.1f);
			slot.joinedTween = View.Scale(go, 0.1f);
			slot.joinedTween.to = new Vector3(1.1f, 1.1f, 1f);
			GameObject tutorial = View.Obj("Tutorial", go, typeof(UISprite));
			slot.tutorialAlpha = View.Fade(tutorial, 0f, 1f);
			slot.tutorialLabel = View.Label(tutorial, "Label", "");
			tutorial.SetActive(false);
			slot.hoverFrame = View.Obj("HoverFrame", go, typeof(UISprite));
			slot.controllerDisconnected = View.Obj("ControllerDisconnected", go, typeof(UISprite));
			View.Label(slot.controllerDisconnected, "Label", "Menu_Lobby_PlayerSlot_ControllerDisconnected");
			slot.controllerDisconnected.SetActive(false);
			return go;
		});
	}

	/// <summary>A map's button: its picture (the button's sprite), frame, highlight and name.</summary>
	public static GameObject MapButton()
	{
		return Engine.Asset(() =>
		{
			GameObject go = View.Obj("MapButton", null, typeof(UISprite), typeof(BoxCollider), typeof(UIButton), typeof(UIKeyNavigation));
			LobbyMapButton button = Tile<LobbyMapButton>(go);
			button.medals = new[] { View.Sprite(go, "MedalBasic"), View.Sprite(go, "MedalAdvanced") };
			button.medals[0].enabled = false;
			button.medals[1].enabled = false;
			button.label = View.Label(go, "Label", "");
			return go;
		});
	}

	/// <summary>A map's tile (T) on the object, with its parts: its picture (the object's sprite), frame, the highlight
	/// that fades in while it is selected, and the lock (hidden).</summary>
	public static T Tile<T>(GameObject go) where T : LobbyMapButton
	{
		T tile = go.Add<T>();
		tile.backgroundSprite = go.GetComponent<UISprite>();
		tile.frame = View.Sprite(go, "Frame");
		tile.selectSprite = View.Sprite(go, "Select");
		tile.selectSprite.alpha = 0f;
		tile.selectAlpha = View.Fade(tile.selectSprite.gameObject, 0f, 1f);
		tile.lockedIcon = View.Sprite(go, "Locked");
		tile.lockedIcon.enabled = false;
		return tile;
	}

	/// <summary>A game mode's row in the mode list.</summary>
	public static GameObject ModeButton()
	{
		return Engine.Asset(() =>
		{
			GameObject go = View.Obj("ModeButton", null, typeof(UISprite), typeof(BoxCollider), typeof(UIButton), typeof(UIKeyNavigation), typeof(UIDragScrollView), typeof(LobbyGameModeButton));
			go.GetComponent<UIKeyNavigation>().constraint = UIKeyNavigation.Constraint.Vertical;
			View.Label(go, "Label", "");
			return go;
		});
	}

	/// <summary>A room's row in the lobby browser: name, map and mode, players, bots, lock, and its join button.</summary>
	public static GameObject ServerSlot()
	{
		return Engine.Asset(() =>
		{
			GameObject go = View.Obj("ServerSlot", null, typeof(UIWidget), typeof(BoxCollider), typeof(UIKeyNavigation));
			go.GetComponent<UIWidget>().height = 50;
			ServerSlot slot = go.Add<ServerSlot>();
			slot.lobbyName = View.Label(go, "Name", "");
			slot.mapModeLabel = View.Label(go, "MapMode", "");
			slot.playersReady = View.Label(go, "Players", "");
			slot.botCount = View.Label(go, "Bots", "");
			slot.pingLabel = View.Label(go, "Ping", "");
			slot.lockedIcon = View.Sprite(go, "Locked");
			slot.joinButton = View.Button(go, "Join", "", View.Call(slot, "JoinServer"));
			go.GetComponent<UIKeyNavigation>().onRight = slot.joinButton.gameObject;
			return go;
		});
	}

	/// <summary>A lobby menu button: its label changes colour with the button's state.</summary>
	public static UIButton MenuButton(GameObject parent, string name, string term, params EventDelegate[] onClick)
	{
		UIButton button = View.Button(parent, name, term, onClick);
		LobbyOptionButton option = button.Add<LobbyOptionButton>();
		option.label = button.GetComponentInChildren<UILabel>();
		option.label.Add<TweenColor>().enabled = false;
		option.button = button;
		return button;
	}
}
