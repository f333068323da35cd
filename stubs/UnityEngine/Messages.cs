// Part of the engine stand-in: finds and calls the engine's messages (Awake, Update, OnTriggerEnter, ...) and
// SendMessage targets by reflection, whatever their access, as the engine does. An exception inside a message is
// logged and the caller goes on.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		private static readonly Dictionary<(Type, string), MethodInfo[]> Cache = new Dictionary<(Type, string), MethodInfo[]>();

		internal static MethodInfo[] Find(Type type, string name)
		{
			if (Cache.TryGetValue((type, name), out MethodInfo[] found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1) continue;
					// An override stands for the base method: keep the most derived one only.
					if (list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition() && x.GetParameters().Length == m.GetParameters().Length)) continue;
					list.Add(m);
				}
				if (list.Count > 0) break;
			}
			found = list.ToArray();
			Cache[(type, name)] = found;
			return found;
		}

		/// <summary>Calls the method by name with the argument (or none); returns its result.</summary>
		internal static object Invoke(MonoBehaviour target, string name, object arg, out bool found)
		{
			MethodInfo[] methods = Find(target.GetType(), name);
			found = methods.Length > 0;
			if (!found) return null;
			MethodInfo m = Pick(methods, arg);
			object[] args;
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 0) args = new object[0];
			else if (arg == null && ps[0].ParameterType.IsValueType) args = new object[] { Activator.CreateInstance(ps[0].ParameterType) };
			else args = new object[] { arg };
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		private static MethodInfo Pick(MethodInfo[] methods, object arg)
		{
			foreach (MethodInfo m in methods)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && arg != null && ps[0].ParameterType.IsInstanceOfType(arg)) return m;
			}
			foreach (MethodInfo m in methods)
			{
				if (m.GetParameters().Length == (arg == null ? 0 : 1)) return m;
			}
			return methods[0];
		}

		/// <summary>Sends a message to every MonoBehaviour of the object; true when one had the method.</summary>
		internal static bool SendToObject(GameObject go, string name, object arg, bool includeDisabled)
		{
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour b) || b.destroyed) continue;
				if (!includeDisabled && !b.enabled) continue;
				Invoke(b, name, arg, out bool found);
				received |= found;
			}
			return received;
		}

		/// <summary>Calls an engine message (Start, Update, ...) and starts the coroutine it may return.</summary>
		internal static void Call(MonoBehaviour b, string name, object arg = null)
		{
			object result = Invoke(b, name, arg, out bool _);
			if (result is System.Collections.IEnumerator routine && !b.destroyed)
			{
				Coroutines.Start(b, routine, null);
			}
		}
	}
}
