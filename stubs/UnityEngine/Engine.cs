// The engine stand-in's loop (not an engine API): the scene and resource registries, object lifetimes, the order of
// the messages in a frame, Destroy after LateUpdate (before the cameras render), Invoke, scene loading and quitting.
// The start (scenes/Program.cs) and the tests drive it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>Runs every frame after the input is set and before any Update message.</summary>
		public static event Action PreUpdate;

		public static int Frame { get; private set; }
		public static bool QuitRequested { get; private set; }

		private class Scene
		{
			public string name;
			public Action build;
		}

		private class Invocation
		{
			public MonoBehaviour target;
			public string method;
			public float at;
			public float repeat;
		}

		private static readonly List<Scene> Scenes = new List<Scene>();
		private static readonly Dictionary<string, Object> Resources = new Dictionary<string, Object>();
		private static readonly List<GameObject> Objects = new List<GameObject>();
		private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		// The scene's animators (not the assets': those never run) in creation order, ticked each frame, also while
		// inactive (they keep their time).
		private static readonly List<Animator> Animators = new List<Animator>();
		private static readonly List<KeyValuePair<Object, float>> PendingDestroy = new List<KeyValuePair<Object, float>>();
		private static readonly List<Invocation> Invocations = new List<Invocation>();
		private static int _pendingLevel = -1;

		// While a scene is built or a tree is copied, the new objects wait for their Awake; while an asset is built,
		// its objects are assets.
		private static int _assetDepth;
		private static readonly Stack<List<GameObject>> Deferred = new Stack<List<GameObject>>();

		// ---------------------------------------------------------------- registries

		public static void RegisterScene(string name, Action build)
		{
			Scenes.Add(new Scene { name = name, build = build });
		}

		public static void ClearScenes()
		{
			Scenes.Clear();
		}

		public static int SceneCount
		{
			get { return Scenes.Count; }
		}

		internal static int SceneIndex(string name)
		{
			return Scenes.FindIndex(s => s.name == name);
		}

		internal static string SceneName(int index)
		{
			return index >= 0 && index < Scenes.Count ? Scenes[index].name : null;
		}

		/// <summary>Builds an asset (a prefab): its objects live outside every scene and get no messages.</summary>
		public static T Asset<T>(Func<T> build) where T : Object
		{
			_assetDepth++;
			try
			{
				return build();
			}
			finally
			{
				_assetDepth--;
			}
		}

		/// <summary>Makes an asset loadable by Resources.Load(path).</summary>
		public static void RegisterResource(string path, Object asset)
		{
			Resources[path] = asset;
		}

		internal static Object LoadResource(string path)
		{
			return Resources.TryGetValue(path, out Object o) && !Object.IsNull(o) ? o : null;
		}

		// ---------------------------------------------------------------- objects

		internal static void Register(GameObject go)
		{
			if (_assetDepth > 0)
			{
				go.isAsset = true;
				return;
			}
			Objects.Add(go);
			if (Deferred.Count > 0)
			{
				go.awaitingBuild = true;
				Deferred.Peek().Add(go);
			}
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			return Objects.Where(go => !go.destroyed).ToList();
		}

		/// <summary>The scene's root objects in creation order.</summary>
		public static IEnumerable<GameObject> Roots()
		{
			return Objects.Where(go => !go.destroyed && go.transform.parentRef == null).ToList();
		}

		/// <summary>The active components of that type, lazily: every caller materialises them (or takes the first) before
		/// any game code runs.</summary>
		internal static IEnumerable<Component> FindComponents(Type type)
		{
			foreach (GameObject go in Objects)
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components)
				{
					if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
				}
			}
		}

		internal static void ComponentAdded(Component c)
		{
			GameObject go = c.gameObjectRef;
			if (go.isAsset) return;
			if (c is Animator a)
			{
				// A copied tree adds its children's components before its own: keep the order in which they were made.
				int i = Animators.Count;
				while (i > 0 && Animators[i - 1].GetInstanceID() > a.GetInstanceID()) i--;
				Animators.Insert(i, a);
			}
			if (!(c is MonoBehaviour b)) return;
			Behaviours.Add(b);
			if (!go.awaitingBuild && go.activeInHierarchy) Wake(b);
		}

		private static void Wake(MonoBehaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				Messages.Call(b, "Awake");
			}
			if (b.m_Enabled && !b.onEnableCalled && !b.destroyed && b.gameObjectRef.activeInHierarchy)
			{
				b.onEnableCalled = true;
				Messages.Call(b, "OnEnable");
			}
		}

		private static void Sleep(MonoBehaviour b)
		{
			if (b.onEnableCalled)
			{
				b.onEnableCalled = false;
				Messages.Call(b, "OnDisable");
			}
		}

		internal static void HierarchyActivationChanged(GameObject root, bool active)
		{
			if (root.isAsset || root.awaitingBuild) return;
			foreach (GameObject go in root.transform.SelfAndDescendants().ToList())
			{
				if (go.awaitingBuild || go.activeInHierarchy != active) continue;
				foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
				{
					if (b.destroyed) continue;
					if (active)
					{
						Wake(b);
					}
					else
					{
						Sleep(b);
						Coroutines.StopAll(b);
					}
				}
			}
		}

		internal static void EnabledChanged(Behaviour behaviour)
		{
			if (!(behaviour is MonoBehaviour b) || b.destroyed) return;
			GameObject go = b.gameObjectRef;
			if (go == null || go.isAsset || go.awaitingBuild || !go.activeInHierarchy) return;
			if (b.m_Enabled) Wake(b);
			else Sleep(b);
		}

		/// <summary>Runs a build (a scene, or a copy of a tree) whose objects get Awake/OnEnable only when it is done.</summary>
		internal static T Deferring<T>(Func<T> build)
		{
			if (_assetDepth > 0) return build();
			List<GameObject> created = new List<GameObject>();
			Deferred.Push(created);
			T result;
			try
			{
				result = build();
			}
			finally
			{
				Deferred.Pop();
			}
			foreach (GameObject go in created) go.awaitingBuild = false;
			foreach (GameObject go in created)
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
				{
					if (!b.destroyed) Wake(b);
				}
			}
			return result;
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj)) return;
			if (obj is GameObject go)
			{
				List<GameObject> tree = go.transform.SelfAndDescendants().ToList();
				foreach (GameObject g in tree)
				{
					foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList()) Sleep(b);
				}
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components.ToList()) DestroyComponent(c);
				}
				foreach (GameObject g in tree)
				{
					g.destroyed = true;
					Objects.Remove(g);
				}
				if (go.transform.parentRef != null) go.transform.parentRef.children.Remove(go.transform);
			}
			else if (obj is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour b) Sleep(b);
				DestroyComponent(c);
				c.gameObjectRef.components.Remove(c);
			}
			else
			{
				obj.destroyed = true;
			}
		}

		private static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour b)
			{
				if (b.awoken) Messages.Call(b, "OnDestroy");
				Coroutines.StopAll(b);
				Invocations.RemoveAll(i => i.target == (object)b);
				Behaviours.Remove(b);
			}
			else if (c is Animator a)
			{
				Animators.Remove(a);
			}
			c.destroyed = true;
		}

		// ---------------------------------------------------------------- Invoke

		internal static void ScheduleInvoke(MonoBehaviour b, string method, float time, float repeat)
		{
			Invocations.Add(new Invocation { target = b, method = method, at = Time.time + time, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour b, string method)
		{
			Invocations.RemoveAll(i => i.target == (object)b && (method == null || i.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour b, string method)
		{
			return Invocations.Any(i => i.target == (object)b && (method == null || i.method == method));
		}

		private static void RunInvocations()
		{
			foreach (Invocation i in Invocations.ToArray())
			{
				if (!Invocations.Contains(i) || i.at > Time.time) continue;
				if (Object.IsNull(i.target))
				{
					Invocations.Remove(i);
					continue;
				}
				if (i.repeat < 0f) Invocations.Remove(i);
				else i.at += Mathf.Max(i.repeat, 1e-4f);
				Messages.Invoke(i.target, i.method, null, out bool _);
			}
		}

		// ---------------------------------------------------------------- scenes and the frame

		internal static void RequestLoad(int index)
		{
			_pendingLevel = index;
		}

		internal static void RequestQuit()
		{
			QuitRequested = true;
		}

		/// <summary>Loads a scene now: destroys the scene's objects but those kept, builds the new one, wakes it.</summary>
		public static void LoadScene(int index)
		{
			_pendingLevel = -1;
			foreach (GameObject go in Roots())
			{
				if (!go.dontDestroyOnLoad) DestroyNow(go);
			}
			Application.SetLoaded(index, Scenes[index].name);
			Time.LevelLoaded();
			PhotonView.SceneLoading();
			Deferring<object>(() =>
			{
				Scenes[index].build();
				return null;
			});
			foreach (MonoBehaviour b in Behaviours.ToList())
			{
				if (!b.destroyed && b.gameObjectRef.activeInHierarchy) Messages.Call(b, "OnLevelWasLoaded", index);
			}
			// What the new scene destroys while it wakes (a second copy of a kept singleton) is gone before any Start.
			DestroyDue();
		}

		/// <summary>Sends a message to the behaviours that are active when the pass begins and still are when it comes to
		/// them: one enabled during the pass gets its first call next frame.</summary>
		private static void CallAll(string message)
		{
			foreach (MonoBehaviour b in Behaviours.Where(x => x.started && x.isActiveAndEnabled).ToList())
			{
				if (b.isActiveAndEnabled) Messages.Call(b, message);
			}
		}

		private static void CallStarts()
		{
			foreach (MonoBehaviour b in Behaviours.ToArray())
			{
				if (b.started || !b.awoken || b.destroyed || !b.isActiveAndEnabled) continue;
				b.started = true;
				Messages.Call(b, "Start");
			}
		}

		/// <summary>Runs one frame of 1/60 s (scaled by Time.timeScale).</summary>
		public static void RunFrame()
		{
			Frame++;
			Time.Advance(1f / 60f);
			Input.BeginFrame();
			TickAnimators();
			PreUpdate?.Invoke();
			CallStarts();
			while (Time.NextFixedStep())
			{
				CallAll("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
				Time.EndFixedStep();
				Coroutines.Run(Coroutine.Wait.FixedUpdate);
			}
			CallAll("Update");
			RunInvocations();
			Coroutines.Run(Coroutine.Wait.Frame);
			CallAll("LateUpdate");
			// As in the engine, what is due to be destroyed goes before the cameras render.
			DestroyDue();
			SendRenderMessages();
			Coroutines.Run(Coroutine.Wait.EndOfFrame);
			EndOfFrame();
		}

		/// <summary>Each frame, before the PreUpdate handlers and the Update messages, every animator moves on and sends its
		/// due events.</summary>
		private static void TickAnimators()
		{
			foreach (Animator a in Animators.ToArray())
			{
				try
				{
					a.Advance();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		private static readonly string[] RenderMessages = { "OnPreCull", "OnPreRender", "OnPostRender" };

		/// <summary>Nothing is drawn, but each enabled camera's scripts hear that it renders.</summary>
		private static void SendRenderMessages()
		{
			foreach (Camera cam in FindComponents(typeof(Camera)).Cast<Camera>().ToList())
			{
				foreach (string message in RenderMessages)
				{
					if (cam.isActiveAndEnabled) Messages.SendToObject(cam.gameObject, message, null, false);
				}
			}
		}

		private static void DestroyDue()
		{
			foreach (KeyValuePair<Object, float> d in PendingDestroy.ToArray())
			{
				if (d.Value > Time.time) continue;
				PendingDestroy.Remove(d);
				DestroyNow(d.Key);
			}
		}

		private static void EndOfFrame()
		{
			DestroyDue();
			if (_pendingLevel >= 0) LoadScene(_pendingLevel);
			if (QuitRequested) Quit();
		}

		private static bool _quitSent;

		private static void Quit()
		{
			if (_quitSent) return;
			_quitSent = true;
			foreach (MonoBehaviour b in Behaviours.ToArray())
			{
				if (!b.destroyed) Messages.Call(b, "OnApplicationQuit");
			}
			// Then what is alive is destroyed (its OnDestroy runs), and the preferences are written.
			foreach (GameObject go in Roots()) DestroyNow(go);
			PlayerPrefs.Save();
		}

		/// <summary>Destroys every object and clears the loop's state (the tests start each run afresh).</summary>
		public static void Reset()
		{
			foreach (GameObject go in Roots()) DestroyNow(go);
			Objects.Clear();
			Behaviours.Clear();
			Animators.Clear();
			PendingDestroy.Clear();
			Invocations.Clear();
			Coroutines.Clear();
			Physics.Clear();
			_pendingLevel = -1;
			QuitRequested = false;
			_quitSent = false;
			Frame = 0;
			Time.Reset();
			Input.Reset();
			StandInData.Reset();
			NetworkingStandIn.Reset();
		}
	}
}
