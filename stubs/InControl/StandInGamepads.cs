// The gamepad stand-in (not InControl API): joysticks that the start's `pad N ...` commands drive.
// Joystick N (1-based) is created on first use as a UnityInputDevice with StandInGamepadProfile and
// attached through InputManager (which raises OnDeviceAttached). The profile maps the joystick's
// buttons and axes to controls as a pad's profile does, so the game reads it like a real pad.
// A `press` holds the control down for one InputManager.Update and lets it up before the next.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	public static class StandInGamepads
	{
		public const int ButtonCount = 20;
		public const int AnalogCount = 10;

		private class Pad
		{
			public UnityInputDevice device;
			public readonly bool[] buttons = new bool[ButtonCount];
			public readonly float[] analogs = new float[AnalogCount];
			// Button indexes (>= 0) and analog indexes (encoded as -1 - index) to let go after the next update.
			public readonly HashSet<int> releaseAfterUpdate = new HashSet<int>();
		}

		private static readonly Dictionary<int, Pad> Pads = new Dictionary<int, Pad>();

		private static readonly StandInGamepadProfile Layout = new StandInGamepadProfile();

		/// <summary>Gamepad n (1-based), created and attached on first use.</summary>
		public static InputDevice Device(int n)
		{
			return GetPad(n).device;
		}

		/// <summary>Down for the next InputManager.Update, up again before the one after.</summary>
		public static void Press(int n, InputControlType control)
		{
			Pad pad = GetPad(n);
			int key = Set(pad, control, true);
			pad.releaseAfterUpdate.Add(key);
		}

		/// <summary>Down until Release.</summary>
		public static void Hold(int n, InputControlType control)
		{
			Pad pad = GetPad(n);
			int key = Set(pad, control, true);
			pad.releaseAfterUpdate.Remove(key);
		}

		public static void Release(int n, InputControlType control)
		{
			Pad pad = GetPad(n);
			int key = Set(pad, control, false);
			pad.releaseAfterUpdate.Remove(key);
		}

		/// <summary>Moves the left or right stick to (x, y), each -1..1, y up; it stays there until moved again.</summary>
		public static void Stick(int n, bool left, float x, float y)
		{
			Pad pad = GetPad(n);
			InputControlType xTarget = left ? InputControlType.LeftStickX : InputControlType.RightStickX;
			InputControlType yTarget = left ? InputControlType.LeftStickY : InputControlType.RightStickY;
			int xIndex = Layout.AnalogFor(xTarget);
			int yIndex = Layout.AnalogFor(yTarget);
			pad.analogs[xIndex] = Mathf.Clamp(x, -1f, 1f);
			pad.analogs[yIndex] = Mathf.Clamp(y, -1f, 1f);
			pad.releaseAfterUpdate.Remove(-1 - xIndex);
			pad.releaseAfterUpdate.Remove(-1 - yIndex);
		}

		internal static bool GetButton(int joystick, int button)
		{
			Pad pad;
			return Pads.TryGetValue(joystick, out pad) && button >= 0 && button < ButtonCount && pad.buttons[button];
		}

		internal static float GetAnalog(int joystick, int analog)
		{
			Pad pad;
			return Pads.TryGetValue(joystick, out pad) && analog >= 0 && analog < AnalogCount ? pad.analogs[analog] : 0f;
		}

		/// <summary>After InputManager.Update has read the pads: lets pressed controls up.</summary>
		internal static void InputManagerUpdated()
		{
			foreach (Pad pad in Pads.Values)
			{
				foreach (int key in pad.releaseAfterUpdate)
				{
					if (key >= 0)
					{
						pad.buttons[key] = false;
					}
					else
					{
						pad.analogs[-1 - key] = 0f;
					}
				}
				pad.releaseAfterUpdate.Clear();
			}
		}

		internal static void Reset()
		{
			Pads.Clear();
		}

		private static Pad GetPad(int n)
		{
			if (n < 1)
			{
				throw new ArgumentOutOfRangeException("n", "Gamepads are numbered from 1.");
			}
			Pad pad;
			if (!Pads.TryGetValue(n, out pad))
			{
				pad = new Pad();
				Pads[n] = pad;
				pad.device = new UnityInputDevice(new StandInGamepadProfile(), n);
				InputManager.AttachDevice(pad.device);
			}
			return pad;
		}

		/// <summary>Sets the button or axis behind a control; returns its key for releaseAfterUpdate.</summary>
		private static int Set(Pad pad, InputControlType control, bool down)
		{
			int button = Layout.ButtonFor(control);
			if (button >= 0)
			{
				pad.buttons[button] = down;
				return button;
			}
			float direction = 1f;
			InputControlType axis = control;
			switch (control)
			{
				case InputControlType.LeftStickUp: axis = InputControlType.LeftStickY; break;
				case InputControlType.LeftStickDown: axis = InputControlType.LeftStickY; direction = -1f; break;
				case InputControlType.LeftStickRight: axis = InputControlType.LeftStickX; break;
				case InputControlType.LeftStickLeft: axis = InputControlType.LeftStickX; direction = -1f; break;
				case InputControlType.RightStickUp: axis = InputControlType.RightStickY; break;
				case InputControlType.RightStickDown: axis = InputControlType.RightStickY; direction = -1f; break;
				case InputControlType.RightStickRight: axis = InputControlType.RightStickX; break;
				case InputControlType.RightStickLeft: axis = InputControlType.RightStickX; direction = -1f; break;
			}
			int analog = Layout.AnalogFor(axis);
			if (analog < 0)
			{
				throw new ArgumentException("The stand-in gamepad has no control " + control + ".");
			}
			pad.analogs[analog] = down ? direction : 0f;
			return -1 - analog;
		}
	}

	/// <summary>
	/// The stand-in pad's profile, an Xbox 360 layout. Buttons: 0 A/Action1, 1 B/Action2, 2 X/Action3,
	/// 3 Y/Action4, 4 LeftBumper, 5 RightBumper, 6 Back, 7 Start, 8 LeftStickButton, 9 RightStickButton,
	/// 10-13 DPad up/down/left/right, 14 Select, 15 Menu, 16 Home. Axes: 0/1 left stick X/Y, 2/3 right
	/// stick X/Y (Y up), 4 LeftTrigger, 5 RightTrigger (0..1).
	/// </summary>
	public class StandInGamepadProfile : UnityInputDeviceProfile
	{
		public StandInGamepadProfile()
		{
			Name = "Stand-in Gamepad";
			Meta = "The gamepad stand-in driven by the start's pad commands (Xbox 360 layout).";
			SupportedPlatforms = new[] { "Windows", "Mac", "Linux" };
			JoystickNames = new[] { "Stand-in Gamepad" };
			emoteType = ControllerEmoteButton.ControllerEmoteType.Xbox360;
			Sensitivity = 1f;
			LowerDeadZone = 0.2f;
			UpperDeadZone = 1f;

			InputControlType[] buttons =
			{
				InputControlType.Action1, InputControlType.Action2, InputControlType.Action3, InputControlType.Action4,
				InputControlType.LeftBumper, InputControlType.RightBumper, InputControlType.Back, InputControlType.Start,
				InputControlType.LeftStickButton, InputControlType.RightStickButton,
				InputControlType.DPadUp, InputControlType.DPadDown, InputControlType.DPadLeft, InputControlType.DPadRight,
				InputControlType.Select, InputControlType.Menu, InputControlType.Home
			};
			ButtonMappings = new InputControlMapping[buttons.Length];
			for (int i = 0; i < buttons.Length; i++)
			{
				ButtonMappings[i] = new InputControlMapping { Handle = buttons[i].ToString(), Target = buttons[i], Source = Button(i) };
			}

			AnalogMappings = new[]
			{
				new InputControlMapping { Handle = "Left Stick X", Target = InputControlType.LeftStickX, Source = Analog(0) },
				new InputControlMapping { Handle = "Left Stick Y", Target = InputControlType.LeftStickY, Source = Analog(1) },
				new InputControlMapping { Handle = "Right Stick X", Target = InputControlType.RightStickX, Source = Analog(2) },
				new InputControlMapping { Handle = "Right Stick Y", Target = InputControlType.RightStickY, Source = Analog(3) },
				new InputControlMapping
				{
					Handle = "Left Trigger", Target = InputControlType.LeftTrigger, Source = Analog(4),
					SourceRange = InputControlMapping.Range.Positive, TargetRange = InputControlMapping.Range.Positive
				},
				new InputControlMapping
				{
					Handle = "Right Trigger", Target = InputControlType.RightTrigger, Source = Analog(5),
					SourceRange = InputControlMapping.Range.Positive, TargetRange = InputControlMapping.Range.Positive
				}
			};
		}

		/// <summary>The joystick button behind a control, or -1.</summary>
		internal int ButtonFor(InputControlType target)
		{
			foreach (InputControlMapping mapping in ButtonMappings)
			{
				UnityButtonSource source = mapping.Source as UnityButtonSource;
				if (mapping.Target == target && source != null)
				{
					return source.ButtonId;
				}
			}
			return -1;
		}

		/// <summary>The joystick axis behind a control, or -1.</summary>
		internal int AnalogFor(InputControlType target)
		{
			foreach (InputControlMapping mapping in AnalogMappings)
			{
				UnityAnalogSource source = mapping.Source as UnityAnalogSource;
				if (mapping.Target == target && source != null)
				{
					return source.AnalogId;
				}
			}
			return -1;
		}
	}
}
