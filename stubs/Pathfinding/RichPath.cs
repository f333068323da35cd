// Stand-in for the A* Pathfinding Project's RichPath (a path cut into parts: RichFunnel stretches to
// walk and RichSpecial off-mesh links). A straight-line path is one funnel part; one by a link is a funnel to
// the link, the link, and a funnel from its end.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class RichPath
	{
		public List<RichPathPart> parts = new List<RichPathPart>();
		public int currentPart;

		/// <summary>Builds the parts of path p: one funnel through its points, or funnel, link, funnel.</summary>
		public void Initialize(Seeker s, Path p, bool mergePartEndpoints, RichFunnel.FunnelSimplification simplificationMode)
		{
			Clear();
			if (p == null || p.error || p.vectorPath == null || p.vectorPath.Count == 0)
			{
				return;
			}
			NodeLink2 link = p is ABPath ab ? ab.Link : null;
			if (link == null)
			{
				parts.Add(new RichFunnel(p.vectorPath));
				return;
			}
			// start → link, the link, link end → goal.
			int n = p.vectorPath.Count;
			parts.Add(new RichFunnel(p.vectorPath.GetRange(0, 2)));
			parts.Add(new RichSpecial { nodeLink = link });
			parts.Add(new RichFunnel(p.vectorPath.GetRange(n - 2, 2)));
		}

		private void Clear()
		{
			parts.Clear();
			currentPart = 0;
		}

		public bool PartsLeft()
		{
			return currentPart < parts.Count;
		}

		public void NextPart()
		{
			currentPart = Mathf.Min(currentPart + 1, parts.Count);
		}

		public RichPathPart GetCurrentPart()
		{
			return currentPart < parts.Count ? parts[currentPart] : null;
		}
	}

	public abstract class RichPathPart
	{
	}

	/// <summary>A stretch of path to walk along its points (corners).</summary>
	public class RichFunnel : RichPathPart
	{
		public enum FunnelSimplification
		{
			None,
			Iterative,
			RecursiveBinary,
			RecursiveTrinary
		}

		private readonly List<Vector3> _points;
		private int _next = 1;

		internal RichFunnel(List<Vector3> points)
		{
			_points = new List<Vector3>(points);
			if (_points.Count == 1)
			{
				_points.Add(_points[0]);
			}
		}

		/// <summary>
		/// Puts up to numCorners next corners into buffer (the goal last), and returns position: the
		/// walker is on the straight line. lastCorner tells whether the goal is among them;
		/// requiresRepath is never set, the line needs no repair.
		/// </summary>
		public Vector3 Update(Vector3 position, List<Vector3> buffer, int numCorners, out bool lastCorner, out bool requiresRepath)
		{
			requiresRepath = false;
			// A corner passed (within a small distance on the ground plane) is dropped, the goal is kept.
			while (_next < _points.Count - 1)
			{
				var d = _points[_next] - position;
				d.y = 0;
				if (d.sqrMagnitude > 0.01f)
				{
					break;
				}
				_next++;
			}
			int count = 0;
			for (int i = _next; i < _points.Count && count < numCorners; i++, count++)
			{
				buffer.Add(_points[i]);
			}
			lastCorner = _next + count >= _points.Count;
			return position;
		}

		/// <summary>Adds the wall segments (pairs of points) within range: no walls are known.</summary>
		public void FindWalls(List<Vector3> wallBuffer, float range)
		{
		}
	}

	/// <summary>A part that crosses an off-mesh link.</summary>
	public class RichSpecial : RichPathPart
	{
		public NodeLink2 nodeLink;
	}
}
