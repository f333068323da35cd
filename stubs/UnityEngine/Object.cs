// Stand-in for UnityEngine.Object: names, destruction at the end of the frame, Instantiate as a deep copy,
// FindObjectOfType(s), DontDestroyOnLoad, and "a destroyed object compares equal to null".
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		private static int _nextId = 1;
		private readonly int _id = _nextId++;
		internal bool destroyed;
		private string _name = "";

		public virtual string name
		{
			get { return _name; }
			set { _name = value ?? ""; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return _id;
		}

		public override string ToString()
		{
			// Unity's own ToString puts the full type name, with its namespace, in the brackets
			// (such as UnityEngine.GameObject), while this stub uses the short type name.
			return name + " (" + GetType().Name + ")";
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (ReferenceEquals(o, null)) return other == null && destroyed;
			return ReferenceEquals(this, o);
		}

		public override int GetHashCode()
		{
			return _id;
		}

		internal static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			Engine.DestroyNow(obj);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// allowDestroyingAssets is ignored in this stub, which handles every object alike; in
			// Unity it must be true for an asset to be destroyed.
			DestroyImmediate(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, position, rotation, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Cloner.Clone(original, position, rotation, parent);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Cloner.Clone(original, null, null, parent);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Clone(original, position, rotation, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, position, rotation, parent);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, null, null, parent);
		}

		public static Object FindObjectOfType(Type type)
		{
			return Engine.FindComponents(type).FirstOrDefault();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return Engine.FindComponents(type).ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Engine.FindComponents(typeof(T)).Cast<T>().ToArray();
		}
	}

	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}
}
