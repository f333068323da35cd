/*
 * Each set adds itself to a static list on Awake and removes itself on destroy. GetASet hands sets
 * out in order through a shared counter that ResetListing rewinds to zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIWaypointSet : MonoBehaviour
{
	public AIWaypoint[] Waypoints { get; private set; }

	public bool pingPong = true;

	// Static stuffs
	private static int claimedSet = 0;
	private static List<AIWaypointSet> _sets = new List<AIWaypointSet>();

	public static int SetCount
	{
		get
		{
			if (GameSystem.gameMode.info.targetDummyUsePartialSet)
			{
				return _sets.Count / 2;
			}
			return _sets.Count;
		}
	}

	public static void ResetListing()
	{
		claimedSet = 0;
	}

	public static AIWaypointSet GetASet()
	{
		// In partial mode only half the sets, rounded up, can be claimed, taken from the end of
		// the list every other one; 5 sets give indices 4, 2 and 0.
		if (claimedSet >= (GameSystem.gameMode.info.targetDummyUsePartialSet ? (_sets.Count + 1) / 2 : _sets.Count))
		{
			if (GameSystem.gameMode.info.targetDummyEndlessMode)
			{
				// Endless mode wraps back to the first set instead of returning null.
				claimedSet = 0;
			}
			else
			{
				return null;
			}
		}
		int index = claimedSet++;
		if (GameSystem.gameMode.info.targetDummyUsePartialSet)
		{
			index *= 2;
			if (index >= _sets.Count)
			{
				return null;
			}

			// Get last (lowest) set first, so it's nice and easy to see everything else
			index = _sets.Count - 1 - index;
		}

		return _sets[index];
	}

	protected void Awake()
	{
		Waypoints = GetComponentsInChildren<AIWaypoint>();
		_sets.Add(this);
	}

	protected void OnDestroy()
	{
		_sets.Remove(this);
	}
}
