// Stands in for NGUI's EventDelegate: a serialisable call, either a target MonoBehaviour plus the name of one of its
// parameterless methods (what a scene sets up in the inspector) or a C# callback, with the static helpers that run,
// add, set and remove them in the List<EventDelegate> fields of buttons, toggles, inputs and tweens.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] private MonoBehaviour mTarget;
	[SerializeField] private string mMethodName;

	/// <summary>Removed from its list after it has run once.</summary>
	public bool oneShot;

	[NonSerialized] private Callback mCachedCallback;

	public EventDelegate()
	{
	}

	public EventDelegate(Callback call)
	{
		Set(call);
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		Set(target, methodName);
	}

	public MonoBehaviour target
	{
		get { return mTarget; }
		set { mTarget = value; mCachedCallback = null; }
	}

	public string methodName
	{
		get { return mMethodName; }
		set { mMethodName = value; mCachedCallback = null; }
	}

	/// <summary>True when there is something to call.</summary>
	public bool isValid
	{
		get
		{
			if (mCachedCallback != null) return !(mCachedCallback.Target is UnityEngine.Object o) || o != null;
			return mTarget != null && !string.IsNullOrEmpty(mMethodName);
		}
	}

	/// <summary>False while the target behaviour is disabled.</summary>
	public bool isEnabled
	{
		get
		{
			if (mCachedCallback != null && mTarget == null) return true;
			return mTarget == null || mTarget.enabled;
		}
	}

	public void Set(Callback call)
	{
		mCachedCallback = call;
		if (call != null && call.Target is MonoBehaviour mb && call.Method.GetParameters().Length == 0)
		{
			mTarget = mb;
			mMethodName = call.Method.Name;
		}
		else
		{
			mTarget = null;
			mMethodName = null;
		}
	}

	public void Set(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
		mCachedCallback = null;
	}

	public void Clear()
	{
		mTarget = null;
		mMethodName = null;
		mCachedCallback = null;
	}

	/// <summary>Calls the delegate; false when there was nothing to call.</summary>
	public bool Execute()
	{
		if (mCachedCallback != null)
		{
			if (mCachedCallback.Target is UnityEngine.Object o && o == null) return false;
			mCachedCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
		MethodInfo method = FindMethod(mTarget.GetType(), mMethodName);
		if (method == null)
		{
			Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
			return false;
		}
		try
		{
			method.Invoke(mTarget, null);
		}
		catch (TargetInvocationException e)
		{
			ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
		}
		return true;
	}

	/// <summary>
	/// Only methods without parameters are matched in this stub, unlike NGUI, whose EventDelegate
	/// can also store parameters and call a method that takes them.
	/// </summary>
	private static MethodInfo FindMethod(Type type, string name)
	{
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition) return m;
			}
		}
		return null;
	}

	public override bool Equals(object obj)
	{
		if (obj == null) return !isValid;
		if (obj is Callback cb)
		{
			if (mCachedCallback != null) return mCachedCallback.Equals(cb);
			return cb.Target is MonoBehaviour mb && mTarget == mb && mMethodName == cb.Method.Name;
		}
		if (obj is EventDelegate del)
		{
			if (ReferenceEquals(del, this)) return true;
			if (mCachedCallback != null && del.mCachedCallback != null) return mCachedCallback.Equals(del.mCachedCallback);
			return mTarget == del.mTarget && mMethodName == del.mMethodName && mTarget != null;
		}
		return false;
	}

	public override int GetHashCode()
	{
		return mMethodName != null ? mMethodName.GetHashCode() : 0;
	}

	public override string ToString()
	{
		if (mTarget != null) return mTarget.GetType().Name + "/" + mMethodName;
		if (mCachedCallback != null) return mCachedCallback.Method.Name;
		return "[delegate]";
	}

	/// <summary>Runs every delegate of the list in order; one-shot ones are removed after running.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del == null)
			{
				list.RemoveAt(i);
				continue;
			}
			del.Execute();
			// The call may have changed the list.
			if (i >= list.Count) break;
			if (list[i] != del) continue;
			if (del.oneShot)
			{
				list.RemoveAt(i);
				continue;
			}
			i++;
		}
	}

	/// <summary>Runs the list (as Execute does) with current (a component's static "current") set to self meanwhile;
	/// current gets its previous value back afterwards.</summary>
	public static void Execute<T>(List<EventDelegate> list, ref T current, T self)
	{
		T previous = current;
		current = self;
		try
		{
			Execute(list);
		}
		finally
		{
			current = previous;
		}
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		if (list == null) return false;
		foreach (EventDelegate del in list)
		{
			if (del != null && del.isValid) return true;
		}
		return false;
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		list.Add(del);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		return Add(list, callback, false);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		foreach (EventDelegate existing in list)
		{
			if (existing != null && existing.Equals(callback)) return existing;
		}
		EventDelegate del = new EventDelegate(callback) { oneShot = oneShot };
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		Add(list, ev, ev != null && ev.oneShot);
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null) return;
		foreach (EventDelegate existing in list)
		{
			if (existing != null && existing.Equals(ev)) return;
		}
		EventDelegate copy = new EventDelegate { mTarget = ev.mTarget, mMethodName = ev.mMethodName, mCachedCallback = ev.mCachedCallback, oneShot = oneShot };
		list.Add(copy);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null && list[i].Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public static bool Remove(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null && list[i].Equals(ev))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
