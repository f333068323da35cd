// Stand-in for InControl's UnityInputDeviceProfile: a named set of mappings (buttons and analogs)
// from sources to controls, with the helpers that the game's profiles (KeyboardProfile,
// CustomDeviceMappingProfile) build their mappings with. `emoteType` is the game's own addition:
// which button glyphs the device's prompts show.
using UnityEngine;

namespace InControl
{
	public class UnityInputDeviceProfile
	{
		public UnityInputDeviceProfile()
		{
			Name = "";
			Meta = "";
			SupportedPlatforms = new string[0];
			JoystickNames = new string[0];
			Sensitivity = 1f;
			LowerDeadZone = 0.2f;
			UpperDeadZone = 1f;
			ButtonMappings = new InputControlMapping[0];
			AnalogMappings = new InputControlMapping[0];
		}

		public string Name { get; protected set; }

		public string Meta { get; protected set; }

		public string[] SupportedPlatforms { get; protected set; }

		public string[] JoystickNames { get; protected set; }

		/// <summary>Multiplies analog values (not raw ones) before they are clamped to -1..1.</summary>
		public float Sensitivity { get; protected set; }

		/// <summary>Analog values nearer zero than this read as zero; the rest is rescaled to reach 1 at UpperDeadZone.</summary>
		public float LowerDeadZone { get; protected set; }

		public float UpperDeadZone { get; protected set; }

		public InputControlMapping[] ButtonMappings { get; protected set; }

		public InputControlMapping[] AnalogMappings { get; protected set; }

		public ControllerEmoteButton.ControllerEmoteType emoteType;

		/// <summary>A mapping's value after the profile's dead zone and sensitivity.</summary>
		internal float ProcessValue(InputControlMapping mapping, float value)
		{
			if (mapping.Raw)
			{
				return value;
			}
			float magnitude = Mathf.Abs(value);
			if (magnitude <= LowerDeadZone)
			{
				return 0f;
			}
			magnitude = Mathf.InverseLerp(LowerDeadZone, UpperDeadZone, magnitude);
			return Mathf.Clamp(Mathf.Sign(value) * magnitude * Sensitivity, -1f, 1f);
		}

		protected static InputControlSource KeyCodeButton(params KeyCode[] keyCodeList)
		{
			return new UnityKeyCodeSource(keyCodeList);
		}

		protected static InputControlSource KeyCodeAxis(KeyCode negativeKeyCode, KeyCode positiveKeyCode)
		{
			return new UnityKeyCodeAxisSource(negativeKeyCode, positiveKeyCode);
		}

		protected static InputControlSource Button(int index)
		{
			return new UnityButtonSource(index);
		}

		protected static InputControlSource Analog(int index)
		{
			return new UnityAnalogSource(index);
		}

		protected static readonly InputControlSource MouseXAxis = new UnityMouseAxisSource("Mouse X");
		protected static readonly InputControlSource MouseYAxis = new UnityMouseAxisSource("Mouse Y");
		protected static readonly InputControlSource MouseScrollWheel = new UnityMouseAxisSource("Mouse ScrollWheel");

		protected static readonly InputControlSource Button0 = Button(0);
		protected static readonly InputControlSource Button1 = Button(1);
		protected static readonly InputControlSource Button2 = Button(2);
		protected static readonly InputControlSource Button3 = Button(3);
		protected static readonly InputControlSource Button4 = Button(4);
		protected static readonly InputControlSource Button5 = Button(5);
		protected static readonly InputControlSource Button6 = Button(6);
		protected static readonly InputControlSource Button7 = Button(7);

		protected static readonly InputControlSource Analog0 = Analog(0);
		protected static readonly InputControlSource Analog1 = Analog(1);
		protected static readonly InputControlSource Analog2 = Analog(2);
		protected static readonly InputControlSource Analog3 = Analog(3);
		protected static readonly InputControlSource Analog4 = Analog(4);

		public override string ToString()
		{
			return Name;
		}
	}
}
