// Stand-in for UnityEngine.GameObject: name, tag, layer, activation (with the Awake/OnEnable/OnDisable messages it
// triggers), component look-ups, AddComponent, Find/FindWithTag, SendMessage/BroadcastMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool dontDestroyOnLoad;
		/// <summary>Prefabs and other assets: never in the scene, never sent messages.</summary>
		internal bool isAsset;
		internal bool awaitingBuild;
		private Transform _transform;

		/// <summary>
		/// A plain field in this stub, so any string can be stored; Unity's tag property throws
		/// when given a tag that is not defined in the tag manager.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// A plain field in this stub with no range check; Unity's layer property logs an error for
		/// a value outside 0 to 31.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, new Type[0])
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			_transform = new Transform();
			_transform.gameObjectRef = this;
			this.components.Add(_transform);
			Engine.Register(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform
		{
			get { return _transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return activeSelfValue; }
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (isAsset || destroyed) return false;
				for (Transform t = _transform; t != null; t = t.parentRef)
				{
					if (!t.gameObjectRef.activeSelfValue) return false;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfValue == value) return;
			bool before = activeInHierarchy;
			activeSelfValue = value;
			bool after = activeInHierarchy;
			if (before != after) Engine.HierarchyActivationChanged(this, after);
		}

		public bool CompareTag(string t)
		{
			return tag == t;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform)) return _transform;
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
				{
					if (t != null && GetComponent(t) == null) AddComponent(t);
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObjectRef = this;
			Serialization.InitialiseSerialisedFields(c);
			components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && c is T t) return t;
			}
			return default(T);
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && c.GetType().Name == type) return c;
			}
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponents<T>());
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			foreach (GameObject go in _transform.SelfAndDescendants())
			{
				if (!includeInactive && !go.activeInHierarchy) continue;
				T c = go.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public Component GetComponentInChildren(Type type)
		{
			foreach (GameObject go in _transform.SelfAndDescendants())
			{
				if (!go.activeInHierarchy) continue;
				Component c = go.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			foreach (GameObject go in _transform.SelfAndDescendants())
			{
				if (!includeInactive && !go.activeInHierarchy) continue;
				list.AddRange(go.GetComponents<T>());
			}
			return list.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			foreach (GameObject go in _transform.SelfAndDescendants())
			{
				if (!includeInactive && !go.activeInHierarchy) continue;
				list.AddRange(go.GetComponents(type));
			}
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = _transform; t != null; t = t.parentRef)
			{
				if (!t.gameObjectRef.activeInHierarchy) continue;
				T c = t.gameObjectRef.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			for (Transform t = _transform; t != null; t = t.parentRef)
			{
				if (!includeInactive && !t.gameObjectRef.activeInHierarchy) continue;
				list.AddRange(t.gameObjectRef.GetComponents<T>());
			}
			return list.ToArray();
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Messages.SendToObject(this, methodName, value, true);
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			for (Transform t = _transform; t != null; t = t.parentRef)
			{
				received |= Messages.SendToObject(t.gameObjectRef, methodName, value, true);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject go in _transform.SelfAndDescendants().ToList())
			{
				if (!go.activeInHierarchy) continue;
				received |= Messages.SendToObject(go, methodName, parameter, true);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			string path = name.TrimStart('/');
			string[] parts = path.Split('/');
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy || go.name != parts[0]) continue;
				if (name.StartsWith("/") && go.transform.parentRef != null) continue;
				if (parts.Length == 1) return go;
				Transform t = go.transform.Find(path.Substring(parts[0].Length + 1));
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return FindWithTag(tag);
		}

		/// <summary>
		/// A tag that is not defined gives an empty array here, and so null from FindWithTag,
		/// unlike Unity, which throws for an undefined tag.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.SceneObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
		}

		public static new T FindObjectOfType<T>() where T : Object
		{
			return Object.FindObjectOfType<T>();
		}
	}
}
