// Stand-in for the engine's coroutines: yield null, WaitForSeconds (scaled time), WaitForEndOfFrame,
// WaitForFixedUpdate, a nested IEnumerator or Coroutine, CustomYieldInstruction and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		/// <summary>
		/// Not virtual in this stub, so a subclass cannot override it, whereas Unity declares Reset
		/// virtual with the same empty body.
		/// </summary>
		public void Reset()
		{
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal Coroutine parent;
		// What the routine waits for: null (next frame), a time, end of frame, fixed update, or another coroutine.
		internal enum Wait { Frame, Time, EndOfFrame, FixedUpdate, Child, Custom }
		internal Wait wait;
		internal float resumeAt;
		internal object waitObject;
		internal int steppedFrame = -1;
	}

	internal static class Coroutines
	{
		private static readonly List<Coroutine> Running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			// A null routine quietly gives null here; Unity's StartCoroutine throws a
			// NullReferenceException for a null routine instead.
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			Running.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (Coroutine c in Running.ToArray())
			{
				if (c.owner == (object)owner && !c.done && which(c)) Finish(c, false);
			}
		}

		/// <summary>Stops every coroutine of a behaviour whose object went inactive or was destroyed.</summary>
		internal static void StopAll(MonoBehaviour owner)
		{
			Stop(owner, c => true);
		}

		private static void Finish(Coroutine c, bool resumeParent)
		{
			if (c.done) return;
			c.done = true;
			Running.Remove(c);
			if (c.wait == Coroutine.Wait.Child && c.waitObject is Coroutine child && child.parent == c && !child.done)
			{
				Finish(child, false);
			}
			if (resumeParent && c.parent != null && !c.parent.done && c.parent.wait == Coroutine.Wait.Child && c.parent.waitObject == c)
			{
				Step(c.parent);
			}
		}

		private static void Step(Coroutine c)
		{
			if (c.done) return;
			if (Object.IsNull(c.owner) || !c.owner.gameObject.activeInHierarchy)
			{
				Finish(c, false);
				return;
			}
			c.steppedFrame = Engine.Frame;
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				Finish(c, true);
				return;
			}
			object y = c.routine.Current;
			c.waitObject = y;
			switch (y)
			{
				case null:
					c.wait = Coroutine.Wait.Frame;
					break;
				case WaitForSeconds w:
					c.wait = Coroutine.Wait.Time;
					c.resumeAt = Time.time + w.seconds;
					break;
				case WaitForEndOfFrame _:
					c.wait = Coroutine.Wait.EndOfFrame;
					break;
				case WaitForFixedUpdate _:
					c.wait = Coroutine.Wait.FixedUpdate;
					break;
				case Coroutine other:
					if (other.done)
					{
						c.wait = Coroutine.Wait.Frame;
					}
					else
					{
						c.wait = Coroutine.Wait.Child;
						if (other.parent == null) other.parent = c;
					}
					break;
				case IEnumerator nested:
					Coroutine child = new Coroutine { owner = c.owner, routine = nested, parent = c };
					c.wait = Coroutine.Wait.Child;
					c.waitObject = child;
					Running.Add(child);
					Step(child);
					break;
				default:
					c.wait = Coroutine.Wait.Custom;
					break;
			}
		}

		private static bool Ready(Coroutine c, Coroutine.Wait phase)
		{
			if (phase == Coroutine.Wait.Frame && c.steppedFrame == Engine.Frame) return false;
			switch (c.wait)
			{
				case Coroutine.Wait.Frame:
					return phase == Coroutine.Wait.Frame;
				case Coroutine.Wait.Time:
					return phase == Coroutine.Wait.Frame && Time.time >= c.resumeAt;
				case Coroutine.Wait.EndOfFrame:
					return phase == Coroutine.Wait.EndOfFrame;
				case Coroutine.Wait.FixedUpdate:
					return phase == Coroutine.Wait.FixedUpdate;
				case Coroutine.Wait.Child:
					// A child that is not ours (yielded on a coroutine that another started) is polled.
					return phase == Coroutine.Wait.Frame && c.waitObject is Coroutine other && other.done;
				case Coroutine.Wait.Custom:
					if (phase != Coroutine.Wait.Frame) return false;
					if (c.waitObject is AsyncOperation op) return op.isDone;
					return true;
			}
			return false;
		}

		/// <summary>Resumes the coroutines waiting for this phase of the frame (started before this frame's phase).</summary>
		internal static void Run(Coroutine.Wait phase)
		{
			foreach (Coroutine c in Running.ToArray())
			{
				if (c.done) continue;
				if (Object.IsNull(c.owner) || !c.owner.gameObject.activeInHierarchy)
				{
					Finish(c, false);
					continue;
				}
				if (Ready(c, phase)) Step(c);
			}
		}

		internal static void Clear()
		{
			Running.Clear();
		}
	}
}
