// The Spin map, where SpinGravity turns gravity round a wheel, and the ragdolls a profile unlocks as it levels up:
// a walk round the wheel's end onto its underside and a respawn back on top; a won match whose level-up shows the
// unlocked ragdoll on the end screen, which the profile editor then lets the profile take.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SpinTests : GameRun
	{
		[Fact]
		public void GravityTurnsWithTheWheelAndARespawnedPlayerIsSetUprightAtOnce()
		{
			Player[] players = StartMatch("Spin", Mode<DeathMatch>(), false, null, "Alice", "Bob");
			Player alice = players[0], bob = players[1];
			// Alice on the top near the north end, walking north; Bob underneath at the south end.
			Put(alice, new Vector3(0f, 7.05f, 18f), Vector3.forward, Vector3.up);
			Put(bob, new Vector3(0f, -7.05f, -17f), Vector3.forward, Vector3.down);

			// Over the half-round end her gravity turns with her (its up points north on the way), and she comes out on
			// the underside upside down, standing on it.
			bool turnedNorth = false;
			Run("hold W");
			for (int i = 0; i < 20; i++)
			{
				Run("wait 0.25");
				turnedNorth |= alice.Moveable.GravityDirection.z > 0.9f;
			}
			Run("release W", "wait 0.5");
			Assert.True(turnedNorth);
			Assert.True(alice.Alive);
			Assert.True(alice.transform.position.y < -6.5f && alice.transform.position.z < 23.5f);
			Assert.True(Vector3.Angle(alice.Moveable.GravityDirection, Vector3.down) < 1f);
			Assert.True(Vector3.Angle(alice.transform.up, Vector3.down) < 5f);
			Assert.True(alice.Moveable.IsGrounded);

			// Killed there, she respawns where it is safest, far from Bob: on the top, her gravity set for it at once.
			Vector3 gravityAtRespawn = Vector3.zero;
			alice.OnRespawn += p => gravityAtRespawn = p.Moveable.GravityDirection;
			alice.GotHit(bob, alice.Position, true);
			Run("wait " + Seconds(GameSystem.gameMode.info.respawnTime + 0.5f));
			Assert.True(alice.Alive);
			Assert.True(alice.transform.position.y > 6.5f);
			Assert.Equal(Vector3.up, gravityAtRespawn);
			Assert.True(Vector3.Angle(alice.transform.up, Vector3.up) < 1f);
			Assert.DoesNotContain(Log, l => l.Contains("Exception"));
		}

		[Fact]
		public void AWinThatLevelsUpShowsTheUnlockedRagdollWhichTheProfileCanThenTake()
		{
			// One XP short of level 2, where the Skeleton unlocks; the match is won with one kill.
			Player[] players = StartMatch("Spin", Mode<DeathMatch>(), false, null, "Alice", "Bob");
			Player alice = players[0], bob = players[1];
			alice.LobbyCharacter.profile.levelProgress = LevelSlot.GetExpRequired(1) - 1;
			GameSystem.gameMode.info.score.score = 1;
			bob.GotHit(alice, bob.Position, true);

			EndGameScreen end = EndGameScreen.Instance;
			for (int i = 0; i < 200 && end.ragdollUnlockLabelSecondary.text == ""; i++) Run("wait 0.1");
			Assert.Equal("ALICE unlocked a new Ragdoll", end.ragdollUnlockLabelPrimary.text);
			Assert.Equal("Skeleton", end.ragdollUnlockLabelSecondary.text);
			Assert.Equal(2, Saved("Alice").level);

			// Back in the lobby, the slot's editor: the ragdoll row (the first) from random on to the Default, the Skeleton,
			// the Robot. The Robot (level 4) is still refused; the Skeleton is taken and saved.
			Run("press Escape", "press Return", "wait 2");
			Assert.Equal("Lobby", Application.loadedLevelName);
			Run("press LeftArrow", "press RightArrow", "press Return", "wait 0.5");
			CustomiseProfile editor = CustomiseProfile.Instance;
			UILabel ragdoll = Find<ProfileOptionsList>().ragdollSetting.GetComponent<OptionListSetting>().valueLabel;
			Run("press RightArrow", "press RightArrow", "press RightArrow");
			Assert.Equal("(PADLOCK) Robot", ragdoll.text);
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.5");
			Assert.True(editor.gameObject.activeSelf);
			Assert.Equal(-1, Saved("Alice").ragdoll);

			// The refusal's prompt closes back onto the row: Left → the Skeleton, which is saved.
			Run("press Return", "wait 0.5", "press LeftArrow");
			Assert.Equal("Skeleton", ragdoll.text);
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.5");
			Assert.False(editor.gameObject.activeSelf);
			Assert.Equal(1, Saved("Alice").ragdoll);
			Assert.Equal(1, LobbyCharacter.characters[0].Ragdoll);
		}

		/// <summary>The profile of that name as profiles/profiles.dat holds it (the game keeps its own list).</summary>
		private static Profile Saved(string name)
		{
			System.Collections.Generic.List<Profile> live = Profile.profiles;
			Profile.profiles = null;
			Profile.LoadProfiles();
			Profile saved = Profile.profiles.FirstOrDefault(p => p.name == name);
			Profile.profiles = live;
			return saved;
		}

		/// <summary>Puts a player standing at a point, looking the way given, with the up given.</summary>
		private static void Put(Player player, Vector3 at, Vector3 forward, Vector3 up)
		{
			player.transform.position = at;
			player.transform.rotation = Quaternion.LookRotation(forward, up);
		}
	}
}
