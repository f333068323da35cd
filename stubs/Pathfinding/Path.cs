// Stand-in for the A* Pathfinding Project's paths (Path, ABPath, ConstantPath, OnPathDelegate),
// GraphNode and Int3. There is no graph: a path is the straight line from start to goal, unless the goal is
// higher up than a step and an off-mesh link (NodeLink2) of the scene climbs there: then the path goes by the
// link. It is done at the start of the next frame, when its callbacks run.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	internal enum PathCompleteState
	{
		NotCalculated = 0,
		Error = 1,
		Complete = 2
	}

	public abstract class Path
	{
		private readonly List<object> _claimed = new List<object>();

		/// <summary>The points of the path, start first.</summary>
		public List<Vector3> vectorPath = new List<Vector3>();
		/// <summary>The graph nodes of the path: none, since there is no graph.</summary>
		public List<GraphNode> path = new List<GraphNode>();
		public OnPathDelegate callback;
		internal PathCompleteState CompleteState { get; private set; }

		public bool error
		{
			get { return CompleteState == PathCompleteState.Error; }
		}

		/// <summary>Marks the path as failed (for example cancelled); its result is not to be used.</summary>
		public void Error()
		{
			CompleteState = PathCompleteState.Error;
		}

		internal bool IsDone()
		{
			return CompleteState != PathCompleteState.NotCalculated;
		}

		/// <summary>Keeps the path from the pool while o uses it; each Claim needs a Release.</summary>
		public void Claim(object o)
		{
			if (o == null)
			{
				Debug.LogError("You must supply a non-null object to Claim.");
				return;
			}
			if (_claimed.Contains(o))
			{
				Debug.LogError("You have already claimed the path with that object (" + o + "). Are you claiming the path with the same object twice?");
				return;
			}
			_claimed.Add(o);
		}

		public void Release(object o)
		{
			if (!_claimed.Remove(o))
			{
				Debug.LogError("You are releasing a path which is not claimed by that object (" + o + ").");
			}
		}

		/// <summary>Works the path out (straight line); errored paths stay errored.</summary>
		internal void Calculate()
		{
			if (error)
			{
				return;
			}
			CalculateStep();
			if (!error)
			{
				CompleteState = PathCompleteState.Complete;
			}
		}

		protected abstract void CalculateStep();
	}

	/// <summary>A path from a start point to an end point.</summary>
	public class ABPath : Path
	{
		public Vector3 startPoint;
		public Vector3 endPoint;

		public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
		{
			return new ABPath
			{
				startPoint = start,
				endPoint = end,
				callback = callback
			};
		}

		/// <summary>The off-mesh link the path takes on its way, if any (see CalculateStep).</summary>
		internal NodeLink2 Link { get; private set; }

		/// <summary>
		/// A goal no higher than a step above the start is walked to in a straight line. One higher up is reached
		/// by the off-mesh link of the scene that climbs from the start's level to the goal's, the nearest way:
		/// start, link, link end, goal. With no such link, the straight line.
		/// </summary>
		protected override void CalculateStep()
		{
			vectorPath.Clear();
			vectorPath.Add(startPoint);
			Link = endPoint.y - startPoint.y > LevelStep ? ClimbingLink(startPoint, endPoint) : null;
			if (Link != null)
			{
				vectorPath.Add(Link.transform.position);
				vectorPath.Add(Link.end.position);
			}
			vectorPath.Add(endPoint);
		}

		/// <summary>How much higher than the start a point may be and still be on its level (a walker's height and a step).</summary>
		private const float LevelStep = 1.5f;

		private static NodeLink2 ClimbingLink(Vector3 start, Vector3 goal)
		{
			NodeLink2 best = null;
			float shortest = float.MaxValue;
			foreach (NodeLink2 link in Object.FindObjectsOfType<NodeLink2>())
			{
				if (link.end == null || !link.enabled) continue;
				Vector3 from = link.transform.position, to = link.end.position;
				if (from.y - start.y > LevelStep || Mathf.Abs(goal.y - to.y) > LevelStep + 1.05f || to.y <= from.y) continue;
				float length = Vector3.Distance(start, from) + Vector3.Distance(to, goal);
				if (length < shortest)
				{
					shortest = length;
					best = link;
				}
			}
			return best;
		}
	}

	/// <summary>All the nodes reachable from a point within a cost (maxGScore, in thousandths of a unit).</summary>
	public class ConstantPath : Path
	{
		public Vector3 startPoint;
		public int maxGScore;
		/// <summary>The nodes found: none, since there is no graph.</summary>
		public List<GraphNode> allNodes = new List<GraphNode>();

		public static ConstantPath Construct(Vector3 start, int maxGScore, OnPathDelegate callback = null)
		{
			return new ConstantPath
			{
				startPoint = start,
				maxGScore = maxGScore,
				callback = callback
			};
		}

		protected override void CalculateStep()
		{
			allNodes.Clear();
			vectorPath.Clear();
			vectorPath.Add(startPoint);
		}
	}

	public class GraphNode
	{
		public Int3 position;
	}

	/// <summary>An integer position: world units times 1000.</summary>
	public struct Int3
	{
		private const float FloatPrecision = 1000f;
		private const float PrecisionFactor = 0.001f;

		public int x;
		public int y;
		public int z;

		public Int3(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static explicit operator Vector3(Int3 ob)
		{
			return new Vector3(ob.x * PrecisionFactor, ob.y * PrecisionFactor, ob.z * PrecisionFactor);
		}

		public static explicit operator Int3(Vector3 ob)
		{
			return new Int3(Mathf.RoundToInt(ob.x * FloatPrecision), Mathf.RoundToInt(ob.y * FloatPrecision), Mathf.RoundToInt(ob.z * FloatPrecision));
		}

		public override string ToString()
		{
			return "( " + x + ", " + y + ", " + z + ")";
		}
	}
}
