using UnityEngine;

/// <summary>
/// Walks, turns and jumps a player through its Rigidbody. Input is a stick vector in the player's
/// own frame (x to the right, y negative forward) from PlayerInput, a bot or the network. Gravity
/// pulls against GravityDirection, the player's "up", which the spinning map changes; the body
/// turns its up toward it. Jump pads launch it into a flight (Airbourne) that lasts until it lands,
/// wind tunnels take over its velocity while it is inside, and moving platforms carry it.
/// </summary>
public class Moveable : MonoBehaviour
{
	private const float GroundAcceleration = 60f;
	private const float IceAcceleration = 4f;
	private const float AirAcceleration = 15f;
	/// <summary>
	/// Share of the input speed that still steers during a jump pad flight.
	/// </summary>
	private const float FlightControl = 0.3f;
	private const float JumpHeight = 1.5f;
	/// <summary>
	/// How far below the collider the ground still counts, for jumping and platforms.
	/// </summary>
	private const float GroundProbe = 0.2f;
	/// <summary>
	/// Within this of the collider's bottom the body stands on the ground rather than falls.
	/// </summary>
	private const float GroundContact = 0.05f;
	/// <summary>
	/// After a jump or a launch the ground is ignored this long, so the take-off is not undone.
	/// </summary>
	private const float TakeOffTime = 0.15f;
	private const float MinFlightTime = 0.2f;
	private const float ViewLerpSpeed = 8f;
	private const float WindTunnelGrace = 0.1f;

	/// <summary>
	/// Walking speed in units per second at a move-speed multiplier of 1.
	/// </summary>
	public float speed = 7f;

	/// <summary>
	/// Keeps the body pressed to the ground while grounded (a charge run down slopes).
	/// </summary>
	public bool snapToGround { get; set; }
	/// <summary>
	/// Stops all walking and jumping; set when the game ends.
	/// </summary>
	public bool EndMovement { get; set; }
	/// <summary>
	/// The player's up: gravity pulls the opposite way.
	/// </summary>
	public Vector3 GravityDirection { get; set; } = Vector3.up;
	/// <summary>
	/// Overrides the rate the body turns toward GravityDirection for the next step only.
	/// </summary>
	public float viewLerpSpeedNextFrame { get; set; } = -1f;

	public bool IsGrounded { get; private set; }
	/// <summary>
	/// Launched by a jump pad and not landed yet.
	/// </summary>
	public bool Airbourne { get; private set; }
	public bool IsInWindTunnel { get { return Time.time <= _windTunnelUntil; } }
	public bool OnMovingPlatform { get; private set; }
	public float LastInputTime { get; private set; }
	/// <summary>
	/// Seconds of the current jump pad flight; 0 when not in one.
	/// </summary>
	public float FlightTime { get; private set; }
	public Vector3 Velocity { get { return _rigidbody != null ? _rigidbody.velocity : Vector3.zero; } }
	public float UpwardsVelocity { get { return Vector3.Dot(Velocity, Up); } }
	/// <summary>
	/// The walking velocity the input asks for this step.
	/// </summary>
	public Vector3 VelocityFromInput { get; private set; }

	private Rigidbody _rigidbody;
	private Player _player;
	private Vector2 _desiredInput;
	private Vector3 _flightVelocity;
	private Vector3 _platformVelocity;
	private float _takeOffTime = float.MinValue;
	private float _windTunnelUntil = float.MinValue;
	private float _groundDistance;

	private Vector3 Up
	{
		get { return GravityDirection.sqrMagnitude > 1e-6f ? GravityDirection.normalized : Vector3.up; }
	}

	protected void Awake()
	{
		_rigidbody = GetComponent<Rigidbody>();
		if (_rigidbody != null)
		{
			// Gravity follows GravityDirection, so it is applied here, not by the engine.
			_rigidbody.useGravity = false;
			_rigidbody.freezeRotation = true;
		}
		_player = GetComponent<Player>();
		if (_player != null)
			_player.OnRespawn += OnRespawn;
	}

	protected void OnDestroy()
	{
		if (_player != null)
			_player.OnRespawn -= OnRespawn;
	}

	private void OnRespawn(Player player)
	{
		_desiredInput = Vector2.zero;
		_flightVelocity = Vector3.zero;
		_platformVelocity = Vector3.zero;
		_windTunnelUntil = float.MinValue;
		Airbourne = false;
		FlightTime = 0f;
		IsGrounded = false;
		OnMovingPlatform = false;
		VelocityFromInput = Vector3.zero;
		if (_rigidbody != null)
			_rigidbody.velocity = Vector3.zero;
	}

	public void SetDesiredInput(Vector2 input)
	{
		_desiredInput = Vector2.ClampMagnitude(input, 1f);
		LastInputTime = Time.time;
	}

	/// <summary>
	/// Turns the player about its own up by degrees.
	/// </summary>
	public void LookRelative(float degrees)
	{
		transform.Rotate(0f, degrees, 0f, Space.Self);
	}

	public void Jump()
	{
		if (EndMovement || _rigidbody == null)
			return;
		// Under the Kirby mutator a player can jump again in mid-air.
		if (!IsGrounded && !MutatorManager.Active(Mutator.Kirby))
			return;

		float height = JumpHeight * (GameSystem.gameMode != null ? GameSystem.gameMode.info.playerJumpHeight : 1f);
		float jumpSpeed = Mathf.Sqrt(2f * GravityStrength() * Mathf.Max(height, 0f));
		Vector3 up = Up;
		float upSpeed = Vector3.Dot(_rigidbody.velocity, up);
		if (upSpeed < jumpSpeed)
			_rigidbody.velocity += up * (jumpSpeed - upSpeed);
		IsGrounded = false;
		_takeOffTime = Time.time;
	}

	/// <summary>
	/// Launches a flight with the given sideways velocity; the jump pad sets the upward part on the
	/// Rigidbody itself. The flight holds that velocity until the player lands.
	/// </summary>
	public void FlightSpeed(Vector3 velocity)
	{
		Vector3 up = Up;
		_flightVelocity = velocity - up * Vector3.Dot(velocity, up);
		Airbourne = true;
		FlightTime = 0f;
		IsGrounded = false;
		_takeOffTime = Time.time;
	}

	/// <summary>
	/// Called by a wind tunnel every frame the player is inside it; the tunnel drives the velocity
	/// meanwhile.
	/// </summary>
	public void InWindTunnel()
	{
		_windTunnelUntil = Time.time + WindTunnelGrace;
	}

	protected void FixedUpdate()
	{
		if (_rigidbody == null || _rigidbody.isKinematic)
			return;
		float dt = Time.fixedDeltaTime;

		TurnTowardGravity(dt);

		Vector3 up = Up;
		Vector3 velocity = _rigidbody.velocity;
		float upSpeed = Vector3.Dot(velocity, up);
		Vector3 along = velocity - up * upSpeed;

		CheckGround(up);

		Vector3 desired = DesiredVelocity(up);
		VelocityFromInput = desired;

		if (IsInWindTunnel)
			return;

		if (Airbourne)
		{
			FlightTime += dt;
			along = _flightVelocity + desired * FlightControl;
			if (IsGrounded && FlightTime > MinFlightTime)
			{
				Airbourne = false;
				FlightTime = 0f;
			}
		}
		else
		{
			Vector3 target = desired;
			if (OnMovingPlatform)
				target += _platformVelocity - up * Vector3.Dot(_platformVelocity, up);
			float acceleration = !IsGrounded ? AirAcceleration
				: MutatorManager.Active(Mutator.IceSkates) ? IceAcceleration : GroundAcceleration;
			along = Vector3.MoveTowards(along, target, acceleration * dt);
		}

		bool touching = IsGrounded && _groundDistance <= GroundContact;
		if (IsGrounded && !touching && snapToGround)
		{
			transform.position -= up * (_groundDistance - GroundContact * 0.5f);
			touching = true;
		}
		if (touching)
		{
			// Standing: a platform carries the body up or down with it, plain ground only stops
			// the fall.
			if (OnMovingPlatform)
				upSpeed = Vector3.Dot(_platformVelocity, up);
			else if (upSpeed < 0f)
				upSpeed = 0f;
		}
		else
			upSpeed -= GravityStrength() * dt;

		_rigidbody.velocity = along + up * upSpeed;
	}

	/// <summary>
	/// Turns the body's up toward GravityDirection, at once when viewLerpSpeedNextFrame is large.
	/// </summary>
	private void TurnTowardGravity(float dt)
	{
		float rate = viewLerpSpeedNextFrame >= 0f ? viewLerpSpeedNextFrame : ViewLerpSpeed;
		viewLerpSpeedNextFrame = -1f;
		Vector3 up = Up;
		if (Vector3.Angle(transform.up, up) < 0.01f)
			return;
		Quaternion target = Quaternion.FromToRotation(transform.up, up) * transform.rotation;
		transform.rotation = Quaternion.Slerp(transform.rotation, target, Mathf.Clamp01(rate * dt));
	}

	/// <summary>
	/// Looks straight down from the body's centre for ground other than the player itself.
	/// </summary>
	private void CheckGround(Vector3 up)
	{
		IsGrounded = false;
		OnMovingPlatform = false;
		_platformVelocity = Vector3.zero;
		_groundDistance = float.MaxValue;
		if (Time.time < _takeOffTime + TakeOffTime)
			return;

		float halfHeight = HalfHeight();
		RaycastHit[] hits = Physics.RaycastAll(transform.position, -up, halfHeight + GroundProbe, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
		foreach (RaycastHit hit in hits)
		{
			if (hit.collider == null || hit.collider.isTrigger)
				continue;
			if (hit.collider.attachedRigidbody == _rigidbody || hit.collider.transform.IsChildOf(transform))
				continue;
			IsGrounded = true;
			_groundDistance = hit.distance - halfHeight;
			MovingPlatform platform = FindPlatform(hit.collider);
			if (platform != null)
			{
				OnMovingPlatform = true;
				_platformVelocity = platform.GetVelocity(transform.position);
			}
			break;
		}
	}

	private static MovingPlatform FindPlatform(Collider collider)
	{
		if (!MovingPlatform.sceneHasPlatforms)
			return null;
		for (Transform t = collider.transform; t != null; t = t.parent)
		{
			MovingPlatform platform;
			if (MovingPlatform.Platforms.TryGetValue(t.gameObject, out platform))
				return platform;
		}
		return null;
	}

	/// <summary>
	/// From the body's centre to the bottom of its collider.
	/// </summary>
	private float HalfHeight()
	{
		var capsule = GetComponent<CapsuleCollider>();
		if (capsule != null)
			return (Mathf.Max(capsule.height * 0.5f, capsule.radius) - capsule.center.y) * Mathf.Abs(transform.lossyScale.y);
		var sphere = GetComponent<SphereCollider>();
		if (sphere != null)
			return (sphere.radius - sphere.center.y) * Mathf.Abs(transform.lossyScale.y);
		return 1f;
	}

	private Vector3 DesiredVelocity(Vector3 up)
	{
		if (EndMovement)
			return Vector3.zero;
		Vector3 world = transform.TransformDirection(new Vector3(_desiredInput.x, 0f, -_desiredInput.y));
		world -= up * Vector3.Dot(world, up);
		return world * (speed * MoveSpeedMultiplier() * InteractPenalty());
	}

	private float MoveSpeedMultiplier()
	{
		if (_player == null || _player.PlayerProperties == null)
			return 1f;
		return _player.PlayerProperties.player.moveSpeed;
	}

	/// <summary>
	/// Holding interact on an interaction that slows (arming a base) slows the walk.
	/// </summary>
	private float InteractPenalty()
	{
		if (_player == null || _player.PlayerInteractManager == null || _player.PlayerInput == null)
			return 1f;
		if (_player.PlayerInteractManager.CurrentInteraction == PlayerInteractManager.Interaction.None || !_player.PlayerInput.IsInteracting())
			return 1f;
		return _player.PlayerInteractManager.InteractSpeedPenalty;
	}

	private float GravityStrength()
	{
		float scale = _player != null && _player.PlayerProperties != null ? (float)_player.PlayerProperties.player.gravity : 1f;
		return Physics.gravity.magnitude * scale;
	}
}
