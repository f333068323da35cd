/*
 * Steers a bear projectile. FixedUpdate turns it toward lookTarget, or along its velocity, and
 * feeds the ground distance to the animator. OnCollisionEnter relaunches it with a hop toward its
 * target, and trigger callbacks set or clear lookTarget from nearby players or moving rigidbodies.
 */
using UnityEngine;
using System.Collections;

public class BearMovement : MonoBehaviour {

	private Rigidbody _rigidbody;
	public AudioClipContainer bounceSound;

	private bool _snapNextFrame = false;
	private Animator _animator;
	private int _airGroundHash;

	public Transform lookTarget;
	private Projectile _projectile;
	private ParticleSystem _loveParticles;
	
	protected void Awake ()
	{
		_rigidbody = GetComponent<Rigidbody>();

		_projectile = GetComponent<Projectile>();
		
		_animator = GetComponentInChildren<Animator>();
		_airGroundHash = Animator.StringToHash("AirGround");

		// Chaos mode.
		if (!MutatorManager.Active(Mutator.DangerBears)) {
			foreach (SphereCollider sphere in GetComponents<SphereCollider>()) {
				if (sphere.isTrigger) {
					sphere.enabled = false;
				}
			}

			_loveParticles = GetComponentInChildren<ParticleSystem>();
		}
	}
	
	protected void OnEnable () {
		_snapNextFrame = true;
	}
	
	protected void FixedUpdate ()
	{
		// A near-stationary bear gets a random unit velocity so LookRotation always has a
		// direction.
		if (_rigidbody.velocity.sqrMagnitude < 1f)
			_rigidbody.velocity = Random.onUnitSphere;
		
		Vector3 desiredDirection = lookTarget == null ? _rigidbody.velocity : lookTarget.position - transform.position;
		// Only a third of the component along gravity is removed, so the bear tilts slightly
		// toward vertical movement.
		desiredDirection -= Vector3.Dot(_projectile.gravity, desiredDirection) * _projectile.gravity/3;

		if (_loveParticles != null) {
			_loveParticles.enableEmission = lookTarget != null;
		}

		Quaternion desired = Quaternion.LookRotation(desiredDirection, _projectile.gravity);
        
		// Snaps fully on the first step after enabling, then eases at rate 5 per second.
		transform.rotation = Quaternion.Lerp(transform.rotation, desired, _snapNextFrame ? 1f : Time.deltaTime * 5f);
		_snapNextFrame = false;

		float distToGround = 1;
		RaycastHit hit;
		if (Physics.Raycast(transform.position, -_projectile.gravity, out hit, 1)) {
			distToGround = hit.distance;
		}
		// The ray reaches at most 1 unit, so AirGround ranges from -0.3 when touching to 0.7 when
		// airborne.
		_animator.SetFloat(_airGroundHash, distToGround/1.0f - 0.3f);
	}

	protected void OnCollisionEnter(Collision col)
	{
		// Bounces only when velocity along gravity is under 0.5, or 1.5 while chasing, when the
		// contact normal's dot with gravity exceeds 0.2, and when the object hit is not a player.
		if (Vector3.Dot(_projectile.gravity, _rigidbody.velocity) < (lookTarget == null ? 0.5f : 1.5f) && Vector3.Dot(_projectile.gravity, col.contacts[0].normal) > 0.2f && col.gameObject.GetComponent<Player>() == null) {
			Vector3 vel = _rigidbody.velocity;
			vel -= Vector3.Dot(_projectile.gravity, vel) * _projectile.gravity;

			if (lookTarget != null) {
				Vector3 dif = lookTarget.position - transform.position;
				dif -= Vector3.Dot(_projectile.gravity, dif) * _projectile.gravity;
				vel = dif.normalized * vel.magnitude;
			}

			// Horizontal direction plus jitter is scaled by 6, then the component along gravity is
			// set to 7 for the hop.
			vel = (vel.normalized + Random.onUnitSphere * 0.7f) * 6;
			vel += (7f - Vector3.Dot(_projectile.gravity, vel)) * _projectile.gravity;
			_rigidbody.velocity = vel;
			
			bounceSound.Play();
		}
	}
	
	protected void OnTriggerEnter(Collider col) {
		Player player = col.GetComponent<Player>();
		// Any player except the shooter becomes the target; subscribing to OnDeath lets a dead
		// target be dropped.
		if (player != null && _projectile.shooter != player) {
			lookTarget = player.transform;
			
			player.OnDeath += OnPlayerDeath;
		} else {
			Rigidbody rb = col.GetComponent<Rigidbody>();
			if (rb != null && lookTarget == null && col.GetComponent<BearMovement>() == null) {
				// grenade or cheese
				if (rb.velocity.sqrMagnitude > 1f) {
					lookTarget = col.transform;
					StartCoroutine(MonitorDistraction(rb));
				}
			}
		}
	}

	private IEnumerator MonitorDistraction(Rigidbody rb)
	{
		Transform trans = rb.transform;

		// The loop ends once lookTarget changes; it clears the target when the object's speed
		// falls below about 0.84.
		while (trans == lookTarget) {
			if (rb.velocity.sqrMagnitude < 0.7f) {
				lookTarget = null;
			}
			yield return null;
		}
	}

	private void OnPlayerDeath(Player player) {
		// Unsubscribes first so each subscription is handled once.
		player.OnDeath -= OnPlayerDeath;
		
		if (player.transform == lookTarget) {
			lookTarget = null;
		}
	}
	
	protected void OnTriggerExit(Collider col) {
		if (col.transform == lookTarget) {
			lookTarget = null;
		}
	}
}
