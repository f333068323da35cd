// The lobby's settings windows: GAME SETTINGS (LobbyGameSettings: score to win, time limit, the weapon and map switches,
// mutators, advanced and movement settings, party mode's modes, saving the settings as a custom mode), the weapon
// switch (LobbyWeaponSwitch), the map switch of a shuffled map (LobbyMapSwitch), LOBBY SETTINGS (LobbyOnlineSettings:
// offline a 4 / 8 player switch; online the room's password and size), the hint bubble these windows point at
// (TutorialManager), and the parts of the "save game mode" popup. Every window is active while the scene wakes (the
// lobby looks them up then) and hides itself afterwards. The game settings and the switches have a bar of buttons
// above their rows: Up from the first row reaches it (Confirm first), Left / Right move along it.
using UnityEngine;

public static class LobbySettingsView
{
	public static void Build(GameObject ui, LobbyController lobby)
	{
		// The option lists' button row (the description is its text; a click runs its action); in a scroll view it drags
		// the view.
		GameObject buttonRow = Common.ButtonRowPrefab(0, typeof(UIDragScrollView));
		Tutorials(ui, lobby);
		GameSettings(ui, buttonRow);
		WeaponSwitch(ui);
		MapSwitch(ui);
		OnlineSettings(ui, buttonRow);
	}

	/// <summary>
	/// The game settings window. LobbyGameSettings sits on a child of the window (it shows, hides and tweens its
	/// parent); its rows go into the list of its scroll view. The page view (found in the window) sits beside that list
	/// with no children of its own: it pages the mutator rows it is handed (selecting a row scrolls to its page), and
	/// the other lists' rebuilds, which page its children and destroy as many of them as it paged before, find none
	/// (on the list itself they would destroy the rows that a submenu keeps hidden for its return).
	/// </summary>
	private static void GameSettings(GameObject ui, GameObject buttonRow)
	{
		GameObject window = Window(ui, "LobbyGameSettings", 10, "Menu_GameSettings_Title", out UILabel title);

		GameObject bar = Bar(window);
		GameObject settingsObject = View.Obj("Settings", window);
		settingsObject.transform.localPosition = new Vector3(0f, 150f, 0f);
		settingsObject.Add<UIWidget>().width = 700;
		GameObject scroll = View.Obj("Scroll", settingsObject, typeof(UIPanel), typeof(UIScrollView));
		GameObject list = View.Obj("List", scroll);
		View.Obj<PageScrollView>("Pages", scroll).itemsPerPage = 8;
		LobbyGameSettings settings = settingsObject.Add<LobbyGameSettings>();
		settings.delegateListContainer = list.transform;
		settings.titleLabel = title;
		// Common's option row; in the scroll view it drags the view.
		settings.settingPrefab = Common.OptionRowPrefab("OptionRow", typeof(UIDragScrollView));
		settings.buttonPrefab = buttonRow;
		settings.checkboxPrefab = CheckboxRowPrefab();

		UIButton confirm = BarButton(bar, "Confirm", "Menu_Generic_Confirm", 0f, View.Call(settings, "ConfirmSettingsFromButton"));
		settings.confirmKeyNav = confirm.GetComponent<UIKeyNavigation>();
		BarButton(bar, "Back", "Menu_Generic_Back", -250f, View.Call(settings, "CloseGameSettingsFromButton"));

		// Saving the settings as a custom mode, and deleting the custom mode being played (the controller's Y / X).
		settings.customModeControls = View.Obj("CustomModeControls", bar);
		UIButton save = BarButton(settings.customModeControls, "Save", "Menu_GameSettings_SaveCustomMode", 250f, View.Call(settings, "SaveCustomGameMode"));
		settings.saveModeButton = save.GetComponent<UIWidget>();
		settings.saveButtonLabel = save.GetComponentInChildren<UILabel>();
		settings.saveButtonSprite = View.Sprite(save.gameObject, "ButtonIcon");
		UIButton delete = BarButton(settings.customModeControls, "Delete", "Menu_GameSettings_DeleteMode", 500f, View.Call(settings, "DeleteGameMode"));
		settings.deleteModeButton = delete.GetComponent<UIWidget>();
		settings.deleteButtonLabel = delete.GetComponentInChildren<UILabel>();

		// The submenus' own buttons: mutators all off, party mode's modes all on / off, movement back to the defaults.
		settings.mutatorsAllOffButton = BarButton(bar, "MutatorsAllOff", "Menu_GameSettings_AllOff", -500f, View.Call(settings, "TurnOffAllMutators")).gameObject;
		settings.partyModeControls = View.Obj("PartyModeControls", bar);
		BarButton(settings.partyModeControls, "AllOff", "Menu_GameSettings_AllOff", -500f, View.Call(settings, "TurnOffAllModes"));
		BarButton(settings.partyModeControls, "AllOn", "Menu_GameSettings_AllOn", -750f, View.Call(settings, "TurnOnAllModes"));
		settings.resetButton = BarButton(bar, "Reset", "Menu_GameSettings_Reset", -500f, View.Call(settings, "ResetPlayerMovementSettings")).gameObject;

		// Dims the window while the save popup or the delete prompt is over it.
		GameObject defocus = View.Obj("Defocus", window);
		defocus.Add<UISprite>().alpha = 0f;
		settings.customDefocus = View.Fade(defocus, 0f, 0.6f);
		defocus.SetActive(false);
	}

	/// <summary>The weapons a mode deals out (or drops in crates): a checkbox per weapon of the player's prefab (at least
	/// three: LobbyWeaponSwitch.Activate links the third tile).</summary>
	private static void WeaponSwitch(GameObject ui)
	{
		LobbyWeaponSwitch weapons = Switch<LobbyWeaponSwitch, WeaponCheckbox>(ui, "LobbyWeaponSwitch", "", "Weapons", out UILabel title, out GameObject bar);
		weapons.titleLabel = title;
		// All on / all off (the controller's Y / X), hidden when the mode deals one weapon only.
		weapons.hotkeys = View.Obj("Hotkeys", bar);
		BarButton(weapons.hotkeys, "AllOn", "Menu_GameSettings_AllOn", 250f, View.Call(weapons, "EnableAll"));
		BarButton(weapons.hotkeys, "AllOff", "Menu_GameSettings_AllOff", 500f, View.Call(weapons, "DisableAll"));
	}

	/// <summary>The maps a shuffled ("random") map picks from: a checkbox per map.</summary>
	private static void MapSwitch(GameObject ui)
	{
		LobbyMapSwitch maps = Switch<LobbyMapSwitch, MapCheckbox>(ui, "LobbyMapSwitch", "Menu_Lobby_MapSwitch_Title", "Maps", out _, out GameObject bar);
		BarButton(bar, "AllOn", "Menu_GameSettings_AllOn", 250f, View.Call(maps, "TurnOnAll"));
		BarButton(bar, "AllOff", "Menu_GameSettings_AllOff", 500f, View.Call(maps, "TurnOffAll"));
	}

	/// <summary>
	/// A switch window: its title, the bar with Confirm (SaveAndClose) and Back (Cancel), and the list of checkbox tiles
	/// of TTile. The switch is added after its list: it finds the list among its children when it wakes, and hides
	/// itself then. The caller adds the all on / all off buttons.
	/// </summary>
	private static T Switch<T, TTile>(GameObject ui, string name, string title, string listName, out UILabel titleLabel, out GameObject bar)
		where T : MonoBehaviour where TTile : LobbyMapButton
	{
		GameObject window = Window(ui, name, 12, title, out titleLabel);
		bar = Bar(window);
		GameObject list = View.Obj(listName, window);
		list.transform.localPosition = new Vector3(0f, 150f, 0f);
		ObjectList objects = list.Add<ObjectList>();
		objects.incOffset = 70f;
		objects.slotPrefab = CheckboxTilePrefab<TTile>(typeof(TTile).Name);

		T switcher = window.Add<T>();
		BarButton(bar, "Confirm", "Menu_Generic_Confirm", 0f, View.Call(switcher, "SaveAndClose"));
		BarButton(bar, "Back", "Menu_Generic_Back", -250f, View.Call(switcher, "Cancel"));
		return switcher;
	}

	/// <summary>The lobby settings window: online the room's name, password and player count (confirmed with its
	/// button); offline its list holds one button that turns the lobby into an eight (or back into a four) player one.</summary>
	private static void OnlineSettings(GameObject ui, GameObject buttonRow)
	{
		GameObject window = Window(ui, "LobbyOnlineSettings", 10, "Menu_Lobby_LobbySettings_Title", out _);
		UILabel serverName = View.Label(window, "ServerName", "");
		serverName.transform.localPosition = new Vector3(0f, 270f, 0f);

		UIInput password = Field(window, "Password", "Menu_Lobby_Online_Password", 200f, 20);
		password.GetComponent<UIKeyNavigation>().constraint = UIKeyNavigation.Constraint.Vertical;

		GameObject list = View.Obj("Options", window);
		list.transform.localPosition = new Vector3(0f, 100f, 0f);
		list.Add<UIWidget>().width = 600;
		LobbyOnlineSettingsOptionsList options = list.Add<LobbyOnlineSettingsOptionsList>();
		options.settingPrefab = Common.OptionRowPrefab();
		options.buttonPrefab = buttonRow;
		// Return in the password field moves on to the player count.
		password.onSubmit.Add(View.Call(options, "SelectFirst"));

		LobbyOnlineSettings settings = window.Add<LobbyOnlineSettings>();
		settings.serverName = serverName;
		settings.serverPassword = password;
		UIButton confirm = View.Button(window, "Confirm", "Menu_Generic_Confirm", View.Call(settings, "SaveAndCloseOnlineSettings"));
		confirm.transform.localPosition = new Vector3(0f, -200f, 0f);
		settings.confirmButton = confirm.gameObject;
	}

	/// <summary>The hint bubble beside a lobby button (bots, lobby settings) or a game settings row (mutators, player
	/// movement); it hides itself when it wakes.</summary>
	private static void Tutorials(GameObject ui, LobbyController lobby)
	{
		GameObject go = View.Obj("TutorialManager", ui);
		TutorialManager tutorials = go.Add<TutorialManager>();
		GameObject bubble = View.Obj("Bubble", go);
		tutorials.tutorialWidget = bubble.Add<UISprite>();
		tutorials.tutorialLabel = View.Label(bubble, "Label", "");
		tutorials.tweenAlpha = View.Fade(bubble, 0f, 1f);
		tutorials.gameSettingsButton = lobby.gameSettings.gameObject;
		tutorials.botSettingsButton = lobby.botSettings.gameObject;
		tutorials.lobbySettingsButton = lobby.lobbySettings.gameObject;
	}

	/// <summary>
	/// The save popup's parts (LobbyScene makes the popup): the mode's name and description fields, the hint of the
	/// controller's edit button, the warning of an empty name, and Save / Overwrite. Return in the name field moves on
	/// to the description, Return there on to Save, Left/Right between Save and Overwrite, Up from them back to the
	/// name; Escape closes the popup (the lobby's back key).
	/// </summary>
	public static void SavePopup(GameObject go, SaveGamemodePopup popup)
	{
		go.GetComponent<UIWidget>().depth = 30;
		popup.promptLabel.transform.localPosition = new Vector3(0f, 150f, 0f);
		popup.modeName = Field(go, "Name", "Menu_CustomGameMode_Name", 80f, 24);
		popup.modeDescription = Field(go, "Description", "Menu_CustomGameMode_Description", 0f, 80);
		popup.editNameLabel = View.Label(go, "EditHint", "");
		popup.warning = Common.Warning(popup.modeName.gameObject);

		UIButton save = View.Button(go, "Save", "Menu_Generic_Save", View.Call(popup, "SaveGamemode"));
		save.transform.localPosition = new Vector3(-150f, -100f, 0f);
		UIButton overwrite = View.Button(go, "Overwrite", "Menu_CustomGameMode_Overwrite", View.Call(popup, "OverwriteGamemode"));
		overwrite.transform.localPosition = new Vector3(150f, -100f, 0f);
		popup.overwriteButton = overwrite.gameObject;

		// Save and Overwrite lead to each other; up from them goes back to the name.
		View.Row(save, overwrite);
		UIInput name = popup.modeName;
		UIInput description = popup.modeDescription;
		save.GetComponent<UIKeyNavigation>().onUp = name.gameObject;
		overwrite.GetComponent<UIKeyNavigation>().onUp = name.gameObject;
		name.onSubmit.Add(View.Call(() => UICamera.selectedObject = description.gameObject));
		description.onSubmit.Add(View.Call(() => UICamera.selectedObject = save.gameObject));
	}

	/// <summary>
	/// The lobby's notification, which the save popup finds (the first one in the scene: made before the online menu's
	/// own, which hides with it offline). It shows a message at once and then fades it out.
	/// </summary>
	public static QuadrantNotification Notification(GameObject ui)
	{
		return Common.Notification(ui, "LobbyNotification", 40);
	}

	/// <summary>A window (View.Window) with its title (a term, or none for the script to set) at the top.</summary>
	private static GameObject Window(GameObject ui, string name, int depth, string title, out UILabel titleLabel)
	{
		GameObject window = View.Window(ui, name, depth);
		titleLabel = View.Label(window, "Title", title);
		titleLabel.transform.localPosition = new Vector3(0f, 330f, 0f);
		return window;
	}

	/// <summary>The row of buttons above a window's rows.</summary>
	private static GameObject Bar(GameObject window)
	{
		GameObject bar = View.Obj("Buttons", window);
		bar.transform.localPosition = new Vector3(0f, 260f, 0f);
		return bar;
	}

	private static UIButton BarButton(GameObject bar, string name, string term, float x, EventDelegate onClick)
	{
		UIButton button = View.Button(bar, name, term, onClick);
		button.transform.localPosition = new Vector3(x, 0f, 0f);
		return button;
	}

	private static UIInput Field(GameObject parent, string name, string captionTerm, float y, int limit)
	{
		GameObject go = View.Obj(name, parent, typeof(UISprite), typeof(BoxCollider));
		go.transform.localPosition = new Vector3(0f, y, 0f);
		View.Label(go, "Caption", captionTerm);
		UIInput input = go.Add<UIInput>();
		input.characterLimit = limit;
		input.label = View.Label(go, "Label", "");
		go.Add<UIKeyNavigation>();
		return input;
	}

	/// <summary>
	/// An option list's checkbox row. The box (UIToggle) is on the row, which the lists read it from and which a click
	/// (Return) flips; its change runs the setting. The row's background is a button of its own (the mouse's click
	/// target, which flips the box too). The check mark reads "ON" (its art is left out).
	/// </summary>
	private static GameObject CheckboxRowPrefab()
	{
		return Engine.Asset(() =>
		{
			GameObject go = View.Obj("CheckboxRow", null, typeof(UISprite), typeof(BoxCollider), typeof(UIDragScrollView));
			CheckboxSetting row = go.Add<CheckboxSetting>();
			row.toggle = go.Add<UIToggle>();
			row.toggle.onChange.Add(View.Call(row, "ToggleValue"));
			row.myButtonBackground = View.Obj("Background", go, typeof(UISprite), typeof(BoxCollider)).Add<UIButton>();
			row.description = View.Label(go, "Description", "");
			row.toggle.activeSprite = View.Label(View.Obj("Check", go, typeof(UISprite)), "Mark", "Menu_Generic_CheckboxOn");
			go.Add<UIKeyNavigation>().constraint = UIKeyNavigation.Constraint.Vertical;
			return go;
		});
	}

	/// <summary>A weapon's or map's tile in a switch: its picture (the button's sprite), name, frames and the box that a
	/// click flips (the toggle is on the tile, as its collider is); the check mark reads "ON".</summary>
	private static GameObject CheckboxTilePrefab<T>(string name) where T : LobbyMapButton
	{
		return Engine.Asset(() =>
		{
			GameObject go = View.Obj(name, null, typeof(UISprite), typeof(BoxCollider), typeof(UIButton));
			go.GetComponent<UISprite>().height = 60;
			go.Add<UIKeyNavigation>().constraint = UIKeyNavigation.Constraint.Vertical;
			UIToggle toggle = go.Add<UIToggle>();
			T tile = LobbyViews.Tile<T>(go);
			tile.label = View.Label(go, "Label", "");
			UISprite labelFrame = View.Sprite(go, "LabelFrame");
			UISprite checkboxFrame = View.Sprite(go, "CheckboxFrame");
			toggle.activeSprite = View.Label(checkboxFrame.gameObject, "Mark", "Menu_Generic_CheckboxOn");
			if (tile is WeaponCheckbox weapon)
			{
				weapon.labelFrame = labelFrame;
				weapon.checkboxFrame = checkboxFrame;
				weapon.toggle = toggle;
			}
			else if (tile is MapCheckbox map)
			{
				map.labelFrame = labelFrame;
				map.checkboxFrame = checkboxFrame;
				map.toggle = toggle;
			}
			return go;
		});
	}
}
