/*
 * Drives a bot player's aiming, firing and choice of where to go. Each Update picks the nearest
 * enemy within weapon range that it can see, turns and tilts the weapon toward that enemy with a
 * wandering offset, and may start a timed charge that is exposed through IsShootHeld and
 * WasShootPressed. The offset shrinks as the bot keeps the same target. GetGoalObject is called
 * from outside and picks a destination: a weapon crate, a spawnpoint, a murder-mystery target, a
 * bomb base, a pickup or the hill. It also sets _targetCrate and _ensureWeapon, which Update later
 * reads to face the crate and force the weapon. Difficulty comes from room settings in Awake and
 * may be replaced by the lobby character's override in Start or later; it scales the aim offset,
 * the shot delay and the spawn-protection grace.
 */
using System;
using System.Collections;
using UnityEngine;

public class AIWeaponHandler : MonoBehaviour
{
	public AIDifficulty difficulty { get; set; }

	/// <summary>
	/// Mean seconds before an aligned shot fires. An enum value of 0 gives 1s, 1 gives 0.55s and 2
	/// gives 0.1s. Update fires when deltaTime &gt; Random.value * this, so the chance per frame is
	/// about deltaTime divided by this delay.
	/// </summary>
	private float AverageShootDelay { get { return 1f - (int)difficulty * 0.45f; } }

	private Moveable _moveable;
	private Player _player;

	/// <summary>
	/// A horizontal random-walk vector that Update adds to the enemy's position to make aim
	/// imprecise.
	/// </summary>
	private Vector3 _lookConfusion = Vector3.forward;
	private float _lookConfusionAmount {
		// With uncertainty at 1, an enum value of 0 gives an offset of 8.5 units, 1 gives 4.25
		// units and 2 gives none.
		get { return (8.5f - (int)difficulty*4.25f) * _uncertainty; }
	}
	private Vector3 _moveConfusion = Vector3.forward;
	public Vector3 MoveConfusion {
		// Same random walk scaled by (2 - difficulty) and by the current uncertainty, so it fades
		// as the bot locks on.
		get { return _moveConfusion * (2-(int)difficulty*1) * _uncertainty; }
	}
	public Vector3 RawMoveConfusion {
		get { return _moveConfusion; }
	}

	/// <summary>
	/// Read in Update when there is no target: if the bot moves backward, its velocity is mirrored
	/// so it keeps looking ahead rather than behind.
	/// </summary>
	public bool IsInBackPedal;

	private Player _lastTarget;
	/// <summary>
	/// Starts at 1 on respawn or on a target change and decays toward a floor of 0.1 while the
	/// target stays the same.
	/// </summary>
	private float _uncertainty = 1f;
	
	private PlayerInput _playerInput;

	/// <summary>
	/// The shot is held until this time; the Random.Range charge length set at fire time decides
	/// how long the weapon charges.
	/// </summary>
	private float _chargeEndTime;
	private float _lastShotTime;

	private WeaponCache _targetCrate;
	private int _ensureWeapon;
	/// <summary>
	/// A value of -1 or less means no forced weapon swap is pending; GetGoalObject sets a positive
	/// time when the bot reaches a crate.
	/// </summary>
	private float _ensureWeaponTime = -1f;

	private MurderMystery _murderMystery;
	private AIPathFollower _aiPathFollower;

	public bool IsShootHeld {
		// True only during the charge window and never during PreGameOver.
		get { return Time.time < _chargeEndTime && !(GameSystem.Instance.state == GameSystem.GameState.PreGameOver); }
	}
	
	public bool WasShootPressed {
		// Becomes true as soon as the charge window has passed, including right after StopCharge
		// sets it to 0.
		get { return Time.time > _chargeEndTime && !(GameSystem.Instance.state == GameSystem.GameState.PreGameOver); }
	}
	
	public float Uncertainty { get { return _uncertainty; } }

	protected void Awake()
	{
		_moveable = GetComponent<Moveable>();
		_player = GetComponent<Player>();
		_playerInput = GetComponent<PlayerInput>();
		// Registers itself on PlayerInput so that component can reach this handler.
		_playerInput.AIWeaponHandler = this;
		_aiPathFollower = GetComponent<AIPathFollower>();

		difficulty = RoomSetting.GetProperty(RoomSetting.Setting.BotDifficulty, AIDifficulty.Easy);
	}

	protected void Start()
	{
		// The lobby character may not be assigned yet, so WaitForLobbyPlayer polls for it and
		// applies the same override later.
		if (_player.LobbyCharacter != null) {
			AIDifficulty difficultyOverride = _player.LobbyCharacter.botDifficultyOverride;
			if (difficultyOverride != AIDifficulty.UseDefault) {
				this.difficulty = difficultyOverride;
			}
			Debug.Log("Set AI difficulty to " + this.difficulty);
		} else {
			StartCoroutine(WaitForLobbyPlayer());
		}

		// The bot always takes any interaction that becomes available.
		_player.PlayerInteractManager.OnInteractionChanged += interaction => {
			if (interaction != PlayerInteractManager.Interaction.None) {
				_player.PlayerInteractManager.Interact();
			}
		};
		
		_player.OnRespawn += OnRespawn;

		// A goal may already be assigned before Start runs, so it is handled right away as well as
		// through the event.
		_murderMystery = GameSystem.gameMode as MurderMystery;
		if (_murderMystery != null) {
			_murderMystery.OnNewGoal += OnNewGoal;
			if (_murderMystery.goals.ContainsKey(_player)) {
				OnNewGoal(_player, _murderMystery.goals[_player]);
			}
		}
		// Runs the respawn logic once for the initial spawn, which resets uncertainty and may pick
		// a weapon.
		OnRespawn(_player);
	}
	
	private void OnNewGoal(Player player, MurderMystery.MurderGoal goal) {
		if (_player.Alive) {
			// The coroutine runs on GameSystem rather than on this component, which is why
			// ShowClues checks _player for null after each wait.
			GameSystem.Instance.StartCoroutine(ShowClues());
		}
	}
	
	/// <summary>
	/// Shows the clue after 0.1 to 0.5 seconds and hides it again 0.8 to 1.3 seconds later.
	/// </summary>
	private IEnumerator ShowClues() {
		yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.5f));
		if (_player != null) {
			MurderMysteryController.PlayerShowClue(_player, true, true);
		}
		
		yield return new WaitForSeconds(UnityEngine.Random.Range(0.8f, 1.3f));
		if (_player != null) {
			MurderMysteryController.PlayerShowClue(_player, false, true);
		}
	}
	
	private IEnumerator WaitForLobbyPlayer()
	{
		while (_player.LobbyCharacter == null) {
			yield return null;
		}
		AIDifficulty difficultyOverride = _player.LobbyCharacter.botDifficultyOverride;
		if (difficultyOverride != AIDifficulty.UseDefault) {
			this.difficulty = difficultyOverride;
		}
		Debug.Log("Set AI difficulty to " + this.difficulty);
	}
	
	protected void Update()
	{
		Player closestPlayer = null;
		float distance = float.MaxValue;

		// Both confusion vectors drift by a random step scaled by 3 per second, are flattened to
		// the horizontal plane and are passed through ClampMagnitude(1).
		_lookConfusion += UnityEngine.Random.onUnitSphere * Time.deltaTime * 3f;
		_lookConfusion.y = 0f;
		_lookConfusion = _lookConfusion.ClampMagnitude(1f);
		
		_moveConfusion += UnityEngine.Random.onUnitSphere * Time.deltaTime * 3f;
		_moveConfusion.y = 0f;
		_moveConfusion = _moveConfusion.ClampMagnitude(1f);

		// Weapons whose animator goes through walls skip the line-of-sight raycast below.
		bool gothroughwalls = _player.Weapon.Animator != null && _player.Weapon.Animator.goThroughWalls;

		float weaponrange = _player.PlayerProperties.weapon.maxRange;
		// Range is raised to at least 4 so bots with short weapons still react to nearby enemies.
		if (weaponrange < 4) {
			weaponrange = 4;
		}

		// The distance is kept squared and compared with sqrMagnitude to avoid square roots.
		distance = weaponrange * weaponrange;
		
		foreach (Player player in GameSystem.Instance.players) {
			if (player == null) continue;
			if (!player.Alive || player == _player || PlayerHasSpawnProtection(player)) continue;
			
			// In juggernaut modes only players with the opposite juggernaut status count as
			// enemies; in team modes teammates are skipped.
			if (GameSystem.gameMode.info.juggernautCount > 0 && player.IsJuggernaut == _player.IsJuggernaut) continue;
			if (GameSystem.gameMode.info.useTeams && player.team == _player.team) continue;

			Vector3 difference = player.transform.position - transform.position;
			// The component along GravityDirection is added once more. With a unit gravity vector,
			// height counts double: 3 units across and 2 up gives 3²+4² = 25.
			difference += _moveable.GravityDirection * Vector3.Dot(_moveable.GravityDirection, difference);
			float localdistance = difference.sqrMagnitude;
			
			// Check raycast occlusion
			if (localdistance < distance) {
				// Layer mask 1 is Unity's Default layer; a hit there blocks this enemy.
				if (!gothroughwalls && Physics.Raycast(transform.position, player.transform.position - transform.position, Mathf.Sqrt(localdistance), 1))
					continue;
				
				closestPlayer = player;
				distance = localdistance;
			}
		}

		// While the bot is itself spawn-protected, it targets no one.
		if (_player.HasSpawnProtection) {
			closestPlayer = null;
		}

		// A new target, including losing one to null, resets aim noise to full.
		if (closestPlayer != _lastTarget) {
			_lastTarget = closestPlayer;
			_uncertainty = 1f;
		} else 
		{
			// In OneShot mode uncertainty only decays within 4 units. Example: a target 6 units
			// away at difficulty 0 loses 0.4/6 ≈ 0.067 per second, so falling from 1 to 0.1 takes
			// about 13.5s; at difficulty 2 the rate is 1.4/6 and it takes about 3.9s.
			if (!(GameSystem.gameMode is OneShot) || distance < 4f*4f) {
				_uncertainty -= Time.deltaTime / Mathf.Max(Mathf.Sqrt(distance), 3f) * (0.4f + (int)difficulty * .5f);
				_uncertainty = Mathf.Max(_uncertainty, 0.1f);
			}
		}

		// An unarmed bot aims at nothing and looks along its movement instead.
		if (_player.Weapon.WeaponIndex == -1) {
			closestPlayer = null;
		}

		Vector3 targetPosition;
		if (closestPlayer == null) {
			Vector3 vel = _moveable.Velocity;
			if (IsInBackPedal && Vector3.Dot(vel, transform.forward) < 0)
				vel = -vel;
			targetPosition = transform.position + vel + transform.forward * 0.4f;
		} else {
			targetPosition = closestPlayer.transform.position + _lookConfusion*_lookConfusionAmount;
		}
		#region horizontal lookass

		// When unarmed, a target crate within 4 units replaces the look target.
		Transform targetCrate = null;
		if (_player.Weapon.WeaponIndex == -1 && _targetCrate != null) {
			if ((_targetCrate.transform.position - transform.position).sqrMagnitude < 4*4) {
				targetCrate = _targetCrate.transform;
			} 
		}
		
		if (targetCrate != null) {
			targetPosition = targetCrate.position;
		}
		
		Vector3 targetDisplacement = transform.InverseTransformDirection(targetPosition - transform.position);
		// x/|z| is the tangent of the horizontal bearing in local space; the 0.01 floor avoids
		// dividing by zero when the target is level with the bot.
		float flatness = targetDisplacement.x / Mathf.Max(0.01f, Mathf.Abs(targetDisplacement.z));
		
		// A target almost straight behind would give nearly zero turn, so at least 0.05 is forced.
		// Mathf.Sign(0) returns 1, so an exact zero turns one fixed way.
		if (Mathf.Abs(flatness) < 0.05f && targetDisplacement.z < 0) {
			flatness = Mathf.Sign(flatness) * 0.05f;
		}
		
		// Turn rate in degrees per second, capped at 100 when idle and 250 with an enemy. Example:
		// flatness 0.2 gives 0.6 × 250 = 150.
		float flatturnamount = Mathf.Clamp(flatness * 3f, -1f, 1f) * (closestPlayer == null ? 100 : 250);
		if (_playerInput.slowLook) {
			flatturnamount = Mathf.Clamp(flatturnamount, -_playerInput.slowLookAmount, _playerInput.slowLookAmount);
		}
		_moveable.LookRelative(flatturnamount * Time.deltaTime);
		
		#endregion
		#region vertical lookass
		// With no enemy and no crate, elevation aims at a point straight ahead so the weapon
		// levels out.
		if (closestPlayer == null && targetCrate == null)
			targetPosition = transform.position + transform.forward;
		
		// Elevation is driven by how far the target lies along the weapon's up axis: a dot of 0.1
		// gives -27. The sign is flipped when the target is behind the look direction.
		float angle = 270f * -Vector3.Dot(_player.Weapon.lookTransform.up, (targetPosition - transform.position).normalized);
		
		if (Vector3.Dot(_player.Weapon.lookTransform.forward, targetPosition - transform.position) < 0) {
			angle *= -1;
		}
		
		if (_playerInput.slowLook) {
			angle = Mathf.Clamp(angle, -_playerInput.slowLookAmount, _playerInput.slowLookAmount);
		}
		
		_player.Weapon.ElevationInput(angle * Time.deltaTime);
		#endregion
		// Each enemy gets its own roll this frame, so several enemies raise the odds of firing.
		if (_player.Weapon.WeaponIndex != -1 && _player.Weapon.ShotReady) {
			foreach (Player player in GameSystem.Instance.players) {
				if (player == null) continue;
				if (player == _player || !player.Alive || PlayerHasSpawnProtection(player))
					continue;

				if (GameSystem.gameMode.info.juggernautCount > 0 && player.IsJuggernaut == _player.IsJuggernaut) continue;
				if (GameSystem.gameMode.info.useTeams && player.team == _player.team) continue;

				bool dreamcrusher = difficulty == AIDifficulty.Dreamcrusher;
				
				// Dreamcrusher always counts as aligned. Otherwise only the chosen target counts,
				// and only when both bearing and elevation errors are tiny.
				bool trueMatch = dreamcrusher || 
					(player == closestPlayer && Mathf.Abs(flatness) < 0.1f && Mathf.Abs(angle) < 0.05f);

				float truetrueUncertainty = _uncertainty;
				// Wallhacker fires randomly more readily; HobbyHorse multiplies by 10 when the
				// target is more than 2 units away or behind, which keeps the random-fire branch
				// below from triggering.
				if (_player.Weapon.WeaponEnum == Weapon.Index.Wallhacker) {
					truetrueUncertainty *= 0.75f;
				}
				
				if (_player.Weapon.WeaponEnum == Weapon.Index.HobbyHorse) {
					if (targetDisplacement.sqrMagnitude > 4f || targetDisplacement.z < 0) {
						truetrueUncertainty *= 10f;
					}
				}
				
				// Fires either on an aligned shot that WouldHit, with chance about
				// deltaTime/AverageShootDelay, or at random once uncertainty is below 0.8, with
				// chance min(dt, 0.1)/uncertainty. At 60 fps and uncertainty 0.5 that second
				// chance is about 3.3% per frame per enemy.
				if (
					((trueMatch && _player.Weapon.WouldHit(player, !dreamcrusher) && Time.deltaTime > UnityEngine.Random.value * AverageShootDelay) || 
					 (Mathf.Min(Time.deltaTime, 0.1f) > UnityEngine.Random.value * truetrueUncertainty) && truetrueUncertainty < 0.8f)) 
				{

					// Charge length defaults to 1 to 2 seconds; BearBomb can charge up to 5
					// seconds and Wallhacker at least 2.
					float minCharge = 1f;
					float maxCharge = 2f;
					
					switch (_player.Weapon.WeaponEnum)
					{
						case Weapon.Index.HobbyHorse:
						case Weapon.Index.Chefolet:
							break;
						case Weapon.Index.BearBomb:
							maxCharge = 5f;
							break;
						case Weapon.Index.Wallhacker:
							minCharge = 2f;
							break;
					}
					
					_chargeEndTime = Time.time + UnityEngine.Random.Range(minCharge, maxCharge);
					_player.Weapon.Shoot();
					_lastShotTime = Time.time;
				} else if (_player.Weapon.WeaponEnum == Weapon.Index.HobbyHorse && UnityEngine.Random.value < Time.deltaTime && !_aiPathFollower.TraversingSpecialPath) {
					// Randomly charge the hobbyhorse
					Vector3 displacement = _moveable.Velocity;
					displacement -= transform.up * Vector3.Dot(transform.up, displacement); // moving fast on the ground
					// Charges the hobby horse only when the ground-plane velocity points within
					// about 45° of facing (a dot above 0.7), and not while on a special path.
					if (Vector3.Dot(displacement.normalized, transform.forward) > 0.7f) {
						_chargeEndTime = Time.time + UnityEngine.Random.Range(1f, 2f);
						_player.Weapon.Shoot();
						_lastShotTime = Time.time;
					}
				}
			}
		} else if (_player.Weapon.WeaponEnum == Weapon.Index.BearBomb && _player.Weapon.Projectile != null && _player.Weapon.Projectile.CurrentProjectile != null) {
			// Bear grouping.
			int wouldHit = _player.Weapon.Projectile.CurrentProjectile.PreviewKills();
			// While a thrown bear previews kills, the chance to release grows with the kill count
			// and difficulty. Min only ever shortens the charge, to 2.3 - difficulty seconds from
			// now.
			if (wouldHit > 0 && UnityEngine.Random.value < Time.deltaTime * wouldHit * 2f * (1+(int)difficulty)) {
				_chargeEndTime = Mathf.Min(_chargeEndTime, Time.time + 2.3f - (int)difficulty);
			}
		}

		// Fires 0.5s after GetGoalObject found the bot at a crate; if a crate is still targeted
		// and the weapon differs, it is set directly, and then the pending state is cleared.
		if (_ensureWeaponTime > 0 && _ensureWeaponTime < Time.time) {
			// Ensure weapon sustains until we reach the target.
			if (_targetCrate != null && _player.Weapon.WeaponIndex != _ensureWeapon) {
				Debug.LogWarning("Ensuring weapon");
				_player.Weapon.SetWeapon(_ensureWeapon, false);
			}
			_ensureWeaponTime = -1f;
		}
	}
	
	protected void OnEnable()
	{
		// OnEnable runs after Awake, so _playerInput is already assigned; these flags are turned
		// off whenever the bot becomes active.
		_playerInput.forceForwardMovement = false;
		_playerInput.slowLook = false;
	}

	private void OnRespawn(Player p)
	{
		_uncertainty = 1;
		// Skipped in crate modes and for juggernauts; otherwise there is a 50% chance to re-roll
		// the weapon.
		if (GameSystem.gameMode.info.weaponSwapType != GameMode.GameModeInfo.WeaponSwapType.WeaponCrates &&
		    !_player.IsJuggernaut && UnityEngine.Random.value > 0.5f)
		{
			// Pick a random weapon, weighted by how good it is.
			int weapon = 0;
			// Weighted single-pass selection: each allowed weapon replaces the pick with
			// probability affinity/total, so the result is proportional to affinity. With
			// affinities 1 and 0.5 the second wins 0.5/1.5 = 1/3 of the time. If the mask allows
			// nothing, weapon 0 stays.
			float total = 0;
			for (int i=0; i<_player.Weapon.weapons.Length; i++) {
				if ((GameSystem.gameMode.info.weaponMask & (1 << i)) == 0)
					continue;
				
				float affinity = GetWeaponAffinity(i);
				total += affinity;
				if (UnityEngine.Random.value <= affinity / total) {
					weapon = i;
				}
			}
			
			_player.Weapon.SetWeapon(weapon, false);
		}
	}
	
	/// <summary>
	/// Checked in priority order, with the first match returning: crate hunting, reload retreat,
	/// melee range, murder target, bomb base, pickups, hill, weapon fallback. Example at difficulty
	/// 0 with Crossbow: confusion 2.2, engageRange 4.4+6 = 10.4, and confusion is then halved to
	/// 1.1.
	/// </summary>
	public Transform GetGoalObject(Player closestPlayer, out float confusion, out float engageRange)
	{
		confusion = 2-(int)difficulty + 0.2f;
		if (IsShortRange(_player.Weapon.WeaponEnum)) {
			confusion *= Uncertainty;
		}
		
		engageRange = confusion * 2f;
		switch (_player.Weapon.WeaponEnum) {
			case Weapon.Index.Wallhacker:
			case Weapon.Index.RevolverRifle:
				engageRange += 8;
				break;
			case Weapon.Index.Crossbow:
				engageRange += 6;
				break;
			case Weapon.Index.Chefolet:
			case Weapon.Index.GrenadeLauncher:
			case Weapon.Index.Blunderbuss:
			case Weapon.Index.Yoyo:
				engageRange += 4;
				break;
			case Weapon.Index.BearBomb:
				engageRange += 3;
				break;
		}

		confusion /= 2f;
		MurderMystery gameMode = GameSystem.gameMode as MurderMystery;
		// Cleared on every call, so Update only faces a crate that the latest call chose.
		_targetCrate = null;
		int target = -1;
		
		if (gameMode != null && gameMode.goals.ContainsKey(_player)) {
			target = gameMode.goals[_player].targetWeapon;
		}
		
		// Weapon hunting!
		if (_player.Weapon.WeaponIndex == -1) {
			float closeness = float.MaxValue;
			WeaponCache closest = null;
			
			foreach (WeaponCache cache in WeaponCacheManager.Instance.WeaponCaches) {
				// Crates whose weapon scores below the current weapon's affinity are ignored.
				if ((target == _player.Weapon.WeaponIndex && target != -1) || GetWeaponAffinity(_player.Weapon.WeaponIndex) > GetWeaponAffinity(cache.weapon)) {
					continue;
				}
				
				float dist = (transform.position - cache.transform.position).magnitude;
				// Dividing by affinity favours better weapons. A crossbow 10 away scores 10 and a
				// grenade launcher 6 away scores 12, so the crossbow wins.
				dist /= GetWeaponAffinity(cache.weapon);
				
				if (cache.weapon == target) {
					if (Time.time - GameSystem.Instance.GameStartTime < 5f) {
						// In the first 5 seconds of a game the murder-goal weapon always wins;
						// after that its score is halved.
						dist = -1; // Optimization
					} else {
						dist /= 2f; // Slight optimization towards target
					}
				}
				
				if (dist < closeness) {
					closeness = dist;
					closest = cache;
				}
			}
			_targetCrate = closest;
			if (closest != null) {
				
				// Within 1.8 units, schedules the forced swap 0.5s later, only once per weapon, so
				// repeat calls don't push the time back.
				if ((transform.position - closest.transform.position).sqrMagnitude < 1.8f*1.8f) {
					if (_ensureWeapon != closest.weapon || _ensureWeaponTime <= 0) {
						_ensureWeaponTime = Time.time + 0.5f;
						_ensureWeapon = closest.weapon;
					}
				}
				
				confusion = 0f;
				engageRange = 0f;
				return closest.transform;
			}
		}
		
		// While a one-shot weapon reloads, the bot retreats to the safest spawnpoint and its aim
		// noise resets.
		if (GameSystem.gameMode.info.oneShotReloading && !_player.Weapon.ShotReady) {
			confusion = 0f;
			engageRange = 0f;
			_uncertainty = 1f;
			return GameSystem.Instance.GetSafestSpawnpoint(_player.team, _player, false).transform;
		}
		
		// Short-range weapons within 3 units return no goal object.
		if (closestPlayer != null && IsShortRange(_player.Weapon.WeaponEnum)) {
			if ((closestPlayer.transform.position - transform.position).sqrMagnitude < 3*3) {
				return null;
			}
		}
		
		if (gameMode != null && gameMode.goals.ContainsKey(_player)) {
			if (closestPlayer == null || (closestPlayer.transform.position - transform.position).sqrMagnitude > 3*3) {
				Player player = gameMode.goals[_player].targetPlayer;
				if (player != null) {
					return player.transform;
				}
			}
		}
		
		BombBase bomb = BaseManager.GetMyBase(_player);
		CaptureTheFunController controller = CaptureTheFunController.Instance;
		
		if (bomb != null) {
			bool someOneAlive = false;

			// A human counts as alive if they still have lives or are currently alive; bots are
			// ignored.
			foreach (Player player in GameSystem.Instance.players) {
				if (player == null || player.IsBot) continue;

				if (player.livesRemaining == 0 && !player.Alive) continue;
				someOneAlive = true;
			}

			bool underThreat = (bomb.BombProgress > 0 || bomb.BombCountdown > 0) && someOneAlive;
			// If I have the bomb or anyone on my team does.
			// or someone is diffusing my base.
			
			if (!underThreat) {
				foreach (Player player in bomb.players) {
					if (!bomb.IsFriendly(player) && controller.HasPickup(player)) {
						// attack only when someone has the pickup
						underThreat = true;
						break;
					}
				}
			}

			if (underThreat) {
				bool defend = false;

				if (!defend) {
					confusion = 0;
					engageRange = 0;
					return bomb.transform;
				}
			}

			// A carrier heads for the nearest other active base whose countdown has not started.
			if (controller.HasPickup(_player)) {
				float closeness = float.MaxValue;
				BombBase closest = null;
				
				foreach (BombBase _bomb in BaseManager.Bombs) {
					if (_bomb == bomb) continue;
					if (!_bomb.gameObject.activeSelf) continue;
					if (_bomb.BombCountdown > 0) continue;
					
					float dist = (transform.position - _bomb.transform.position).sqrMagnitude;
					if (dist < closeness) {
						closeness = dist;
						closest = _bomb;
					}
				}
				if (closest != null) {
					confusion = 0f;
					engageRange = 0f;
					return closest.transform;
				}
			}
		}
		
			// True when this bot does not carry a pickup, or when pickups are money; this block
			// runs whether or not the bot has a base.
			bool someonehaspickup = !controller.HasPickup(_player) || GameSystem.gameMode.info.pickupType == CaptureTheFunController.PickupType.Money;
			if (someonehaspickup && controller.Pickup != null && controller.Pickup.Length > 0) {
				// someOne has pickup go there
				float nearest = float.MaxValue;
				Transform closestTransform = null;
				
				foreach (Player player in GameSystem.Instance.players) {
					if (player == null) continue;
					if (player == _player || (GameSystem.gameMode.info.useTeams && player.team == _player.team))
						continue;
					if (controller.HasPickup(player)) {
						float distToPlayer = (transform.position - player.transform.position).sqrMagnitude;
						if (distToPlayer < nearest) {
							nearest = distToPlayer;
							closestTransform = player.transform;
						}
					}
				}

				for (int i=0; i < controller.Pickup.Length; ++i) {
					if (controller.WithWeapon[i] != null)
						continue;
					
					CaptureTheFunPickup p = controller.Pickup[i];
					if (!p.gameObject.activeSelf)
						continue;
					
					// Free pickups use squared distance × 0.49, so a loose pickup 10 away (49)
					// beats a carrier 8 away (64); confusion and range are zeroed only when a
					// pickup is chosen.
					float dist = (transform.position - p.transform.position).sqrMagnitude*0.7f*0.7f;
					if (dist < nearest) {
						nearest = dist;
						confusion = 0f;
						engageRange = 0f;
						closestTransform = p.transform;
					}
				}
				
				if (closestTransform != null)
					return closestTransform;
			}
		
		Hill hill = HillManager.Instance.Hill;
		if (hill != null && hill.supportsAI) {
			// Aim noise spans half the hill radius, so bots spread over the hill.
			confusion = hill.Radius * 0.5f;
			engageRange = 0f;
			return hill.transform;
		}
		
		// Final fallback: a BearBomb that is not ready retreats, Wallhacker always heads to the
		// safest spawnpoint, and otherwise null is returned.
		switch (_player.Weapon.WeaponEnum)
		{
			case Weapon.Index.BearBomb:
				if (!_player.Weapon.ShotReady) {
					confusion = 0f;
					engageRange = 0f;
					return GameSystem.Instance.GetSafestSpawnpoint(_player.team, _player, false).transform;
				}
				break;
			case Weapon.Index.Wallhacker:
				confusion = 0;
				engageRange = 0;
				return GameSystem.Instance.GetSafestSpawnpoint(_player.team, _player, false).transform;
		}
		
		return null;
	}

	private static bool IsShortRange(Weapon.Index weapon)
	{
		return weapon == Weapon.Index.CandleStick || weapon == Weapon.Index.HobbyHorse || weapon == Weapon.Index.Pickup;
	}

	private float GetWeaponAffinity(int weapon)
	{
		return GetWeaponAffinity((Weapon.Index)weapon);
	}
	
	private float GetWeaponAffinity(Weapon.Index weapon)
	{
		switch (weapon) {
			case Weapon.Index.Crossbow:
			case Weapon.Index.Blunderbuss:
			case Weapon.Index.CandleStick:
			case Weapon.Index.Wallhacker:
				return 1;
			case Weapon.Index.RevolverRifle:
				// Revolver rifle becomes less attractive at higher difficulty: 1 at an enum value
				// of 0 and 0.7 at 1.
				return 1 - (int)difficulty*0.3f;
			case Weapon.Index.BearBomb:
			case Weapon.Index.Chefolet:
			case Weapon.Index.GrenadeLauncher:
			case Weapon.Index.HobbyHorse:
				return 0.5f;
			case Weapon.Index.Pickup:
				return 1;
			case Weapon.Index.Yoyo:
				// Yoyos are only used when there's nothing else to attack
				return 0.01f;
			default:
				return 0.1f;
		}
	}
	
	public bool IsInteracting() {
		return true;
	}
	
	/// <summary>
	/// A freshly spawned enemy is ignored for a grace period: 4 seconds on Easy, 2.5 seconds on
	/// Hard and Dreamcrusher, 1 second otherwise.
	/// </summary>
	public bool PlayerHasSpawnProtection(Player player) {
		float spawnProtectionTime = 1;
		switch (difficulty) {
			case AIDifficulty.Easy:
				spawnProtectionTime = 4;
				break;
			case AIDifficulty.Hard:
				spawnProtectionTime = 2.5f;
				break;
			case AIDifficulty.Dreamcrusher:
				spawnProtectionTime = 2.5f;
				break;
		}
		return Time.time < player.LastSpawnTime + spawnProtectionTime;
	}

	public void StopCharge()
	{
		// Zero puts the charge end in the past, ending IsShootHeld and making WasShootPressed
		// true.
		_chargeEndTime = 0f;
	}
}
