// A local match on the map scenes: players made from the prefab by GameSystem, shots, deaths, respawns, the rules of
// the modes, the achievements tracker, and a whole match won against bots from the lobby.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MatchTests : GameRun
	{
		[Fact]
		public void APlayerShotByAnotherDiesRespawnsAndTheShooterScores()
		{
			Player[] players = StartMatch("Museum", LobbyController.GameModes[0], false, null, "Alice", "Bob");
			Player alice = players[0], bob = players[1];
			Place(alice, new Vector3(0f, 1.05f, -5f), bob, new Vector3(0f, 1.05f, 5f));
			GameMode.GameModeInfo info = GameSystem.gameMode.info;

			Run("wait 0.5", "press Mouse0", "wait 0.1");

			Assert.False(bob.Alive);
			Assert.Equal(info.killScore, alice.score);
			Run("wait " + Seconds(info.respawnTime - 0.5f));
			Assert.False(bob.Alive);
			Run("wait 1");
			Assert.True(bob.Alive);
			Assert.Equal(1, bob.deaths);
		}

		#region The rules a player rests on

		[Fact]
		public void SuicideAndFriendlyFireScoreAsTheModeSaysSpawnProtectionStopsAHitAndATeamWinRestarts()
		{
			// Teams of two by slot (Alice and Bob, Carl and Dan), as the lobby makes them.
			Player[] players = StartMatch("Museum", LobbyController.GameModes[0], true, null, "Alice", "Bob", "Carl", "Dan");
			Player alice = players[0], bob = players[1], carl = players[2], dan = players[3];
			GameMode mode = GameSystem.gameMode;

			mode.Score(carl, carl);
			Assert.Equal(mode.info.suicideScore, carl.score);
			mode.Score(alice, bob);
			Assert.Equal(0, alice.score);
			mode.Score(alice, carl);
			Assert.Equal(mode.info.killScore, alice.score);

			dan.GotHit(alice, dan.Position, true);
			Assert.False(dan.Alive);
			Run("wait " + Seconds(mode.info.respawnTime + 0.5f));
			Assert.True(dan.HasSpawnProtection);
			dan.GotHit(alice, dan.Position, true);
			Assert.True(dan.Alive);
			Assert.Equal(2 * mode.info.killScore, alice.score);

			// One more kill wins it for Alice's team; Restart (F) on the end screen starts a new round with no exception.
			mode.info.score.score = 3 * mode.info.killScore;
			carl.GotHit(alice, carl.Position, true);
			for (int i = 0; i < 20 && GameSystem.Instance.state != GameSystem.GameState.GameOver; i++) Run("wait 0.5");
			Run("wait 3");
			int logged = Log.Count;
			Run("press F", "wait 1");
			Assert.Contains(Log.Skip(logged), l => l.Contains("Starting game TeamDeathmatch on Museum"));
			Assert.DoesNotContain(Log.Skip(logged), l => l.StartsWith("Exception"));
		}

		[Fact]
		public void TeammatesGainTheSameXpFromTheirTeamsTotal()
		{
			// Alice's kill wins it for her team; Bob, her teammate, scored nothing.
			Player[] players = StartMatch("Museum", LobbyController.GameModes[0], true, info => info.score.score = info.killScore, "Alice", "Bob", "Carl", "Dan");
			Player alice = players[0], bob = players[1];
			players[2].GotHit(alice, players[2].Position, true);
			for (int i = 0; i < 20 && GameSystem.Instance.state != GameSystem.GameState.GameOver; i++) Run("wait 0.5");

			Assert.Equal(GameSystem.GameState.GameOver, GameSystem.Instance.state);
			Assert.True(alice.LobbyCharacter.profile.levelProgress > 0);
			Assert.Equal(bob.LobbyCharacter.profile.levelProgress, alice.LobbyCharacter.profile.levelProgress);
		}

		[Fact]
		public void InEliminationAPlayerOutOfLivesStaysOut()
		{
			Player[] players = StartMatch("Garden", LobbyController.GameModes.OfType<Elimination>().First(), false, null, "Alice", "Bob", "Carl");
			Player alice = players[0], bob = players[1];
			Assert.Equal(1, bob.livesRemaining);

			bob.GotHit(alice, bob.Position, true);
			Run("wait " + Seconds(GameSystem.gameMode.info.respawnTime + 2f));

			Assert.False(bob.Alive);
			Assert.Equal(0, bob.livesRemaining);
			Assert.Equal(GameSystem.GameState.MainGame, GameSystem.Instance.state);
		}

		[Fact]
		public void AChatMessageShowsOnTheSendersScreenUnlessTextChatIsDisabled()
		{
			StartMatch("Museum", LobbyController.GameModes[0], false, null, "Alice", "Bob");
			ConventionModeOptions.DisableTextChat = true;
			try
			{
				Run("press T", "wait 0.2", "type Hi", "press Return", "wait 0.2");
				Assert.DoesNotContain("Hi", NGUIScreen.VisibleLabels());
			}
			finally
			{
				ConventionModeOptions.DisableTextChat = false;
			}
			Run("press T", "wait 0.2", "type Hello", "press Return", "wait 0.2");
			Assert.Contains("Hello", NGUIScreen.VisibleLabels());
			Run("wait 3.5");
			Assert.DoesNotContain("Hello", NGUIScreen.VisibleLabels());
		}

		[Fact]
		public void WithMartyrdomADeadPlayersGrenadeKillsTheOneBesideHim()
		{
			Player[] players = StartMatch("Museum", LobbyController.GameModes[0], false, null, "Alice", "Bob", "Carl");
			Player alice = players[0], bob = players[1], carl = players[2];
			Place(alice, new Vector3(-10f, 1.05f, 0f), bob, new Vector3(5f, 1.05f, 0f));
			carl.transform.position = new Vector3(6.5f, 1.05f, 0f);
			MutatorManager.UpdateMutatorsEnabled(1 << (int)Mutator.Matyrdom);
			try
			{
				// Past the spawn protection of the match start.
				Run("wait 2");
				bob.GotHit(alice, bob.Position, true);
				Run("wait 0.5");
				Assert.True(carl.Alive);
				Run("wait 2");
				Assert.False(carl.Alive);
				Assert.True(alice.Alive);
				Assert.Equal(1, bob.kills);
			}
			finally
			{
				MutatorManager.UpdateMutatorsEnabled(0);
			}
		}

		[Fact]
		public void WithRagdollsABotSeesAndKillsAPlayerWhoseVisualRagdollFollowsHimAndIsTheBodyLeftAtHisDeath()
		{
			Player[] players = StartMatch("Museum", LobbyController.GameModes[0], false, null, "Alice", "BotBob");
			Player alice = players[0], bob = players[1];
			MutatorManager.UpdateMutatorsEnabled(1 << (int)Mutator.Ragdolls);
			try
			{
				// Still in the spawn protection of the match start; Alice (no key pressed) stands where she is put.
				Place(alice, new Vector3(0f, 1.05f, -5f), bob, new Vector3(0f, 1.05f, 5f));
				Run("wait 0.5");
				// Each carries one; Alice's hip is at her place, a little up and back as SnapToPos puts it.
				Ragdoll[] carried = UnityEngine.Object.FindObjectsOfType<Ragdoll>();
				Assert.Equal(2, carried.Length);
				Vector3 hipPlace = alice.Position + alice.transform.rotation * new Vector3(0f, 0.1f, -0.2f);
				Rigidbody hip = carried.Select(r => r.GetComponentInChildren<Rigidbody>()).Single(h => (h.position - hipPlace).magnitude < 0.01f);
				Assert.True(hip.isKinematic);

				// Once it is over, the bot sees her through the body she carries, and shoots her from afar.
				for (int i = 0; i < 50 && alice.Alive; i++) Run("wait 0.1");
				Assert.False(alice.Alive);
				Assert.True((bob.Position - alice.Position).magnitude > 2f);
				Assert.Equal(1, bob.kills);
				Run("wait 1");
				// No second body: the one she carried is let go and lies where she died.
				Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Ragdoll>().Length);
				Assert.False(hip.isKinematic);
				Assert.True(new Vector2(hip.position.x, hip.position.z + 5f).magnitude < 0.3f && hip.position.y < 0.5f);

				// Respawned, she carries a new one.
				Run("wait " + Seconds(GameSystem.gameMode.info.respawnTime));
				Assert.True(alice.Alive);
				Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Ragdoll>().Length);
			}
			finally
			{
				MutatorManager.UpdateMutatorsEnabled(0);
			}
		}

		#endregion

		[Fact]
		public void ALocalPlayersFeatsAreTrackedFromTheMatchStart()
		{
			// The Garden's feat: a local human who stays put for a minute of the match.
			StartMatch("Garden", LobbyController.GameModes[0], false, null, "Alice", "Bob");
			Run("wait 59");
			Assert.DoesNotContain(Log, l => l.Contains("Unlock achievement 'garden'"));
			Run("wait 2");
			Assert.Contains(Log, l => l.Contains("Unlock achievement 'garden'"));
		}

		[Fact]
		public void AMatchAgainstBotsChosenInTheLobbyEndsAtTheScoreToWinAndSavesTheXp()
		{
			// The profile the first run's name prompt saved; the main menu's Play leads to the lobby.
			Profile.profiles = null;
			Profile.LoadProfiles();
			Profile.profiles[0].name = "Alice";
			Profile.needsUserName = false;
			Profile.SaveProfiles();
			Profile.profiles = null;
			Engine.LoadScene(1);
			Run("wait 0.5", "press Return", "wait 1.5");
			Assert.Equal("Lobby", Application.loadedLevelName);

			// Join on the keyboard, pick the Garden, fill the empty slots with bots, play (Deathmatch is selected).
			Run("press Space", "press Space", "wait 0.5");
			Run("press Return", "wait 0.5", "press RightArrow", "press Return", "wait 0.5");
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.5", "press LeftArrow", "press Escape", "wait 0.5");
			Run("press DownArrow", "press DownArrow", "press Return");
			for (int i = 0; i < 300 && !(GameSystem.Instance != null && GameSystem.Instance.state == GameSystem.GameState.GameOver); i++)
			{
				Run("wait 0.5");
			}

			Assert.Equal("Garden", Application.loadedLevelName);
			Assert.Equal(GameSystem.GameState.GameOver, GameSystem.Instance.state);
			Assert.Equal(4, GameSystem.Instance.players.Length);
			Assert.True(GameSystem.Instance.Winner.score >= GameSystem.gameMode.info.score.score);
			Assert.Contains(Log, l => l.Contains("GameMode:Begin:Deathmatch:Offline:4Players"));
			Assert.Contains(Log, l => l.Contains("GameMode:End:ScoreDiff:Deathmatch"));
			Profile.profiles = null;
			Profile.LoadProfiles();
			Assert.Equal("Alice", Profile.profiles[0].name);
			Assert.True(Profile.profiles[0].level > 1 || Profile.profiles[0].levelProgress > 0);
		}

		/// <summary>Puts the shooter at one place looking straight at the target at another.</summary>
		private static void Place(Player shooter, Vector3 from, Player target, Vector3 at)
		{
			shooter.transform.position = from;
			shooter.transform.rotation = Quaternion.LookRotation(at - from);
			target.transform.position = at;
			target.transform.rotation = Quaternion.LookRotation(from - at);
		}
	}
}
