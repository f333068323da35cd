/*
 * Pushes bodies through a box-trigger vent along the normalized force, expressed in the vent's
 * local frame. Entering non-trigger rigidbodies are tracked by kind: non-kinematic ones get forces
 * and velocity steering, and Moveables among them are notified each frame. Kinematic capture
 * pickups are driven along and toward the vent's center line. Tracking ends on trigger exit, or on
 * death for players, which also raises OnPlayerDiedInVent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WindTunnel : MonoBehaviour {
	public static event Action<Player> OnPlayerDiedInVent;
	public static event Action<Projectile> OnProjectileEnterVent;

	public Vector3 force = Vector3.right;
	public float forceMagnitude = 100;
	public float speed = 50;

	private Vector3 _center;

	private readonly List<Rigidbody> _rigidbodies = new List<Rigidbody>();
	private readonly List<Moveable> _moveables = new List<Moveable>();
	/// <summary>
	/// A set, because Update tests membership for every tracked body each frame.
	/// </summary>
	private readonly HashSet<Rigidbody> _projectiles = new HashSet<Rigidbody>();
	private readonly List<CaptureTheFunPickup> _captureTheFunPickups = new List<CaptureTheFunPickup>();

	protected void OnDrawGizmosSelected() {
		Gizmos.DrawLine (transform.position, transform.position + (Vector3)(transform.localToWorldMatrix * force) * 2);
	}

	protected void Awake(){
		force = force.normalized;
		// The world-space box center is captured once, so it does not follow later movement of the
		// vent.
		_center = transform.TransformPoint (GetComponent<BoxCollider>().center);
	}

	protected void OnTriggerEnter(Collider other){
		Rigidbody rigid = other.GetComponent<Rigidbody>();
		// The Contains check stops a second collider on the same object from adding the body
		// twice.
		if (rigid != null && !_rigidbodies.Contains(rigid)
			&& !other.isTrigger
			&& other.GetComponent<IgnoreEnvironmentEffects>() == null) {
			Player player = other.GetComponent<Player>();
			if (player != null) {
				player.OnDeath += RemovePlayer;
			}

			Projectile projectile = other.GetComponent<Projectile>();
			if(projectile != null && OnProjectileEnterVent != null){
				OnProjectileEnterVent (projectile);
				// The count is raised only when the event has subscribers, and OnTriggerExit
				// lowers it under the same test.
				projectile.inVentCount++;
			}

			Add(rigid);
		}
	}

	private void Add(Rigidbody rigid){
		_rigidbodies.Add (rigid);
		// Kinematic bodies register only as capture pickups, while Moveables and projectiles are
		// tracked only when non-kinematic.
		if (rigid.isKinematic) {
			CaptureTheFunPickup ctfPickup = rigid.GetComponent<CaptureTheFunPickup>();
			if(ctfPickup != null){
				_captureTheFunPickups.Add(ctfPickup);
			}
		} else {
			Moveable moveable = rigid.GetComponent<Moveable>();
			if(moveable != null){
				_moveables.Add(moveable);
			}

			if(rigid.GetComponent<Projectile>() != null){
				_projectiles.Add(rigid);
			}
		}
	}
	private void Remove(Rigidbody rigid){
		_rigidbodies.Remove (rigid);
		if (rigid.isKinematic) {
			CaptureTheFunPickup ctfPickup = rigid.GetComponent<CaptureTheFunPickup>();
			if(ctfPickup != null){
				_captureTheFunPickups.Remove(ctfPickup);
			}
		} else {
			_projectiles.Remove(rigid);
			Moveable moveable = rigid.GetComponent<Moveable>();
			if(moveable != null){
				_moveables.Remove(moveable);
			}
		}
	}

	private void RemovePlayer(Player player){
		// Unsubscribes first so the handler fires at most once per entry.
		player.OnDeath -= RemovePlayer;
		Rigidbody rigid = player.GetComponent<Rigidbody>();

		if(_rigidbodies.Contains(rigid)){
			if(OnPlayerDiedInVent != null){
				OnPlayerDiedInVent(player);
			}
			Remove(rigid);
		}
	}

	protected void OnTriggerExit(Collider other){
		Rigidbody rigid = other.GetComponent<Rigidbody>();
		if (rigid != null && _rigidbodies.Contains(rigid)) {
			Remove(rigid);

			Projectile projectile = other.GetComponent<Projectile>();
			if(projectile != null && OnProjectileEnterVent != null){
				projectile.inVentCount--;
			}
			Player player = other.GetComponent<Player>();
			if (player != null) {
				player.OnDeath -= RemovePlayer;
			}
		}
	}

	protected void Update () {
		bool dirtyFlag = false;
		foreach (Rigidbody rigidbody1 in _rigidbodies) {
			if(rigidbody1 == null){
				dirtyFlag = true;
			}
			else if (!rigidbody1.isKinematic) {
				bool isProjectile = _projectiles.Contains (rigidbody1);
				if(!isProjectile){
					// Non-projectiles get a force scaled by deltaTime, while projectiles are only
					// redirected.
					rigidbody1.AddForce (transform.localToWorldMatrix * force * forceMagnitude * Time.deltaTime);
				}
				float localSpeed = rigidbody1.velocity.magnitude;
				Vector3 localVelNormalized = rigidbody1.velocity / localSpeed;
				// Adding the unit force to the unit velocity bends the direction toward the flow.
				// Speed lerps toward speed; at 60 fps t is 0.5, so 20 becomes 35. Projectiles use
				// factor 0 and keep their speed.
				rigidbody1.velocity = (localVelNormalized + (Vector3)(transform.localToWorldMatrix * force)).normalized * Mathf.Lerp(localSpeed, speed, isProjectile ? 0 : Time.deltaTime * 30);
			}
		}
		if (dirtyFlag) {
			_rigidbodies.RemoveAll (rigidbody1 => (rigidbody1 == null));
		}

		dirtyFlag = false;
		foreach (Moveable moveable in _moveables) {
			if(moveable == null){
				dirtyFlag = true;
				continue;
			}
			moveable.InWindTunnel ();
		}
		if (dirtyFlag) {
			_moveables.RemoveAll (moveable => (moveable == null));
		}

		dirtyFlag = false;
		foreach (CaptureTheFunPickup pickup in _captureTheFunPickups) {
			if(pickup == null || (!pickup.gameObject.activeSelf)){
				dirtyFlag = true;
				continue;
			}
			Vector3 forceDir = (transform.localToWorldMatrix * force).normalized;
			Vector3 centerForce = _center - pickup.transform.position;
			// Removes the part along the flow, leaving only a pull toward the center line.
			centerForce -= Vector3.Dot (centerForce, forceDir) * forceDir;

			// Speed scales both flow and centering, so a pickup 1 unit off center gets a sideways
			// velocity equal to speed.
			pickup.InVent ((forceDir + centerForce) * speed);
		}
		if (dirtyFlag) {
			_captureTheFunPickups.RemoveAll (pickup => (pickup == null || !(pickup.gameObject.activeSelf)));
		}
	}
}
