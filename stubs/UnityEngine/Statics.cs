// Stand-in for the engine's static services: Time (simulated, 1/60 s a frame), Application (scene loading by name
// and index from the registry, Quit), PlayerPrefs (a real store in a file in the working directory), Input (the
// keyboard and mouse that the start feeds), Debug (one line a message), Resources and AsyncOperation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class Time
	{
		private static float _fixedAccumulator;
		private static bool _inFixedStep;
		private static float _deltaTime;
		private static float _levelLoadTime;

		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float fixedTime { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static int frameCount { get; private set; }

		public static float deltaTime
		{
			get { return _inFixedStep ? fixedDeltaTime : _deltaTime; }
		}

		public static float smoothDeltaTime
		{
			// This stub gives the last frame's unsmoothed deltaTime, unlike Unity, which smooths
			// it over several frames.
			get { return _deltaTime; }
		}

		public static float timeSinceLevelLoad
		{
			get { return time - _levelLoadTime; }
		}

		internal static void Advance(float seconds)
		{
			frameCount++;
			unscaledDeltaTime = seconds;
			unscaledTime += seconds;
			// realtimeSinceStartup advances by the simulated step here, not by the wall clock as
			// in Unity.
			realtimeSinceStartup += seconds;
			// maximumDeltaTime is never applied in this stub, so a long frame counts at its full
			// scaled length, unlike Unity, which caps deltaTime at maximumDeltaTime.
			_deltaTime = seconds * timeScale;
			time += _deltaTime;
			_fixedAccumulator += _deltaTime;
		}

		internal static bool NextFixedStep()
		{
			if (fixedDeltaTime <= 0f || _fixedAccumulator < fixedDeltaTime - 1e-6f) return false;
			_fixedAccumulator -= fixedDeltaTime;
			fixedTime += fixedDeltaTime;
			_inFixedStep = true;
			return true;
		}

		internal static void EndFixedStep()
		{
			_inFixedStep = false;
		}

		internal static void LevelLoaded()
		{
			_levelLoadTime = time;
		}

		internal static void Reset()
		{
			time = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = fixedTime = 0f;
			_deltaTime = _fixedAccumulator = _levelLoadTime = 0f;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
			_inFixedStep = false;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		XBOX360 = 10,
		PS3 = 9,
		Android = 11,
		LinuxPlayer = 13,
		PS4 = 25,
		XboxOne = 27
	}

	public static class Application
	{
		public static int loadedLevel { get; private set; } = -1;
		public static string loadedLevelName { get; private set; } = "";
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isLoadingLevel { get { return false; } }
		/// <summary>
		/// This stub always reports LinuxPlayer, unlike Unity, which reports the platform it runs
		/// on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		/// <summary>
		/// This stub gives a fixed version string, unlike Unity, which gives the version set in the
		/// player settings.
		/// </summary>
		public static string version { get { return "1.0"; } }
		public static int levelCount { get { return Engine.SceneCount; } }

		public static string persistentDataPath
		{
			// This stub uses the working directory, unlike Unity, which uses a per-user data
			// folder for each platform.
			get { return Directory.GetCurrentDirectory(); }
		}

		public static string dataPath
		{
			get { return Directory.GetCurrentDirectory(); }
		}

		internal static void SetLoaded(int index, string name)
		{
			loadedLevel = index;
			loadedLevelName = name;
		}

		public static void LoadLevel(int index)
		{
			if (Engine.SceneName(index) == null)
			{
				Debug.LogError("Scene with build index " + index + " couldn't be loaded because it is not in the build.");
				return;
			}
			Engine.RequestLoad(index);
		}

		public static void LoadLevel(string name)
		{
			int index = Engine.SceneIndex(name);
			if (index < 0)
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			Engine.RequestLoad(index);
		}

		public static bool CanStreamedLevelBeLoaded(string name)
		{
			return Engine.SceneIndex(name) >= 0;
		}

		public static bool CanStreamedLevelBeLoaded(int index)
		{
			return Engine.SceneName(index) != null;
		}

		public static void Quit()
		{
			Engine.RequestQuit();
		}

		public static void OpenURL(string url)
		{
			// This stub only logs the URL and opens nothing, unlike Unity.
			Debug.Log("OpenURL: " + url);
		}

		public static void CaptureScreenshot(string filename)
		{
			Debug.Log("CaptureScreenshot: " + filename + " (nothing is rendered)");
		}

		public static void CaptureScreenshot(string filename, int superSize)
		{
			CaptureScreenshot(filename);
		}
	}

	public static class PlayerPrefs
	{
		public const string FileName = "PlayerPrefs.txt";
		private static Dictionary<string, string> _values;

		private static Dictionary<string, string> Values
		{
			get
			{
				if (_values == null) Load();
				return _values;
			}
		}

		/// <summary>Reads the store from the working directory (the tests reload it after changing directory).</summary>
		public static void Load()
		{
			_values = new Dictionary<string, string>();
			if (!File.Exists(FileName)) return;
			foreach (string line in File.ReadAllLines(FileName))
			{
				int tab = line.IndexOf('\t');
				if (tab > 0) _values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
			}
		}

		private static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else sb.Append(s[i]);
			}
			return sb.ToString();
		}

		public static void Save()
		{
			File.WriteAllLines(FileName, Values.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
		}

		public static void DeleteAll()
		{
			Values.Clear();
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			// The stub stores values untyped, so a string like "5" reads back as an int here,
			// unlike Unity, which returns the default when the stored type differs.
			return Values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			return Values.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Values.TryGetValue(key, out string v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value.ToString(CultureInfo.InvariantCulture);
		}

		public static void SetFloat(string key, float value)
		{
			Values[key] = value.ToString("R", CultureInfo.InvariantCulture);
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value ?? "";
		}
	}

	public static class Input
	{
		private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> WantHeld = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
		private static string _typed = "";
		private static string _pendingTyped = "";
		private static Vector2 _mouseMoved;
		private static Vector2 _pendingMouseMoved;

		/// <summary>The start's keyboard: a key is held from SetKey(key, true) to SetKey(key, false).</summary>
		public static void SetKey(KeyCode key, bool held)
		{
			if (held) WantHeld.Add(key);
			else WantHeld.Remove(key);
		}

		/// <summary>The start's mouse: it moves by (dx, dy) in the next frame ("Mouse X", "Mouse Y"), then rests.</summary>
		public static void MoveMouse(float dx, float dy)
		{
			_pendingMouseMoved += new Vector2(dx, dy);
		}

		/// <summary>Characters that arrive in the next frame's inputString.</summary>
		public static void Type(string text)
		{
			_pendingTyped += text;
		}

		internal static void BeginFrame()
		{
			// The engine counts a joystick's buttons as keys: a button held on a stand-in pad is its JoystickButton key.
			HashSet<KeyCode> wantHeld = new HashSet<KeyCode>(WantHeld);
			foreach (int button in InControl.StandInGamepads.HeldButtons()) wantHeld.Add(KeyCode.JoystickButton0 + button);
			Down.Clear();
			Up.Clear();
			foreach (KeyCode k in wantHeld)
			{
				if (!Held.Contains(k)) Down.Add(k);
			}
			foreach (KeyCode k in Held)
			{
				if (!wantHeld.Contains(k)) Up.Add(k);
			}
			Held.Clear();
			Held.UnionWith(wantHeld);
			_typed = _pendingTyped;
			_pendingTyped = "";
			_mouseMoved = _pendingMouseMoved;
			_pendingMouseMoved = Vector2.zero;
		}

		internal static void Reset()
		{
			Held.Clear();
			WantHeld.Clear();
			Down.Clear();
			Up.Clear();
			_typed = _pendingTyped = "";
			_mouseMoved = _pendingMouseMoved = Vector2.zero;
		}

		public static string inputString
		{
			get { return _typed; }
		}

		public static bool anyKey
		{
			get { return Held.Count > 0; }
		}

		public static bool anyKeyDown
		{
			get { return Down.Count > 0; }
		}

		public static Vector3 mousePosition
		{
			// This stub always gives zero, unlike Unity, which gives the pointer's screen
			// position.
			get { return Vector3.zero; }
		}

		public static bool GetKey(KeyCode key)
		{
			return Held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return Down.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return Up.Contains(key);
		}

		public static bool GetKey(string name)
		{
			return TryKey(name, out KeyCode k) && GetKey(k);
		}

		public static bool GetKeyDown(string name)
		{
			return TryKey(name, out KeyCode k) && GetKeyDown(k);
		}

		public static bool GetKeyUp(string name)
		{
			return TryKey(name, out KeyCode k) && GetKeyUp(k);
		}

		private static bool TryKey(string name, out KeyCode key)
		{
			// An unknown key name gives false here, unlike Unity, which throws an
			// ArgumentException.
			return Enum.TryParse(name.Replace(" ", ""), true, out key);
		}

		public static bool GetMouseButton(int button)
		{
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return GetKeyUp(KeyCode.Mouse0 + button);
		}

		/// <summary>"Horizontal"/"Vertical" from the arrows and WASD; "Mouse X"/"Mouse Y": the mouse's move this frame.</summary>
		public static float GetAxisRaw(string axisName)
		{
			switch (axisName.ToLowerInvariant())
			{
				case "horizontal":
					return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
				case "vertical":
					return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
				case "mouse x":
					return _mouseMoved.x;
				case "mouse y":
					return _mouseMoved.y;
			}
			// An unknown axis gives 0 here, unlike Unity, which throws an ArgumentException for an
			// axis that is not set up.
			return 0f;
		}

		public static float GetAxis(string axisName)
		{
			// This stub applies no sensitivity or gravity smoothing, unlike Unity's GetAxis, so it
			// always equals GetAxisRaw.
			return GetAxisRaw(axisName);
		}
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		/// <summary>Every line that the game logs goes here (the start prints them; tests may read them).</summary>
		public static event Action<LogType, string> OnLog;

		public static bool isDebugBuild
		{
			get { return false; }
		}

		private static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			if (OnLog != null) OnLog(type, text);
			else Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
		}

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
		public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
		public static void Break() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; } = true;
		public float progress { get { return isDone ? 1f : 0f; } }
		public bool allowSceneActivation { get; set; } = true;
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			return Engine.LoadResource(path);
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type type)
		{
			Object o = Engine.LoadResource(path);
			if (o != null && type.IsInstanceOfType(o)) return o;
			if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// This stub unloads nothing and returns an operation that is already done.
			return new AsyncOperation();
		}
	}
}
