// Stand-in for InControl's UnityUnknownDeviceProfile: the profile of a joystick that no profile
// recognises. It maps every joystick button N to control ButtonN (handle "Button N") and every
// axis N to AnalogN (handle "Analog N"); the game's ControllerConfig reads those handles to let the
// player map the pad by hand.
namespace InControl
{
	public class UnityUnknownDeviceProfile : UnityInputDeviceProfile
	{
		public const int MaxButtons = 20;
		public const int MaxAnalogs = 20;

		public UnityUnknownDeviceProfile(string joystickName)
		{
			Name = joystickName;
			Meta = "Unknown device: " + joystickName;
			JoystickNames = new[] { joystickName };
			LowerDeadZone = 0.2f;

			ButtonMappings = new InputControlMapping[MaxButtons];
			for (int i = 0; i < MaxButtons; i++)
			{
				ButtonMappings[i] = new InputControlMapping
				{
					Handle = "Button " + i,
					Target = InputControlType.Button0 + i,
					Source = Button(i)
				};
			}

			AnalogMappings = new InputControlMapping[MaxAnalogs];
			for (int i = 0; i < MaxAnalogs; i++)
			{
				AnalogMappings[i] = new InputControlMapping
				{
					Handle = "Analog " + i,
					Target = InputControlType.Analog0 + i,
					Source = Analog(i)
				};
			}
		}
	}
}
