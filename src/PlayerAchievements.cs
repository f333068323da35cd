/*
 * Tracks one player's progress toward achievements over a round. The constructor hooks that
 * player's and weapon's events plus two static projectile events. It turns on level-specific
 * counters only on the matching level and leaves the others at values that switch them off (-1,
 * 16, float.MaxValue or true). Handlers update the counters, report progress through
 * DataPlatformWrapper and unlock through PlatformUtils.SetAchevement. Tick must be called
 * repeatedly for the air-time and standing-still checks, EndGame once at round end, and CleanUp to
 * detach the static events.
 */
using UnityEngine;

internal class PlayerAchievements
{
	private AchievementManager _manager;
	private Player _player;
	public readonly LobbyCharacter lobbyCharacter;
	/// <summary>
	/// Indexed by weapon index. A slot becomes true on the first kill with that non-pickup weapon.
	/// </summary>
	private bool[] _killsWithWeapons;
	/// <summary>
	/// Weapons held or used for kills this round. EndGame reduces this to one index, -1 for several
	/// weapons or -2 for none.
	/// </summary>
	private bool[] _weaponsUsed;
	private bool hasSuicided;
	private int multikillAtSuicide;
	private int grenadeShotsFired;
	private int _candleBehindKills;
	private int _killsThisClip;
	private float _totalHobbyCharge;
	private float _roundStartTime;
	/// <summary>
	/// float.MaxValue means no hobby-horse charge is being timed.
	/// </summary>
	private float _chargeStart = float.MaxValue;
	/// <summary>
	/// Killstreak at the moment the last shot was fired. Subtracting it from the current streak
	/// gives the kills from that shot.
	/// </summary>
	private int _multiAtShotFired = 0;
	private bool _shotThroughVent = false;
	private int _museumCenterKills = 0;
	/// <summary>
	/// Bits 0 to 3 mark the four colour zones where kills have been made. 16 means the check is off
	/// on this level or already finished.
	/// </summary>
	private int _helixKillMask;
	private bool _watchCustomHouseAirTime = false;
	private int _crossbowDirectHits = 0;
	/// <summary>
	/// -1 turns the count off, either on other levels or once the achievement is earned.
	/// </summary>
	private int _movingPlatformKills = 0;
	/// <summary>
	/// Uses the same -1 convention as _movingPlatformKills.
	/// </summary>
	private int _bouncingKills = 0;
	private bool _wasReady = false;
	private Vector3 _tetherPos;
	/// <summary>
	/// Time the player last moved. float.MaxValue turns off the standing-still check, which only
	/// runs in Garden.
	/// </summary>
	private float _tetherTime = 0f;
	private bool _monitorSpinKill = false;
	private bool _hasFiredShot = false;
	private bool _hasGotKill = false;
	/// <summary>
	/// Starts true on every level except Temple, which turns the no-miss check off elsewhere.
	/// </summary>
	private bool _missedAShot = false;

	public PlayerAchievements(Player player, AchievementManager manager)
	{
		_player = player;
		_manager = manager;
		lobbyCharacter = player.LobbyCharacter;

		player.OnKill += OnKill;
		player.OnKillstreak += OnKillstreak;
		player.OnDeath += OnDeath;
		player.Weapon.OnChangeWeapon += SelectWeapon;
		player.Weapon.OnReload += OnReload;
		player.OnRespawn += OnRespawn;
		player.Weapon.OnShotReady += OnShotReady;

		WindTunnel.OnProjectileEnterVent += OnProjectileEnterVent;
		Projectile.OnProjectileHit += OnProjectileHit;
		// Both arrays are sized from the weapon list here and indexed by WeaponIndex afterwards.
		_killsWithWeapons = new bool[player.Weapon.weapons.Length];
		_weaponsUsed = new bool[player.Weapon.weapons.Length];
		_roundStartTime = Time.time;

		if (Application.loadedLevelName != "Helix")
		{
			_helixKillMask = 16;
		}

		_watchCustomHouseAirTime = Application.loadedLevelName == "CustomHouse";
		_tetherTime = Application.loadedLevelName == "Garden" ? Time.time : float.MaxValue;

		if (Application.loadedLevelName != "PodLand")
		{
			_movingPlatformKills = -1;
		}

		if (Application.loadedLevelName != "JumpParty")
		{
			_bouncingKills = -1;
		}

		if (Application.loadedLevelName == "Spin")
		{
			_monitorSpinKill = true;
		}

		if (Application.loadedLevelName != "Temple")
		{
			_missedAShot = true;
		}
	}

	private void OnProjectileHit(Projectile proj, Player victim)
	{
		// The event is static and fires for every projectile, so hits by other players'
		// projectiles are filtered out.
		if (proj.shooter != _player)
		{
			return;
		}

		if (_player.Weapon.UsingWeapon(Weapon.Index.Crossbow))
		{
			// Counts direct hits since the last shot or reload, both of which reset it. The second
			// hit unlocks the achievement.
			_crossbowDirectHits++;
			if (_crossbowDirectHits == 2)
			{
				PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.crossbow);
			}

			DataPlatformWrapper.SendAchievementMultikillClip(lobbyCharacter, _player.Weapon.WeaponIndex, _crossbowDirectHits);
		}
		else
		{
			YoyoProjectile yoyoProjectile = proj.GetComponent<YoyoProjectile>();
			if (yoyoProjectile != null && _player != victim && yoyoProjectile.IsReturning)
			{
				// The count is stored on the projectile, so it covers victims hit while that yoyo
				// returns. A self-hit is excluded.
				yoyoProjectile.ReturnKills++;
				if (yoyoProjectile.ReturnKills == 2)
				{
					PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.yoyo);
				}

				DataPlatformWrapper.SendAchievementMultikillClip(lobbyCharacter, _player.Weapon.WeaponIndex, yoyoProjectile.ReturnKills);
			}
		}
	}

	private void OnKill(Player killer, Player victim)
	{
		// A self-kill records the suicide for this life so OnKillstreak can reward it. If the
		// streak has already reached 3, the achievement is awarded here.
		if (killer == victim)
		{
			hasSuicided = true;
			multikillAtSuicide = _player.KillStreak;

			if (_player.KillStreak >= 2)
			{
				DataPlatformWrapper.SendMultiKill(lobbyCharacter, multikillAtSuicide, _player.Weapon.WeaponIndex, hasSuicided, !_player.Alive);
			}

			if (_player.KillStreak >= 3)
			{
				PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.dangerClose);
			}
		}
		else if (killer != null)
		{
			_hasGotKill = true;

			// Counts kills made while the killer is among the players of museumCenterHill. The
			// fifth kill unlocks the achievement.
			if (_manager.museumCenterHill != null && _manager.museumCenterHill.players.Contains(killer))
			{
				_museumCenterKills++;

				DataPlatformWrapper.SendAchievementMuseumKillProgress(lobbyCharacter, _museumCenterKills);
				if (_museumCenterKills == 5)
				{
					PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.museum);
				}
			}

			if (_helixKillMask != 16)
			{
				for (int i = 0; i < 4; i++)
				{
					Vector3 pos = killer.transform.position;
					// Positions below -20 are raised by 50 before the zone test. For example, y =
					// -30 is tested at 20.
					if (pos.y < -20f)
					{
						pos.y += 50f;
					}

					// Each zone counts once. number is the count of set bits, so a mask of 0b0101
					// reports 2, and 15 means all four zones.
					if (_manager.colorZones.InArea(pos, i) && (_helixKillMask & 1 << i) == 0)
					{
						_helixKillMask |= 1 << i;

						int number = 0;
						for (int j = 0; j < 4; j++)
						{
							if ((_helixKillMask & 1 << j) != 0)
							{
								number++;
							}
						}

						DataPlatformWrapper.SendAchievementAreaKills(lobbyCharacter, number);
						if (_helixKillMask == 15)
						{
							PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.helix);
							_helixKillMask = 16; // Done
						}
					}
				}
			}

			// Counts kills made on a moving platform. The fifth unlocks the achievement and turns
			// the counter off.
			if (_movingPlatformKills > -1 && _player.Moveable.OnMovingPlatform)
			{
				_movingPlatformKills++;

				DataPlatformWrapper.SendAchievementLevelUnique(lobbyCharacter, _movingPlatformKills);
				if (_movingPlatformKills == 5)
				{
					PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.podland);
					_movingPlatformKills = -1; // Done
				}
			}

			// Counts kills made while airborne (FlightTime above 0). The third unlocks the
			// achievement and turns the counter off.
			if (_bouncingKills > -1 && _player.Moveable.FlightTime > 0f)
			{
				_bouncingKills++;

				DataPlatformWrapper.SendAchievementLevelUnique(lobbyCharacter, _bouncingKills);
				if (_bouncingKills == 3)
				{
					PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.jumpParty);
					_bouncingKills = -1; // Done
				}
			}

			if (_shotThroughVent)
			{
				DataPlatformWrapper.SendAchievementVentKill(lobbyCharacter, _player.PreviewKillstreakFromOnKill());
			}

			// Kills from the current shot are the previewed streak minus the streak when the shot
			// was fired. If the stored value is not below the preview, the streak has restarted,
			// so the stored value is zeroed. For example, stored 2 and preview 4 report 2, while
			// stored 3 and preview 1 report 1.
			if (_player.Weapon.UsingWeapon(Weapon.Index.Chefolet))
			{
				int multiKill = _player.PreviewKillstreakFromOnKill();

				if (_multiAtShotFired >= multiKill)
				{
					_multiAtShotFired = 0;
				}

				DataPlatformWrapper.SendAchievementChefMultikill(lobbyCharacter, multiKill - _multiAtShotFired);
			}

			// Counts every non-self kill since the last reload or respawn, whatever the weapon.
			// The weapon is checked only when the fourth kill arrives.
			_killsThisClip++;
			if (_killsThisClip == 4 && _player.Weapon.UsingWeapon(Weapon.Index.RevolverRifle))
			{
				PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.revolverRifle);
			}

			if (_player.Weapon.UsingWeapon(Weapon.Index.RevolverRifle))
			{
				DataPlatformWrapper.SendAchievementMultikillClip(lobbyCharacter, _player.Weapon.WeaponIndex, _killsThisClip);
			}

			if (_monitorSpinKill)
			{
				Vector3 victimDeath = victim.LastDeathPosition;
				// Awarded once, when the victim died within 1 unit of the origin horizontally and
				// less than 11 units from it vertically.
				if (Mathf.Abs(victimDeath.y) < 11f)
				{
					victimDeath.y = 0f;
					if (victimDeath.sqrMagnitude < 1f)
					{
						PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.spin);
						DataPlatformWrapper.SendAchievementLevelUnique(lobbyCharacter, 1);
						_monitorSpinKill = false;
					}
				}
			}

			// Pickup weapons and negative indices are ignored. Once every slot is true, the unlock
			// call repeats on each later kill.
			if (!_player.Weapon.Pickup && _player.Weapon.WeaponIndex >= 0)
			{
				_killsWithWeapons[_player.Weapon.WeaponIndex] = true;

				bool all = true;
				int nWeaponsKilled = 0;

				for (int i = 0; i < _player.Weapon.weapons.Length; i++)
				{
					if (!_killsWithWeapons[i])
					{
						all = false;
					}
					else
					{
						nWeaponsKilled++;
					}
				}

				DataPlatformWrapper.SendAchievementWeaponVariety(lobbyCharacter, nWeaponsKilled);
				if (all)
				{
					PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.variety);
				}
			}
		}

		// This sits outside the kill branch, so self-kills also mark the weapon as used.
		if (!_player.Weapon.Pickup && _player.Weapon.WeaponIndex >= 0)
		{
			_weaponsUsed[_player.Weapon.WeaponIndex] = true;
		}

		// Uses the killer's weapon and ignores height. "Behind" means the victim faces away from
		// the killer: with the killer at the origin and the victim at (0, 0, 5) facing +z, the dot
		// product is 5, so the kill counts.
		if (killer != null && victim != null && killer.Weapon.UsingWeapon(Weapon.Index.CandleStick))
		{
			Vector3 victimPos = victim.transform.position;
			Vector3 killerPos = killer.transform.position;
			Vector3 killerToVictim = victimPos - killerPos;
			killerToVictim.y = 0f;
			bool behind = Vector3.Dot(killerToVictim, victim.transform.forward) > 0f;

			if (behind)
			{
				_candleBehindKills++;
				if (_candleBehindKills == 3)
				{
					PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.candelabra);
				}

				DataPlatformWrapper.SendAchievementCandleFlankKills(lobbyCharacter, _candleBehindKills);
			}
		}
	}

	private void OnDeath(Player obj)
	{
		// Dying drops the charge being timed, so that time is never added to the total.
		_chargeStart = float.MaxValue;
	}

	private void OnShotReady(bool ready)
	{
		// A change from ready to not ready is treated as a shot being fired.
		if (!ready)
		{
			_shotThroughVent = false;

			if (_wasReady)
			{
				_multiAtShotFired = _player.KillStreak;

				// The previous shot counts as a miss if no kill came between it and this shot.
				if (_hasFiredShot && !_hasGotKill)
				{
					_missedAShot = true;
				}
				_hasFiredShot = true;
				_hasGotKill = false;

				if (_player.Weapon.UsingWeapon(Weapon.Index.GrenadeLauncher))
				{
					grenadeShotsFired++;
				}
			}

			// The vent flag and crossbow hit count reset on every not-ready call, even one not
			// preceded by a ready call.
			_crossbowDirectHits = 0;
		}

		_wasReady = ready;

		// Not ready starts a charge timing unless one began less than 10 s ago, and an older one
		// is restarted without adding its time. Otherwise, with the hobby horse equipped, the
		// elapsed time is added: not ready at t = 5 and ready at t = 7 adds 2.
		if (!ready && (_chargeStart > Time.time || _chargeStart + 10f < Time.time))
		{
			_chargeStart = Time.time;
		}
		else if (_player.Weapon.UsingWeapon(Weapon.Index.HobbyHorse))
		{
			if (_chargeStart < Time.time)
			{
				_totalHobbyCharge += Time.time - _chargeStart;
				_chargeStart = float.MaxValue;
			}
		}
	}

	private void OnReload(bool obj)
	{
		// A reload starts a new clip for both the revolver kill count and the crossbow hit count.
		_killsThisClip = 0;
		_crossbowDirectHits = 0;
	}

	private void OnProjectileEnterVent(Projectile projectile)
	{
		if (projectile.shooter == _player)
		{
			_shotThroughVent = true;
		}
	}

	private void OnKillstreak(int streak)
	{
		// A streak at or below the stored one means a new streak has begun, so the shot offset no
		// longer applies.
		if (streak <= _multiAtShotFired)
		{
			_multiAtShotFired = 0;
		}

		if (streak >= 2)
		{
			DataPlatformWrapper.SendMultiKill(lobbyCharacter, streak, _player.Weapon.WeaponIndex, hasSuicided, !_player.Alive);

			// Requires a suicide and a streak of 3 or more within the same life.
			if (streak >= 3 && hasSuicided)
			{
				PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.dangerClose);
			}

			// Requires the player to be dead without having suicided, while the bear bomb is the
			// current weapon.
			if (!hasSuicided && !_player.Alive && _player.Weapon.UsingWeapon(Weapon.Index.BearBomb))
			{
				PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.bearBomb);
			}

			if (GameSystem.gameMode is OneShot)
			{
				PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.oneShot);
			}

			if (_shotThroughVent)
			{
				PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.shafted);
			}

			// Four kills from one shot, for example a stored streak of 1 and a current streak of
			// 5.
			if (_player.Weapon.UsingWeapon(Weapon.Index.Chefolet) && streak - _multiAtShotFired == 4)
			{
				PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.chefolet);
			}
		}
	}

	private void SelectWeapon(WeaponAnimator newWeapon)
	{
		// Reads the index the player's weapon reports when the event fires, not newWeapon.
		if (!_player.Weapon.Pickup && _player.Weapon.WeaponIndex >= 0)
		{
			_weaponsUsed[_player.Weapon.WeaponIndex] = true;
		}
	}

	private void OnRespawn(Player player)
	{
		// Respawning restarts the standing-still timer only while that check is still active.
		if (_tetherTime < float.MaxValue)
		{
			_tetherTime = Time.time;
		}

		// These values track a single life.
		hasSuicided = false;
		_killsThisClip = 0;
		_chargeStart = float.MaxValue;
	}

	public void EndGame()
	{
		Debug.Log("End Game Achievements");

		// -2 means no weapon was used, an index means exactly one, and -1 means several. For
		// example, {0} gives 0 and {0, 3} gives -1.
		int weaponUsed = -2;

		for (int i = 0; i < _weaponsUsed.Length; i++)
		{
			if (_weaponsUsed[i])
			{
				if (weaponUsed == -2)
				{
					weaponUsed = i;
				}
				else
				{
					weaponUsed = -1;
				}
			}
		}

		// Round-win achievements go only to the winner, and only when EnoughPlayersForNextRound is
		// true.
		if (GameSystem.Instance.Winner == _player && GameSystem.EnoughPlayersForNextRound())
		{
			GameMode.GameModeInfo info = GameSystem.gameMode.info;
			bool useTeams = info.useTeams;

			// Requires weapon index 0 to be the only weapon used, no deaths, and free-for-all
			// DeathMatch.
			if (weaponUsed == 0 && _player.deaths == 0 && !useTeams && GameSystem.gameMode is DeathMatch)
			{
				PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.blunderbuss);
			}

			if (grenadeShotsFired >= 50 && GameSystem.gameMode is KingOfTheHill)
			{
				PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.grenadeLauncher);
			}

			if (GameSystem.gameMode is KingOfTheHill && grenadeShotsFired > 0)
			{
				DataPlatformWrapper.SendAchievementGrenadeBombardment(lobbyCharacter, grenadeShotsFired);
			}

			if (GameSystem.gameMode is MurderMystery && _player.deaths == 0 && !useTeams)
			{
				PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.murderMystery);
			}

			if (_player.deaths == 0 && !useTeams)
			{
				DataPlatformWrapper.SendAchievementPerfectRound(lobbyCharacter, weaponUsed);
			}

			if (Application.loadedLevelName == "Trifold")
			{
				// This check needs default settings: no kill worth more than 1 in DeathMatch or
				// OneShot, the default target score, and no points for suicides or falls. The
				// unlock then also needs a win in under 35 s.
				bool perfectRound = !((GameSystem.gameMode is DeathMatch || GameSystem.gameMode is OneShot) && info.killScore > 1);

				if (info.score.score != info.score.defaultScore)
				{
					perfectRound = false;
				}

				if (info.suicideScore > 0 || info.fallScore > 0)
				{
					perfectRound = false;
				}

				if (perfectRound)
				{
					if (Time.time - _roundStartTime < 35f)
					{
						PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.trifold);
					}

					DataPlatformWrapper.SendAchievementFastRoundWin(lobbyCharacter, Time.time - _roundStartTime);
				}
			}

			// No shot missed all round, checked only outside team modes.
			if (!_missedAShot && !useTeams)
			{
				DataPlatformWrapper.SendAchievementLevelUnique(lobbyCharacter, 1);
				PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.temple);
			}
		}


		Debug.Log("Hobby charge = " + _totalHobbyCharge + ", round duration = " + (Time.time - _roundStartTime - 4.5f));
		// Round duration leaves out the first 4.5 s. For example, 64.5 s after the start gives 60,
		// so the charge must exceed both 30 s and 10 s. This check runs for any player, winner or
		// not.
		if (_totalHobbyCharge > 0.5f * (Time.time - _roundStartTime - 4.5f) && _totalHobbyCharge > 10f)
		{
			PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.hobbyHorse);
		}
	}

	public float ChargeAmount()
	{
		// Fraction of the round, minus its first 4.5 s, spent charging. Within the first 4.5 s the
		// divisor is zero or negative.
		return _totalHobbyCharge / (Time.time - _roundStartTime - 4.5f);
	}

	public void Tick()
	{
		if (_player == null)
		{
			return;
		}

		// Unlocked at most once, after 10 s of flight while alive.
		if (_watchCustomHouseAirTime && _player.Moveable.FlightTime >= 10f && _player.Alive)
		{
			PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.customHouse);
			_watchCustomHouseAirTime = false;
		}

		if (_player.Moveable.FlightTime >= 3f && _player.Alive)
		{
			DataPlatformWrapper.SendAchievementAirTime(lobbyCharacter, _player.Moveable.FlightTime);
		}

		if (_tetherTime < float.MaxValue)
		{
			Vector3 pos = _player.transform.position;
			// Moving more than 1 unit from the anchor, or being dead, restarts the 60 s wait at
			// the current spot.
			if ((pos - _tetherPos).sqrMagnitude > 1f || !_player.Alive)
			{
				_tetherPos = pos;
				_tetherTime = Time.time;
			}
			else
			{
				if (Time.time - _tetherTime >= 60f)
				{
					// Turning the check off also stops the progress reports below, because
					// Time.time never exceeds float.MaxValue + 0.5.
					_tetherTime = float.MaxValue;
					PlatformUtils.SetAchevement(lobbyCharacter, AchievementManager.Achievement.garden);
					DataPlatformWrapper.SendCampingTime(lobbyCharacter, 60);
				}
			}

			// Progress is reported only after more than half a second of standing still.
			if (Time.time > _tetherTime + 0.5f)
			{
				DataPlatformWrapper.SendCampingTime(lobbyCharacter, Mathf.RoundToInt(Time.time - _tetherTime));
			}
		}
	}

	/// <summary>
	/// The static events hold a reference to this instance, so without this call its handlers keep
	/// running after the round.
	/// </summary>
	public void CleanUp()
	{
		WindTunnel.OnProjectileEnterVent -= OnProjectileEnterVent;
		Projectile.OnProjectileHit -= OnProjectileHit;
	}
}
