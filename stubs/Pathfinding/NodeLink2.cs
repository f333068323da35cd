// Stand-in for the A* Pathfinding Project's NodeLink2: an off-mesh link from this object to `end`.
// A path to a goal higher up takes the link that climbs there (see ABPath).
using UnityEngine;

namespace Pathfinding
{
	public class NodeLink2 : MonoBehaviour
	{
		public Transform end;
		public bool oneWay;

		public virtual void OnDrawGizmosSelected()
		{
			if (end != null)
			{
				Gizmos.DrawLine(transform.position, end.position);
			}
		}
	}
}
