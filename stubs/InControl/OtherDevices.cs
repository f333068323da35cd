// Stand-in for InControl's non-Unity device kinds, which the game only type-tests
// (`device is SteamControllerInputDevice`, `device is XInputDevice`) to pick button glyphs.
// Nothing here creates them: the stand-in pads are UnityInputDevices.
namespace InControl
{
	public class SteamControllerInputDevice : InputDevice
	{
		public SteamControllerInputDevice(string name)
			: base(name)
		{
		}
	}

	public class XInputDevice : InputDevice
	{
		public XInputDevice(int deviceIndex)
			: base("XInput Controller " + deviceIndex)
		{
		}
	}
}
