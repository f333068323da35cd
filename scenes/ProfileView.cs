// The profile and control windows: key bindings, control presets and customisation (lobby and maps).
using UnityEngine;

public static class ProfileView
{
	/// <summary>The control windows that the profile editor and the pause menu open and that game over closes: key
	/// bindings, control presets and customisation (which needs the pause screen in a map).</summary>
	public static void Controls(GameObject ui)
	{
		GameObject keys = View.Obj("KeyBindingMenu", ui, typeof(UIWidget));
		View.Move(keys);
		View.Fade(keys, 0f, 1f);
		KeyBindingMenu keyMenu = keys.Add<KeyBindingMenu>();
		keyMenu.presetSetting = Common.OptionRow(keys, "Preset", "Preset");

		GameObject presets = View.Obj("ControlPresetMenu", ui, typeof(UIWidget));
		View.Move(presets);
		View.Fade(presets, 0f, 1f);
		presets.Add<ControlPresetMenu>();

		GameObject custom = View.Obj("ControlCustomisation", ui, typeof(UIWidget));
		View.Move(custom);
		View.Fade(custom, 0f, 1f);
		ControlCustomisation customisation = custom.Add<ControlCustomisation>();
		customisation.titleBackgroundSprite = View.Sprite(custom, "TitleBar");
		customisation.controlContainer = View.Obj("Controls", custom);
		customisation.lookSensitivity = Common.OptionRow(customisation.controlContainer, "LookSensitivity", "Look sensitivity");
		customisation.lookInversion = View.Obj<UIToggle>("LookInversion", customisation.controlContainer);
		customisation.advancedSettingsButton = View.Button(customisation.controlContainer, "Advanced", "Advanced");
		customisation.keyBindingButton = View.Button(customisation.controlContainer, "KeyBindings", "Key bindings");

	}

	/// <summary>The lobby's profile editor and player options (to be written).</summary>
	public static void Lobby(GameObject ui, LobbyController lobby)
	{
	}
}
