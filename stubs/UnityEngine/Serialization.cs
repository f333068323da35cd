// Part of the engine stand-in: which fields the engine serialises, their defaults when a component is added
// (arrays, lists, strings and [Serializable] classes start non-null and empty), and Instantiate's deep copy of a
// GameObject tree with the references inside it pointing at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serialization
	{
		private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();

		private static bool IsStandIn(Type declaring)
		{
			string ns = declaring.Namespace ?? "";
			return ns == "UnityEngine";
		}

		/// <summary>The serialised fields of a type: public (not [NonSerialized]) or [SerializeField], of a serialisable type.</summary>
		internal static FieldInfo[] Fields(Type type)
		{
			if (FieldCache.TryGetValue(type, out FieldInfo[] fields)) return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					bool serialised = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
					// The stand-in's own components keep their values in auto-properties too.
					if (!serialised && IsStandIn(t) && f.Name.EndsWith(">k__BackingField")) serialised = true;
					if (!serialised || !IsSerialisable(f.FieldType)) continue;
					list.Add(f);
				}
			}
			fields = list.ToArray();
			FieldCache[type] = fields;
			return fields;
		}

		internal static bool IsSerialisable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerialisable(t.GetElementType());
			// Arrays and lists nest here, so a List of arrays or an array of arrays counts as
			// serialised, unlike Unity, which does not serialise nested containers.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerialisable(t.GetGenericArguments()[0]);
			// Any non-generic struct counts as serialisable here, even without [Serializable],
			// unlike Unity, which serialises only custom structs marked [Serializable].
			if (t.IsValueType) return !t.IsGenericType || t.Namespace == "UnityEngine";
			return IsSerialisableClass(t);
		}

		private static bool IsSerialisableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false)
				&& !(t.Namespace ?? "").StartsWith("System");
		}

		/// <summary>A new value of a [Serializable] class: through its parameterless constructor, else uninitialised.</summary>
		private static object NewInstance(Type t)
		{
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				return Activator.CreateInstance(t, true);
			}
			return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		/// <summary>As the serialiser leaves them: arrays, lists, strings and [Serializable] class values non-null.</summary>
		internal static void InitialiseSerialisedFields(object target, int depth = 0)
		{
			// Nesting stops after eight levels here, where Unity's serialisation depth limit is
			// ten.
			if (depth > 7) return;
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				if (f.GetValue(target) != null) continue;
				Type t = f.FieldType;
				object value = null;
				if (t == typeof(string)) value = "";
				else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
				else if (IsSerialisableClass(t))
				{
					value = NewInstance(t);
					InitialiseSerialisedFields(value, depth + 1);
				}
				if (value != null) f.SetValue(target, value);
			}
		}

		/// <summary>Copies the serialised fields of one object to another, mapping references through the map.</summary>
		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (FieldInfo f in Fields(from.GetType()))
			{
				f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
			}
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			// A null field is copied as null here, whereas Unity's Instantiate goes through
			// serialisation and gives an empty array, list or string, or a new instance of a
			// [Serializable] class.
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string) return value;
			if (depth > 7) return value;
			if (value is Array array)
			{
				Type elem = t.GetElementType();
				Array copy = Array.CreateInstance(elem, array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) copy.Add(CopyValue(item, map, depth + 1));
				return copy;
			}
			if (t.IsValueType) return value;
			if (IsSerialisableClass(t))
			{
				object copy = NewInstance(t);
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			return value;
		}
	}

	internal static class Cloner
	{
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				Serialization.CopyFields(original, copy, new Dictionary<Object, Object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = Engine.Deferring(() =>
			{
				GameObject r = CopyTree(source, null, map);
				r.name = source.name + "(Clone)";
				if (parent != null) r.transform.SetParent(parent, false);
				if (position.HasValue) r.transform.position = position.Value;
				if (rotation.HasValue) r.transform.rotation = rotation.Value;
				foreach (KeyValuePair<Object, Object> pair in map.ToList())
				{
					if (pair.Key is Component c && !(c is Transform)) Serialization.CopyFields(c, pair.Value, map);
				}
				return r;
			});
			return map[original];
		}

		private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.activeSelfValue = source.activeSelfValue;
			Transform t = copy.transform;
			if (parent != null)
			{
				t.parentRef = parent;
				parent.children.Add(t);
			}
			t.m_LocalPosition = source.transform.m_LocalPosition;
			t.m_LocalRotation = source.transform.m_LocalRotation;
			t.m_LocalScale = source.transform.m_LocalScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.gameObjectRef = copy;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transform.children)
			{
				CopyTree(child.gameObjectRef, t, map);
			}
			foreach (Component cc in copy.components)
			{
				if (!(cc is Transform)) Engine.ComponentAdded(cc);
			}
			return copy;
		}
	}
}
