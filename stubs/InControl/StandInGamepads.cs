// The gamepad stand-in (not InControl API): joysticks that the start's `pad N ...` commands drive.
// Joystick N (1-based) is created on first use as a UnityInputDevice with StandInGamepadProfile and
// attached through InputManager (which raises OnDeviceAttached). The profile maps the joystick's
// buttons and axes to controls as a pad's profile does, so the game reads it like a real pad.
// `pad N unknown` attaches it instead as a joystick that no profile recognises: InControl reads it
// through UnityUnknownDeviceProfile, and its controls sit on the joystick as StandInUnknownGamepadLayout
// says. A `press` holds the control down for one InputManager.Update and lets it up before the next.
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
			// Where the pad's controls sit on its joystick's buttons and axes.
			public StandInGamepadProfile layout;
			public readonly bool[] buttons = new bool[ButtonCount];
			public readonly float[] analogs = new float[AnalogCount];
			// Button indexes (>= 0) and analog indexes (encoded as -1 - index) to let go after the next update.
			public readonly HashSet<int> releaseAfterUpdate = new HashSet<int>();
		}

		private static readonly Dictionary<int, Pad> Pads = new Dictionary<int, Pad>();

		private static readonly StandInGamepadProfile Layout = new StandInGamepadProfile();

		private static readonly StandInGamepadProfile UnknownLayout = new StandInUnknownGamepadLayout();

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

		/// <summary>Attaches gamepad n as a joystick that no profile recognises (before any other use of it).</summary>
		public static void Unknown(int n)
		{
			if (Pads.ContainsKey(n))
			{
				throw new ArgumentException("Gamepad " + n + " is attached already.");
			}
			Attach(n, new UnityUnknownDeviceProfile(UnknownLayout.Name), UnknownLayout);
		}

		/// <summary>Moves the left or right stick to (x, y), each -1..1, y up; it stays there until moved again.</summary>
		public static void Stick(int n, bool left, float x, float y)
		{
			Pad pad = GetPad(n);
			SetAxis(pad, left ? InputControlType.LeftStickX : InputControlType.RightStickX, Mathf.Clamp(x, -1f, 1f));
			SetAxis(pad, left ? InputControlType.LeftStickY : InputControlType.RightStickY, Mathf.Clamp(y, -1f, 1f));
		}

		internal static bool GetButton(int joystick, int button)
		{
			Pad pad;
			return Pads.TryGetValue(joystick, out pad) && button >= 0 && button < ButtonCount && pad.buttons[button];
		}

		/// <summary>The buttons held on every pad.</summary>
		internal static IEnumerable<int> HeldButtons()
		{
			foreach (Pad pad in Pads.Values)
			{
				for (int button = 0; button < ButtonCount; button++)
				{
					if (pad.buttons[button]) yield return button;
				}
			}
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
			return Pads.TryGetValue(n, out pad) ? pad : Attach(n, new StandInGamepadProfile(), Layout);
		}

		private static Pad Attach(int n, UnityInputDeviceProfile profile, StandInGamepadProfile layout)
		{
			Pad pad = new Pad { layout = layout };
			Pads[n] = pad;
			pad.device = new UnityInputDevice(profile, n);
			InputManager.AttachDevice(pad.device);
			return pad;
		}

		/// <summary>Sets the button or axis behind a control; returns its key for releaseAfterUpdate.</summary>
		private static int Set(Pad pad, InputControlType control, bool down)
		{
			int button = pad.layout.ButtonFor(control);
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
			return SetAxis(pad, axis, down ? direction : 0f);
		}

		/// <summary>Sets the joystick axis behind a control to give it that value; returns its key for releaseAfterUpdate.</summary>
		private static int SetAxis(Pad pad, InputControlType control, float value)
		{
			InputControlMapping mapping = pad.layout.AnalogFor(control);
			if (mapping == null)
			{
				throw new ArgumentException("The stand-in gamepad has no control " + control + ".");
			}
			int analog = ((UnityAnalogSource)mapping.Source).AnalogId;
			pad.analogs[analog] = mapping.Invert ? -value : value;
			pad.releaseAfterUpdate.Remove(-1 - analog);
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

		/// <summary>The mapping of a control from a joystick axis, or null.</summary>
		internal InputControlMapping AnalogFor(InputControlType target)
		{
			foreach (InputControlMapping mapping in AnalogMappings)
			{
				if (mapping.Target == target && mapping.Source is UnityAnalogSource)
				{
					return mapping;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Where the controls of a pad that no profile recognises (`pad N unknown`) sit on its joystick, as a plain
	/// DirectInput pad reports them: the buttons as StandInGamepadProfile's; axes 0/1 the left stick X/Y and 3/4 the
	/// right stick X/Y, Y down; both triggers on axis 2, the left one positive, the right one negative. Only the stand-in
	/// reads it, to move the joystick; the game sees the pad through UnityUnknownDeviceProfile.
	/// </summary>
	public class StandInUnknownGamepadLayout : StandInGamepadProfile
	{
		public StandInUnknownGamepadLayout()
		{
			Name = "Stand-in Unknown Gamepad";
			Meta = "A gamepad that no profile recognises, driven by the start's pad commands.";
			JoystickNames = new[] { Name };
			AnalogMappings = new[]
			{
				new InputControlMapping { Handle = "Left Stick X", Target = InputControlType.LeftStickX, Source = Analog(0) },
				new InputControlMapping { Handle = "Left Stick Y", Target = InputControlType.LeftStickY, Source = Analog(1), Invert = true },
				new InputControlMapping
				{
					Handle = "Left Trigger", Target = InputControlType.LeftTrigger, Source = Analog(2),
					SourceRange = InputControlMapping.Range.Positive, TargetRange = InputControlMapping.Range.Positive
				},
				new InputControlMapping
				{
					Handle = "Right Trigger", Target = InputControlType.RightTrigger, Source = Analog(2),
					SourceRange = InputControlMapping.Range.Negative, TargetRange = InputControlMapping.Range.Negative, Invert = true
				},
				new InputControlMapping { Handle = "Right Stick X", Target = InputControlType.RightStickX, Source = Analog(3) },
				new InputControlMapping { Handle = "Right Stick Y", Target = InputControlType.RightStickY, Source = Analog(4), Invert = true }
			};
		}
	}
}
