/*
 * Drives a physics projectile from charging through flight to an area blast. Charge attaches it to
 * a player's projectile origin and grows it through ChargeRoutine, and Init then launches it with
 * a fuse scaled by the charge. DelayedExplode, started in Start and again after re-enabling, waits
 * out charging, the bounce fuse and the fuse time. It then hits every eligible player in radius
 * with line of sight and destroys the object. With dontExplode set, contact kills instead, and
 * online the owner mirrors Charge and Init to other clients through RPCs.
 */
using System;
using System.Collections;
using UnityEngine;

public class Projectile : MonoBehaviour
{
	public float timeToLive = 3f;

	public float radius = 5f;

	public float particleCooldownTime;

	public GameObject particles;

	public float explosionVolume;

	public AudioClip explosionSound;

	public Renderer coloredRenderer;

	[HideInInspector]
	public Player shooter;

	public bool scaleColliders = true;

	/// <summary>
	/// Child sphere colliders and their radii captured in Awake, which SetChargeAmount scales from.
	/// </summary>
	private SphereCollider[] _scaleColliders = new SphereCollider[0];

	private float[] _colliderStartScales = new float[0];

	public bool canSuicide = true;

	public bool useTriggerAsDeath = true;

	public bool collideWithPlayer = true;

	private NetView _netView;

	/// <summary>
	/// Set by collisions after launch and by MakeAirbourne. With bounceFuse, DelayedExplode waits
	/// for it, and it also lets the shooter be hit.
	/// </summary>
	private bool _hitGround;

	private bool _hitPlayer;

	public bool bounceFuse;

	public bool canSuicideImmediate;

	public bool overpenetrate;

	public bool dontExplode;

	private bool _hasExploded;

	/// <summary>
	/// Once set, OnTriggerStay ignores every contact.
	/// </summary>
	private bool _endLethal;

	private ParticleSystem _particleSystem;

	private float _startSize;

	private float _baseTimeToLive;

	private bool _baseTimeToLiveSet;

	private float _shootStartTime;

	private bool _wasDisabled;

	private bool _charging;

	private bool _airbourne;

	private float _airbourneTime;

	private float _chargeStartTime;

	public bool multiRigidbodies;

	/// <summary>
	/// Set by a solid collision so that the next OnTriggerStay check runs even when
	/// useTriggerAsDeath is off; each check that passes clears it.
	/// </summary>
	private bool _collider;

	public int inVentCount;

	public bool dontRegisterOnline;

	/// <summary>
	/// Velocity from the last physics step; overpenetrate restores it after a hit.
	/// </summary>
	private Vector3 _lastVelocity;

	public Vector3 gravity = Vector3.up;

	/// <summary>
	/// Releases DelayedExplode when timeToLive is negative; otherwise that wait never ends.
	/// </summary>
	public bool ExplodeNow { get; set; }

    public Rigidbody Rigidbody { get; private set; }

    protected void Awake()
	{
		_netView = GetComponent<NetView>();
		Rigidbody = GetComponent<Rigidbody>();
		_particleSystem = GetComponent<ParticleSystem>();
		if (_particleSystem != null)
		{
			// Base particle size that SetChargeAmount scales.
			_startSize = _particleSystem.startSize;
		}
		if (scaleColliders)
		{
			_scaleColliders = GetComponentsInChildren<SphereCollider>();
			_colliderStartScales = new float[_scaleColliders.Length];
			for (int i = 0; i < _scaleColliders.Length; i++)
			{
				_colliderStartScales[i] = _scaleColliders[i].radius;
			}
		}
	}

	protected void Start()
	{
		StartCoroutine(DelayedExplode());
	}

	protected void OnDisable()
	{
		_wasDisabled = true;
	}

	protected void OnEnable()
	{
		// Deactivating the GameObject stops its coroutines, so a re-enabled projectile restarts
		// its fuse and clears leftover particles.
		if (_wasDisabled)
		{
			StartCoroutine(DelayedExplode());
			if (_particleSystem != null)
			{
				StartCoroutine(ResetParticles());
			}
			_wasDisabled = false;
		}
	}

	private IEnumerator ResetParticles()
	{
		ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem system in particleSystems)
		{
			system.enableEmission = false;
			// For one frame the systems run 1000 times faster with emission off, so existing
			// particles expire; then normal speed resumes.
			system.playbackSpeed = 1000f;
		}
		yield return null;
		foreach (ParticleSystem system in particleSystems)
		{
			system.playbackSpeed = 1f;
		}
	}

	protected void OnCollisionEnter(Collision col)
	{
		_collider = true;
		OnTriggerStay(col.collider);
		// Contacts while charging, or within 0.3 s of MakeAirbourne, do not count as landing.
		if (!_charging && Time.time - _airbourneTime > 0.3f)
		{
			_hitGround = true;
		}
	}

	protected void OnTriggerEnter(Collider col)
	{
		OnTriggerStay(col);
	}

	protected void OnTriggerStay(Collider col)
	{
		// Trigger contacts count only if useTriggerAsDeath is set; otherwise a solid collision
		// must come first through OnCollisionEnter.
		if (_endLethal || (!_collider && !useTriggerAsDeath))
		{
			return;
		}
		_collider = false;
		Player player = col.gameObject.GetComponent<Player>();
		// A player qualifies if they are not the shooter (unless the projectile has landed or
		// canSuicideImmediate). Teams must also be off, friendly fire on, the player be the
		// shooter, or the teams differ.
		if (collideWithPlayer && player != null && (player != shooter || _hitGround || canSuicideImmediate) && (!GameSystem.gameMode.info.useTeams || GameSystem.gameMode.info.friendlyFire || !(player != shooter) || player.team != shooter.team))
		{
			if (dontExplode)
			{
				// Contact kills happen on the owner only. A held projectile turns lethal after 1 s
				// of charging, and the shooter is hit only with canSuicide plus either 0.1 s
				// elapsed or canSuicideImmediate. While charging, the line-of-sight test starts at
				// the shooter's camera.
				if (_netView.IsLocal && (!_charging || _chargeStartTime + 1f < Time.time) && (player != shooter || (_shootStartTime + 0.1f < Time.time || canSuicideImmediate) && canSuicide) && player.Alive && !player.HasSpawnProtection && TestPlayerHit(player.transform, _charging ? shooter.Camera.transform.position : base.transform.position))
				{
					if (Projectile.OnProjectileHit != null)
					{
						Projectile.OnProjectileHit(this, player);
					}
					StartCoroutine(KillPlayerNextFrame(player));
				}
			}
			else
			{
				// Ends the fuse loop in DelayedExplode early.
				_hitPlayer = true;
			}
			if (overpenetrate)
			{
				StartCoroutine(ResetHeading(_lastVelocity));
			}
		}
	}

	private IEnumerator KillPlayerNextFrame(Player player)
	{
		// Waiting a frame and rechecking Alive keeps a player who died in the meantime from being
		// hit again.
		yield return null;
		if (player.Alive)
		{
			player.GotHit(shooter, base.transform.position, true);
		}
	}

	protected void FixedUpdate()
	{
		_lastVelocity = Rigidbody.velocity;
	}

	/// <summary>
	/// For ten physics steps, restores the pre-contact velocity and moves the body back onto the
	/// line through its start position along that velocity, undoing sideways deflection.
	/// </summary>
	private IEnumerator ResetHeading(Vector3 velocity)
	{
		Vector3 position = base.transform.position;
		Vector3 normVel = velocity.normalized;
		int i = 0;
		while (i < 10)
		{
			yield return new WaitForFixedUpdate();
			Rigidbody.velocity = velocity;
			if (!Rigidbody.isKinematic)
			{
				base.transform.position = position + normVel * Vector3.Dot(normVel, base.transform.position - position);
			}
			i++;
		}
	}

	private IEnumerator DelayedExplode()
	{
		while (_charging)
		{
			yield return null;
		}
		// Falling below y -100 also releases this wait, so a projectile that leaves the level
		// still finishes.
		while (bounceFuse && !_hitGround && base.transform.position.y > -100f)
		{
			yield return null;
		}
		while (timeToLive < 0f && !ExplodeNow)
		{
			yield return null;
		}
		// timeAlive grows only once per outer pass, so frames spent in the airborne wait are not
		// counted. With timeToLive 1.5 the loop normally ends after about 1.5 s, or at once when
		// _hitPlayer is set.
		for (float timeAlive = 0f; timeAlive < timeToLive && !_hitPlayer; timeAlive += Time.deltaTime)
		{
			while (_airbourne && !_hitGround && base.transform.position.y > -100f)
			{
				yield return null;
			}
			yield return null;
		}
		while (bounceFuse && !_hitGround && base.transform.position.y > -100f)
		{
			yield return null;
		}
		if (!dontExplode)
		{
			foreach (Player player in GameSystem.Instance.players)
			{
				// Same eligibility as PreviewKills, but only the owner applies kills, and the
				// projectile's own object is skipped.
				if (!(player == null) && !(player.gameObject == base.gameObject) && player.Alive && !player.HasSpawnProtection && TestPlayerHit(player.transform, base.transform.position) && (!GameSystem.gameMode.info.useTeams || GameSystem.gameMode.info.friendlyFire || !(shooter != player) || player.team != shooter.team) && _netView.IsLocal)
				{
					player.GotHit(shooter, base.transform.position, true);
				}
			}
		}
		// Effects are skipped below y -100.
		if (particles != null && base.transform.position.y > -100f)
		{
			ObjectPool.Retrieve(particles, base.transform.position, Quaternion.identity);
		}
		if (explosionSound != null && base.transform.position.y > -100f)
		{
			AudioManager.PlayClip(explosionSound, AudioManager.ClipType.Sfx, explosionVolume, 1f);
		}
		_hasExploded = true;
		ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
		float waitTime = 0f;
		// Emission stops and existing particles play 15 times faster. The object then waits for
		// the longest start lifetime divided by 15, so 3 s becomes 0.2 s.
		foreach (ParticleSystem system in particleSystems)
		{
			system.enableEmission = false;
			system.playbackSpeed *= 15f;
			waitTime = Mathf.Max(waitTime, system.startLifetime / 15f);
		}
		_endLethal = true;
		yield return new WaitForSeconds(waitTime);
		// Offline the object is destroyed directly; online only the owner destroys it through the
		// network.
		if (!NetworkManager.InRoom)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		else if (_netView.IsLocal)
		{
			NetworkManager.Destroy(base.gameObject);
		}
	}

	/// <summary>
	/// Predicts the blast from the current position without applying it. Each eligible player
	/// counts +1 and the shooter -1, so two enemies plus the shooter give 1.
	/// </summary>
	public int PreviewKills()
	{
		int kills = 0;
		foreach (Player player in GameSystem.Instance.players)
		{
			if (!(player == null) && !(player.gameObject == base.gameObject) && player.Alive && !player.HasSpawnProtection && TestPlayerHit(player.transform, base.transform.position) && (!GameSystem.gameMode.info.useTeams || GameSystem.gameMode.info.friendlyFire || !(shooter != player) || player.team != shooter.team))
			{
				if (player == shooter)
				{
					kills--;
				}
				else
				{
					kills++;
				}
			}
		}
		return kills;
	}

	protected void OnDestroy()
	{
		GameSystem.Instance.OnPregame -= CleanUp;
		// A projectile destroyed without exploding still shows its effects, deferred to the next
		// frame.
		if (!_hasExploded)
		{
			if (particles != null)
			{
				GameSystem.InstantiateNextFrame(particles, base.transform.position, Quaternion.identity, null);
			}
			if (explosionSound != null)
			{
				AudioManager.PlayClipNextFrame(explosionSound, explosionVolume, 1f);
			}
		}
	}

	/// <summary>
	/// Hits when the closest point of the target collider's bounds lies within radius of the
	/// projectile, compared squared, and the path from rayOrigin is not blocked.
	/// </summary>
	private bool TestPlayerHit(Transform target, Vector3 rayOrigin)
	{
		Vector3 closestPoint = target.GetComponent<Collider>().ClosestPointOnBounds(base.transform.position);
		if ((base.transform.position - closestPoint).sqrMagnitude > radius * radius)
		{
			return false;
		}
		// Blocked only if both rays, the second raised 0.1, hit layer mask 1 before stopping 0.1
		// short of the point. Points within 0.1 of the origin are never blocked.
		bool blocked = (closestPoint - rayOrigin).sqrMagnitude > 0.01f && Physics.Raycast(rayOrigin, closestPoint - rayOrigin, (closestPoint - rayOrigin).magnitude - 0.1f, 1) && Physics.Raycast(rayOrigin + Vector3.up * 0.1f, closestPoint - rayOrigin, (closestPoint - rayOrigin).magnitude - 0.1f, 1);
		return !blocked;
	}

	protected void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(base.transform.position, radius);
	}

	/// <summary>
	/// Raised for each contact kill in dontExplode mode, a frame before the kill is applied.
	/// </summary>
	public static event Action<Projectile, Player> OnProjectileHit;

	public void Init(Player player, float chargeAmount, Vector3 vel, Vector3 position)
	{
		// Undoes the kinematic, parented state that Charge sets.
		GetComponent<Rigidbody>().isKinematic = false;
		base.transform.parent = null;
		base.transform.position = position;
		shooter = player;
		// The charge scales the fuse, starting on every Init from the fuse length set before the
		// first Init.
		if (!_baseTimeToLiveSet)
		{
			_baseTimeToLive = timeToLive;
			_baseTimeToLiveSet = true;
		}
		timeToLive = _baseTimeToLive * chargeAmount;
		if (multiRigidbodies)
		{
			foreach (Rigidbody rigidbody in GetComponentsInChildren<Rigidbody>())
			{
				// Each child body gets vel plus a random offset of length 10.
				rigidbody.velocity = vel + UnityEngine.Random.onUnitSphere * 10f;
			}
		}
		else
		{
			GetComponent<Rigidbody>().velocity = vel;
		}
		if (coloredRenderer != null && player != null)
		{
			// With the Australian mutator active, the colour is white instead of the player's.
			coloredRenderer.material.color = (MutatorManager.Active(Mutator.Australian) ? Color.white : player.col);
		}
		_charging = false;
		foreach (ParticleSystem particleSystem in GetComponentsInChildren<ParticleSystem>())
		{
			particleSystem.enableEmission = true;
		}
		SetChargeAmount(chargeAmount);
		// Restores the solid colliders that Charge turned off.
		foreach (SphereCollider sphereCollider in _scaleColliders)
		{
			if (!sphereCollider.isTrigger)
			{
				sphereCollider.enabled = true;
			}
		}
		_shootStartTime = Time.time;
		if (_netView.IsLocal)
		{
			// Removing before adding keeps CleanUp subscribed only once across repeated Init
			// calls.
			GameSystem.Instance.OnPregame -= CleanUp;
			GameSystem.Instance.OnPregame += CleanUp;
		}
		if (NetworkManager.InRoom && _netView.IsLocal)
		{
			// The shooter is sent as an index into the players array. -1 from IndexOf stands for
			// no shooter, which InitRemote maps back to null.
			_netView.RPC("InitRemote", PhotonTargets.Others, Array.IndexOf(GameSystem.Instance.players, player), chargeAmount, vel, position);
		}
		else if (NetworkManager.InRoom && player != null && !dontRegisterOnline)
		{
			// Remote copies register with the shooter's weapon unless dontRegisterOnline is set.
			player.Weapon.Projectile.SetProjectile(this, player);
		}
	}

	private void CleanUp()
	{
		GameSystem.Instance.OnPregame -= CleanUp;
		if (!(base.gameObject == null))
		{
			// Marked as exploded so OnDestroy spawns no effects.
			_hasExploded = true;
			if (NetworkManager.InRoom)
			{
				NetworkManager.Destroy(base.gameObject);
			}
			else
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
	}

	[RPC]
	protected void InitRemote(int player, float chargeAmount, Vector3 vel, Vector3 pos)
	{
		// Indexes outside the players array are ignored, except -1.
		if (player != -1 && !IsPlayerIndex(player))
		{
			return;
		}
		Init((player == -1) ? null : GameSystem.Instance.players[player], chargeAmount, vel, pos);
	}

	private static bool IsPlayerIndex(int player)
	{
		Player[] players = GameSystem.Instance.players;
		return players != null && player >= 0 && player < players.Length;
	}

	public void Charge(Player player)
	{
		// A held projectile is kinematic and follows the origin it is parented to.
		GetComponent<Rigidbody>().isKinematic = true;
		base.transform.parent = player.Weapon.Projectile.projectileOrigin.transform;
		base.transform.localPosition = Vector3.zero;
		shooter = player;
		_charging = true;
		_chargeStartTime = Time.time;
		if (_particleSystem != null)
		{
			Color col = player.col;
			for (int i = 0; i < 3; i++)
			{
				// Each RGB channel is raised to at least 0.2, so dark player colours still show.
				col[i] = Mathf.Max(col[i], 0.2f);
			}
			foreach (ParticleSystem particleSystem in GetComponentsInChildren<ParticleSystem>())
			{
				particleSystem.startColor = col;
				particleSystem.enableEmission = true;
			}
		}
		foreach (SphereCollider sphereCollider in _scaleColliders)
		{
			if (!sphereCollider.isTrigger)
			{
				// Solid colliders are off while the projectile is held.
				sphereCollider.enabled = false;
			}
		}
		StartCoroutine(ChargeRoutine(player, 0.2f));
		if (NetworkManager.InRoom && _netView.IsLocal)
		{
			_netView.RPC("ChargeRemote", PhotonTargets.Others, Array.IndexOf(GameSystem.Instance.players, player));
		}
		else if (NetworkManager.InRoom)
		{
			player.Weapon.Projectile.SetProjectile(this, player);
		}
	}

	public void EndLethal()
	{
		_endLethal = true;
	}

	private IEnumerator ChargeRoutine(Player player, float chargeStartTime)
	{
		// For the first chargeStartTime seconds, the size ramps from 0 to 1/(steps+1); after that,
		// each stepLength adds one step. With steps 3 and stepLength 0.5, it ramps to 0.25 over
		// 0.2 s, then holds 0.25, 0.5 and 0.75 for 0.5 s each, ending before 1.
		int steps = (int)(PlayerProperty<int>)player.PlayerProperties.weapon.maxSteps;
		float stepLength = (float)(PlayerProperty<float>)player.PlayerProperties.weapon.stepChargeTime;
		for (float t = 0f; t < chargeStartTime; t += Time.deltaTime)
		{
			SetChargeAmount(t / chargeStartTime / (float)(steps + 1));
			yield return null;
		}
		for (float t = 0f; t < (float)steps * stepLength; t += Time.deltaTime)
		{
			int step = Mathf.FloorToInt(t / stepLength);
			SetChargeAmount((float)(step + 1) / (float)(steps + 1));
			yield return null;
		}
	}

	public void SetChargeAmount(float amount)
	{
		// Scales from the sizes captured in Awake, so amount 1 restores them and 0.5 halves them.
		if (_particleSystem != null)
		{
			_particleSystem.startSize = _startSize * amount;
		}
		for (int i = 0; i < _scaleColliders.Length; i++)
		{
			_scaleColliders[i].radius = _colliderStartScales[i] * amount;
		}
	}

	[RPC]
	protected void ChargeRemote(int player)
	{
		if (!IsPlayerIndex(player) || GameSystem.Instance.players[player] == null)
		{
			return;
		}
		Charge(GameSystem.Instance.players[player]);
	}

	/// <summary>
	/// With bounceFuse, a first call marks the projectile airborne and clears landing. A later call
	/// more than 0.5 s after it ends the airborne state and counts as landing, which releases
	/// DelayedExplode's waits. A call within 0.5 s restarts the timer.
	/// </summary>
	public void MakeAirbourne()
	{
		if (bounceFuse)
		{
			if (_airbourne && Time.time - _airbourneTime > 0.5f)
			{
				_airbourne = false;
				_hitGround = true;
			}
			else
			{
				_airbourne = true;
				_airbourneTime = Time.time;
				_hitGround = false;
			}
		}
	}

	public void ResetHitGround()
	{
		// The bounce-fuse waits and the shooter-hit rule then treat the projectile as not landed.
		_hitGround = false;
	}
}
