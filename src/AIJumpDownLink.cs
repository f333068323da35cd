/*
 * One-way node link with run-up settings. Reset takes the first child as the end or creates one,
 * and the selected gizmo draws the run-up path.
 */
using UnityEngine;
using Pathfinding;

public class AIJumpDownLink : NodeLink2
{
	public bool jump = true;
	public float runUpDir;
	public bool useRunUp = true;
	public float runUpDist = 1;
	public bool isSpinTunnel;

	void Awake()
	{
		oneWay = true;
	}

	public Vector3 ApproachVector
	{
		get
		{
			Vector3 diff = transform.position - end.position;
			diff.y = 0;
			diff.Normalize();
			Vector3 a = Vector3.Cross(diff, Vector3.up);
			// Turns the flat end-to-start direction by runUpDir radians about the vertical axis
			// and scales it by runUpDist; runUpDir 0 points straight back, away from the end.
			return (diff * Mathf.Cos(runUpDir) + a * Mathf.Sin(runUpDir)) * runUpDist;
		}
	}

	public override void OnDrawGizmosSelected()
	{
		if (useRunUp)
		{
			Gizmos.DrawLine(transform.position, transform.position + ApproachVector);
		}
		base.OnDrawGizmosSelected();
	}

	protected void Reset()
	{
		oneWay = true;
		if (transform.childCount > 0)
		{
			end = transform.GetChild(0);
		}
		else
		{
			var point = new GameObject("End");
			end = point.transform;
			end.parent = transform;
		}
	}
}
