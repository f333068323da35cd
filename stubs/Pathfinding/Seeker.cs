// Stand-in for the A* Pathfinding Project's Seeker (a component that asks for paths for its object)
// and the static path queue AstarPath.StartPath, AstarMath's NearestPointStrict.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Pathfinding
{
	public class Seeker : MonoBehaviour
	{
		/// <summary>Called with each path this seeker asked for, when it is done.</summary>
		public OnPathDelegate pathCallback;

		private Path _currentPath;

		public Path GetCurrentPath()
		{
			return _currentPath;
		}

		/// <summary>Whether the last path asked for is done (or none was asked for).</summary>
		public bool IsDone()
		{
			return _currentPath == null || _currentPath.IsDone();
		}

		public Path StartPath(Vector3 start, Vector3 end)
		{
			return StartPath(start, end, null);
		}

		/// <summary>
		/// Asks for the path from start to end. Next frame it is done, and callback (else pathCallback)
		/// gets it, unless a newer path was asked for meanwhile or this seeker is gone.
		/// </summary>
		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
		{
			return StartPath(ABPath.Construct(start, end, null), callback);
		}

		private Path StartPath(Path p, OnPathDelegate callback)
		{
			if (_currentPath != null && !_currentPath.IsDone())
			{
				// The older request is cancelled.
				_currentPath.Error();
			}
			_currentPath = p;
			var onDone = callback;
			p.callback = done =>
			{
				if (this == null || !ReferenceEquals(done, _currentPath))
				{
					return;
				}
				var receiver = onDone ?? pathCallback;
				if (receiver != null)
				{
					receiver(done);
				}
			};
			AstarPath.StartPath(p);
			return p;
		}
	}

	public static class AstarMath
	{
		/// <summary>The point of the segment lineStart..lineEnd nearest to point.</summary>
		public static Vector3 NearestPointStrict(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
		{
			var fullDirection = lineEnd - lineStart;
			float magn = fullDirection.magnitude;
			if (magn < 1e-6f)
			{
				return lineStart;
			}
			var lineDirection = fullDirection / magn;
			float closestPoint = Vector3.Dot(point - lineStart, lineDirection);
			return lineStart + Mathf.Clamp(closestPoint, 0f, magn) * lineDirection;
		}
	}
}

/// <summary>The pathfinder: paths handed to it are done at the start of the next frame.</summary>
public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	private static readonly List<Path> Waiting = new List<Path>();
	private static StandInQueue _queue;

	protected void Awake()
	{
		active = this;
	}

	protected void OnDestroy()
	{
		if (active == this)
		{
			active = null;
		}
	}

	internal static void ResetStandIn()
	{
		Waiting.Clear();
		if (_queue != null)
		{
			_queue.Clear();
		}
		active = null;
	}

	/// <summary>Queues the path; next frame it is worked out and its callback runs.</summary>
	public static void StartPath(Path p, bool pushToFront = false)
	{
		if (p == null)
		{
			return;
		}
		if (pushToFront)
		{
			Waiting.Insert(0, p);
		}
		else
		{
			Waiting.Add(p);
		}
		if (_queue == null)
		{
			_queue = new StandInQueue(() => true);
		}
		if (_queue.Count == 0)
		{
			_queue.Enqueue(CompleteWaiting);
		}
	}

	private static void CompleteWaiting()
	{
		var paths = Waiting.ToArray();
		Waiting.Clear();
		foreach (var p in paths)
		{
			p.Calculate();
			if (p.callback != null)
			{
				try
				{
					p.callback(p);
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
