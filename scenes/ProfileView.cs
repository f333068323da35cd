// The profile and control windows: the profile editor (CustomiseProfile with its ProfileOptionsList), the player
// options of a lobby slot (PlayerOptions), the key bindings (KeyBindingMenu), the controller presets
// (ControlPresetMenu with its ControlPresetOptionsList), the lobby's set-up of an unrecognised pad (ControllerConfig)
// and, in the maps, the pause menu's controller set-up (ControlCustomisation, which needs the pause screen); and the
// rows that their lists are made of.
using UnityEngine;

public static class ProfileView
{
	/// <summary>The control windows that the pause menu opens and that game over closes: key bindings, controller
	/// presets and the controller set-up (which needs the pause screen, built before); and the player options that
	/// a score row of the scoreboard or the end screen opens.</summary>
	public static void Controls(GameObject ui)
	{
		GameObject settingRow = SettingRowPrefab();
		KeyBindingMenu keyMenu = KeyBindings(ui);
		Presets(ui, settingRow);
		Options(ui, settingRow, Common.ButtonRowPrefab(), CheckboxRowPrefab());

		GameObject custom = View.Window(ui, "ControlCustomisation", 12);
		ControlCustomisation customisation = custom.Add<ControlCustomisation>();
		customisation.titleBackgroundSprite = View.Sprite(custom, "TitleBar");
		View.Label(customisation.titleBackgroundSprite.gameObject, "Title", "Menu_Options_Tab_Controls");
		customisation.controlContainer = View.Obj("Controls", custom);
		customisation.lookInversion = Toggle(customisation.controlContainer, "LookInversion", "Menu_Lobby_ProfileMenu_LookInversion");
		customisation.lookSensitivity = Common.OptionRow(customisation.controlContainer, "LookSensitivity", "Menu_Lobby_ProfileMenu_LookSensitivity");
		// The advanced button's click is hooked by ControlCustomisation itself (the controller presets).
		customisation.advancedSettingsButton = View.Button(customisation.controlContainer, "Advanced", "ControlSettings_ControlPresets");
		customisation.keyBindingButton = View.Button(customisation.controlContainer, "KeyBindings", "Menu_KeyBinding_Button", View.Call(keyMenu, "Activate"));
		View.Column(customisation.lookInversion, customisation.lookSensitivity, customisation.advancedSettingsButton, customisation.keyBindingButton);
	}

	/// <summary>The lobby's profile editor, player options, key bindings, controller presets and the set-up of an
	/// unrecognised pad. The lobby has no pause screen, so no ControlCustomisation: there the profile editor's own rows
	/// (look inversion, sensitivity, controller presets) set up a controller, and the preset window is the lobby's
	/// "control customisation" submenu.</summary>
	public static void Lobby(GameObject ui, LobbyController lobby)
	{
		GameObject settingRow = SettingRowPrefab(), buttonRow = Common.ButtonRowPrefab(), checkboxRow = CheckboxRowPrefab();
		KeyBindingMenu keys = KeyBindings(ui);
		Presets(ui, settingRow);
		Editor(ui, keys, settingRow, buttonRow, checkboxRow);
		Options(ui, settingRow, buttonRow, checkboxRow);
		Calibration(ui);
	}

	/// <summary>
	/// The set-up of a pad that no profile recognises (ControllerConfig): a notice names it, and holding one of its
	/// buttons opens the window that asks for each button and stick in turn; the mapping goes to CustomControls.txt.
	/// </summary>
	private static void Calibration(GameObject ui)
	{
		GameObject go = View.Obj("ControllerConfig", ui);
		ControllerConfig config = go.Add<ControllerConfig>();
		config.detectionNotification = View.Obj("UnrecognisedController", go, typeof(UIWidget));
		View.Label(config.detectionNotification, "Title", "Menu_ControllerConfig_Unrecognised");
		config.detectionControllerName = View.Label(config.detectionNotification, "ControllerName", "");
		config.holdToConfigureLabel = View.Label(config.detectionNotification, "Hint", "Menu_ControllerConfig_HoldToConfigure");
		config.configMenu = View.Window(go, "ControllerSetup", 30);
		View.Label(config.configMenu, "Title", "Menu_ControllerConfig_Title");
		config.controllerNameLabel = View.Label(config.configMenu, "ControllerName", "");
		config.calibrationStageLabel = View.Label(config.configMenu, "Stage", "");
		config.configMenu.SetActive(false);
	}

	/// <summary>The profile editor: name, level, the option rows (ragdoll, favourite weapon, skins, controls), and
	/// confirm / back / delete. It hides itself when it wakes; the lobby opens it (CustomiseProfile.Activate).</summary>
	private static void Editor(GameObject ui, KeyBindingMenu keys, GameObject settingRow, GameObject buttonRow, GameObject checkboxRow)
	{
		GameObject go = View.Window(ui, "CustomiseProfile", 20);

		UISprite titleBar = View.Sprite(go, "TitleBar");
		titleBar.transform.localPosition = new Vector3(0f, 330f, 0f);
		UILabel title = View.Label(titleBar.gameObject, "Title", "");

		UISprite nameBox = View.Sprite(go, "NameBox");
		nameBox.transform.localPosition = new Vector3(0f, 250f, 0f);
		GameObject field = View.Obj("NameInput", nameBox.gameObject, typeof(UISprite), typeof(BoxCollider));
		UIInput nameInput = field.Add<UIInput>();
		nameInput.characterLimit = 20;
		nameInput.label = View.Label(field, "Label", "");
		field.Add<ControllerTextField>();
		field.Add<UIKeyNavigation>().constraint = UIKeyNavigation.Constraint.Vertical;
		UILabel fixedName = View.Label(nameBox.gameObject, "Name", "");

		GameObject level = View.Obj("LevelInfo", go);
		level.transform.localPosition = new Vector3(0f, 180f, 0f);
		UISprite levelBadge = View.Sprite(level, "LevelBadge");
		UILabel levelLabel = View.Label(levelBadge.gameObject, "Level", "");
		UISprite progress = View.Sprite(level, "Progress");
		UILabel toNext = View.Label(level, "ToNext", "");

		GameObject list = View.Obj("Options", go);
		list.transform.localPosition = new Vector3(0f, 100f, 0f);
		list.Add<UIWidget>().width = 600;
		ProfileOptionsList options = list.Add<ProfileOptionsList>();
		options.settingPrefab = settingRow;
		options.buttonPrefab = buttonRow;
		options.checkboxPrefab = checkboxRow;
		options.skinWarning = Common.Warning(list);

		// The buttons sit below the longest list of rows (six rows of 100 and 10 apart).
		GameObject buttons = View.Obj("Buttons", go);
		buttons.transform.localPosition = new Vector3(0f, -600f, 0f);

		// Added last: when it wakes it finds the option list among its children.
		CustomiseProfile profile = go.Add<CustomiseProfile>();
		profile.title = title;
		profile.titleBarSprite = titleBar;
		profile.profileNameBoxSprite = nameBox;
		profile.profileName = nameInput;
		profile.profileNameUneditable = fixedName;
		profile.nameWarningLabel = Common.Warning(nameBox.gameObject);
		profile.ragdollLockedWarning = Common.Warning(list);
		profile.tempWarning = View.Label(go, "TempWarning", "Menu_Lobby_ProfileMenu_GuestNotSaved").gameObject;
		profile.levelInfo = level;
		profile.levelLabel = levelLabel;
		profile.levelProgress = progress;
		profile.levelToNextLabel = toNext;
		profile.playerPrefab = MatchPrefabs.Player.GetComponent<Player>();
		profile.buttonContainer = buttons;
		// The name field checks the name as it changes; Return checks it and moves on to the first option row.
		nameInput.onChange.Add(View.Call(profile, "NameChange"));
		nameInput.onSubmit.Add(View.Call(profile, "SubmitName"));
		nameInput.onSubmit.Add(View.Call(options, "SelectFirst"));

		UIButton confirm = View.Button(buttons, "Confirm", "Menu_Generic_Confirm", View.Call(profile, "CreateProfileFromButton"));
		UIButton back = View.Button(buttons, "Back", "Menu_Generic_Back", View.Call(profile, "CloseMenu"));
		back.transform.localPosition = new Vector3(200f, 0f, 0f);
		profile.deleteProfile = View.Button(buttons, "Delete", "Menu_Lobby_ProfileMenu_DeleteProfile", View.Call(profile, "DeleteProfile"));
		profile.deleteProfile.transform.localPosition = new Vector3(-200f, 0f, 0f);
		profile.deleteButtonLabel = profile.deleteProfile.GetComponentInChildren<UILabel>();
		View.Row(profile.deleteProfile, confirm, back);
		// The key bindings (the keyboard's), which return to this button when they close.
		UIButton keyConfig = View.Button(buttons, "KeyBindings", "Menu_KeyBinding_Button", View.Call(keys, "Activate"));
		keyConfig.transform.localPosition = new Vector3(0f, 80f, 0f);
		options.keyConfigButton = keyConfig.gameObject;
		// Up from the buttons: the key bindings, then the last option row above them.
		foreach (UIButton b in new[] { profile.deleteProfile, confirm, back, keyConfig })
		{
			b.GetComponent<UIKeyNavigation>().constraint = UIKeyNavigation.Constraint.None;
		}
	}

	/// <summary>A joined slot's options: for a bot its name, difficulty (and team), for a player what the room
	/// allows. It hides itself when it starts.</summary>
	private static void Options(GameObject ui, GameObject settingRow, GameObject buttonRow, GameObject checkboxRow)
	{
		GameObject go = View.Window(ui, "PlayerOptions", 20);
		UISprite titleBar = View.Sprite(go, "TitleBar");
		titleBar.transform.localPosition = new Vector3(0f, 200f, 0f);
		UILabel playerName = View.Label(titleBar.gameObject, "PlayerName", "");
		GameObject botIcon = View.Obj("BotIcon", titleBar.gameObject, typeof(UISprite));
		UILabel connectedWith = View.Label(go, "ConnectedWith", "");

		GameObject list = View.Obj("Options", go);
		list.Add<UIWidget>().width = 500;
		PlayerOptionsOptionsList options = list.Add<PlayerOptionsOptionsList>();
		options.settingPrefab = settingRow;
		options.buttonPrefab = buttonRow;
		options.checkboxPrefab = checkboxRow;

		GameObject field = View.Obj("BotName", go, typeof(UISprite), typeof(BoxCollider));
		field.transform.localPosition = new Vector3(0f, 120f, 0f);
		options.botName = field.Add<UIInput>();
		options.botName.characterLimit = 20;
		options.botName.label = View.Label(field, "Label", "");
		UIKeyNavigation nameNav = field.Add<UIKeyNavigation>();
		nameNav.constraint = UIKeyNavigation.Constraint.Explicit;
		options.nameWarningLabel = Common.Warning(field);

		PlayerOptions playerOptions = go.Add<PlayerOptions>();
		playerOptions.playerName = playerName;
		playerOptions.botIcon = botIcon;
		playerOptions.connectedWithLabel = connectedWith;
		options.botName.onChange.Add(View.Call(options, "BotNameChanged"));
		// Return leaves the name for the first row, as the name field of the profile editor does.
		options.botName.onSubmit.Add(View.Call(options, "SelectFirst"));

		UIButton confirm = View.Button(go, "Confirm", "Menu_Generic_Confirm", View.Call(playerOptions, "ConfirmPlayerOptions"));
		confirm.transform.localPosition = new Vector3(0f, -300f, 0f);
		confirm.GetComponent<UIKeyNavigation>().constraint = UIKeyNavigation.Constraint.Vertical;
		options.confirmButton = confirm.gameObject;
	}

	/// <summary>The key binding window: the keyboard preset, a button per action (click, then press the new key),
	/// and save / reset / back. It hides itself when it wakes.</summary>
	public static KeyBindingMenu KeyBindings(GameObject ui)
	{
		GameObject go = View.Window(ui, "KeyBindingMenu", 25);
		View.Label(go, "Title", "Menu_KeyBinding_Title");
		KeyBindingMenu menu = go.Add<KeyBindingMenu>();
		menu.presetSetting = Common.OptionRow(go, "Preset", "Menu_KeyBinding_Preset");
		BoxCollider blocker = View.Obj<BoxCollider>("MouseBlocker", go);
		blocker.enabled = false;
		menu.mouseBlockerCollider = blocker;

		menu.upBinding = Binding(go, "Up", "Menu_KeyBinding_MoveForward");
		menu.downBinding = Binding(go, "Down", "Menu_KeyBinding_MoveBack");
		menu.leftBinding = Binding(go, "Left", "Menu_KeyBinding_MoveLeft");
		menu.rightBinding = Binding(go, "Right", "Menu_KeyBinding_MoveRight");
		menu.jumpBinding = Binding(go, "Jump", "Menu_KeyBinding_Jump");
		menu.shootBinding = Binding(go, "Shoot", "Menu_KeyBinding_Shoot");
		menu.switchLBinding = Binding(go, "SwitchL", "Menu_KeyBinding_PreviousWeapon");
		menu.switchRBinding = Binding(go, "SwitchR", "Menu_KeyBinding_NextWeapon");
		menu.interactBinding = Binding(go, "Interact", "Menu_KeyBinding_Interact");
		menu.scoreboardBinding = Binding(go, "Scoreboard", "Menu_KeyBinding_Scoreboard");
		menu.chatBinding = Binding(go, "Chat", "Menu_KeyBinding_Chat");
		menu.chatAlternateBinding = Binding(go, "ChatAlternate", "Menu_KeyBinding_ChatAlternate");
		menu.cluesBinding = Binding(go, "Clues", "Menu_KeyBinding_Clues");
		UIButton save = View.Button(go, "Save", "Menu_Generic_Save", View.Call(menu, "SaveBindings"));
		UIButton reset = View.Button(go, "Reset", "Menu_KeyBinding_ResetToDefaults", View.Call(menu, "ResetToDefaults"));
		UIButton back = View.Button(go, "Back", "Menu_Generic_Back", View.Call(menu, "TryCloseWithoutSaving"));
		View.Column(menu.presetSetting, menu.upBinding, menu.downBinding, menu.leftBinding, menu.rightBinding, menu.jumpBinding,
			menu.shootBinding, menu.switchLBinding, menu.switchRBinding, menu.interactBinding, menu.scoreboardBinding,
			menu.chatBinding, menu.chatAlternateBinding, menu.cluesBinding, save, reset, back);
		return menu;
	}

	/// <summary>One action's binding: its name (a term), and a button showing the key that waits for a new one when clicked.</summary>
	private static KeyBindingButton Binding(GameObject parent, string name, string action)
	{
		GameObject row = View.Obj(name, parent);
		View.Label(row, "Action", action);
		UIButton button = View.Button(row, "Key", "");
		KeyBindingButton binding = button.Add<KeyBindingButton>();
		binding.label = button.GetComponentInChildren<UILabel>();
		button.onClick.Add(View.Call(binding, "SetEditing"));
		return binding;
	}

	/// <summary>The controller preset window: the preset row and the pad diagram whose labels follow the preset
	/// (360, PS4 and Xbox One layouts, and the four-axis legacy sticks). It hides itself when it wakes.</summary>
	private static void Presets(GameObject ui, GameObject settingRow)
	{
		GameObject go = View.Window(ui, "ControlPresetMenu", 25);
		View.Label(go, "Title", "Menu_ControllerPreset_Title");
		GameObject list = View.Obj("Presets", go);
		list.Add<UIWidget>().width = 600;
		ControlPresetOptionsList presets = list.Add<ControlPresetOptionsList>();
		presets.settingPrefab = settingRow;

		Diagram(go, "360", out presets.container360, out presets.leftTriggerLabel360, out presets.rightTriggerLabel360,
			out presets.leftStickLabel360, out presets.rightStickLabel360);
		Diagram(go, "PS4", out presets.containerPS4, out presets.leftTriggerLabelPS4, out presets.rightTriggerLabelPS4,
			out presets.leftStickLabelPS4, out presets.rightStickLabelPS4);
		Diagram(go, "XONE", out presets.containerXONE, out presets.leftTriggerLabelXONE, out presets.rightTriggerLabelXONE,
			out presets.leftStickLabelXONE, out presets.rightStickLabelXONE);
		presets.pcPS4ViewScoreboard = View.Label(presets.containerPS4, "ViewScoreboardPC", "Menu_ControllerPreset_TouchPadScoreboard").gameObject;
		presets.ps4PS4ViewScoreboard = View.Label(presets.containerPS4, "ViewScoreboardPS4", "Menu_ControllerPreset_OptionsScoreboard").gameObject;
		presets.ps4PS4ViewScoreboard.SetActive(false);
		// The first layout's labels until the window picks the pad's layout.
		presets.leftTriggerLabel = presets.leftTriggerLabel360;
		presets.rightTriggerLabel = presets.rightTriggerLabel360;
		presets.leftStickLabel = presets.leftStickLabel360;
		presets.rightStickLabel = presets.rightStickLabel360;

		presets.legacySticks = View.Obj("LegacySticks", go);
		presets.legacyLeftStick = View.Obj("LeftStick", presets.legacySticks, typeof(UISprite));
		presets.legacyLeftStickLine = View.Obj("Line", presets.legacyLeftStick, typeof(UISprite));
		presets.legacyLeftStickPS4Line = View.Obj("LinePS4", presets.legacyLeftStick, typeof(UISprite));
		presets.legacyLeftStickVertical = View.Label(presets.legacySticks, "LeftVertical", "");
		presets.legacyLeftStickHorizontal = View.Label(presets.legacySticks, "LeftHorizontal", "");
		presets.legacyRightStickVertical = View.Label(presets.legacySticks, "RightVertical", "");
		presets.legacyRightStickHorizontal = View.Label(presets.legacySticks, "RightHorizontal", "");
		presets.legacySticks.SetActive(false);

		// Added last: when it wakes it finds the preset list among its children.
		go.Add<ControlPresetMenu>();
	}

	/// <summary>One pad layout: the trigger labels ("Shoot" on the side the preset fires with) and the stick labels.</summary>
	private static void Diagram(GameObject parent, string name, out GameObject container, out GameObject leftTrigger,
		out GameObject rightTrigger, out UILabel leftStick, out UILabel rightStick)
	{
		container = View.Obj("Pad" + name, parent, typeof(UISprite));
		leftTrigger = View.Label(container, "LeftTrigger", "Menu_KeyBinding_Shoot").gameObject;
		rightTrigger = View.Label(container, "RightTrigger", "Menu_KeyBinding_Shoot").gameObject;
		leftStick = View.Label(View.Obj("LeftStick", container, typeof(UISprite)), "Label", "");
		rightStick = View.Label(View.Obj("RightStick", container, typeof(UISprite)), "Label", "");
		container.SetActive(false);
	}

	/// <summary>A checkbox that a click flips (the controller set-up's look inversion).</summary>
	private static UIToggle Toggle(GameObject parent, string name, string term)
	{
		GameObject go = View.Obj(name, parent, typeof(UISprite), typeof(BoxCollider));
		UIToggle toggle = go.Add<UIToggle>();
		View.Label(go, "Label", term);
		// The tick, shown while the box is on.
		toggle.activeSprite = View.Label(go, "Check", "Menu_GameSettings_On");
		go.Add<UIKeyNavigation>();
		return toggle;
	}

	/// <summary>The option lists' setting row (Common's option row): Left and Right change its value; its button shows
	/// the highlight (the player options highlight their first row through it).</summary>
	private static GameObject SettingRowPrefab()
	{
		return Common.OptionRowPrefab("SettingRow", typeof(UIButton));
	}

	/// <summary>The option lists' checkbox row: a click on the row flips the box, whose change runs the setting.</summary>
	private static GameObject CheckboxRowPrefab()
	{
		return Common.CheckboxRowPrefab("Tick", "Menu_GameSettings_On");
	}
}
