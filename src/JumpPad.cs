/*
 * Launches colliders entering the trigger toward targetOffset, taken in the pad's local frame. The
 * vertical speed comes from jumpHeight, and the horizontal speed is the offset divided by the
 * estimated flight time, times magicNumber. The local player gets its vertical velocity and a
 * Moveable flight speed set. Other non-kinematic bodies get a damped combined velocity, and
 * capture pickups are handed a vent velocity.
 */
using UnityEngine;

public class JumpPad : MonoBehaviour {

	private const int Gravity = 15;

	[HideInInspector]
	public float jumpSpeed;

	public AudioClipContainer soundEffect;

	public Vector3 targetOffset = new Vector3(10, 10, 0);
	public float jumpHeight = 20;
	public float magicNumber = 1.2f;

	[HideInInspector]
	public float jumpDuration = 1;

	public Vector3 TargetWorldPosition{ get { return transform.position + (Vector3)(transform.localToWorldMatrix * targetOffset);} }

	private void UpdateJumpSpeed(){
		// From v² = 2gh: with Gravity 15 and jumpHeight 20, jumpSpeed is sqrt(600), about 24.5.
		jumpSpeed = Mathf.Sqrt (2 * Gravity * jumpHeight);

		jumpDuration = (jumpSpeed + Mathf.Sqrt(2 * Gravity * targetOffset.y - jumpSpeed)) / Gravity;
	}

	protected void OnDrawGizmos(){
		Vector3 endPoint = transform.position + (Vector3)(transform.localToWorldMatrix * targetOffset);
		Gizmos.DrawWireSphere (endPoint, 2);

		// The lerp fraction is time to apex over total duration, so the marker sits where the body
		// peaks.
		Vector3 hitPoint = Vector3.Lerp (transform.position, endPoint, (jumpSpeed / Gravity) / jumpDuration);
		hitPoint.y = transform.position.y + jumpHeight;

		Gizmos.DrawLine (transform.position, hitPoint);
		Gizmos.DrawLine (hitPoint, endPoint);
	}

	protected void OnDrawGizmosSelected(){
		// Both derived fields are only recomputed here, while the pad is selected in the editor,
		// and the stored results are then used at runtime.
		UpdateJumpSpeed ();
	}

	protected void OnTriggerEnter(Collider col){
		if (col.gameObject.GetComponent<IgnoreEnvironmentEffects>()) {
			return;
		}

		Player player = col.gameObject.GetComponent<Player> ();
		if (player != null) {
			
			soundEffect.Play ();
		}

		float localJumpSpeed = jumpSpeed;
		if (MutatorManager.Active (Mutator.LowGravity)) {
			// Scaling by sqrt(0.5) halves the height reached, since height grows with speed
			// squared.
			localJumpSpeed *= Mathf.Sqrt(0.5f);
		}

		if(player != null && player.IsLocal){
			Vector3 flightSpeed = transform.localToWorldMatrix * targetOffset;
			flightSpeed.y = 0;
			col.GetComponent<Moveable> ().FlightSpeed ( flightSpeed / jumpDuration * magicNumber);
			// Replaces only the vertical velocity component with the jump speed and leaves
			// horizontal velocity as it was.
			col.GetComponent<Rigidbody>().velocity += (localJumpSpeed - col.GetComponent<Rigidbody>().velocity.y) *Vector3.up;
		}else if (col.GetComponent<Rigidbody> () != null && !col.GetComponent<Rigidbody> ().isKinematic) {
			
			col.GetComponent<Rigidbody> ().velocity = ((localJumpSpeed * Vector3.up) + (Vector3)(transform.localToWorldMatrix * targetOffset) / jumpDuration * magicNumber) * 0.8f;
			Projectile projectile = col.GetComponent<Projectile>();
			if(projectile != null)
				projectile.MakeAirbourne();
		}
		CaptureTheFunPickup pickup = col.GetComponent<CaptureTheFunPickup> ();
		if (pickup != null) {
			pickup.InVent (((localJumpSpeed * 0.7f * Vector3.up) + (Vector3)(transform.localToWorldMatrix * targetOffset)  / jumpDuration * magicNumber) *0.8f);
		}
	}
}
