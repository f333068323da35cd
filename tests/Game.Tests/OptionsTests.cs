// The options window, opened from the main menu and from the pause menu of a match: a value changed with the arrow
// keys is saved to PlayerPrefs and the window closes back to the menu that opened it.
using System;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class OptionsTests : GameRun
	{
		/// <summary>First run: the main menu asks for a name, then Options (five below Play) opens the window.</summary>
		private void OpenOptionsFromTheMainMenu()
		{
			Engine.LoadScene(1);
			Run("wait 0.5", "type Alice", "press Return", "press Return", "wait 0.5");
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.5");
			Assert.True(GraphicsOptions.Instance.Active);
			Assert.Equal("Quality", UICamera.selectedObject.name);
		}

		[Fact]
		public void FieldOfViewChangedInTheMainMenusOptionsIsSavedAndEscapeClosesTheWindow()
		{
			OpenOptionsFromTheMainMenu();
			int before = GraphicsOptions.FieldOfView;
			// The field of view is the sixth row of the graphics tab; Right widens it by 5.
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press RightArrow");
			Assert.Equal((before + 5).ToString(), GraphicsOptions.Instance.fovSetting.valueLabel.text);
			Run("press Escape", "wait 0.5");

			Assert.False(GraphicsOptions.Instance.gameObject.activeSelf);
			PlayerPrefs.Load();
			Assert.Equal(before + 5, PlayerPrefs.GetInt("FieldOfView"));
			MainMenuController menu = MainMenuController.Instance;
			Assert.Same(menu.optionsButton.gameObject, UICamera.selectedObject);
			Run("press DownArrow");
			Assert.Same(menu.creditsButton.gameObject, UICamera.selectedObject);
		}

		[Fact]
		public void QualityAndScreenModeSavedInTheGraphicsTabComeBackAfterARestart()
		{
			OpenOptionsFromTheMainMenu();
			// Quality Normal → High; the screen mode (three rows down) → Windowed; Escape asks to save: Yes; then quit.
			Run("press RightArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press RightArrow");
			Run("press Escape", "wait 0.5", "press Return", "wait 0.5", "quit");

			Restart();
			Engine.LoadScene(1);
			Run("wait 0.5", "press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.5");
			Assert.Equal("High", GraphicsOptions.Instance.qualitySetting.valueLabel.text);
			Assert.Equal("Windowed", GraphicsOptions.Instance.fullscreenSetting.valueLabel.text);
		}

		[Fact]
		public void VolumeSteppedPastFullAndBackShowsTheVolumeThatIsSaved()
		{
			OpenOptionsFromTheMainMenu();
			// E, E: graphics → game → audio; the music volume is the second row, at 100% on a first run.
			Run("press E", "wait 0.1", "press E", "wait 0.1", "press DownArrow");
			SliderSetting music = GraphicsOptions.Instance.musicSlider;
			Assert.Same(music.gameObject, UICamera.selectedObject);
			Run("press RightArrow", "press LeftArrow");

			Assert.Equal(0.9f, PlayerPrefs.GetFloat("MusicVolume"), 3);
			Assert.Equal(0.9f, music.slider.value, 3);
			Assert.Equal("90%", music.slider.GetComponentInChildren<UILabel>().text);
		}

		[Fact]
		public void PauseMenusControlsListTheControlRowsAfterAnEarlierSceneShowedThem()
		{
			// The controls tab shown (Q from the graphics tab) and closed in the main menu.
			OpenOptionsFromTheMainMenu();
			Run("press Q", "wait 0.1");
			Assert.True(ControlOptions.Instance.HasSlots());
			Run("press Escape", "wait 0.5");

			// A match with the keyboard player and a bot; Escape pauses, Down → Controls, Return.
			StartMatch("Museum");
			Run("press Escape", "press DownArrow", "press Return", "wait 0.1");
			Assert.True(GraphicsOptions.Instance.Active);
			Assert.True(GraphicsOptions.Instance.controlsTab.activeSelf);
			Assert.Same(ControlOptions.Instance.GetSlot(0), UICamera.selectedObject);

			Run("press Escape", "wait 0.1");
			Assert.False(GraphicsOptions.Instance.Active);
			Assert.True(PauseScreen.Instance.Active);
		}

		/// <summary>A Deathmatch on the map with the keyboard player (the saved profile) and a bot, past its countdown.</summary>
		private static void StartMatch(string map)
		{
			InputDevice keyboard = InputManager.Devices.First(d => d is UnityInputDevice u && u.Profile is KeyboardProfile);
			LobbyCharacter.characters = new LobbyCharacter[8];
			for (int i = 0; i < LobbyCharacter.characters.Length; i++)
			{
				LobbyCharacter character = new LobbyCharacter { team = i / 2 };
				LobbyCharacter.characters[i] = character;
				if (i > 1) continue;
				character.profile = i == 0 ? Profile.profiles[0] : new Profile { name = "Bob" };
				character.Controller = i == 0 ? keyboard : null;
				character.SetOnlinePlayer(0);
				character.SetReady(true);
			}
			GameMode mode = LobbyController.GameModes[0];
			GameSystem.gameMode = mode;
			LobbyPrefabs.Controller.UpdatePlayerColorsWithoutUpdate(false);
			Engine.LoadScene(5 + Array.IndexOf(LobbyPrefabs.MapScenes, map));
			mode.LobbySelected(null, false);
			Program.Run("wait 3.5");
			Assert.Equal(GameSystem.GameState.MainGame, GameSystem.Instance.state);
		}
	}
}
