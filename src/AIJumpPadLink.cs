/*
 * One-way node link. Reset takes or creates the end child, then moves it onto the target position
 * of a JumpPad on the parent, when there is one.
 */
using UnityEngine;
using Pathfinding;

public class AIJumpPadLink : NodeLink2
{
	void Awake ()
	{
		oneWay = true;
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

		if (transform.parent != null)
		{
			JumpPad jumPad = transform.parent.GetComponent<JumpPad>();
			if (jumPad != null)
			{
				end.position = jumPad.TargetWorldPosition;
			}
		}
	}
}
