// The options window (graphics, audio, game and controls tabs) that the main menu, the lobby and the pause menu open.
using UnityEngine;

public static class OptionsView
{
	/// <summary>The options window (graphics, audio, game and controls tabs); it hides itself when it wakes.</summary>
	public static GraphicsOptions Build(GameObject uiRoot)
	{
		GameObject go = View.Obj("GraphicsOptions", uiRoot, typeof(UIWidget));
		View.Move(go);
		View.Fade(go, 0f, 1f);
		Common.Notification(go, "SavedNotification");
		GraphicsOptions options = go.Add<GraphicsOptions>();
		options.primaryUserLabel = View.Label(go, "PrimaryUser", "");
		options.graphicsTab = View.Obj("GraphicsTab", go);
		options.audioTab = View.Obj("AudioTab", go);
		options.gameTab = View.Obj("GameTab", go);
		options.controlsTab = View.Obj("ControlsTab", go);
		options.graphicsTabButton = View.Button(go, "GraphicsTabButton", "Graphics");
		options.audioTabButton = View.Button(go, "AudioTabButton", "Audio");
		options.gameTabButton = View.Button(go, "GameTabButton", "Game");
		options.controlsTabButton = View.Button(go, "ControlsTabButton", "Controls");
		options.graphicsTabSprite = options.graphicsTabButton.GetComponent<UISprite>();
		options.audioTabSprite = options.audioTabButton.GetComponent<UISprite>();
		options.gameTabSprite = options.gameTabButton.GetComponent<UISprite>();
		options.controlsTabSprite = options.controlsTabButton.GetComponent<UISprite>();
		GameObject graphics = options.graphicsTab, audio = options.audioTab, game = options.gameTab;
		options.qualitySetting = Common.OptionRow(graphics, "Quality");
		options.aaSetting = Common.OptionRow(graphics, "AntiAliasing");
		options.vsyncSetting = Common.OptionRow(graphics, "VSync");
		options.fullscreenSetting = Common.OptionRow(graphics, "Fullscreen");
		options.resolutionSetting = Common.OptionRow(graphics, "Resolution");
		options.detailSetting = Common.Slider(graphics, "Detail");
		options.fovSetting = Common.OptionRow(game, "FieldOfView");
		options.ragdollSetting = Common.OptionRow(game, "Ragdolls");
		options.ragdollCheckboxSetting = Common.Checkbox(game, "RagdollClearing");
		options.conventionMode = Common.OptionRow(game, "ConventionMode");
		options.announcerSetting = Common.OptionRow(audio, "Announcer");
		options.announcerSelect = Common.OptionRow(audio, "AnnouncerSelect");
		options.globalVolumeSlider = Common.Slider(audio, "GlobalVolume");
		options.musicSlider = Common.Slider(audio, "MusicVolume");
		options.sfxSlider = Common.Slider(audio, "SfxVolume");
		options.announcerSlider = Common.Slider(audio, "AnnouncerVolume");
		options.speakerSetting = Common.Checkbox(audio, "ControllerSpeaker");
		return options;
	}
}
