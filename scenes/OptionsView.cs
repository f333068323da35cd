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

		View.Label(go, "Title", "Menu_Options_Title").transform.localPosition = new Vector3(0f, 300f, 0f);
		options.primaryUserLabel = View.Label(go, "PrimaryUser", "");

		// The tab buttons, in CycleTab's order; a click opens the tab, the bumpers cycle through them.
		options.graphicsTabButton = TabButton(options, "GraphicsTabButton", "Menu_Options_Tab_Graphics", -240f, "SelectGraphicsTab", out options.graphicsTabSprite);
		options.gameTabButton = TabButton(options, "GameTabButton", "Menu_Options_Tab_Game", -80f, "SelectGameTab", out options.gameTabSprite);
		options.audioTabButton = TabButton(options, "AudioTabButton", "Menu_Options_Tab_Audio", 80f, "SelectAudioTab", out options.audioTabSprite);
		options.controlsTabButton = TabButton(options, "ControlsTabButton", "Menu_Options_Tab_Controls", 240f, "SelectControlsTab", out options.controlsTabSprite);
		View.Label(go, "Hint", "Menu_Options_TabsHint").transform.localPosition = new Vector3(0f, -280f, 0f);

		options.graphicsTab = Graphics(go, options);
		options.audioTab = Audio(go, options);
		// The game tab's list (split, names, colourblind, shake, chat, language) and the controls tab's (mouse look, key
		// bindings, pad options) make their rows when the window opens them.
		GameObject settingRow = Common.OptionRowPrefab();
		GameObject checkboxRow = Common.CheckboxRowPrefab("On", "Menu_Generic_CheckboxOn", RowHeight);
		options.gameTab = ListTab<ConventionModeOptions>(go, "GameTab", settingRow, checkboxRow).gameObject;
		ControlOptions controls = ListTab<ControlOptions>(go, "ControlsTab", settingRow, checkboxRow);
		controls.buttonPrefab = Common.ButtonRowPrefab(RowHeight);
		options.controlsTab = controls.gameObject;
		// "Graphics saved": shown at its tween's start, faded out by playing it forward.
		Common.Notification(go, "SavedNotification", hidden: false, spinner: false).transform.localPosition = new Vector3(0f, -230f, 0f);
		return options;
	}

	/// <summary>Graphics: a change here waits for a save, asked for on leaving the tab or closing the window (the field of
	/// view is saved as it changes).</summary>
	private static GameObject Graphics(GameObject window, GraphicsOptions options)
	{
		GameObject tab = View.Obj("GraphicsTab", window);
		options.qualitySetting = Row(tab, "Quality", "Menu_Options_Graphics_Quality", 0);
		options.aaSetting = Row(tab, "AntiAliasing", "Menu_Options_Graphics_AntiAliasing", 1);
		options.vsyncSetting = Row(tab, "VSync", "Menu_Options_Graphics_VSync", 2);
		options.fullscreenSetting = Row(tab, "Fullscreen", "Menu_Options_Graphics_ScreenMode", 3);
		options.resolutionSetting = Row(tab, "Resolution", "Menu_Options_Graphics_Resolution", 4);
		options.fovSetting = Row(tab, "FieldOfView", "Menu_Options_Graphics_FieldOfView", 5);
		options.ragdollSetting = Row(tab, "Ragdolls", "Menu_Options_Graphics_RagdollLimit", 6);
		// The ragdoll limit row turns ragdoll clearing on and off itself; the older checkbox for it is not shown.
		options.ragdollCheckboxSetting = Checkbox(tab, "RagdollClearing", "Menu_Options_Graphics_ClearRagdolls", 7);
		options.ragdollCheckboxSetting.gameObject.SetActive(false);
		View.Column(options.qualitySetting, options.aaSetting, options.vsyncSetting, options.fullscreenSetting,
			options.resolutionSetting, options.fovSetting, options.ragdollSetting);
		return tab;
	}

	/// <summary>Audio: the four volumes (saved as they change) and the announcer's voice.</summary>
	private static GameObject Audio(GameObject window, GraphicsOptions options)
	{
		GameObject tab = View.Obj("AudioTab", window);
		options.globalVolumeSlider = Slider(tab, "GlobalVolume", "Menu_Options_Audio_MasterVolume", 0);
		options.musicSlider = Slider(tab, "MusicVolume", "Menu_Options_Audio_MusicVolume", 1);
		options.sfxSlider = Slider(tab, "SfxVolume", "Menu_Options_Audio_SoundEffectsVolume", 2);
		options.announcerSlider = Slider(tab, "AnnouncerVolume", "Menu_Options_Audio_AnnouncerVolume", 3);
		options.announcerSetting = Row(tab, "Announcer", "Menu_Options_Audio_Announcer", 4);
		// Hidden by the window when it wakes (the pad speaker is a console feature).
		options.speakerSetting = Checkbox(tab, "ControllerSpeaker", "Menu_Options_Audio_ControllerSpeaker", 5);
		View.Column(options.globalVolumeSlider, options.musicSlider, options.sfxSlider, options.announcerSlider, options.announcerSetting);
		return tab;
	}

	/// <summary>A tab whose list (T) makes its rows from the prefabs when the tab is shown.</summary>
	private static T ListTab<T>(GameObject window, string name, GameObject settingRow, GameObject checkboxRow) where T : OptionsList
	{
		GameObject tab = View.Obj(name, window);
		tab.transform.localPosition = new Vector3(0f, TopRow, 0f);
		tab.Add<UIWidget>().width = RowWidth;
		T list = tab.Add<T>();
		list.settingPrefab = settingRow;
		list.checkboxPrefab = checkboxRow;
		return list;
	}

	/// <summary>A tab's button, whose click runs the window's select method, and its sprite, in the inactive colour (the
	/// window colours the open tab's).</summary>
	private static UIButton TabButton(GraphicsOptions options, string name, string term, float x, string select, out UISprite sprite)
	{
		UIButton button = View.Button(options.gameObject, name, term, View.Call(options, select));
		button.transform.localPosition = new Vector3(x, 250f, 0f);
		// Tabs are switched with the bumpers (or a click), not reached with the arrows.
		button.GetComponent<UIKeyNavigation>().enabled = false;
		sprite = button.GetComponent<UISprite>();
		sprite.color = options.tabInactiveColor;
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

	/// <summary>A row whose value Left/Right change: its description (a term) and its value.</summary>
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

	/// <summary>A checkbox row (its description a term): Return flips it; "ON" shows while it is on.</summary>
	private static CheckboxSetting Checkbox(GameObject tab, string name, string description, int index)
	{
		CheckboxSetting setting = Common.CheckboxRow(tab, name, "On", "Menu_Generic_CheckboxOn", RowHeight);
		View.Term(setting.description, description);
		Place(setting, index);
		return setting;
	}

	/// <summary>The announcer, on the kept AudioManager (where the options find it): two voice packs, each with a blank
	/// clip for every line it says: the start of every game mode, scores and time left, killstreaks, suicides, team
	/// kills, the hill and a denied win.</summary>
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
			starts[i++] = new AnnouncerVoice.GameStart { type = type, clip = Lines(name + "_" + type) };
		}
		Array scoreTypes = Enum.GetValues(typeof(GameMode.GameModeInfo.ScoreType));
		AnnouncerVoice.ScoresToWin[] scoresToWin = new AnnouncerVoice.ScoresToWin[scoreTypes.Length];
		i = 0;
		foreach (GameMode.GameModeInfo.ScoreType type in scoreTypes)
		{
			// "3, 2, 1 to win".
			scoresToWin[i++] = new AnnouncerVoice.ScoresToWin { scoreType = type, announcements = Amounts(name + "_ToWin_" + type, 3, 2, 1) };
		}
		return new AnnouncerVoice
		{
			name = name,
			scoreToWinAnnouncement = scoresToWin,
			timeRemainingAnnouncement = Amounts(name + "_TimeLeft", 60, 30, 10),
			killstreakAnnouncement = Amounts(name + "_Killstreak", 2, 3, 4, 5),
			suicideAnnouncements = Lines(name + "_Suicide"),
			teamkillAnnouncements = Lines(name + "_TeamKill"),
			gameStartAnnouncements = starts,
			teamGameStartAnnouncements = starts,
			kingOfTheHill = new AnnouncerVoice.KingOfTheHill
			{
				hillMoved = Lines(name + "_HillMoved"),
				hillControlled = Lines(name + "_HillControlled"),
				hillContested = Lines(name + "_HillContested")
			},
			deniedWin = Lines(name + "_DeniedWin")
		};
	}

	/// <summary>One line of a voice pack: a blank clip.</summary>
	private static AudioClip[] Lines(string name)
	{
		return new[] { View.Clip(name, 1.5f) };
	}

	/// <summary>A line for each amount (of score to win, seconds left, kills in a row).</summary>
	private static AnnouncerVoice.ClipValuePair[] Amounts(string name, params int[] amounts)
	{
		return Array.ConvertAll(amounts, a => new AnnouncerVoice.ClipValuePair { amount = a, clip = Lines(name + "_" + a) });
	}
}
