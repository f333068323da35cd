/*
 * Embeds a moving rigidbody where it hits a static solid collider or a rigidbody on a chosen
 * layer: it sinks in, turns kinematic, becomes a trigger, attaches to what it hit and may spawn a
 * prefab there. FixedUpdate also raycasts ahead to catch hits a fast body would skip between
 * steps.
 */
using UnityEngine;

public class StickToWalls : MonoBehaviour
{
	private Vector3 _posLastFrame;

	private Vector3 _predictedPos;

	private bool _hasPredictedHit;

	public GameObject staticPrefab;

	public LayerMask rigidbodiesToStickTo;

	public float penetrationAmount;

	private Vector3 _lastVel;

	private float _height;

	protected void Awake()
	{
		this._height = base.GetComponent<CapsuleCollider>().height;
	}

	protected void FixedUpdate()
	{
		// A positive dot product means the body has moved past the predicted point along its old
		// velocity; predicted at z 10, moving +z and now at z 10.5, it stops at z 10.
		if (this._hasPredictedHit && Vector3.Dot(base.transform.position - this._predictedPos, this._lastVel) > 0f)
		{
			this.Stop(this._predictedPos, null);
		}
		this._posLastFrame = base.transform.position;
		RaycastHit raycastHit;
		// Casts up to 4 units along the velocity against layer mask 1, keeping only solid hits
		// without a rigidbody.
		if (Physics.Raycast(base.transform.position, base.GetComponent<Rigidbody>().velocity, out raycastHit, 4f, 1) && !raycastHit.collider.isTrigger && raycastHit.rigidbody == null)
		{
			this._predictedPos = raycastHit.point;
			this._lastVel = base.GetComponent<Rigidbody>().velocity;
			this._hasPredictedHit = true;
		}
	}

	protected void OnCollisionEnter(Collision col)
	{
		if (col.rigidbody == null && !col.collider.isTrigger)
		{
			Rigidbody rigidbody = base.GetComponent<Rigidbody>();
			if (rigidbody != null && !rigidbody.isKinematic)
			{
				this.Stop(col.contacts[0].point, null);
			}
		}
		else if (col.rigidbody != null && ((1 << col.gameObject.layer) & this.rigidbodiesToStickTo) != 0)
		{
			Rigidbody rigidbody = base.GetComponent<Rigidbody>();
			if (rigidbody != null && !rigidbody.isKinematic)
			{
				this.Stop(col.contacts[0].point, col.transform);
			}
		}
	}

	private void Stop(Vector3 pos, Transform stickTo = null)
	{
		// Penetration is forced to 0.4, so a capsule of height 2 sinks 0.8 units back along its up
		// axis.
		this.penetrationAmount = 0.4f;
		base.transform.position = pos - base.transform.up * this._height * this.penetrationAmount;
		base.transform.parent = stickTo;
		base.GetComponent<Rigidbody>().isKinematic = true;
		Collider[] colliders = base.GetComponents<Collider>();
		for (int i = 0; i < colliders.Length; i++)
		{
			Collider collider = colliders[i];
			collider.isTrigger = true;
		}
		base.enabled = false;
		if (this.staticPrefab != null)
		{
			GameSystem.InstantiateNextFrame(this.staticPrefab, base.transform.position, base.transform.rotation, stickTo);
		}
	}
}
