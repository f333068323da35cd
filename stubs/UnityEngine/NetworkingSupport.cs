// Support for the networking stand-ins (legacy Network/NetworkView here, Photon PUN in stubs/Photon):
// callbacks sent to the scene's objects, callbacks held until the next frame (the stand-in "server"
// answering), and RPC methods run by name. Not engine API; internal to the stand-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Sends a message to every active GameObject that has a MonoBehaviour, once each.</summary>
	internal static class StandInMessages
	{
		public static void SendToAll(string methodName, object argument)
		{
			var seen = new HashSet<GameObject>();
			var targets = new List<GameObject>();
			foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
			{
				if (behaviour == null)
				{
					continue;
				}
				var go = behaviour.gameObject;
				if (go != null && seen.Add(go))
				{
					targets.Add(go);
				}
			}
			foreach (var go in targets)
			{
				// An object destroyed or deactivated by an earlier receiver hears nothing.
				if (go == null || !go.activeInHierarchy)
				{
					continue;
				}
				go.SendMessage(methodName, argument, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Actions run at the start of the next frame (before any Update), and only while the owner's
	/// message queue runs; held ones wait for it to run again.
	/// </summary>
	internal sealed class StandInQueue
	{
		private readonly Func<bool> _isRunning;
		private List<Action> _pending = new List<Action>();

		public StandInQueue(Func<bool> isRunning)
		{
			_isRunning = isRunning;
			Engine.PreUpdate += Run;
		}

		public void Enqueue(Action action)
		{
			_pending.Add(action);
		}

		/// <summary>Drops every held action, also the rest of a batch that is running.</summary>
		public void Clear()
		{
			_pending.Clear();
			_generation++;
		}

		private int _generation;

		public int Count
		{
			get { return _pending.Count; }
		}

		private void Run()
		{
			if (_pending.Count == 0 || !_isRunning())
			{
				return;
			}
			// Actions queued while these run wait for the next frame.
			var batch = _pending;
			_pending = new List<Action>();
			int generation = _generation;
			for (int i = 0; i < batch.Count; i++)
			{
				if (generation != _generation)
				{
					return;
				}
				if (!_isRunning())
				{
					// One of these paused the queue: the rest wait, in order, ahead of newer ones.
					batch.RemoveRange(0, i);
					batch.AddRange(_pending);
					_pending = batch;
					return;
				}
				try
				{
					batch[i]();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}

	/// <summary>Runs an RPC: the methods marked [RPC] with that name on a GameObject's MonoBehaviours.</summary>
	internal static class RpcInvoker
	{
		/// <summary>Arguments as the receiver gets them after the trip: arrays are copies.</summary>
		public static object[] CopyArguments(object[] parameters)
		{
			if (parameters == null)
			{
				return new object[0];
			}
			var copy = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				var array = parameters[i] as Array;
				copy[i] = array != null ? array.Clone() : parameters[i];
			}
			return copy;
		}

		/// <summary>
		/// Calls every [RPC] method named methodName on the GameObject's MonoBehaviours whose parameters
		/// take args (optionally followed by one parameter of the message-info type, given info).
		/// An exception inside one is logged. Returns whether any method was found.
		/// </summary>
		public static bool Invoke(GameObject go, string methodName, object[] args, object info)
		{
			if (go == null)
			{
				return false;
			}
			bool found = false;
			foreach (var behaviour in go.GetComponents<MonoBehaviour>())
			{
				if (behaviour == null)
				{
					continue;
				}
				for (var type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
				{
					var methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == methodName && m.IsDefined(typeof(RPCAttribute), true));
					bool invokedHere = false;
					foreach (var method in methods)
					{
						object[] callArgs = Match(method, args, info);
						if (callArgs == null)
						{
							continue;
						}
						found = true;
						invokedHere = true;
						try
						{
							method.Invoke(behaviour, callArgs);
						}
						catch (TargetInvocationException e)
						{
							Debug.LogException(e.InnerException ?? e);
						}
						break;
					}
					if (invokedHere)
					{
						// An override is not called a second time through its base declaration.
						break;
					}
				}
			}
			return found;
		}

		private static object[] Match(MethodInfo method, object[] args, object info)
		{
			var ps = method.GetParameters();
			bool withInfo = info != null && ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == info.GetType();
			if (ps.Length != args.Length && !withInfo)
			{
				return null;
			}
			for (int i = 0; i < args.Length; i++)
			{
				var t = ps[i].ParameterType;
				if (args[i] == null)
				{
					if (t.IsValueType)
					{
						return null;
					}
				}
				else if (!t.IsInstanceOfType(args[i]))
				{
					return null;
				}
			}
			if (!withInfo)
			{
				return args;
			}
			var withInfoArgs = new object[args.Length + 1];
			Array.Copy(args, withInfoArgs, args.Length);
			withInfoArgs[args.Length] = info;
			return withInfoArgs;
		}
	}

	/// <summary>
	/// Puts the statics of the networking, Photon, pathfinding and localisation stand-ins back to their
	/// start values, for a run that starts afresh (to be called from Engine.Reset).
	/// </summary>
	internal static class NetworkingStandIn
	{
		internal static void Reset()
		{
			Network.ResetStandIn();
			PhotonServer.Reset();
			PhotonView.ResetStandIn();
			AstarPath.ResetStandIn();
			I2.Loc.LocalizationManager.ResetStandIn();
		}
	}
}
