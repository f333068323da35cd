// Stand-in for InControl's input sources: what a profile mapping reads. Keys and mouse axes come
// from UnityEngine.Input; joystick buttons and axes from the stand-in gamepads (StandInGamepads),
// the joystick being the reading UnityInputDevice's JoystickId.
using System.Linq;
using UnityEngine;

namespace InControl
{
	public interface InputControlSource
	{
		float GetValue(InputDevice inputDevice);

		bool GetState(InputDevice inputDevice);
	}

	/// <summary>1 while any of the keys is held.</summary>
	public class UnityKeyCodeSource : InputControlSource
	{
		public readonly KeyCode[] KeyCodeList;

		public UnityKeyCodeSource(params KeyCode[] keyCodeList)
		{
			KeyCodeList = keyCodeList ?? new KeyCode[0];
		}

		public float GetValue(InputDevice inputDevice)
		{
			return GetState(inputDevice) ? 1f : 0f;
		}

		public bool GetState(InputDevice inputDevice)
		{
			return KeyCodeList.Any(k => k != KeyCode.None && Input.GetKey(k));
		}
	}

	/// <summary>-1 while the negative key is held, +1 while the positive one is, 0 for both or neither.</summary>
	public class UnityKeyCodeAxisSource : InputControlSource
	{
		public readonly KeyCode NegativeKeyCode;
		public readonly KeyCode PositiveKeyCode;

		public UnityKeyCodeAxisSource(KeyCode negativeKeyCode, KeyCode positiveKeyCode)
		{
			NegativeKeyCode = negativeKeyCode;
			PositiveKeyCode = positiveKeyCode;
		}

		public float GetValue(InputDevice inputDevice)
		{
			float value = 0f;
			if (NegativeKeyCode != KeyCode.None && Input.GetKey(NegativeKeyCode))
			{
				value -= 1f;
			}
			if (PositiveKeyCode != KeyCode.None && Input.GetKey(PositiveKeyCode))
			{
				value += 1f;
			}
			return value;
		}

		public bool GetState(InputDevice inputDevice)
		{
			return GetValue(inputDevice) != 0f;
		}
	}

	/// <summary>A mouse axis of the engine's input: "Mouse X", "Mouse Y" or "Mouse ScrollWheel".</summary>
	public class UnityMouseAxisSource : InputControlSource
	{
		public readonly string AxisName;

		public UnityMouseAxisSource(string axisName)
		{
			AxisName = axisName;
		}

		public float GetValue(InputDevice inputDevice)
		{
			return Input.GetAxisRaw(AxisName);
		}

		public bool GetState(InputDevice inputDevice)
		{
			return GetValue(inputDevice) != 0f;
		}
	}

	/// <summary>Joystick button N of the device's joystick.</summary>
	public class UnityButtonSource : InputControlSource
	{
		public readonly int ButtonId;

		public UnityButtonSource(int buttonId)
		{
			ButtonId = buttonId;
		}

		public float GetValue(InputDevice inputDevice)
		{
			return GetState(inputDevice) ? 1f : 0f;
		}

		public bool GetState(InputDevice inputDevice)
		{
			UnityInputDevice device = inputDevice as UnityInputDevice;
			return device != null && StandInGamepads.GetButton(device.JoystickId, ButtonId);
		}
	}

	/// <summary>Joystick axis N of the device's joystick, -1 to 1.</summary>
	public class UnityAnalogSource : InputControlSource
	{
		public readonly int AnalogId;

		public UnityAnalogSource(int analogId)
		{
			AnalogId = analogId;
		}

		public float GetValue(InputDevice inputDevice)
		{
			UnityInputDevice device = inputDevice as UnityInputDevice;
			return device == null ? 0f : StandInGamepads.GetAnalog(device.JoystickId, AnalogId);
		}

		public bool GetState(InputDevice inputDevice)
		{
			return GetValue(inputDevice) != 0f;
		}
	}
}
