/*
 * Editor-only spawn marker that snaps to the ground on reset and draws its facing and floor as
 * gizmos.
 */
using UnityEngine;

public class TargetModePlayerSpawn : MonoBehaviour {

	protected void Reset(){
		//Snap to ground
		RaycastHit hit;
		if (Physics.Raycast (transform.position, Vector3.down, out hit, 2, 1)) {
			// Places the point 1.05 above the hit; a hit 0.5 below raises it by 0.55.
			transform.position += Vector3.up * (1.05f - hit.distance);
		}
	}

	protected void OnDrawGizmos(){
		Gizmos.DrawWireSphere (transform.position, 0.35f);
		Gizmos.DrawLine (transform.position, transform.position + transform.forward * 2.5f);
		Gizmos.DrawLine (transform.position, transform.position - transform.up);
		Gizmos.DrawWireCube (transform.position - transform.up, new Vector3 (0.5f, 0.1f, 0.5f));
	}

}
