// Training (target practice): from the main menu's TRAINING through the lobby's mission list to a run on a map that
// ends with the time and the medal saved in the profile; and the way on to the next mission.
using System;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TrainingTests : GameRun
	{
		[Fact]
		public void ABasicMissionFromTheMainMenuEndsWithItsTimeAndMedalSavedInTheProfile()
		{
			Profile.LoadProfiles();
			Profile.profiles[0].name = "Alice";
			Profile.needsUserName = false;
			Profile.SaveProfiles();
			Profile.profiles = null;
			Engine.LoadScene(1);
			Run("wait 0.5", "press DownArrow", "press Return", "wait 1.5");
			Assert.Equal("Lobby", Application.loadedLevelName);
			Assert.True(LobbyController.trainingMode);

			// Join on the keyboard; the mission list opens on the basic mission; picking it selects Play.
			Run("press Space", "press Space", "wait 0.5", "press DownArrow", "press Return", "wait 0.5", "press Return", "wait 0.5");
			Assert.Same(LobbyController.TrainingGameModes[0], LobbyController.Instance.GameMode);
			Assert.Equal("StartGame", UICamera.selectedObject.name);
			Run("press Return");
			for (int i = 0; i < 100 && !InState(GameSystem.GameState.MainGame); i++) Run("wait 0.1");
			Assert.Equal("Museum", Application.loadedLevelName);

			// Fire whenever a dummy crosses the crosshair, until the last of the three falls.
			Player alice = GameSystem.Instance.players.Single(p => !p.LobbyCharacter.isBot);
			for (int i = 0; i < 60 * 60 && InState(GameSystem.GameState.MainGame); i++)
			{
				bool inSight = GameSystem.Instance.players.Any(p => p.LobbyCharacter.isBot && p.Alive && Mathf.Abs(p.transform.position.x - alice.transform.position.x) < 0.8f);
				Run(inSight && alice.Weapon.ShotReady ? "press Mouse0" : "wait 0.01");
			}
			Assert.Equal(3, alice.kills);
			Run("wait 5.5");
			Assert.True(InState(GameSystem.GameState.GameOver));

			TargetMode mode = (TargetMode)GameSystem.gameMode;
			Map.TrainingModeInfo times = LobbyController.CurrentlyLoadedMap.basicTrainingMode;
			Assert.InRange(mode.FinishTime, 1f, times.bronzeTime);
			EndGameScreen end = EndGameScreen.Instance;
			Assert.True(end.trainingUI.activeInHierarchy);
			Assert.Equal(string.Format("Time: {0:0.00} s", mode.FinishTime), end.trainingTime.text);
			Assert.Equal(new[] { "MedalNone", "MedalBronze", "MedalSilver", "MedalGold" }[TargetMode.GetBestMedalIndex(mode.FinishTime, times)], end.trainingMedalNew.spriteName);
			Assert.True(end.trainingMedalNew.enabled);
			Profile.profiles = null;
			Profile.LoadProfiles();
			Assert.Equal(mode.FinishTime, Profile.profiles[0].bestTrainingTime[0]);
			Assert.Equal(0f, Profile.profiles[0].bestTrainingTimeAdvanced[0]);

			// Back to the lobby, where the medal unlocked the advanced mission.
			Run("press Escape", "press Return", "wait 2", "press DownArrow", "press Return", "wait 0.5");
			Assert.Equal("Lobby", Application.loadedLevelName);
			Assert.Contains(Program.Screen().Split('\n'), l => l.Trim() == "Advanced target practice");
		}

		/// <summary>
		/// Both missions beaten on the Museum: its mission list offers the advanced one; on the Garden, where the basic
		/// one is not beaten, it is locked again and picking it leaves the mission as it was.
		/// </summary>
		[Fact]
		public void AnAdvancedMissionLockedOnTheNextMapCannotBePicked()
		{
			Profile.LoadProfiles();
			Profile.profiles[0].name = "Alice";
			Profile.profiles[0].bestTrainingTime[0] = 20f;
			Profile.profiles[0].bestTrainingTimeAdvanced[0] = 15f;
			Profile.needsUserName = false;
			Profile.SaveProfiles();
			Profile.profiles = null;
			Engine.LoadScene(1);
			Run("wait 0.5", "press DownArrow", "press Return", "wait 1.5", "press Space", "press Space", "wait 0.5");

			// The map list opens on the Garden; Left to the Museum, whose pick opens its mission list.
			Run("press Return", "wait 0.5", "press LeftArrow", "press Return", "wait 0.5");
			Assert.Contains(Program.Screen().Split('\n'), l => l.Trim() == "Advanced target practice");

			// Back to the map list, Right to the Garden.
			Run("press Escape", "wait 0.5", "press UpArrow", "press Return", "wait 0.5", "press RightArrow", "press Return", "wait 0.5");
			Run("press DownArrow");
			Assert.Equal("ModeButton(Clone): (PADLOCK) Advanced target practice", NGUIScreen.SelectedButton());
			Run("press Return", "wait 0.5");
			Assert.Same(LobbyController.TrainingGameModes[0], LobbyController.Instance.GameMode);
		}

		/// <summary>
		/// After "Next mission" the lobby offers the mission played: the game went on with a mission of its own making,
		/// which the lobby could not find among its missions (it took the endless one), and the mission list looked up
		/// the selected mission among the game modes of a match (it opened on the first mission).
		/// </summary>
		[Fact]
		public void AfterTheNextMissionTheLobbyOffersTheMissionPlayed()
		{
			StartRun((TargetMode)LobbyController.TrainingGameModes[0]);
			Player alice = GameSystem.Instance.players.Single(p => !p.LobbyCharacter.isBot);
			for (int i = 0; i < 300 && !InState(GameSystem.GameState.GameOver); i++)
			{
				foreach (Player dummy in GameSystem.Instance.players.Where(p => p.LobbyCharacter.isBot && p.Alive)) dummy.GotHit(alice, dummy.Position, true);
				Run("wait 0.1");
			}
			Assert.True(InState(GameSystem.GameState.GameOver));

			// The end screen's "(Y) Next mission": the advanced mission on the same map, with three dummies at a time.
			Run("pad 1 press Action4");
			for (int i = 0; i < 100 && !InState(GameSystem.GameState.MainGame); i++) Run("wait 0.1");
			Assert.IsType<TargetModeAdvanced>(GameSystem.gameMode);
			Assert.Equal(4, GameSystem.Instance.players.Length);

			GameSystem.LoadLobby();
			Run("wait 2");
			Assert.Equal("Lobby", Application.loadedLevelName);
			Assert.Same(LobbyController.TrainingGameModes[1], LobbyController.Instance.GameMode);
			Assert.Equal("Advanced target practice", Find<LobbyGameInfo>().gameModeName.text);
			// The mission list opens on it.
			Run("press DownArrow", "press Return", "wait 0.5");
			Assert.Equal("ModeButton(Clone): Advanced target practice", NGUIScreen.SelectedButton());
		}

		/// <summary>
		/// What the lobby leaves behind when a training countdown ends: Alice in the first slot on the keyboard, the
		/// mission's dummies in the next ones, the first map; then the map loads. Returns once the run has started.
		/// </summary>
		private void StartRun(TargetMode mission)
		{
			Engine.LoadScene(0);
			Profile.LoadProfiles();
			Profile.profiles[0].name = "Alice";
			Profile.needsUserName = false;
			// As the main menu's Training leaves it, and the lobby after it.
			LobbyController.trainingMode = true;
			OnlineMenu.useMultiplayer = false;
			MainMenuController.hasVisitedMenu = false;
			LobbyCharacter.characters = Enumerable.Range(0, 8).Select(i => new LobbyCharacter { team = i / 2 }).ToArray();
			LobbyCharacter alice = LobbyCharacter.characters[0];
			alice.profile = Profile.profiles[0];
			alice.Controller = InputManager.Devices.First(d => d is UnityInputDevice u && u.Profile is KeyboardProfile);
			alice.SetOnlinePlayer(0);
			alice.SetReady(true);
			GameSystem.gameMode = mission;
			LobbyController.SetMapFromLoad(0);

			Engine.LoadScene(5 + Array.IndexOf(LobbyPrefabs.MapScenes, LobbyController.CurrentlyLoadedMap.sceneName));
			mission.LobbySelected(null, false);
			for (int i = 0; i < 100 && !InState(GameSystem.GameState.MainGame); i++) Run("wait 0.1");
			Assert.True(InState(GameSystem.GameState.MainGame));
		}

		private static bool InState(GameSystem.GameState state)
		{
			return GameSystem.Instance != null && GameSystem.Instance.state == state;
		}
	}
}
