// The ten weapons in a match: each kind kills a player in front of it (hitscan, flame, charge, projectiles), the
// weapon switch panel hands out the weapon picked at spawn (and, with free switching, at any time), crates arm the
// players who walk into them, and the clip refill of one-shot reloading.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class WeaponTests : GameRun
	{
		[Fact]
		public void EveryWeaponKillsAPlayerInFrontOfIt()
		{
			Player[] players = StartMatch("Garden", Mode<DeathMatch>(), false, info => info.score.score = 20, "Alice", "Bob");
			Player alice = players[0], bob = players[1];
			foreach (Weapon.Index weapon in Enum.GetValues(typeof(Weapon.Index)).Cast<Weapon.Index>().Where(i => i != Weapon.Index.Pickup))
			{
				alice.Weapon.SetWeapon((int)weapon);
				Run("wait 1.5");
				Assert.Equal(weapon, alice.Weapon.WeaponEnum);
				Assert.True(alice.Weapon.ShotReady, weapon + " is not ready");
				Assert.True(bob.Alive && !bob.HasSpawnProtection, weapon + ": Bob alive " + bob.Alive + ", protected " + bob.HasSpawnProtection);
				// The bear bomb's bear walks off as the charge starts and blows up where it is when the trigger is let go.
				bool bear = weapon == Weapon.Index.BearBomb;
				Place(alice, new Vector3(0f, 0f, -4f), bob, new Vector3(0f, 0f, bear ? 0f : 1f));
				int deaths = bob.deaths;

				// A charge weapon charges while the trigger is held and fires when it is let go.
				Run("hold Mouse0", bear ? "wait 0.6" : "wait 1", "release Mouse0", "wait 1.5");

				Assert.True(bob.deaths > deaths, weapon + " did not kill");
				Run("wait 5");
			}
		}

		[Fact]
		public void TheWeaponPickedOnTheSwitchPanelAtSpawnIsTheOneThePlayerGets()
		{
			Player[] players = StartMatch("Garden", Mode<DeathMatch>(), false, null, "Alice", "Bob");
			Player alice = players[0];
			PlayerGameScreen screen = UnityEngine.Object.FindObjectsOfType<PlayerGameScreen>().First(s => s.Player == alice);
			UILabel name = screen.GetComponentInChildren<WeaponSwitchPanel>().weaponName;
			Assert.Equal(Weapon.Index.Blunderbuss, alice.Weapon.WeaponEnum);
			Assert.True(NGUIScreen.IsVisible(name));

			// E steps the ring on (Q back), Space confirms; the panel then closes.
			Run("press E", "press E");
			Assert.Equal("(Q) Grenade launcher (E)", name.text);
			Assert.Contains(NGUIScreen.VisibleLabels(), l => l.Trim() == "(SPACE) Confirm");
			Run("press Q", "press Space", "wait 0.5");

			Assert.Equal(Weapon.Index.HobbyHorse, alice.Weapon.WeaponEnum);
			Assert.Equal("HobbyHorseCrosshair", screen.crosshairSprite.spriteName);
			Assert.False(NGUIScreen.IsVisible(name));
			// Outside the window the keys only say why nothing happens.
			Run("wait 5", "press E", "wait 0.5");
			Assert.Equal(Weapon.Index.HobbyHorse, alice.Weapon.WeaponEnum);
		}

		[Fact]
		public void WithFreeSwitchingThePanelSwitchesWeaponsAgainAndAgain()
		{
			Player[] players = StartMatch("Garden", Mode<DeathMatch>(), false,
				info => info.weaponSwapType = GameMode.GameModeInfo.WeaponSwapType.FreeSwitching, "Alice", "Bob");
			Player alice = players[0];

			Run("press E", "press Space", "wait 0.5");
			Assert.Equal(Weapon.Index.HobbyHorse, alice.Weapon.WeaponEnum);
			// Later in the match, back past the first weapon round to the last.
			Run("wait 10", "press Q", "press Q", "press Space", "wait 0.5");
			Assert.Equal(Weapon.Index.Wallhacker, alice.Weapon.WeaponEnum);
		}

		[Fact]
		public void InACratesModePlayersStartUnarmedAndTakeTheWeaponOfTheCrateTheyWalkInto()
		{
			Player[] players = StartMatch("Garden", Mode<DeathMatch>(), false,
				info => info.weaponSwapType = GameMode.GameModeInfo.WeaponSwapType.WeaponCrates, "Alice", "Bob");
			Player alice = players[0];
			Assert.Equal(-1, alice.Weapon.WeaponIndex);
			Assert.False(alice.Weapon.ShotReady);
			WeaponCache crate = WeaponCacheManager.Instance.WeaponCaches[0];
			Assert.True(crate.gameObject.activeInHierarchy);

			Vector3 at = crate.transform.position;
			alice.transform.position = new Vector3(at.x, 1.05f, at.z - 1.2f);
			alice.transform.rotation = Quaternion.LookRotation(Vector3.forward);
			Run("hold W", "wait 0.5", "release W", "wait 0.5");

			Assert.Equal(crate.weapon, alice.Weapon.WeaponIndex);
			Assert.True(alice.Weapon.ShotReady);
		}

		[Fact]
		public void CratesAllowingTwoWeaponsStillHoldFourDifferentOnes()
		{
			StartMatch("Garden", Mode<DeathMatch>(), false, info =>
			{
				info.weaponSwapType = GameMode.GameModeInfo.WeaponSwapType.WeaponCrates;
				info.weaponCrateMask = 1 << (int)Weapon.Index.Blunderbuss | 1 << (int)Weapon.Index.Crossbow;
			}, "Alice", "Bob");
			int[] weapons = WeaponCacheManager.Instance.WeaponCaches.Select(c => c.weapon).ToArray();
			Assert.Equal(4, weapons.Distinct().Count());
		}

		[Fact]
		public void InOneShotReloadingARefillOfAHalfEmptyClipGivesNoEndlessAmmo()
		{
			// One Shot with the revolver rifle (six rounds), as party mode may pick it: nobody reloads until all wait
			// for it or the refill time runs out.
			Player[] players = StartMatch("Garden", Mode<DeathMatch>(), false, info =>
			{
				info.oneShotReloading = true;
				info.weaponSwapType = GameMode.GameModeInfo.WeaponSwapType.NoSwitching;
				info.weaponMask = 1 << (int)Weapon.Index.RevolverRifle;
				info.oneShotTimer = 8f;
			}, "Alice", "Bob");
			Player alice = players[0];
			alice.transform.position = new Vector3(0f, 1.05f, -10f);
			alice.transform.rotation = Quaternion.LookRotation(Vector3.back);
			Assert.Equal(6, alice.Weapon.ShotsLoaded);

			for (int i = 0; i < 5; i++) Run("press Mouse0", "wait 0.6");
			Assert.Equal(1, alice.Weapon.ShotsLoaded);
			// The refill time runs out: the clip is filled up.
			Run("wait 7");
			Assert.Equal(6, alice.Weapon.ShotsLoaded);

			// Emptied again, the clip waits half-reloaded for the next refill.
			for (int i = 0; i < 6; i++) Run("press Mouse0", "wait 0.6");
			Run("wait 2.5");
			Assert.Equal(0, alice.Weapon.ShotsLoaded);
			Assert.True(alice.Weapon.NeedsReload);
		}

		[Fact]
		public void APooledCrossbowBeamHitsAsThePlayerWhoChargesIt()
		{
			Player[] players = StartMatch("Garden", Mode<DeathMatch>(), false, info => info.score.score = 20, "Alice", "Bob", "Carl");
			Player alice = players[0], bob = players[1], carl = players[2];
			// Bob holds every pooled crossbow model once and puts it away; Alice then gets one of his.
			for (int i = 0; i < 5; i++)
			{
				bob.Weapon.SetWeapon((int)Weapon.Index.Crossbow);
				Run("wait 0.2");
				bob.Weapon.SetWeapon((int)Weapon.Index.Blunderbuss);
				Run("wait 0.2");
			}
			alice.Weapon.SetWeapon((int)Weapon.Index.Crossbow);
			Run("wait 1.5");
			bob.transform.position = new Vector3(10f, 1.05f, 10f);
			Place(alice, new Vector3(0f, 0f, -4f), carl, new Vector3(3f, 0f, -4f));
			alice.transform.rotation = Quaternion.LookRotation(Vector3.forward);

			// The bolt flies off; Carl steps into the beam that trails it back to the crossbow.
			Run("hold Mouse0", "wait 1", "release Mouse0", "wait 0.05");
			carl.transform.position = new Vector3(0f, 1.05f, -2.5f);
			Run("wait 0.2");

			Assert.Equal(1, carl.deaths);
			Assert.Equal(1, alice.kills);
			Assert.Equal(0, bob.kills);
		}

		// ---------------------------------------------------------------- helpers

		/// <summary>Stands the shooter on the ground at one point looking straight at the target, who stands at another.</summary>
		private static void Place(Player shooter, Vector3 from, Player target, Vector3 at)
		{
			shooter.transform.position = from + new Vector3(0f, 1.05f, 0f);
			shooter.transform.rotation = Quaternion.LookRotation(at - from);
			shooter.Weapon.SetElevation(0f);
			target.transform.position = at + new Vector3(0f, 1.05f, 0f);
			target.transform.rotation = Quaternion.LookRotation(from - at);
		}
	}
}
