/*
 * Gives bodies near a fixed strip a radial gravity. The reference direction points away from the
 * strip y = 0, |z| ≤ WheelDist and ignores x, and it counts as in range only within ±WheelWidth on
 * x. Registered players have their Moveable's gravity direction updated each physics step. Their
 * gravity-using projectiles and added shells have Unity gravity switched off and are accelerated
 * along the negated direction instead. One static instance backs the static queries, and each
 * query has its own result when no instance exists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpinGravity : MonoBehaviour {
	private const float WheelDist = 23.5f;
	private const float WheelWidth = 6.8f;

	private static SpinGravity _instance;

	/// <summary>
	/// Set from Physics.gravity's magnitude in Start and used by FixedUpdate as the strength of the
	/// applied gravity.
	/// </summary>
	public static float GravitySpeed { get; private set; }

	private readonly List<Moveable> _moveables = new List<Moveable>();
	private readonly List<Projectile> _projectiles = new List<Projectile>();


	private readonly List<Rigidbody> _shells = new List<Rigidbody>();
	public float tunnelSpeed = 18.5f;
	public float pickupTunnelSpeed = 1.35f;
	protected void Awake(){
		_instance = this;
	}

	protected void OnDestroy(){
		_instance = null;
	}

	void Start () {
		GameSystem.Instance.OnStartGamePlayer += OnStartGamePlayer;
		GravitySpeed = Physics.gravity.magnitude;
	}

	private void OnStartGamePlayer(Player player){
		// Register and the game-start event can both reach this, so the check keeps the handlers
		// from subscribing twice.
		if (_moveables.Contains (player.Moveable)) {
			return;
		}

		_moveables.Add (player.Moveable);
		player.Weapon.OnCreateProjectile += OnCreateProjectile;
		player.OnRespawn += FixOrientation;
	}

	public static void FixOrientation(Player player){
		if (_instance == null) {
			return;
		}
		Vector3 gravity;

		GetGravity(player.Moveable.transform.position, out gravity);

		// Sets a high view lerp speed for the next frame after respawn, along with the new gravity
		// direction.
		player.Moveable.viewLerpSpeedNextFrame = 1000f;
		player.Moveable.GravityDirection = gravity;
	}

	private void OnCreateProjectile(Projectile projectile){
		// Only gravity-using projectiles are taken over, and their built-in gravity is turned off
		// so FixedUpdate applies the custom one.
		if (projectile.Rigidbody.useGravity) {
			projectile.Rigidbody.useGravity = false;
			_projectiles.Add (projectile);
		}
	}

	protected void OnTriggerStay(Collider col){
		Rigidbody rigidbody = col.GetComponent<Rigidbody> ();
		if (rigidbody != null) {
			if(rigidbody.isKinematic){
				CaptureTheFunPickup pickup = col.GetComponent<CaptureTheFunPickup>();
				if(pickup != null){
					pickup.airbourne = true;
					float speed = pickup.speed;
					speed = Mathf.Sign(speed) * pickupTunnelSpeed;
					pickup.speed = speed;
				}
			}
			// Moves velocity 30% of the way toward tunnelSpeed each physics step while keeping its
			// direction.
			rigidbody.velocity = Vector3.Lerp (rigidbody.velocity, rigidbody.velocity.normalized * tunnelSpeed, 0.3f);
		}
		Moveable moveable = col.GetComponent<Moveable> ();
		if (moveable != null) {
			moveable.viewLerpSpeedNextFrame = 3f;
		}
	}

	protected void FixedUpdate(){
		bool dirtyFlag = false;

		foreach (Moveable moveable in _moveables) {
			if (moveable == null){
				dirtyFlag = true;
			}else{
				Vector3 gravity;
				// Outside the x range the moveable keeps its previous gravity direction.
				if(!GetGravity (moveable.transform.position, out gravity)){
					continue;
				}
				moveable.GravityDirection = gravity;
			}
		}
		if (dirtyFlag) {
			_moveables.RemoveAll (r => r == null);
			dirtyFlag = false;
		}
		foreach (Projectile projectile in _projectiles) {
			if(projectile == null){
				dirtyFlag = true;
			} else{
				Vector3 gravity;
				if(!GetGravity (projectile.transform.position, out gravity)){
					// Outside the x range a projectile keeps the last direction it stored.
					gravity = projectile.gravity;
				}else{
					projectile.gravity = gravity;
				}
				projectile.Rigidbody.velocity += gravity * Time.fixedDeltaTime * -GravitySpeed;
			}
		}
		if (dirtyFlag) {
			_projectiles.RemoveAll (r => r == null);
			dirtyFlag = false;
		}
		foreach (Rigidbody projectile in _shells) {
			// Destroyed or inactive entries are only flagged here and removed after the loop,
			// because a list cannot change during foreach.
			if(projectile == null || (!projectile.gameObject.activeSelf)){
				dirtyFlag = true;
			} else{
				Vector3 gravity;
				GetGravity (projectile.transform.position, out gravity);
				projectile.velocity += gravity * Time.fixedDeltaTime * -GravitySpeed;
			}
		}
		if (dirtyFlag) {
			_shells.RemoveAll (r => r == null || !(r.gameObject.activeSelf));
			dirtyFlag = false;
		}
	}

	/// <summary>
	/// Clamps z, zeroes y and takes the normalized difference; (0,0,30) clamps to (0,0,23.5),
	/// giving (0,0,1), and returns true since x = 0 lies within ±6.8.
	/// </summary>
	private static bool GetGravity(Vector3 position, out Vector3 gravity){
		gravity = position;

		gravity.z = Mathf.Clamp (gravity.z, -WheelDist, WheelDist);
		gravity.y = 0;
		gravity = (position - gravity).normalized;
		return position.x <= WheelWidth && position.x >= -WheelWidth;
	}

	public static bool IsOutOfBounds(Vector3 position){
		if (_instance == null) {
			return false;
		}
		return position.x > WheelWidth || position.x < -WheelWidth;
	}

	public static void Register(Player player){
		if (_instance != null) {
			_instance.OnStartGamePlayer (player);
		}
	}

	public static Vector3 GetGravityDirection(Vector3 position){
		Vector3 gravity = Vector3.up;
		if (_instance != null) {
			GetGravity (position, out gravity);
		}
		return -gravity;
	}

	public static bool GetGravityDirection(Vector3 position, out Vector3 gravityDirection){
		gravityDirection = Vector3.up;
		if (_instance != null) {
			return GetGravity (position, out gravityDirection);
		}
		// Without an instance this reports in range, with a default up direction.
		return true;
	}

	public static bool UseCustomGravity(){
		return _instance != null;
	}

	public static void AddShell(Rigidbody slugRigid) {
		if (_instance != null) {
			_instance._shells.Add (slugRigid);
			slugRigid.useGravity = false;
		}else{
			slugRigid.useGravity = true;
		}
	}
}
