// Stand-in for InControl's InputControl: one button or axis of a device. Its value is set once per
// InputManager.Update, which keeps this update's and the last update's value, so WasPressed and
// WasReleased are real edges between two updates.
namespace InControl
{
	public class InputControl
	{
		/// <summary>What a device hands out for a control it does not have: always up, never changes.</summary>
		public static readonly InputControl Null = new InputControl("None", InputControlType.None);

		private float _value;
		private float _lastValue;
		private bool _state;
		private bool _lastState;
		private float _pending;

		public InputControl(string handle, InputControlType target)
		{
			Handle = handle;
			Target = target;
		}

		public string Handle { get; private set; }

		public InputControlType Target { get; private set; }

		internal bool IsNull
		{
			get { return ReferenceEquals(this, Null); }
		}

		public float Value
		{
			get { return _value; }
		}

		public float LastValue
		{
			get { return _lastValue; }
		}

		public bool IsPressed
		{
			get { return _state; }
		}

		public bool WasPressed
		{
			get { return _state && !_lastState; }
		}

		public bool WasReleased
		{
			get { return !_state && _lastState; }
		}

		public bool HasChanged
		{
			get { return _value != _lastValue || _state != _lastState; }
		}

		/// <summary>Starts an update: this update's value becomes the last value; no source has spoken yet.</summary>
		internal void BeginUpdate()
		{
			_lastValue = _value;
			_lastState = _state;
			_pending = 0f;
		}

		/// <summary>A mapping's value for this update; of several, the one furthest from zero wins.</summary>
		internal void Offer(float value)
		{
			if (System.Math.Abs(value) > System.Math.Abs(_pending))
			{
				_pending = value;
			}
		}

		internal void EndUpdate()
		{
			if (IsNull)
			{
				return;
			}
			_value = _pending;
			_state = _value != 0f;
		}

		/// <summary>Forgets both values (the device was detached or its profile replaced).</summary>
		internal void Clear()
		{
			_value = _lastValue = _pending = 0f;
			_state = _lastState = false;
		}

		public static implicit operator bool(InputControl control)
		{
			return control != null && control.IsPressed;
		}

		public static implicit operator float(InputControl control)
		{
			return control == null ? 0f : control.Value;
		}

		public override string ToString()
		{
			return string.Format("[InputControl: Handle={0}, Value={1}]", Handle, Value);
		}
	}
}
