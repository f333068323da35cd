using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;

/// <summary>
/// One player of a match. Holds who the player is (slot, name, colour, team), its parts, its life
/// (alive, lives, respawn timing, spawn protection), its score and the events the HUD, the
/// announcer, the achievements and the bots listen to. A local human is driven from PlayerInput
/// here; bots drive Moveable and Weapon themselves and remote copies are driven by
/// NetworkedPlayer.
///
/// While dead the whole player object is inactive (Weapon and AIPathFollower rely on that), so the
/// death view and the respawn countdown live on a separate RespawnCamera object.
/// </summary>
public class Player : MonoBehaviour
{
	public enum MessageType
	{
		Juggernaut,
		Suicide,
		FriendlyFire,
		HillMoved,
		WrongTarget
	}

	/// <summary>
	/// Weapon models of player n sit on layer FirstWeaponLayer + n - 1, so each camera can leave the
	/// others' first-person weapons out.
	/// </summary>
	private const int FirstWeaponLayer = 9;
	private const int MaxPlayers = 8;
	/// <summary>
	/// Kills closer together than this make one multikill (KillStreak).
	/// </summary>
	private const float KillStreakWindow = 3f;
	private const float CampRadius = 3f;
	private const float CampTime = 10f;

	public event Action<Player> OnDeath;
	public event Action<Player> OnRespawn;
	public event Action<Player, Player> OnKill;
	public event Action<int> OnKillstreak;
	public event Action<Player, int, int> OnScoreChange;
	public event Action<Player, int> OnKilledWhilstScoring;
	public event Action OnGrabPickup;
	public event Action OnFoundCamping;
	public event Action OnStoppedCamping;
	public event Action OnColorsChanged;
	public event Action OnEliminated;
	public event Action<bool> OnSetActive;
	public event Action<bool> OnUseWeaponSwitch;
	public event Action<bool> OnControllerDisconnected;
	public event Action<bool> OnChangedJuggernautState;
	public event Action<string> OnInvertAimIngame;
	public event Action<string> OnCannotSwitchWeapon;
	public event Action<string> OnShowMessage;
	public event Action<float, bool> OnUpdateRespawnTimer;
	public event Action<int> OnWeaponSwitchIndication;

	/// <summary>
	/// The character models a dead player leaves behind; the profile's ragdoll indexes this.
	/// </summary>
	public RagdollInfo[] ragdolls;
	/// <summary>
	/// Seconds after a spawn in which shots and explosions pass through the player.
	/// </summary>
	public float spawnProtectionTime = 2f;

	public static bool SlowMoKillEffectEnabled { get; private set; }

	// Identity
	public LobbyCharacter LobbyCharacter { get; private set; }
	/// <summary>
	/// 1-based seat in GameSystem.players; it picks the screen quadrant and the weapon layer.
	/// </summary>
	public int playerNumber { get; set; }
	public string playerName { get; set; }
	public Color col { get; private set; } = Color.white;
	public int team { get; private set; }
	public bool IsBot { get { return LobbyCharacter != null && LobbyCharacter.isBot; } }
	public bool IsLocal { get { return NetView == null || NetView.IsLocal; } }
	public int VisualNumber { get { return FirstWeaponLayer + Mathf.Clamp(playerNumber - 1, 0, MaxPlayers - 1); } }
	public int NetworkOwner
	{
		get
		{
			if (NetworkManager.InRoom && NetView != null)
				return NetView.ownerId;
			return LobbyCharacter != null ? LobbyCharacter.PlayerID : 0;
		}
	}
	/// <summary>
	/// Set once this copy knows whose player it is: at once for a local player, from the owner's
	/// messages for a remote one.
	/// </summary>
	public bool HasRecievedInfo { get; private set; }
	public bool IAmARealPlayer { get { return LobbyCharacter != null && (IsLocal || HasRecievedInfo); } }

	// Life
	public bool Alive { get; private set; } = true;
	/// <summary>
	/// -1 means unlimited; a death takes one from a positive count, and 0 means out of the round.
	/// </summary>
	public int livesRemaining { get; set; } = -1;
	/// <summary>
	/// Seconds from death to respawn. -1 means not set yet: the first death takes the mode's
	/// respawnTime and each later one adds respawnTimeIncreaseOnDeath.
	/// </summary>
	public float RespawnTime { get; set; } = -1f;
	public bool JoinNextRound { get; set; }
	public Vector3 LastDeathPosition { get; private set; }
	public float LastSpawnTime { get; private set; }
	public bool HasSpawnProtection { get { return Alive && Time.time < LastSpawnTime + spawnProtectionTime; } }
	public Vector3 Position { get { return transform.position; } }
	public RespawnCamera RespawnCamera { get; private set; }

	// Scoring
	public int score { get; private set; }
	public int kills { get; set; }
	public int deaths { get; private set; }
	public float LastKillTime { get; private set; } = float.MinValue;
	public float LastScoreTime { get; private set; }
	/// <summary>
	/// Kills in quick succession; it reads 0 once KillStreakWindow has passed since the last one,
	/// and dying does not end it.
	/// </summary>
	public int KillStreak { get { return Time.time - LastKillTime <= KillStreakWindow ? _killStreak : 0; } }

	// State the game modes and the HUD set
	public bool NeedsReload { get { return !Alive || Weapon == null || Weapon.NeedsReload; } }
	public bool HasSeenWeaponSwitchOnce { get; set; }
	public bool IsJuggernaut
	{
		get { return _isJuggernaut; }
		set { SetJuggernautState(value); }
	}

	// Parts
	public Weapon Weapon { get { if (_weapon == null) _weapon = GetComponent<Weapon>(); return _weapon; } }
	public Moveable Moveable { get { if (_moveable == null) _moveable = GetComponent<Moveable>(); return _moveable; } }
	public PlayerInput PlayerInput { get { if (_playerInput == null) _playerInput = GetComponent<PlayerInput>(); return _playerInput; } }
	public PlayerInteractManager PlayerInteractManager { get { if (_interactManager == null) _interactManager = GetComponent<PlayerInteractManager>(); return _interactManager; } }
	public Camera Camera { get { if (_camera == null) _camera = GetComponentInChildren<Camera>(true); return _camera; } }
	/// <summary>
	/// The player's own values before any template: the lobby's movement speed and gravity.
	/// </summary>
	public PlayerProperties basePlayerProperties { get { EnsureProperties(); return _baseProperties; } }
	/// <summary>
	/// basePlayerProperties with every template applied in layer order (weapon, game mode, buffs).
	/// </summary>
	public PlayerProperties PlayerProperties { get { EnsureProperties(); return _properties; } }

	private NetView NetView { get { if (_netView == null) _netView = GetComponent<NetView>(); return _netView; } }

	private Weapon _weapon;
	private Moveable _moveable;
	private PlayerInput _playerInput;
	private PlayerInteractManager _interactManager;
	private Camera _camera;
	private NetView _netView;
	private Rigidbody _rigidbody;

	private PlayerProperties _baseProperties;
	private PlayerProperties _properties;
	private PlayerProperties _settingsProperties;
	private readonly List<PlayerProperties> _templates = new List<PlayerProperties>();

	private int _killStreak;
	private bool _isJuggernaut;
	private bool _delayRespawn;
	private Vector3? _potentialSpawn;
	private int _randomRagdoll = -1;
	private Ragdoll _visualRagdoll;
	private bool _winCamera;
	private bool _camping;
	private Vector3 _campAnchor;
	private float _campStart;

	protected void Awake()
	{
		_rigidbody = GetComponent<Rigidbody>();
		_camera = GetComponentInChildren<Camera>(true);
		LastSpawnTime = Time.time;
		_campAnchor = transform.position;
		_campStart = Time.time;
		EnsureProperties();
	}

	protected void Start()
	{
		SetCameraFOV(GraphicsOptions.FieldOfView);
		SetUpViewport();
		// On the spinning map gravity follows the wheel from the spawn on, not only once the match starts.
		SpinGravity.Register(this);
	}

	protected void OnDestroy()
	{
		if (RespawnCamera != null)
			Destroy(RespawnCamera.gameObject);
		if (_visualRagdoll != null)
			Destroy(_visualRagdoll.gameObject);
		if (GameSystem.Instance != null)
			GameSystem.Instance.PlayerWasDestroyed(this);
	}

	/// <summary>
	/// With the Ragdolls mutator a living player carries the body he leaves at his death (DropRagdoll) as a kinematic
	/// visual ragdoll, snapped to him each step with the velocity of his move.
	/// </summary>
	protected void FixedUpdate()
	{
		if (_visualRagdoll == null && MutatorManager.Active(Mutator.Ragdolls))
		{
			_visualRagdoll = NewRagdoll();
			if (_visualRagdoll == null)
				return;
			_visualRagdoll.kinematicVisualRag = true;
			_visualRagdoll.GetComponentInChildren<Rigidbody>().isKinematic = true;
			_visualRagdoll.SetColor(col);
		}
		if (_visualRagdoll != null)
			_visualRagdoll.SnapToPos(transform.position, transform.rotation, 1f / Time.fixedDeltaTime);
	}

	protected void Update()
	{
		UpdateCamping();

		// Only a local human is driven from its device; bots disable PlayerInput and remote copies
		// follow NetworkedPlayer.
		if (!IsLocal || PlayerInput == null || !PlayerInput.enabled || Moveable == null || Weapon == null)
			return;

		bool playing = GameSystem.Instance != null && GameSystem.Instance.state == GameSystem.GameState.MainGame;
		if (!playing || (PlayerInput.keyboard && QuadrantChatManager.Typing))
		{
			Moveable.SetDesiredInput(Vector2.zero);
			return;
		}

		Moveable.SetDesiredInput(PlayerInput.LeftStickVector());
		Vector2 look = PlayerInput.LookDelta();
		Moveable.LookRelative(look.x);
		Weapon.ElevationInput(look.y);

		if (PlayerInput.WasJumpPressed)
			Moveable.Jump();

		if (PlayerInput.WantsToShoot && Weapon.ShotReady)
			Weapon.Shoot();

		if (PlayerInput.WasInteractPressed)
		{
			// With nothing on offer, the interact button drops a carried pickup.
			if (PlayerInteractManager.CurrentInteraction == PlayerInteractManager.Interaction.None)
			{
				if (CaptureTheFunController.Instance != null)
					CaptureTheFunController.Instance.TryDropPickup(this);
			}
			else
				PlayerInteractManager.Interact();
		}
		else if (PlayerInput.WasInteractReleased
		         && (PlayerInteractManager.CurrentInteraction == PlayerInteractManager.Interaction.ArmBase
		             || PlayerInteractManager.CurrentInteraction == PlayerInteractManager.Interaction.DisarmBase))
			PlayerInteractManager.Release();

		// WeaponSwitchPanel does the switching when it may; outside those windows the press only
		// explains why nothing happens.
		if (PlayerInput.WasSwitchWeaponPressed && !PlayerInput.canSwitchWeapons && !FreeSwitching())
		{
			if (OnCannotSwitchWeapon != null)
				OnCannotSwitchWeapon(CannotSwitchWeaponText());
		}

		if (PlayerInput.WasInvertTogglePressed && LobbyCharacter != null)
		{
			LobbyCharacter.Inverted = !LobbyCharacter.Inverted;
			if (OnInvertAimIngame != null)
				OnInvertAimIngame(PlayerInput.EmotePrefix + (LobbyCharacter.Inverted ? ScriptLocalization.Menu_Lobby_PlayerSlot_InvertOn : ScriptLocalization.Menu_Lobby_PlayerSlot_InvertOff));
		}
	}

	#region Identity

	public void SetLobbyCharacter(int slot)
	{
		if (LobbyCharacter.characters == null || slot < 0 || slot >= LobbyCharacter.characters.Length)
			return;
		ApplyLobbyCharacter(LobbyCharacter.characters[slot]);
		if (NetworkManager.InRoom && IsLocal)
			NetView.RPC("RemoteSetLobbyCharacter", PhotonTargets.OthersBuffered, slot);
		// One joining the running match in a room is taken in by GameSystem.FixOverflow (the round's set-up places its
		// players itself).
		if (NetworkManager.InRoom && GameSystem.Instance != null && GameSystem.Instance.state != GameSystem.GameState.ShowObjective)
			GameSystem.Instance.overflowPlayers.Add(this);
	}

	/// <summary>Another machine's player learns its character (name and colour as its owner gives them) here and is taken
	/// in by GameSystem.FixOverflow, also in the match that a spectator who joined it watches (GameSystem.EnsureSetup).</summary>
	[RPC]
	protected void RemoteSetLobbyCharacter(int slot)
	{
		if (LobbyCharacter.characters == null || slot < 0 || slot >= LobbyCharacter.characters.Length)
			return;
		ApplyLobbyCharacter(LobbyCharacter.characters[slot]);
		SetPlayerNameAndColor(LobbyCharacter.characters[slot]);
		if (GameSystem.Instance == null)
			return;
		GameSystem.Instance.EnsureSetup();
		GameSystem.Instance.overflowPlayers.Add(this);
	}

	private void ApplyLobbyCharacter(LobbyCharacter character)
	{
		LobbyCharacter = character;
		team = character.team;
		HasRecievedInfo = true;
		_randomRagdoll = -1;
		if (PlayerInput != null)
			PlayerInput.SetInputDevice(character.Controller);
	}

	/// <summary>
	/// Swaps the character without touching team or device; used while a late joiner takes a slot
	/// at the end of a game.
	/// </summary>
	public void SetLobbyCharacterTempForJoinAtEndGame(LobbyCharacter character)
	{
		LobbyCharacter = character;
	}

	public void SetPlayerNameAndColor(LobbyCharacter character)
	{
		if (character == null)
			return;
		playerName = character.Name;
		col = character.color;
		team = character.team;
		if (Weapon != null)
			Weapon.SetColor(col);
		if (OnColorsChanged != null)
			OnColorsChanged();
	}

	public void SetPlayerNumber(int number)
	{
		playerNumber = number;
		if (Weapon != null)
			Weapon.UpdateWeaponLayer();
	}

	public void RecievedSomeInput()
	{
		HasRecievedInfo = true;
	}

	public void ControllerDisconnected(bool disconnected)
	{
		if (OnControllerDisconnected != null)
			OnControllerDisconnected(disconnected);
	}

	public void LevelUp()
	{
		// LevelSlot has already written the new level into the profile and plays the sound; the
		// player itself has nothing to change.
	}

	#endregion

	#region Properties

	private void EnsureProperties()
	{
		if (_properties != null)
			return;
		var info = GameSystem.gameMode != null ? GameSystem.gameMode.info : null;

		_baseProperties = new PlayerProperties(PlayerProperties.Layer.Base);
		_baseProperties.player.moveSpeed = Overwrite(info != null ? info.playerMovementSpeed : 1f);
		_baseProperties.player.gravity = Overwrite(info != null ? info.playerGravity : 1f);

		// The lobby's reload setting scales whatever the weapon sets, so it sits above the weapon
		// layer.
		_settingsProperties = new PlayerProperties(PlayerProperties.Layer.GameMode);
		_settingsProperties.weapon.reloadTime.type = PlayerPropertyTypes.Multiply;
		_settingsProperties.weapon.reloadTime.trueValue = info != null ? info.playerReloadTime : 1f;
		_templates.Add(_settingsProperties);

		RebuildPlayerProperties();
	}

	private static FloatProperty Overwrite(float value)
	{
		FloatProperty property = value;
		property.type = PlayerPropertyTypes.Overwrite;
		return property;
	}

	public void AddTemplate(PlayerProperties template, bool replaceLayer)
	{
		EnsureProperties();
		if (template == null)
			return;
		if (replaceLayer)
			_templates.RemoveAll(t => t != template && t.layer == template.layer && t != _settingsProperties);
		if (!_templates.Contains(template))
			_templates.Add(template);
		RebuildPlayerProperties();
	}

	public void RemoveTemplate(PlayerProperties template)
	{
		EnsureProperties();
		if (template != _settingsProperties)
			_templates.Remove(template);
		RebuildPlayerProperties();
	}

	public void ClearPropertiesLayer(PlayerProperties.Layer layer)
	{
		EnsureProperties();
		_templates.RemoveAll(t => t.layer == layer && t != _settingsProperties);
		RebuildPlayerProperties();
	}

	public void RebuildPlayerProperties()
	{
		if (_baseProperties == null)
		{
			EnsureProperties();
			return;
		}
		var result = new PlayerProperties(PlayerProperties.Layer.Base);
		result.Apply(_baseProperties);
		// OrderBy is stable, so templates of one layer apply in the order they were added.
		foreach (var template in _templates.OrderBy(t => (int)t.layer))
			result.Apply(template);
		_properties = result;
	}

	#endregion

	#region Juggernaut

	private void SetJuggernautState(bool juggernaut)
	{
		if (_isJuggernaut == juggernaut)
			return;
		_isJuggernaut = juggernaut;

		var info = GameSystem.gameMode != null ? GameSystem.gameMode.info : null;
		if (info != null)
		{
			if (juggernaut)
				AddTemplate(info.juggernautProperties, false);
			else
				RemoveTemplate(info.juggernautProperties);
		}

		if (Weapon != null)
		{
			if (Weapon.Animator != null)
				Weapon.Animator.SetJuggernaut(juggernaut);
			if (IsLocal && info != null)
			{
				// The juggernaut carries the first weapon its mask allows and gets its own back when
				// the role passes on.
				int weapon = juggernaut ? FirstInMask(info.juggernautWeaponMask) : Weapon.startingWeaponIndexInMask;
				if (weapon >= 0 && (juggernaut || info.weaponSwapType != GameMode.GameModeInfo.WeaponSwapType.WeaponCrates))
					Weapon.SetWeapon(weapon, juggernaut);
			}
		}

		if (OnChangedJuggernautState != null)
			OnChangedJuggernautState(juggernaut);
	}

	private int FirstInMask(int mask)
	{
		int count = Weapon != null && Weapon.weapons != null ? Weapon.weapons.Length : 0;
		for (int i = 0; i < count; i++)
		{
			if ((mask & (1 << i)) != 0)
				return i;
		}
		return -1;
	}

	public void ClearRoundJuggernaut()
	{
		IsJuggernaut = false;
	}

	#endregion

	#region Being hit, dying and scoring

	/// <summary>
	/// Kills this player. killer is null for falls and the environment, or this player for a
	/// suicide. Only the client that decided the hit calls this: it scores the death through the
	/// game mode and, with broadcast, tells the other clients, whose copies die without scoring.
	/// Players under spawn protection ignore hits from others.
	/// </summary>
	public void GotHit(Player killer, Vector3 point, bool broadcast)
	{
		if (!Alive)
			return;
		if (killer != null && killer != this && HasSpawnProtection)
			return;

		if (broadcast && NetworkManager.InRoom && NetView != null)
			NetView.RPC("RemoteGotHit", PhotonTargets.Others, PlayerIndex(killer), point);

		Die(killer, point, true);
	}

	[RPC]
	protected void RemoteGotHit(int killer, Vector3 point)
	{
		Die(PlayerAt(killer), point, false);
	}

	private void Die(Player killer, Vector3 point, bool decides)
	{
		if (!Alive)
			return;

		bool suicide = killer == null || killer == this;
		Vector3 velocity = _rigidbody != null ? _rigidbody.velocity : Vector3.zero;
		var info = GameSystem.gameMode != null ? GameSystem.gameMode.info : null;

		Alive = false;
		deaths++;
		LastDeathPosition = transform.position;
		_potentialSpawn = null;
		if (livesRemaining > 0)
			livesRemaining--;
		if (RespawnTime < 0)
			RespawnTime = info != null ? info.respawnTime : 3f;
		else if (info != null)
			RespawnTime += info.respawnTimeIncreaseOnDeath;

		try
		{
			if (Weapon != null)
			{
				Weapon.StopAllAnims();
				// A one-shot suicide must not hand out a free reload on respawn.
				if (suicide && info != null && info.oneShotReloading)
					Weapon.PlayerSuicide();
			}

			bool positiveKill = false;
			if (suicide)
			{
				if (OnKill != null)
					OnKill(killer, this);
			}
			else
				positiveKill = killer.CountKill(this);

			if (decides && GameSystem.gameMode != null)
			{
				// A mode that fails to score (a murder mystery goal not synced yet) must not leave
				// the player half dead.
				try
				{
					GameSystem.gameMode.Score(killer, this);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			DeathEffects(point, velocity, decides, positiveKill);

			if (_camping)
			{
				_camping = false;
				if (OnStoppedCamping != null)
					OnStoppedCamping();
			}

			if (RespawnCamera == null)
				RespawnCamera = RespawnCamera.Create(this);
			RespawnCamera.Begin(livesRemaining != 0 ? Time.time + RespawnTime : float.MaxValue);
			RaiseRespawnTimer(RespawnTime, !_delayRespawn);

			if (OnDeath != null)
				OnDeath(this);
			// OnDeath handlers may take the last life (training dummies without a route do).
			if (livesRemaining == 0 && OnEliminated != null)
				OnEliminated();
		}
		finally
		{
			SetActiveState(false);
		}
	}

	/// <summary>
	/// Books a kill of victim on this player (the killer) and raises OnKill before the streak
	/// moves on, so PreviewKillstreakFromOnKill gives the streak this kill makes. Only kills the
	/// mode counts as positive add to kills and the streak. Returns whether it was positive.
	/// </summary>
	private bool CountKill(Player victim)
	{
		bool positive = true;
		if (GameSystem.gameMode != null)
		{
			try
			{
				positive = GameSystem.gameMode.WasKillPositive(this, victim);
			}
			catch (KeyNotFoundException)
			{
				// A murder mystery killer whose goal has not arrived yet.
				positive = false;
			}
		}

		if (OnKill != null)
			OnKill(this, victim);

		if (positive)
		{
			kills++;
			_killStreak = PreviewKillstreakFromOnKill();
			LastKillTime = Time.time;
			if (OnKillstreak != null)
				OnKillstreak(_killStreak);
		}
		return positive;
	}

	public int PreviewKillstreakFromOnKill()
	{
		return KillStreak + 1;
	}

	private void DeathEffects(Vector3 point, Vector3 velocity, bool decides, bool positiveKill)
	{
		try
		{
			DropRagdoll(point, velocity);

			if (decides && MutatorManager.Active(Mutator.Matyrdom) && GameSystem.Instance != null && GameSystem.Instance.matyrdomGrenade != null)
			{
				var position = transform.position;
				var grenade = NetworkManager.Instantiate(GameSystem.Instance.matyrdomGrenade, position, Quaternion.identity);
				var projectile = grenade != null ? grenade.GetComponent<Projectile>() : null;
				if (projectile != null)
					projectile.Init(this, 1f, velocity, position);
			}

			if (positiveKill && MutatorManager.Active(Mutator.SlowMoKills) && !NetworkManager.InRoom && !SlowMoKillEffectEnabled && GameSystem.Instance != null)
				GameSystem.Instance.StartCoroutine(SlowMoKill());
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	private static IEnumerator SlowMoKill()
	{
		SlowMoKillEffectEnabled = true;
		float slow = GameSystem.Instance.DefaultTimeScale * 0.3f;
		Time.timeScale = slow;
		yield return CoroutineUtil.WaitForRealSeconds(0.6f);
		// A pause or the end of the game set its own time scale meanwhile; leave that alone.
		if (GameSystem.Instance != null && Mathf.Abs(Time.timeScale - slow) < 0.0001f)
			Time.timeScale = GameSystem.Instance.DefaultTimeScale;
		SlowMoKillEffectEnabled = false;
	}

	public bool HasRagdoll(int index)
	{
		// -1 is "random", which is always available.
		if (index == -1)
			return true;
		if (ragdolls == null || index < 0 || index >= ragdolls.Length || ragdolls[index] == null)
			return false;
		int dlc = ragdolls[index].dlcId;
		return dlc < 0 || PlatformUtils.IsDLCOwned(dlc);
	}

	private void DropRagdoll(Vector3 point, Vector3 velocity)
	{
		// The body he carried, if any, is the one he leaves.
		Ragdoll ragdoll = _visualRagdoll != null ? _visualRagdoll : NewRagdoll();
		_visualRagdoll = null;
		if (ragdoll != null)
		{
			ragdoll.SetColor(col);
			ragdoll.Activate(point, velocity);
		}
	}

	/// <summary>The player's ragdoll at his place: the profile's choice, or one picked at random for the match.</summary>
	private Ragdoll NewRagdoll()
	{
		if (ragdolls == null || ragdolls.Length == 0)
			return null;
		int index = LobbyCharacter != null ? LobbyCharacter.Ragdoll : -1;
		if (index < 0 || index >= ragdolls.Length || !HasRagdoll(index))
		{
			// A random ragdoll is picked once and kept for the match, among those the profile has unlocked.
			if (_randomRagdoll < 0)
			{
				Profile profile = LobbyCharacter != null ? LobbyCharacter.profile : null;
				var available = new List<int>();
				for (int i = 0; i < ragdolls.Length; i++)
				{
					if (HasRagdoll(i) && ragdolls[i].ragdoll != null && (profile == null || ragdolls[i].UnlockLevel <= profile.level))
						available.Add(i);
				}
				if (available.Count == 0)
					return null;
				_randomRagdoll = available[UnityEngine.Random.Range(0, available.Count)];
			}
			index = _randomRagdoll;
		}
		if (ragdolls[index].ragdoll == null)
			return null;

		var body = (GameObject)Instantiate(ragdolls[index].ragdoll, transform.position, transform.rotation);
		return body.GetComponent<Ragdoll>();
	}

	/// <summary>
	/// Adds amount to the score (negative for penalties) and tells the HUD and the announcer.
	/// playSound is set for one-off scoring events (kills, penalties, pickups) and left off for the
	/// per-second trickle of hill and pickup holding, which would otherwise chime every second.
	/// </summary>
	public void ScoreUp(int amount, bool playSound)
	{
		// Nothing changes, so nothing is told (training's kills score 0 and its counter shows kills).
		if (amount == 0)
			return;
		score += amount;
		LastScoreTime = Time.time;

		if (NetworkManager.InRoom && NetView != null)
			NetView.RPC("RemoteScoreUp", PhotonTargets.Others, score, amount);

		if (playSound && IsLocal && !IsBot && AudioManager.Instance != null)
			AudioManager.PlayKillConfirmed(amount > 0);

		if (OnScoreChange != null)
			OnScoreChange(this, score, amount);
	}

	[RPC]
	protected void RemoteScoreUp(int newScore, int amount)
	{
		score = newScore;
		if (amount != 0)
			LastScoreTime = Time.time;
		if (OnScoreChange != null)
			OnScoreChange(this, score, amount);
	}

	public void KilledWhilstScoring()
	{
		if (OnKilledWhilstScoring != null)
			OnKilledWhilstScoring(this, score);
	}

	public void GrabbedPickup()
	{
		if (OnGrabPickup != null)
			OnGrabPickup();
	}

	#endregion

	#region Respawning

	/// <summary>
	/// Leaves a player who joined mid-round watching until the next round: dead, hidden, and with
	/// no respawn of its own.
	/// </summary>
	public void ActivateRespawnCamera()
	{
		Alive = false;
		_potentialSpawn = null;
		LastDeathPosition = transform.position;
		if (RespawnCamera == null)
			RespawnCamera = RespawnCamera.Create(this);
		RespawnCamera.Begin(float.MaxValue);
		SetActiveState(false);
	}

	public void ShowEliminatedPopup()
	{
		if (OnEliminated != null)
			OnEliminated();
	}

	/// <summary>
	/// Where the next respawn happens; GameSystem picks it just before the respawn is due.
	/// </summary>
	public void SetPotentialSpawn(Vector3 position)
	{
		if (Alive)
			return;
		_potentialSpawn = position;
		if (RespawnCamera != null)
			RespawnCamera.SetSpawn(position);
		if (NetworkManager.InRoom && NetView != null && NetworkManager.IsAuthority)
			NetView.RPC("RemoteSetPotentialSpawn", PhotonTargets.Others, position);
	}

	[RPC]
	protected void RemoteSetPotentialSpawn(Vector3 position)
	{
		SetPotentialSpawn(position);
	}

	/// <summary>
	/// While the weapon picker is open the respawn waits for the choice.
	/// </summary>
	public void DelayRespawn(bool delay)
	{
		_delayRespawn = delay;
	}

	internal bool RespawnDelayed { get { return _delayRespawn; } }

	internal bool HasPotentialSpawn { get { return _potentialSpawn.HasValue; } }

	internal void RaiseRespawnTimer(float timeLeft, bool autoRespawn)
	{
		if (OnUpdateRespawnTimer != null)
			OnUpdateRespawnTimer(timeLeft, autoRespawn);
	}

	public void Respawn(GameObject spawnPoint)
	{
		if (spawnPoint == null)
		{
			Respawn();
			return;
		}
		RespawnAt(spawnPoint.transform.position, spawnPoint.transform.rotation, true);
	}

	/// <summary>
	/// Respawns at the potential spawn, or at the safest spawn point when none was picked.
	/// </summary>
	public void Respawn()
	{
		Vector3 position;
		if (_potentialSpawn.HasValue)
			position = _potentialSpawn.Value;
		else if (GameSystem.Instance != null)
		{
			var spawn = GameSystem.Instance.GetSafestSpawnpoint(team, this);
			if (spawn != null)
			{
				RespawnAt(spawn.transform.position, spawn.transform.rotation, true);
				return;
			}
			position = transform.position;
		}
		else
			position = transform.position;
		RespawnAt(position, SpawnRotation(position), true);
	}

	/// <summary>
	/// The facing of the spawn point at position, if there is one there.
	/// </summary>
	private Quaternion SpawnRotation(Vector3 position)
	{
		foreach (var spawn in GameObject.FindGameObjectsWithTag("SpawnPoint"))
		{
			if ((spawn.transform.position - position).sqrMagnitude < 0.01f)
				return spawn.transform.rotation;
		}
		return transform.rotation;
	}

	[RPC]
	protected void RemoteRespawn(Vector3 position, Quaternion rotation)
	{
		RespawnAt(position, rotation, false);
	}

	private void RespawnAt(Vector3 position, Quaternion rotation, bool broadcast)
	{
		if (broadcast && NetworkManager.InRoom && NetView != null)
			NetView.RPC("RemoteRespawn", PhotonTargets.Others, position, rotation);

		_potentialSpawn = null;
		Alive = true;
		JoinNextRound = false;
		LastSpawnTime = Time.time;
		transform.position = position;
		transform.rotation = rotation;
		if (_rigidbody != null)
			_rigidbody.velocity = Vector3.zero;
		_campAnchor = position;
		_campStart = Time.time;

		if (RespawnCamera != null)
			RespawnCamera.Finish();
		SetActiveState(true);

		if (Weapon != null && GameSystem.gameMode != null)
			Weapon.Respawn();
		if (GameSystem.gameMode != null)
			GameSystem.gameMode.Respawn(this);
		if (OnRespawn != null)
			OnRespawn(this);
	}

	private void SetActiveState(bool active)
	{
		if (OnSetActive != null)
			OnSetActive(active);
		gameObject.SetActive(active);
	}

	#endregion

	#region Camera and viewport

	/// <summary>
	/// The normalised screen rectangle of seat slot for the current player count: halves for two
	/// (side by side, stacked, or stacked and narrowed to 70% for the plain horizontal split),
	/// quarters for three and four (the third player takes the whole bottom), thirds of each half
	/// for five and six, and the eight cells around the score centre of a 3x3 grid for seven and
	/// eight.
	/// </summary>
	public static Rect PlayerScreenRectangle(int slot)
	{
		int count = GameSystem.Instance != null && GameSystem.Instance.players != null ? GameSystem.Instance.players.Length : 1;
		if (count <= 1)
			return new Rect(0f, 0f, 1f, 1f);
		slot = Mathf.Clamp(slot, 0, count - 1);

		if (count == 2)
		{
			switch (ConventionModeOptions.ScreenSplit)
			{
				case ConventionModeOptions.ScreenSplitStyle.Vertical:
					return new Rect(slot == 0 ? 0f : 0.5f, 0f, 0.5f, 1f);
				case ConventionModeOptions.ScreenSplitStyle.Horizontal:
					return new Rect(0.15f, slot == 0 ? 0.5f : 0f, 0.7f, 0.5f);
				default:
					return new Rect(0f, slot == 0 ? 0.5f : 0f, 1f, 0.5f);
			}
		}

		if (count <= 4)
		{
			if (count == 3 && slot == 2)
				return new Rect(0f, 0f, 1f, 0.5f);
			return new Rect((slot % 2) * 0.5f, slot < 2 ? 0.5f : 0f, 0.5f, 0.5f);
		}

		const float third = 1f / 3f;
		if (count <= 6)
		{
			if (slot < 3)
				return new Rect(slot * third, 0.5f, third, 0.5f);
			if (count == 5)
				return new Rect((slot - 3) * 0.5f, 0f, 0.5f, 0.5f);
			return new Rect((slot - 3) * third, 0f, third, 0.5f);
		}

		// Seven and eight: top row, the two sides of the middle row, then the bottom row.
		if (slot < 3)
			return new Rect(slot * third, 2f * third, third, third);
		if (slot < 5)
			return new Rect(slot == 3 ? 0f : 2f * third, third, third, third);
		if (count == 7)
			return new Rect((slot - 5) * 0.5f, 0f, 0.5f, third);
		return new Rect((slot - 5) * third, 0f, third, third);
	}

	public void SetUpViewport()
	{
		if (Camera == null)
			return;
		Camera.rect = _winCamera ? new Rect(0f, 0f, 1f, 1f) : PlayerScreenRectangle(playerNumber - 1);

		// Everyone is unseen: a camera shows its own first-person weapon only, unless teams or the
		// ragdoll mutator make the other players' weapons visible.
		bool seeOthers = GameSystem.gameMode != null && (GameSystem.gameMode.info.useTeams || MutatorManager.Active(Mutator.Ragdolls));
		int mask = Camera.cullingMask;
		for (int i = 0; i < MaxPlayers; i++)
		{
			int layer = FirstWeaponLayer + i;
			if (seeOthers || layer == VisualNumber)
				mask |= 1 << layer;
			else
				mask &= ~(1 << layer);
		}
		Camera.cullingMask = mask;
	}

	public void SetCameraFOV(int fov)
	{
		if (Camera != null)
			Camera.fieldOfView = fov;
		if (Weapon != null)
			Weapon.SetFOVOffset(fov);
	}

	public void InitialiseFog()
	{
		// Fog is the scene's own setting; no quadrant needs its own.
	}

	/// <summary>
	/// The winner's view grows over the whole screen and every other view is switched off.
	/// </summary>
	public void WinCamera()
	{
		ShowWinCamera(false);
	}

	public void WinCameraInstant()
	{
		ShowWinCamera(true);
	}

	private void ShowWinCamera(bool instant)
	{
		_winCamera = true;
		if (GameSystem.Instance != null && GameSystem.Instance.players != null)
		{
			foreach (var player in GameSystem.Instance.players)
			{
				if (player != null && player != this && player.Camera != null)
					player.Camera.enabled = false;
			}
		}
		if (Camera == null)
			return;
		Camera.enabled = true;
		Camera.depth = 10;
		if (instant || GameSystem.Instance == null)
			Camera.rect = new Rect(0f, 0f, 1f, 1f);
		else
			GameSystem.Instance.StartCoroutine(GrowToFullScreen(Camera, 1f));
	}

	private static IEnumerator GrowToFullScreen(Camera camera, float duration)
	{
		Rect from = camera.rect;
		for (float t = 0f; t < duration && camera != null; t += Time.unscaledDeltaTime)
		{
			float f = t / duration;
			camera.rect = new Rect(Mathf.Lerp(from.x, 0f, f), Mathf.Lerp(from.y, 0f, f), Mathf.Lerp(from.width, 1f, f), Mathf.Lerp(from.height, 1f, f));
			yield return null;
		}
		if (camera != null)
			camera.rect = new Rect(0f, 0f, 1f, 1f);
	}

	#endregion

	#region Messages and weapon switching

	public void ShowMessage(MessageType type, int number = -1, bool important = false, string prefix = "", string suffix = "")
	{
		string text = MessageText(type);
		if (!string.IsNullOrEmpty(prefix))
			text = prefix + " " + text;
		if (number >= 0)
			text += " " + number;
		if (!string.IsNullOrEmpty(suffix))
			text += " " + suffix;
		ShowMessage(text, important);
	}

	public void ShowMessage(string text, bool important)
	{
		if (OnShowMessage != null)
			OnShowMessage(text);
	}

	private static string MessageText(MessageType type)
	{
		switch (type)
		{
			case MessageType.Juggernaut:
				return "YOU ARE THE JUGGERNAUT";
			case MessageType.Suicide:
				return "SUICIDE";
			case MessageType.FriendlyFire:
				return "FRIENDLY FIRE";
			case MessageType.HillMoved:
				return "THE HILL HAS MOVED";
			case MessageType.WrongTarget:
				return "WRONG TARGET";
			default:
				return type.ToString().ToUpper();
		}
	}

	public void UseWeaponSwitch(bool switching)
	{
		if (OnUseWeaponSwitch != null)
			OnUseWeaponSwitch(switching);
	}

	/// <summary>
	/// Shows the weapon being picked (or -1 for none) on this player's screen on the other clients; here the
	/// switch panel itself shows it.
	/// </summary>
	public void SetSwitchingIndication(int index)
	{
		if (NetworkManager.InRoom && NetView != null && IsLocal)
			NetView.RPC("RemoteSwitchingIndication", PhotonTargets.Others, index);
	}

	[RPC]
	protected void RemoteSwitchingIndication(int index)
	{
		if (OnWeaponSwitchIndication != null)
			OnWeaponSwitchIndication(index);
	}

	private static bool FreeSwitching()
	{
		return (GameSystem.gameMode != null && GameSystem.gameMode.info.weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.FreeSwitching)
		       || MutatorManager.Active(Mutator.FreeSwitching);
	}

	private string CannotSwitchWeaponText()
	{
		if (IsJuggernaut)
			return "THE JUGGERNAUT CAN'T SWITCH WEAPONS";
		var swap = GameSystem.gameMode != null ? GameSystem.gameMode.info.weaponSwapType : GameMode.GameModeInfo.WeaponSwapType.SwitchAtSpawn;
		switch (swap)
		{
			case GameMode.GameModeInfo.WeaponSwapType.NoSwitching:
				return "NO WEAPON SWITCHING IN THIS MODE";
			case GameMode.GameModeInfo.WeaponSwapType.WeaponCrates:
				return "PICK UP WEAPONS FROM CRATES";
			default:
				return "SWITCH WEAPONS WHEN YOU RESPAWN";
		}
	}

	#endregion

	#region Camping

	/// <summary>
	/// A living player who stays within CampRadius for CampTime, or carries a pickup, is shown to
	/// the others.
	/// </summary>
	private void UpdateCamping()
	{
		if ((transform.position - _campAnchor).sqrMagnitude > CampRadius * CampRadius)
		{
			_campAnchor = transform.position;
			_campStart = Time.time;
		}
		bool carrying = CaptureTheFunController.Instance != null && CaptureTheFunController.Instance.HasPickup(this);
		bool camping = Alive && (carrying || Time.time - _campStart >= CampTime);
		if (camping == _camping)
			return;
		_camping = camping;
		if (camping)
		{
			if (OnFoundCamping != null)
				OnFoundCamping();
		}
		else if (OnStoppedCamping != null)
			OnStoppedCamping();
	}

	#endregion

	private static int PlayerIndex(Player player)
	{
		if (player == null || GameSystem.Instance == null || GameSystem.Instance.players == null)
			return -1;
		return Array.IndexOf(GameSystem.Instance.players, player);
	}

	private static Player PlayerAt(int index)
	{
		if (index < 0 || GameSystem.Instance == null || GameSystem.Instance.players == null || index >= GameSystem.Instance.players.Length)
			return null;
		return GameSystem.Instance.players[index];
	}
}
