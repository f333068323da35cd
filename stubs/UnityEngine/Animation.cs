// Stand-in for UnityEngine's animation (Animator, AnimatorStateInfo, AnimationEvent, AnimationClip, the legacy
// Animation and AnimationState, RuntimeAnimatorController): nothing moves. An Animator's SetTrigger(X) puts it
// in state "Base Layer.X" for that state's length (1 s unless the view sets one in Animator.states) divided by
// speed, then in the state's next one ("Idle" unless set); the view may also give a state animation events,
// which are sent to the object as the engine does. Written from the game's calls.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	// An animation event: a message with one argument, sent at a time into a clip.
	[Serializable]
	public class AnimationEvent
	{
		public string functionName = "";
		public float time;
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
		public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;

		public AnimationEvent()
		{
		}
	}

	public enum WrapMode
	{
		Once = 1,
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8,
		Clamp = 1
	}

	public class AnimationClip : Object
	{
		// Seconds (set by the view: there are no curves here).
		public float length { get; set; } = 1f;
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; }
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];

		public bool isLooping
		{
			get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; }
		}

		public void AddEvent(AnimationEvent evt)
		{
			List<AnimationEvent> list = new List<AnimationEvent>(events ?? new AnimationEvent[0]);
			list.Add(evt);
			events = list.ToArray();
		}
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	// Not an engine type: what the view says about one state of an Animator (its controller's content).
	[Serializable]
	public class AnimatorStateSetting
	{
		// Short name, e.g. "Reload" for "Base Layer.Reload".
		public string name = "";
		// Seconds at speed 1.
		public float length = 1f;
		// A looping state stays until the next trigger.
		public bool loop;
		// The state that follows when this one ends; empty means "Idle".
		public string next = "";
		public AnimationEvent[] events = new AnimationEvent[0];

		public AnimatorStateSetting()
		{
		}

		public AnimatorStateSetting(string name, float length, string next = "", bool loop = false)
		{
			this.name = name;
			this.length = length;
			this.next = next ?? "";
			this.loop = loop;
		}
	}

	public struct AnimatorStateInfo
	{
		internal int m_FullPath;
		internal int m_ShortName;
		internal float m_NormalizedTime;
		internal float m_Length;
		internal float m_Speed;
		internal bool m_Loop;

		public int fullPathHash { get { return m_FullPath; } }
		// The full path's hash, as in the engine's 5.x versions.
		public int nameHash { get { return m_FullPath; } }
		public int shortNameHash { get { return m_ShortName; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
		public float speed { get { return m_Speed; } }
		public bool loop { get { return m_Loop; } }

		// True for the full path ("Base Layer.X") or the short name ("X").
		public bool IsName(string name)
		{
			int h = Animator.StringToHash(name);
			return m_FullPath != 0 && (h == m_FullPath || h == m_ShortName);
		}
	}

	public class Animator : Behaviour
	{
		public const string LayerName = "Base Layer";
		public const string IdleState = "Idle";

		public float speed { get { return m_Speed; } set { Advance(); m_Speed = value; } }
		[SerializeField]
		private float m_Speed = 1f;

		public bool applyRootMotion { get; set; }
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		// The states the view describes (a state not listed lasts 1 s and is followed by Idle; Idle loops).
		public List<AnimatorStateSetting> states = new List<AnimatorStateSetting>();

		// Run-time state (not serialised: a copy starts in Idle).
		private string _state = IdleState;
		private float _stateTime;
		private float _lastTime = float.NaN;
		private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
		private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
		private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
		private readonly HashSet<int> _triggers = new HashSet<int>();

		// ------------------------------------------------------------------ hashes

		private static readonly uint[] CrcTable = MakeCrcTable();

		private static uint[] MakeCrcTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				table[i] = c;
			}
			return table;
		}

		// The CRC-32 of the name's UTF-8 bytes.
		public static int StringToHash(string name)
		{
			if (name == null) name = "";
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name)) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return (int)(crc ^ 0xFFFFFFFFu);
		}

		// ------------------------------------------------------------------ states

		private AnimatorStateSetting Setting(string state)
		{
			if (states != null)
			{
				foreach (AnimatorStateSetting s in states)
				{
					if (s != null && s.name == state) return s;
				}
			}
			return null;
		}

		// The controller's clip of that name, if any.
		private AnimationClip ClipOf(string state)
		{
			if (runtimeAnimatorController != null)
			{
				foreach (AnimationClip c in runtimeAnimatorController.animationClips)
				{
					if (c != null && c.name == state) return c;
				}
			}
			return null;
		}

		// What a state is like, from its setting s (Setting(state), looked up once by the caller).
		private float LengthOf(string state, AnimatorStateSetting s)
		{
			if (s != null) return Mathf.Max(0f, s.length);
			AnimationClip c = ClipOf(state);
			return c != null ? Mathf.Max(0f, c.length) : 1f;
		}

		private static bool Loops(string state, AnimatorStateSetting s)
		{
			if (s != null) return s.loop;
			return state == IdleState;
		}

		private static string NextOf(AnimatorStateSetting s)
		{
			return s != null && !string.IsNullOrEmpty(s.next) ? s.next : IdleState;
		}

		private AnimationEvent[] EventsOf(string state, AnimatorStateSetting s)
		{
			if (s != null && s.events != null) return s.events;
			return ClipOf(state)?.events;
		}

		// Brings the state up to the current time; sends the events passed on the way. The engine calls it each frame
		// before the Update messages, for every animator of the scene.
		internal void Advance()
		{
			float now = Time.time;
			if (float.IsNaN(_lastTime) || now < _lastTime)
			{
				_lastTime = now;
				return;
			}
			float dt = now - _lastTime;
			_lastTime = now;
			if (dt <= 0f || destroyed || !isActiveAndEnabled) return;
			float step = dt * Mathf.Max(0f, m_Speed);
			if (step <= 0f) return;

			for (int guard = 0; guard < 64 && step > 0f; guard++)
			{
				string state = _state;
				AnimatorStateSetting setting = Setting(state);
				float length = LengthOf(state, setting);
				AnimationEvent[] events = EventsOf(state, setting);
				float from = _stateTime;
				if (Loops(state, setting))
				{
					if (length <= 0f) return;
					// The time keeps counting across loops (normalizedTime's whole part is the loop count).
					float local = from % length;
					SendEvents(state, events, local, local + step, length);
					_stateTime = from + step;
					return;
				}
				float remaining = length - from;
				if (step < remaining)
				{
					SendEvents(state, events, from, from + step, length);
					_stateTime = from + step;
					return;
				}
				SendEvents(state, events, from, length, length);
				if (_state != state) return; // an event changed the state
				step -= Mathf.Max(0f, remaining);
				_state = NextOf(setting);
				_stateTime = 0f;
				SendStartEvents(_state);
			}
		}

		// Sends the events at the start of a state just entered.
		private void SendStartEvents(string state)
		{
			AnimatorStateSetting s = Setting(state);
			SendEvents(state, EventsOf(state, s), -1f, 0f, LengthOf(state, s));
		}

		// Sends the state's events whose time lies in (from, to], across loops of the given length.
		private void SendEvents(string state, AnimationEvent[] events, float from, float to, float length)
		{
			if (events == null || events.Length == 0 || gameObject == null) return;
			int cycles = 0;
			while (to > from && cycles < 16)
			{
				float end = length > 0f ? Mathf.Min(to, length) : to;
				foreach (AnimationEvent e in events)
				{
					if (e == null || string.IsNullOrEmpty(e.functionName)) continue;
					if (e.time > from && e.time <= end)
					{
						gameObject.SendMessage(e.functionName, e, SendMessageOptions.DontRequireReceiver);
						if (_state != state) return;
					}
				}
				if (length <= 0f || to <= length) break;
				from = 0f;
				to -= length;
				cycles++;
			}
		}

		private void Enter(string state)
		{
			Advance();
			_state = state;
			_stateTime = 0f;
			SendStartEvents(state);
		}

		private AnimatorStateInfo Info(string state)
		{
			AnimatorStateSetting s = Setting(state);
			float length = LengthOf(state, s);
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.m_FullPath = StringToHash(LayerName + "." + state);
			info.m_ShortName = StringToHash(state);
			info.m_Length = length;
			info.m_Loop = Loops(state, s);
			info.m_Speed = 1f;
			info.m_NormalizedTime = length > 0f ? _stateTime / length : 1f;
			return info;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Advance();
			return Info(_state);
		}

		// There are no transitions here: nothing comes next.
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		// ------------------------------------------------------------------ parameters

		public void SetTrigger(string name)
		{
			SetTrigger(StringToHash(name), name);
		}

		public void SetTrigger(int id)
		{
			// The state's name is not known from its hash; a listed state with that hash is used.
			string name = null;
			if (states != null)
			{
				foreach (AnimatorStateSetting s in states)
				{
					if (s != null && StringToHash(s.name) == id) name = s.name;
				}
			}
			if (name == null)
			{
				_triggers.Add(id);
				return;
			}
			SetTrigger(id, name);
		}

		private void SetTrigger(int id, string name)
		{
			_triggers.Remove(id);
			Enter(name);
		}

		public void ResetTrigger(string name)
		{
			_triggers.Remove(StringToHash(name));
		}

		public void ResetTrigger(int id)
		{
			_triggers.Remove(id);
		}

		public void Play(string stateName)
		{
			Play(stateName, -1, 0f);
		}

		public void Play(string stateName, int layer)
		{
			Play(stateName, layer, 0f);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			string prefix = LayerName + ".";
			if (stateName.StartsWith(prefix)) stateName = stateName.Substring(prefix.Length);
			Enter(stateName);
			if (!float.IsInfinity(normalizedTime) && normalizedTime > 0f) _stateTime = normalizedTime * LengthOf(stateName, Setting(stateName));
		}

		public void SetFloat(string name, float value) { _floats[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { _floats[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { return _floats.TryGetValue(id, out float v) ? v : 0f; }

		public void SetInteger(string name, int value) { _ints[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { _ints[id] = value; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { return _ints.TryGetValue(id, out int v) ? v : 0; }

		public void SetBool(string name, bool value) { _bools[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { _bools[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { return _bools.TryGetValue(id, out bool v) && v; }
	}

	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	// The legacy animation component's view of one clip.
	public class AnimationState
	{
		internal AnimationClip clipRef;
		public string name { get; internal set; }
		public AnimationClip clip { get { return clipRef; } }
		public float length { get { return clipRef != null ? clipRef.length : 0f; } }
		public float speed { get; set; } = 1f;
		public bool enabled { get; set; }
	}

	// The legacy Animation component: plays one clip at a time for its length.
	public class Animation : Behaviour
	{
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		[SerializeField]
		private AnimationClip[] m_Animations = new AnimationClip[0];

		private AnimationClip _playing;
		private float _startTime;
		private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

		public AnimationClip GetClip(string name)
		{
			if (m_Animations != null)
			{
				foreach (AnimationClip c in m_Animations)
				{
					if (c != null && c.name == name) return c;
				}
			}
			if (clip != null && clip.name == name) return clip;
			return null;
		}

		public void AddClip(AnimationClip newClip, string newName)
		{
			if (newClip == null) return;
			newClip.name = newName;
			List<AnimationClip> list = new List<AnimationClip>(m_Animations ?? new AnimationClip[0]);
			list.RemoveAll(c => c != null && c.name == newName);
			list.Add(newClip);
			m_Animations = list.ToArray();
		}

		public int GetClipCount()
		{
			return m_Animations != null ? m_Animations.Length : 0;
		}

		public AnimationState this[string name]
		{
			get
			{
				AnimationClip c = GetClip(name);
				if (c == null) return null;
				if (!_states.TryGetValue(name, out AnimationState s))
				{
					s = new AnimationState { name = name };
					_states[name] = s;
				}
				s.clipRef = c;
				s.enabled = IsPlaying(name);
				return s;
			}
		}

		public bool Play()
		{
			if (clip == null) return false;
			Start(clip);
			return true;
		}

		public bool Play(string animation)
		{
			AnimationClip c = GetClip(animation);
			if (c == null) return false;
			Start(c);
			return true;
		}

		public bool Play(PlayMode mode)
		{
			return Play();
		}

		public bool Play(string animation, PlayMode mode)
		{
			return Play(animation);
		}

		private void Start(AnimationClip c)
		{
			_playing = c;
			_startTime = Time.time;
		}

		public void Stop()
		{
			_playing = null;
		}

		public void Stop(string name)
		{
			if (_playing != null && _playing.name == name) _playing = null;
		}

		private bool Running()
		{
			if (_playing == null || !isActiveAndEnabled) return false;
			WrapMode mode = _playing.wrapMode != WrapMode.Default ? _playing.wrapMode : wrapMode;
			if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) return true;
			float speed = _states.TryGetValue(_playing.name ?? "", out AnimationState s) ? s.speed : 1f;
			float elapsed = (Time.time - _startTime) * Mathf.Abs(speed);
			if (elapsed < _playing.length) return true;
			_playing = null;
			return false;
		}

		public bool isPlaying
		{
			get { return Running(); }
		}

		public bool IsPlaying(string name)
		{
			return Running() && _playing.name == name;
		}
	}
}
