/*
 * One-way node link whose Reset uses the first child as the end, or creates an End child.
 */
using UnityEngine;
using Pathfinding;

public class AIElevatorLink : NodeLink2
{
	void Awake()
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
	}
}
