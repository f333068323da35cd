// The lobby's settings windows, driven by keys from the lobby's menu: the game settings (score to win, a mutator) as the
// match then plays them, saving the settings as a custom game mode (the file and the mode list's custom tab), and the
// lobby settings' switch to an eight player lobby.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LobbySettingsTests : GameRun, IDisposable
	{
		public LobbySettingsTests()
		{
			// Kept by the game between lobby visits (and so between tests): the custom modes read from the file, the
			// mutators of the last match, the lobby's size.
			CustomGamemodes.Gamemodes.Clear();
			MutatorManager.UpdateMutatorsEnabled(0);
			LobbyController.lobbySize = 4;
		}

		void IDisposable.Dispose()
		{
			MutatorManager.UpdateMutatorsEnabled(0);
			LobbyController.lobbySize = 4;
			LobbyController.partyMode = LobbyController.PartyMode.Off;
			Dispose();
		}

		/// <summary>First run from the main menu: a name, Play, and the keyboard player joins a slot (with bots in the
		/// others when asked, as the bot window would set them).</summary>
		private void JoinLobby(bool bots = false)
		{
			Engine.LoadScene(1);
			Run("wait 0.5", "type Alice", "press Return", "press Return", "wait 0.5", "press Return", "wait 1.5");
			Assert.Equal("Lobby", Application.loadedLevelName);
			if (bots) RoomSetting.SetProperty(RoomSetting.Setting.BotCount, -1);
			Run("press Space", "press Return", "wait 0.5");
			Assert.True(LobbyCharacter.characters[0].Ready);
		}

		private static string Selected()
		{
			return NGUIScreen.SelectedButton();
		}

		/// <summary>Presses the key until the selected object shows the text (at most 20 times).</summary>
		private void PressUntilSelected(string key, string text)
		{
			for (int i = 0; i < 20 && !(Selected() ?? "").EndsWith(": " + text); i++)
			{
				Run("press " + key);
			}
			Assert.EndsWith(": " + text, Selected());
		}

		[Fact]
		public void GameSettingsScoreToWinAndAMutatorArePlayedInTheMatch()
		{
			JoinLobby(bots: true);

			// GAME SETTINGS (two below the map button) opens on "Score to win 5"; Right twice → 7.
			Run("press DownArrow", "press DownArrow", "press Return", "wait 0.5", "press RightArrow", "press RightArrow");
			Assert.Equal("OptionRow(Clone): Score to win", Selected());
			Assert.Contains("7", NGUIScreen.VisibleLabels());

			// Mutators: Low gravity on, confirm the mutators, confirm the settings.
			PressUntilSelected("DownArrow", "Mutators");
			Run("press Return", "wait 0.5");
			PressUntilSelected("DownArrow", "Low gravity");
			Run("press Return");
			PressUntilSelected("UpArrow", "Confirm");
			Run("press Return", "wait 0.5", "press Return", "wait 0.5");
			Assert.Equal(LobbyController.SubMenu.None, LobbyController.Instance.CurrentSubMenu);
			// The mutator setting is a mask of the Mutator values' bits: Low gravity is the 15th value.
			Assert.Equal(1 << 14, GenericSettings<GameSetting>.CurrentSettings[(int)GameSetting.Setting.Mutators]);
			Assert.Equal(1 << 14, MutatorManager.MutatorsEnabled);
			Assert.Equal("First to 7 kills wins", Find<LobbyGameInfo>().scoreToWin.text);

			// Play (three below GAME SETTINGS): the map's game plays to 7 with low gravity.
			Vector3 gravity = Physics.gravity;
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 4.2");
			Assert.Equal("Museum", Application.loadedLevelName);
			Run("wait 3.5");
			Assert.Equal(GameSystem.GameState.MainGame, GameSystem.Instance.state);
			Assert.Equal(7, GameSystem.gameMode.info.score.score);
			Assert.True(MutatorManager.Active(Mutator.LowGravity));
			Assert.False(MutatorManager.Active(Mutator.Kirby) || MutatorManager.Active(Mutator.SlowMode));
			Assert.Equal(gravity.y / 2f, Physics.gravity.y, 3);
		}

		[Fact]
		public void AMutatorTurnedOnAndCancelledIsNotSetByTheSettingsConfirm()
		{
			JoinLobby();

			// Mutators: Low gravity on, then Escape back to the settings' list, and confirm the settings.
			Run("press DownArrow", "press DownArrow", "press Return", "wait 0.5");
			PressUntilSelected("DownArrow", "Mutators");
			Run("press Return", "wait 0.5");
			PressUntilSelected("DownArrow", "Low gravity");
			Run("press Return", "press Escape", "wait 0.5");
			PressUntilSelected("DownArrow", "Confirm");
			Run("press Return", "wait 0.5");
			Assert.Equal(LobbyController.SubMenu.None, LobbyController.Instance.CurrentSubMenu);
			Assert.Equal(0, MutatorManager.MutatorsEnabled);
		}

		[Fact]
		public void SavedSettingsBecomeACustomModeInTheFileAndTheCustomTab()
		{
			JoinLobby();
			Run("press DownArrow", "press DownArrow", "press Return", "wait 0.5", "press RightArrow");
			// Confirm is above the rows, "Save as a custom mode" right of it.
			Run("press UpArrow", "press RightArrow");
			Assert.Equal("Save: Save as a custom mode", Selected());
			Run("press Return", "wait 0.5");
			SaveGamemodePopup popup = SaveGamemodePopup.Instance;
			Assert.Equal(popup.modeName.gameObject, UICamera.selectedObject);

			// Return leaves the name for the description, then for Save: saving without a name only warns.
			Run("press Return", "press Return", "press Return", "wait 0.5");
			Assert.Equal("Enter a name for the mode.", popup.warning.label.text);
			Assert.True(popup.gameObject.activeSelf);
			Assert.Equal(2, CustomGamemodes.Gamemodes.Count);

			Run("press UpArrow", "type Quick6", "press Return", "type Six to win", "press Return", "press Return", "wait 0.5");
			Assert.False(popup.gameObject.activeSelf);
			GameMode.GameModeInfo info = LobbyController.Instance.GameMode.info;
			Assert.Equal("Quick6", info.Name);
			Assert.Equal(2, info.customModeIndex);
			Assert.Equal(6, info.score.score);

			// The mode list (above GAME SETTINGS, which the closed window reselects), E twice: the custom tab, whose
			// first opening explains itself in a prompt (OK closes it).
			Run("press Escape", "wait 0.5", "press UpArrow", "press Return", "wait 0.5", "press E", "wait 0.2", "press E", "wait 0.5",
				"press Return", "wait 0.5");
			string[] rows = Find<GameModeList>().GetComponentInChildren<ObjectList>().slots
				.Select(s => s.GetComponentInChildren<UILabel>().text).ToArray();
			Assert.Equal(new[] { "Stock", "Team Stock", "Quick6" }, rows);

			// The file holds it: read back, it is Deathmatch to 6 under its name and description.
			Assert.True(File.Exists("profiles/customGamemodes.dat"));
			CustomGamemodes.Gamemodes.Clear();
			CustomGamemodes.LoadCustomGamemodes();
			GameMode.GameModeInfo saved = CustomGamemodes.InfoFromMode(2);
			Assert.Equal("Quick6", saved.Name);
			Assert.Equal("Six to win", saved.Description);
			Assert.Equal(6, saved.score.score);
			Assert.Equal(0, saved.baseGameMode);
		}

		[Fact]
		public void TheModeListLeftOnTheCustomTabInPartyModeOpensOnItsFirstMode()
		{
			JoinLobby();
			// The mode list (below the map button): Up from the mode to Party mode, picked.
			Run("press DownArrow", "press Return", "wait 0.5", "press UpArrow", "press Return", "wait 0.5");
			Assert.NotEqual(LobbyController.PartyMode.Off, LobbyController.partyMode);

			// Opened again, E twice to the custom tab (OK closes its first prompt), closed, and opened again.
			Run("press Return", "wait 0.5", "press E", "wait 0.3", "press E", "wait 0.5", "press Return", "wait 0.5",
				"press Escape", "wait 0.5", "press Return", "wait 0.5");
			Assert.Equal("ModeButton(Clone): Stock", Selected());
			Assert.DoesNotContain(Log, l => l.Contains("Exception"));
		}

		[Fact]
		public void LobbySettingsTurnTheLobbyIntoAnEightPlayerOne()
		{
			JoinLobby();
			// LOBBY SETTINGS, four below the map button: offline it offers the eight player lobby.
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.5");
			Assert.Equal("ButtonRow(Clone): 8 player lobby", Selected());
			Run("press Return", "wait 0.5");
			Assert.Equal(8, LobbyController.lobbySize);
			Assert.Equal(8, Find<LobbySlots>().GetComponent<ObjectList>().slots.Length);
			Assert.Equal(8, NGUIScreen.VisibleLabels().Count(l => l == "Connect a controller") + 1);
			Assert.Equal("LobbySettings: LOBBY SETTINGS", Selected());
		}
	}
}
