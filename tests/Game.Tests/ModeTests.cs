// The game modes on the map scenes, each started as the lobby leaves it (the characters in their slots, the mode and
// its rules chosen): the rule that decides each mode's winner, played through the map's own objects (hills, pickups,
// bases), and the map props a player rests on (jump pad, fall catcher, elevator, vent).
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Each test calls StartMatch with a map, a mode, a teams flag, an optional tweak of the mode's
	/// info, and the players' names. It places players with Stand and Ground, then reads scores,
	/// holders and the game state.
	/// </summary>
	public class ModeTests : GameRun
	{
		#region Objectives

		[Fact]
		public void TheHillScoresItsLoneHolderAndNobodyWhileContestedAndMovesOn()
		{
			// With crazyHillTicks at 5 the hill moves on within the 5.6 s of waits below, which
			// the last asserts check.
			Player[] players = StartMatch("Museum", Mode<KingOfTheHill>(), false, info => info.crazyHillTicks = 5, "Alice", "Bob");
			Player alice = players[0], bob = players[1];
			Hill hill = HillManager.Instance.Hill;

			Stand(alice, hill.transform.position);
			// 2.1 s alone on the hill gives 2 points: one for each whole second held.
			Run("wait 2.1");
			Assert.Equal(2, alice.score);
			// One unit right of the centre Bob is still on the hill, so it is contested and Alice
			// stays at 2.
			Stand(bob, hill.transform.position + Vector3.right);
			Run("wait 2");
			Assert.True(hill.Contested);
			Assert.Equal(2, alice.score);
			Assert.Equal(0, bob.score);

			Run("wait 1.5");
			// The hill is replaced by another object, and the old one is deactivated.
			Assert.NotSame(hill, HillManager.Instance.Hill);
			Assert.True(HillManager.Instance.Hill.Active && !hill.Active);
		}

		[Fact]
		public void TheFunScoresWhileHeldAndOnlyItsHolderScoresKills()
		{
			Player[] players = StartMatch("Garden", Mode<CaptureTheFun>(), false, null, "Alice", "Bob", "Carl");
			Player alice = players[0], bob = players[1], carl = players[2];
			CaptureTheFunController fun = CaptureTheFunController.Instance;
			Assert.True(fun.Pickup[0].gameObject.activeSelf);

			// Ground drops the pickup's height to zero, so Stand puts her feet on the floor under
			// it.
			Stand(alice, Ground(fun.Pickup[0].transform.position));
			// F picks the fun up for 1 point; 2.05 s of holding adds 2, giving 3.
			Run("wait 0.1", "press F", "wait 2.05");
			Assert.Same(alice, fun.WithWeapon[0]);
			Assert.True(alice.Weapon.Pickup);
			Assert.Equal(1 + 2, alice.score);

			// Bob's kill of the holder scores nothing, and the fun falls where she fell, her pickup point taken back.
			alice.GotHit(bob, alice.Position, true);
			// GotHit with true kills at once, so the scores are read straight away: Bob gets
			// nothing, and Alice goes from 3 to 2.
			Assert.Equal(0, bob.score);
			Assert.Equal(2, alice.score);
			Assert.Null(fun.WithWeapon[0]);
			Run("wait 0.1");
			Assert.True(fun.Pickup[0].gameObject.activeSelf);

			Stand(bob, Ground(fun.Pickup[0].transform.position));
			Run("wait 0.1");
			// Interact is called directly here instead of pressing F.
			bob.PlayerInteractManager.Interact();
			Assert.Same(bob, fun.WithWeapon[0]);
			carl.GotHit(bob, carl.Position, true);
			// 1 for the pickup plus killScore for killing Carl while holding the fun.
			Assert.Equal(1 + GameSystem.gameMode.info.killScore, bob.score);
		}

		[Fact]
		public void CoinsScoreOnTouchAndTheRichestWinsAtTheTimeLimit()
		{
			// A timeLimit of 5 lets the 5.2 s of waits reach PreGameOver.
			Player[] players = StartMatch("Museum", Mode<CoinBattle>(), false, info => info.timeLimit = 5, "Alice", "Bob");
			Player alice = players[0];
			CaptureTheFunController coins = CaptureTheFunController.Instance;
			// The Museum's coin mode starts with 12 active coins.
			Assert.Equal(12, coins.Pickup.Count(c => c.gameObject.activeSelf));

			Stand(alice, Ground(coins.Pickup[0].transform.position));
			Run("wait 0.2");
			// Touching a coin is enough; no key is pressed, and the 0.2 s wait already gives
			// pickupWorth.
			Assert.Equal(GameSystem.gameMode.info.pickupWorth, alice.score);
			Assert.Equal(GameSystem.GameState.MainGame, GameSystem.Instance.state);

			Run("wait 5");
			Assert.Equal(GameSystem.GameState.PreGameOver, GameSystem.Instance.state);
			// Alice, the only one who scored, is the winner at the time limit.
			Assert.Same(alice, GameSystem.Instance.Winner);
		}

		[Fact]
		public void ABombArmedInAnEnemyBaseExplodesScoresAndPutsItsOwnerOut()
		{
			// A baseFuseDuration of 3 is what BombCountdown reads after arming, and it sets the
			// 3.1 s wait before the explosion.
			Player[] players = StartMatch("Garden", Mode<BombAssault>(), false, info => info.baseFuseDuration = 3, "Alice", "Bob");
			Player alice = players[0], bob = players[1];
			CaptureTheFunController bombs = CaptureTheFunController.Instance;
			// With two players, Bombs[1] belongs to Bob, and only the first two bases are active.
			BombBase bobsBase = BaseManager.Bombs[1];
			Assert.Same(bob, bobsBase.Owner);
			Assert.True(bobsBase.gameObject.activeSelf && BaseManager.Bombs[0].gameObject.activeSelf && !BaseManager.Bombs[2].gameObject.activeSelf);

			Stand(alice, Ground(bombs.Pickup[0].transform.position));
			Run("wait 0.1", "press F", "wait 0.1");
			Assert.True(bombs.HasPickup(alice));
			Stand(alice, bobsBase.transform.position);
			// F is held on the enemy base for baseArmTime plus 0.2 s to arm it, and the bomb
			// leaves Alice.
			Run("wait 0.1", "hold F", "wait " + Seconds(GameSystem.gameMode.info.baseArmTime + 0.2f), "release F");
			Assert.Equal(3, bobsBase.BombCountdown);
			Assert.False(bombs.HasPickup(alice));

			// Carrying the bomb scored its pickup point; the explosion scores the base.
			Run("wait 3.1");
			// The total is pickupWorth for carrying the bomb plus baseDestroyScore for the
			// explosion.
			Assert.Equal(GameSystem.gameMode.info.pickupWorth + GameSystem.gameMode.info.baseDestroyScore, alice.score);
			// Its owner is out: with one player left standing, the round is over.
			Assert.False(bob.Alive);
			Assert.False(bobsBase.gameObject.activeSelf);
			// RoundNumber becomes 1 once the round has ended.
			Assert.Equal(1, GameSystem.Instance.RoundNumber);
		}

		[Fact]
		public void CratesArmThePlayersAndOnlyAKillOfTheTargetScores()
		{
			Player[] players = StartMatch("Museum", Mode<MurderMystery>(), false, null, "Alice", "Bob", "Carl");
			Player alice = players[0];
			MurderMystery mode = (MurderMystery)GameSystem.gameMode;
			// Players start unarmed, with a WeaponIndex of -1.
			Assert.Equal(-1, alice.Weapon.WeaponIndex);

			// Into a crate, facing it.
			WeaponCache crate = WeaponCacheManager.Instance.WeaponCaches[0];
			Assert.True(crate.gameObject.activeSelf);
			// The point is 0.9 units from the crate toward the world origin; the look direction is
			// flattened with Ground so that she faces the crate level.
			Vector3 front = crate.transform.position + (Vector3.zero - crate.transform.position).normalized * 0.9f;
			Stand(alice, Ground(front));
			alice.transform.rotation = Quaternion.LookRotation(Ground(crate.transform.position - front));
			Run("wait 0.5");
			Assert.Equal(crate.weapon, alice.Weapon.WeaponIndex);
			Stand(alice, Vector3.zero);

			// goals holds each player's target; wrong is the single player who is neither Alice
			// nor her target.
			MurderMystery.MurderGoal goal = mode.goals[alice];
			Player wrong = players.Single(p => p != alice && p != goal.targetPlayer);
			wrong.GotHit(alice, wrong.Position, true);
			Run("wait 0.1");
			Assert.Equal(0, alice.score);
			// A kill of the wrong player scores nothing and disarms the killer again.
			Assert.Equal(-1, alice.Weapon.WeaponIndex);

			// The goal is read again after the first kill instead of being reused.
			goal = mode.goals[alice];
			goal.targetPlayer.GotHit(alice, goal.targetPlayer.Position, true);
			Run("wait 0.1");
			Assert.Equal(goal.goalPoints, alice.score);
		}

		#endregion

		#region Kills that change sides, lives and rounds

		[Fact]
		public void TheJuggernautsKillerScoresAndTakesItOver()
		{
			Player[] players = StartMatch("Museum", Mode<Juggernaut>(), false, null, "Alice", "Bob", "Carl");
			// The mode makes one player the Juggernaut at the start, and IsJuggernaut finds that
			// player.
			Player juggernaut = players.Single(p => p.IsJuggernaut);
			Player[] others = players.Where(p => p != juggernaut).ToArray();

			// A kill between two non-Juggernauts scores 0; killing the Juggernaut scores 1 and
			// passes the role to the killer.
			others[0].GotHit(others[1], others[0].Position, true);
			Assert.Equal(0, others[1].score);
			others[1].GotHit(juggernaut, others[1].Position, true);
			Assert.Equal(1, juggernaut.score);
			juggernaut.GotHit(others[0], juggernaut.Position, true);
			Assert.Equal(1, others[0].score);
			Assert.True(others[0].IsJuggernaut);
			Assert.False(juggernaut.IsJuggernaut);
		}

		[Fact]
		public void TheInfectedTurnTheirVictimsAndTheRoundEndsWhenNoSurvivorIsLeft()
		{
			// Not in the lobby's list; the mode as the game defines it.
			Player[] players = StartMatch("Garden", new Infection(), false, null, "Alice", "Bob", "Carl");
			// The infected are marked by the same IsJuggernaut flag.
			Player infected = players.Single(p => p.IsJuggernaut);
			Player[] survivors = players.Where(p => p != infected).ToArray();

			survivors[0].GotHit(infected, survivors[0].Position, true);
			Assert.True(survivors[0].IsJuggernaut);
			// When one survivor is turned, the remaining survivor has 2 points; the round number
			// moves from 0 to 1 when that survivor is infected too.
			Assert.Equal(2, survivors[1].score);
			Assert.Equal(0, GameSystem.Instance.RoundNumber);
			survivors[1].GotHit(survivors[0], survivors[1].Position, true);
			Assert.Equal(1, GameSystem.Instance.RoundNumber);
		}

		[Fact]
		public void TheLastPlayerStandingScoresAndANewRoundBringsEveryoneBack()
		{
			Player[] players = StartMatch("Museum", Mode<Elimination>(), false, null, "Alice", "Bob", "Carl");
			Player alice = players[0], bob = players[1], carl = players[2];

			bob.GotHit(alice, bob.Position, true);
			carl.GotHit(alice, carl.Position, true);
			Run("wait 0.1");
			// Killing both others leaves Alice last standing, which gives her lastManStandingScore
			// and ends round 0; 3.5 s later everyone is back.
			Assert.Equal(GameSystem.gameMode.info.lastManStandingScore, alice.score);
			Assert.Equal(1, GameSystem.Instance.RoundNumber);
			Run("wait 3.5");
			Assert.True(bob.Alive && carl.Alive);
		}

		[Fact]
		public void AtTheRoundLimitTheLeadingTeamWinsTheMatch()
		{
			// Teams go by slot: Alice and Bob against Carl and Dan. With roundLimit 1, Carl
			// killing both opponents ends the whole match.
			Player[] players = StartMatch("Museum", Mode<Elimination>(), true, info => info.roundLimit = 1, "Alice", "Bob", "Carl", "Dan");
			Player alice = players[0], bob = players[1], carl = players[2];

			alice.GotHit(carl, alice.Position, true);
			bob.GotHit(carl, bob.Position, true);
			Run("wait 0.1");
			Assert.Equal(GameSystem.GameState.PreGameOver, GameSystem.Instance.state);
			Assert.Equal(carl.team, GameSystem.Instance.WinningTeam);
			Assert.Equal(carl.team, GameSystem.Instance.Winner.team);
		}

		[Fact]
		public void InTheBearpocalypseAFallGivesEveryoneElseAPoint()
		{
			// Not in the lobby's list (its bears come with the mutator, which the game keeps off); the mode as defined.
			Player[] players = StartMatch("Garden", new Bearpocalypse(), false, null, "Alice", "Bob", "Carl");
			// A null attacker stands for a fall, and every other player gets 1 point; a kill by
			// another player changes no score.
			players[0].GotHit(null, players[0].Position, true);
			Assert.Equal(new[] { 0, 1, 1 }, players.Select(p => p.score).ToArray());
			players[1].GotHit(players[2], players[1].Position, true);
			Assert.Equal(new[] { 0, 1, 1 }, players.Select(p => p.score).ToArray());
		}

		#endregion

		#region Props

		[Fact]
		public void TheJumpPadThrowsAPlayerOntoTheTerraceAndAFallOffTheMapCountsTheFallPenalty()
		{
			// A fallScore of -1 makes the fall visible as a score of -1.
			Player[] players = StartMatch("Garden", Mode<DeathMatch>(), false, info => info.fallScore = -1, "Alice", "Bob");
			Player alice = players[0];
			JumpPad pad = UnityEngine.Object.FindObjectOfType<JumpPad>();

			// At 0.2 s she is airborne; by 2.2 s she has landed on the terrace, at y 4.9 to 5.2
			// and x -16 to -12.5.
			Stand(alice, pad.transform.position);
			Run("wait 0.2");
			Assert.True(alice.Moveable.Airbourne);
			Run("wait 2");
			Assert.False(alice.Moveable.Airbourne);
			Assert.InRange(alice.Position.y, 4.9f, 5.2f);
			Assert.InRange(alice.Position.x, -16f, -12.5f);

			// On over the garden wall, and down.
			alice.transform.position = new Vector3(-18f, 5.05f, alice.Position.z);
			// Put at x -18 on the terrace height, she falls off the map within 3 s and dies with
			// the fall penalty.
			Run("wait 3");
			Assert.False(alice.Alive);
			Assert.Equal(-1, alice.score);
		}

		[Fact]
		public void TheElevatorLiftsAPlayerOntoTheBalconyAndTheVentBlowsOneAlong()
		{
			Player[] players = StartMatch("Museum", Mode<DeathMatch>(), false, null, "Alice", "Bob");
			Player alice = players[0], bob = players[1];

			// Alice is placed on the elevator, where the ground is 0.15 high, and Bob on the vent.
			// After 1 s Bob has been blown into the x range -6 to 16; after 9 s Alice is on the
			// balcony.
			Stand(alice, new Vector3(11.5f, 0.15f, -7f));
			Stand(bob, new Vector3(-8f, 0f, -15f));
			Run("wait 1");
			Assert.InRange(bob.Position.x, -6f, 16f);
			Run("wait 8");
			Assert.InRange(alice.Position.y, 4.9f, 5.3f);
			Assert.InRange(alice.Position.x, 13f, 16f);
		}

		[Fact]
		public void ABotRidesTheElevatorUpToAPlayerOnTheBalcony()
		{
			Player[] players = StartMatch("Museum", Mode<DeathMatch>(), false, null, "Alice", "BotBob");
			Player alice = players[0], bob = players[1];
			// Alice is on the balcony, at a height of 4 plus 1.05. The loop waits up to 15 s,
			// keeps Bob's highest y, and stops once it reaches 4.5.
			Stand(alice, new Vector3(15f, 4f, -10f));
			Stand(bob, new Vector3(-5f, 0f, 5f));

			float highest = 0f;
			for (int i = 0; i < 30 && highest < 4.5f; i++)
			{
				Run("wait 0.5");
				highest = Mathf.Max(highest, bob.Position.y);
			}
			Assert.InRange(highest, 4.5f, 5.5f);
			Assert.Equal("Traverse Elevator Complete", bob.GetComponent<AIPathFollower>().debugState);
		}

		#endregion

		/// <summary>Puts a player standing on the ground at a point.</summary>
		private static void Stand(Player player, Vector3 ground)
		{
			// 1.05 above the ground is where a standing player's position sits.
			player.transform.position = new Vector3(ground.x, ground.y + 1.05f, ground.z);
		}

		/// <summary>
		/// Ground sets y to zero and is used both for points and for look directions.
		/// </summary>
		private static Vector3 Ground(Vector3 above)
		{
			return new Vector3(above.x, 0f, above.z);
		}
	}
}
