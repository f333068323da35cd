// Stand-in for InControl's UnityInputDevice: a device whose controls come from a
// UnityInputDeviceProfile's mappings, read each InputManager.Update. The keyboard (JoystickId 0)
// reads keys and the mouse; a pad reads its joystick (1-based JoystickId) from StandInGamepads.
// `OverrideProfile` is the game's own addition: ControllerConfig swaps in a hand-made mapping.
namespace InControl
{
	public class UnityInputDevice : InputDevice
	{
		public UnityInputDevice(UnityInputDeviceProfile profile)
			: this(profile, 0)
		{
		}

		public UnityInputDevice(UnityInputDeviceProfile profile, int joystickId)
			: base(profile.Name)
		{
			JoystickId = joystickId;
			UseProfile(profile);
		}

		public UnityInputDeviceProfile Profile { get; private set; }

		/// <summary>The joystick this device reads, 1-based; 0 for the keyboard and mouse.</summary>
		public int JoystickId { get; private set; }

		/// <summary>Reads the device through another profile from the next update on. The device keeps its name.</summary>
		public void OverrideProfile(UnityInputDeviceProfile profile)
		{
			if (profile == null || profile == Profile)
			{
				return;
			}
			UseProfile(profile);
		}

		private void UseProfile(UnityInputDeviceProfile profile)
		{
			Profile = profile;
			Meta = profile.Meta;
			bool[] mapped = new bool[Controls.Length];
			foreach (InputControlMapping mapping in AllMappings())
			{
				mapped[(int)mapping.Target] = true;
			}
			for (int i = 0; i < Controls.Length; i++)
			{
				if (!mapped[i] && Controls[i] != null)
				{
					Controls[i].Clear();
					Controls[i] = null;
				}
			}
			foreach (InputControlMapping mapping in AllMappings())
			{
				ControlFor(mapping);
			}
		}

		private System.Collections.Generic.IEnumerable<InputControlMapping> AllMappings()
		{
			foreach (InputControlMapping mapping in Profile.ButtonMappings ?? new InputControlMapping[0])
			{
				if (mapping != null && mapping.Target != InputControlType.None) yield return mapping;
			}
			foreach (InputControlMapping mapping in Profile.AnalogMappings ?? new InputControlMapping[0])
			{
				if (mapping != null && mapping.Target != InputControlType.None) yield return mapping;
			}
		}

		private InputControl ControlFor(InputControlMapping mapping)
		{
			InputControl control = Controls[(int)mapping.Target];
			if (control == null)
			{
				control = AddControl(mapping.Target, mapping.Handle ?? mapping.Target.ToString());
			}
			return control;
		}

		public override void Update(ulong updateTick, float deltaTime)
		{
			// The game may swap a mapping's Source at any time (key rebinding); the arrays are read live.
			BeginControlUpdates();
			foreach (InputControlMapping mapping in AllMappings())
			{
				// A control added now is new, so it needs no BeginUpdate.
				InputControl control = ControlFor(mapping);
				if (mapping.Source == null)
				{
					continue;
				}
				float value = mapping.MapValue(mapping.Source.GetValue(this));
				control.Offer(Profile.ProcessValue(mapping, value));
			}
			EndControlUpdates(updateTick);
		}
	}
}
