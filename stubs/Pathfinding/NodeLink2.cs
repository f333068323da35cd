// Stand-in for the A* Pathfinding Project's NodeLink2: an off-mesh link from this object to `end`.
// With no graph, paths never use links; the link keeps its ends and settings.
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
