// The options window (graphics, game, audio and controls tabs) that the main menu, the lobby and the pause menu open,
// the rows its lists are made of, and the announcer (on the kept AudioManager) whose voice packs the audio tab lists.
// The window hides itself when it wakes; its tabs and rows wake when it is first opened. Left/Right change the
// selected row, Return flips a checkbox or presses a button, the bumpers (Q/E) switch tabs, Escape closes.
using System;
using UnityEngine;

public static class OptionsView
{
	private const int RowHeight = 40;
	private const int RowWidth = 600;
	private const float TopRow = 180f;

	/// <summary>The options window; it hides itself when it wakes and subscribes to whichever host opens it.</summary>
	public static GraphicsOptions Build(GameObject uiRoot)
	{
		GameObject go = View.Obj("GraphicsOptions", uiRoot);
		UIWidget window = go.Add<UIWidget>();
		window.depth = 15;
		window.width = 700;
		window.height = 600;
		View.Move(go);
		View.Fade(go, 0f, 1f);
		// The tab switch sound (CycleTab).
		go.Add<AudioSource>().clip = View.Clip("TabSwitch", 0.2f);
		GraphicsOptions options = go.Add<GraphicsOptions>();
		options.tabActiveColor = Color.white;
		options.tabInactiveColor = new Color(0.5f, 0.5f, 0.5f, 1f);

		View.Label(go, "Title", "OPTIONS").transform.localPosition = new Vector3(0f, 300f, 0f);
		options.primaryUserLabel = View.Label(go, "PrimaryUser", "");

		// The tab buttons, in CycleTab's order; a click opens the tab, the bumpers cycle through them.
		options.graphicsTabButton = TabButton(go, "GraphicsTabButton", "GRAPHICS", -240f, View.Call(options, "SelectGraphicsTab"));
		options.gameTabButton = TabButton(go, "GameTabButton", "GAME", -80f, View.Call(options, "SelectGameTab"));
		options.audioTabButton = TabButton(go, "AudioTabButton", "AUDIO", 80f, View.Call(options, "SelectAudioTab"));
		options.controlsTabButton = TabButton(go, "ControlsTabButton", "CONTROLS", 240f, View.Call(options, "SelectControlsTab"));
		options.graphicsTabSprite = options.graphicsTabButton.GetComponent<UISprite>();
		options.gameTabSprite = options.gameTabButton.GetComponent<UISprite>();
		options.audioTabSprite = options.audioTabButton.GetComponent<UISprite>();
		options.controlsTabSprite = options.controlsTabButton.GetComponent<UISprite>();
		options.graphicsTabSprite.color = options.tabInactiveColor;
		options.gameTabSprite.color = options.tabInactiveColor;
		options.audioTabSprite.color = options.tabInactiveColor;
		options.controlsTabSprite.color = options.tabInactiveColor;
		View.Label(go, "Hint", "Q / E: tabs   Esc: back").transform.localPosition = new Vector3(0f, -280f, 0f);

		options.graphicsTab = Graphics(go, options);
		options.audioTab = Audio(go, options);
		options.gameTab = Game(go);
		options.controlsTab = Controls(go);
		SavedNotification(go);
		return options;
	}

	/// <summary>"Graphics saved": shown at its tween's start, faded out by playing it forward.</summary>
	private static void SavedNotification(GameObject window)
	{
		GameObject go = View.Obj("SavedNotification", window, typeof(UIWidget));
		go.transform.localPosition = new Vector3(0f, -230f, 0f);
		QuadrantNotification notification = go.Add<QuadrantNotification>();
		notification.alpha = View.Fade(go, 1f, 0f);
		notification.scale = View.Scale(go);
		notification.label = View.Label(go, "Label", "");
		notification.sprite = View.Sprite(go, "Background");
	}

	/// <summary>Graphics: a change here waits for a save, asked for on leaving the tab or closing the window (the field of
	/// view is saved as it changes).</summary>
	private static GameObject Graphics(GameObject window, GraphicsOptions options)
	{
		GameObject tab = View.Obj("GraphicsTab", window);
		options.qualitySetting = Row(tab, "Quality", "Quality", 0);
		options.aaSetting = Row(tab, "AntiAliasing", "Anti-aliasing", 1);
		options.vsyncSetting = Row(tab, "VSync", "VSync", 2);
		options.fullscreenSetting = Row(tab, "Fullscreen", "Screen mode", 3);
		options.resolutionSetting = Row(tab, "Resolution", "Resolution", 4);
		options.fovSetting = Row(tab, "FieldOfView", "Field of view", 5);
		options.ragdollSetting = Row(tab, "Ragdolls", "Ragdoll limit", 6);
		// The ragdoll limit row turns ragdoll clearing on and off itself; the older checkbox for it is not shown.
		options.ragdollCheckboxSetting = Checkbox(tab, "RagdollClearing", "Clear ragdolls", 7);
		options.ragdollCheckboxSetting.gameObject.SetActive(false);
		View.Column(options.qualitySetting, options.aaSetting, options.vsyncSetting, options.fullscreenSetting,
			options.resolutionSetting, options.fovSetting, options.ragdollSetting);
		return tab;
	}

	/// <summary>Audio: the four volumes (saved as they change) and the announcer's voice.</summary>
	private static GameObject Audio(GameObject window, GraphicsOptions options)
	{
		GameObject tab = View.Obj("AudioTab", window);
		options.globalVolumeSlider = Slider(tab, "GlobalVolume", "Master volume", 0);
		options.musicSlider = Slider(tab, "MusicVolume", "Music volume", 1);
		options.sfxSlider = Slider(tab, "SfxVolume", "Sound effects volume", 2);
		options.announcerSlider = Slider(tab, "AnnouncerVolume", "Announcer volume", 3);
		options.announcerSetting = Row(tab, "Announcer", "Announcer", 4);
		// Hidden by the window when it wakes (the pad speaker is a console feature).
		options.speakerSetting = Checkbox(tab, "ControllerSpeaker", "Controller speaker", 5);
		View.Column(options.globalVolumeSlider, options.musicSlider, options.sfxSlider, options.announcerSlider, options.announcerSetting);
		return tab;
	}

	/// <summary>Game: the list of game options (split, names, colourblind, shake, chat, language), built when the window
	/// opens.</summary>
	private static GameObject Game(GameObject window)
	{
		GameObject tab = View.Obj("GameTab", window);
		tab.transform.localPosition = new Vector3(0f, TopRow, 0f);
		tab.Add<UIWidget>().width = RowWidth;
		ConventionModeOptions list = tab.Add<ConventionModeOptions>();
		list.settingPrefab = Common.OptionRowPrefab();
		list.checkboxPrefab = CheckboxRowPrefab();
		return tab;
	}

	/// <summary>Controls: mouse look, key bindings, pad options, built when the tab is shown.</summary>
	private static GameObject Controls(GameObject window)
	{
		GameObject tab = View.Obj("ControlsTab", window);
		tab.transform.localPosition = new Vector3(0f, TopRow, 0f);
		tab.Add<UIWidget>().width = RowWidth;
		ControlOptions list = tab.Add<ControlOptions>();
		list.settingPrefab = Common.OptionRowPrefab();
		list.checkboxPrefab = CheckboxRowPrefab();
		list.buttonPrefab = ButtonRowPrefab();
		return tab;
	}

	private static UIButton TabButton(GameObject window, string name, string text, float x, EventDelegate onClick)
	{
		UIButton button = View.Button(window, name, text, onClick);
		button.transform.localPosition = new Vector3(x, 250f, 0f);
		// Tabs are switched with the bumpers (or a click), not reached with the arrows.
		button.GetComponent<UIKeyNavigation>().enabled = false;
		return button;
	}

	/// <summary>The top-left position of row <paramref name="index"/> of a tab.</summary>
	private static void Place(Component row, int index)
	{
		row.transform.localPosition = new Vector3(0f, TopRow - index * (RowHeight + 10f), 0f);
		UISprite sprite = row.GetComponent<UISprite>();
		sprite.width = RowWidth;
		sprite.height = RowHeight;
	}

	/// <summary>A row whose value Left/Right change: its description and its value.</summary>
	private static OptionListSetting Row(GameObject tab, string name, string description, int index)
	{
		OptionListSetting row = Common.OptionRow(tab, name, description);
		Place(row, index);
		return row;
	}

	/// <summary>A volume: Left/Right step it by a tenth; the slider shows it as a percentage.</summary>
	private static SliderSetting Slider(GameObject tab, string name, string description, int index)
	{
		GameObject go = View.Obj(name, tab, typeof(UISprite), typeof(BoxCollider));
		SliderSetting setting = go.Add<SliderSetting>();
		View.Label(go, "Description", description);
		setting.slider = View.Obj<UISlider>("Slider", go);
		UILabel value = View.Label(setting.slider.gameObject, "Value", "");
		setting.slider.onChange.Add(new EventDelegate(value, "SetCurrentPercent"));
		// From 0, so that the setting's first value (even a full 1) reaches the label.
		setting.slider.value = 0f;
		go.Add<UIKeyNavigation>();
		Place(setting, index);
		return setting;
	}

	/// <summary>A checkbox row: Return flips it; "ON" shows while it is on.</summary>
	private static CheckboxSetting Checkbox(GameObject tab, string name, string description, int index)
	{
		CheckboxSetting setting = CheckboxRow(tab, name);
		setting.description.text = description;
		Place(setting, index);
		return setting;
	}

	private static CheckboxSetting CheckboxRow(GameObject parent, string name)
	{
		GameObject go = View.Obj(name, parent, typeof(UISprite), typeof(BoxCollider));
		go.GetComponent<UISprite>().height = RowHeight;
		CheckboxSetting setting = go.Add<CheckboxSetting>();
		setting.myButtonBackground = go.Add<UIButton>();
		setting.description = View.Label(go, "Description", "");
		setting.toggle = View.Obj<UIToggle>("Check", go);
		setting.toggle.activeSprite = View.Label(setting.toggle.gameObject, "On", "ON");
		setting.toggle.onChange.Add(View.Call(setting, "ToggleValue"));
		go.Add<UIKeyNavigation>().constraint = UIKeyNavigation.Constraint.Vertical;
		return setting;
	}

	/// <summary>The option lists' checkbox row (OptionsList.AddCheckbox flips it on a click of the row).</summary>
	private static GameObject CheckboxRowPrefab()
	{
		return Engine.Asset(() => CheckboxRow(null, "CheckboxRow").gameObject);
	}

	/// <summary>The option lists' button row: its description is its text; Return presses it.</summary>
	private static GameObject ButtonRowPrefab()
	{
		return Engine.Asset(() =>
		{
			GameObject go = View.Obj("ButtonRow", null, typeof(UISprite), typeof(BoxCollider));
			go.GetComponent<UISprite>().height = RowHeight;
			OptionListButton row = go.Add<OptionListButton>();
			row.description = View.Label(go, "Description", "");
			go.Add<UIButton>().onClick.Add(View.Call(row, "Press"));
			go.Add<UIKeyNavigation>().constraint = UIKeyNavigation.Constraint.Vertical;
			return go;
		});
	}

	/// <summary>The announcer, on the kept AudioManager (where the options find it): two voice packs, each with a start
	/// call (a blank clip) for every game mode's announcement; the other calls are left empty.</summary>
	public static Announcer AddAnnouncer(GameObject audioManager)
	{
		Announcer announcer = audioManager.Add<Announcer>();
		announcer.voicePacks = new[] { VoicePack("Announcer_Classic"), VoicePack("Announcer_Arcade") };
		return announcer;
	}

	/// <summary>A voice pack; its name is the term that the announcer row shows.</summary>
	private static AnnouncerVoice VoicePack(string name)
	{
		Array types = Enum.GetValues(typeof(GameMode.GameModeInfo.AnnouncementType));
		AnnouncerVoice.GameStart[] starts = new AnnouncerVoice.GameStart[types.Length - 1];
		int i = 0;
		foreach (GameMode.GameModeInfo.AnnouncementType type in types)
		{
			if (type == GameMode.GameModeInfo.AnnouncementType.None) continue;
			starts[i++] = new AnnouncerVoice.GameStart { type = type, clip = new[] { View.Clip(name + "_" + type, 1.5f) } };
		}
		return new AnnouncerVoice
		{
			name = name,
			scoreToWinAnnouncement = new AnnouncerVoice.ScoresToWin[0],
			timeRemainingAnnouncement = new AnnouncerVoice.ClipValuePair[0],
			killstreakAnnouncement = new AnnouncerVoice.ClipValuePair[0],
			suicideAnnouncements = new AudioClip[0],
			teamkillAnnouncements = new AudioClip[0],
			gameStartAnnouncements = starts,
			teamGameStartAnnouncements = starts,
			kingOfTheHill = new AnnouncerVoice.KingOfTheHill
			{
				hillMoved = new AudioClip[0],
				hillControlled = new AudioClip[0],
				hillContested = new AudioClip[0]
			},
			deniedWin = new AudioClip[0]
		};
	}
}
