/*
 * Editor helper that draws the chain through all sibling waypoints when one is selected, and lifts
 * a waypoint to a set height above the ground on reset.
 */
using UnityEngine;

public class AIWaypoint : MonoBehaviour
{
	protected void OnDrawGizmosSelected()
	{
		Transform lastWaypoint = null;
		foreach (Transform waypoint in transform.parent)
		{
			if (lastWaypoint != null)
			{
				Gizmos.DrawLine(lastWaypoint.position, waypoint.position);
			}
			Gizmos.DrawSphere(waypoint.position, .2f);
			lastWaypoint = waypoint;
		}
	}

	[ContextMenu("ResetPosition")]
	protected void Reset()
	{
		RaycastHit hit;
		if (Physics.Raycast(transform.position, Vector3.down, out hit, 2.0f, 1))
		{
			// Sets the height to 1.05 above ground found within 2 units on layer mask 1; ground
			// 0.5 below raises it by 0.55.
			transform.position += Vector3.up * (1.05f - hit.distance);
		}
	}
}
