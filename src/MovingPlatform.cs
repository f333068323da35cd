using UnityEngine;
using System.Collections.Generic;

public class MovingPlatform : MonoBehaviour
{
	/// <summary>
	/// Keyed by GameObject so a collider hit can find its platform with one lookup; Add throws if
	/// the same object wakes twice.
	/// </summary>
	public static readonly Dictionary<GameObject, MovingPlatform> Platforms = new Dictionary<GameObject, MovingPlatform>();

	public static bool sceneHasPlatforms = false;

	// instance state variables
	private Vector3 _lastPos;           // position from the previous frame
	private Vector3 _vel;               // current velocity
	private float _lastRot;             // orientation from previous frame
	private float _rotVel;              // current angular velocity in Y
	private Rigidbody _rigid;           // For moving platforms we cache the Rigidbody if we find it to use in our method


	public Vector3 Velocity
	{
		get { return GetVelocity(transform.position); }
	}


	/// <summary>
	/// For a point on the platform, combines the pivot's linear velocity with the tangential speed
	/// from yaw about Y.
	/// </summary>
	public Vector3 GetVelocity(Vector3 position)
	{
		// A non-kinematic body already reports its own velocity, so no tracking is needed.
		if (_rigid != null && !GetComponent<Rigidbody>().isKinematic)
		{
			return _rigid.velocity;
		}

		// distance from pivot
		Vector3 distToPivot = position - transform.position;

		// the math is much simpler if we just do rotation about Y (which is what Unity does)
		// so we'll get the yaw from the Quaternion
		// conveniently, y = ry * x

		// rotate the point by +Y and -Y ,and we can compute the delta angle
		Vector3 ptNeg = Quaternion.AngleAxis(-_rotVel, Vector3.up) * distToPivot;
		// _rotVel is in degrees per second, so this is the point turned one second forward and
		// back about the pivot.
		Vector3 ptPos = Quaternion.AngleAxis(_rotVel, Vector3.up) * distToPivot;

		// the tangental velocity at this point is then
		// (p2-p1) / 2 -- this is basic finite difference differentiation
		// that is, the average rate of change around this point
		Vector3 tanVelocity = (ptPos - ptNeg) / 2;

		// linear velocity of pivot point adjusts the velocity of the point
		return tanVelocity + _vel;
	}

	protected void Awake()
	{
		// initialize state variables
		_lastPos = transform.position;

		_rigid = GetComponent<Rigidbody>();

		Platforms.Add(gameObject, this);
		sceneHasPlatforms = true;
	}

	protected void OnDestroy()
	{
		Platforms.Remove(gameObject);
		sceneHasPlatforms = Platforms.Count > 0;
	}

	protected void Update()
	{
		// A rigidbody platform is tracked in FixedUpdate instead, so tracking here would count the
		// motion twice.
		if (_rigid != null)
		{
			return;
		}
		// At near-zero time scale the delta time is tiny, which would make the velocity estimate
		// blow up.
		if (Time.timeScale < 0.1f)
		{
			return;
		}
		TrackMovement(Time.deltaTime);
	}

	protected void FixedUpdate()
	{
		if (_rigid != null && GetComponent<Rigidbody>().isKinematic)
		{
			TrackMovement(Time.fixedDeltaTime);
		}
	}

	private void TrackMovement(float dt)
	{
		Vector3 delta = transform.position - _lastPos;
		// estimate velocity for this timestep
		_vel = delta / dt;

		// save current position
		_lastPos = transform.position;

		// Moves of over 1 unit in one step are taken as teleports and give zero velocity.
		if (delta.sqrMagnitude > 1) // was way too high a delta speed between updates, don't bother
		{
			_vel = Vector3.zero;
		}

		//sometimes I get a NaN; don't understand why
		if (_vel.sqrMagnitude > 1e6)
		{
			_vel = Vector3.zero;
		}

		// Euler Y wraps between 0 and 360, so crossing the wrap gives a large false delta for one
		// step.
		float rotDelta = transform.rotation.eulerAngles.y - _lastRot;
		// estimate angular velocity for this timestep
		_rotVel = rotDelta / dt;

		_lastRot = transform.rotation.eulerAngles.y;

		// Tiny changes are treated as float noise so a still platform reports no spin.
		if (Mathf.Abs(rotDelta) < 0.01f)
		{
			_rotVel = 0;
		}
		if (Mathf.Abs(rotDelta) > 1e6)
		{
			_rotVel = 0;
		}
	}
}
