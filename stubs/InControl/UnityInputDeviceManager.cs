// Stand-in for InControl's UnityInputDeviceManager, only the game's own additions to it: the count
// of joysticks it leaves to XInput, and an event when one such joystick connects. The stand-in
// pads are never left to XInput, so the count stays 0 and the event is not raised.
using System;

namespace InControl
{
	public class UnityInputDeviceManager
	{
		public static event Action<int> IgnoredControllerConnected;

		public static int IgnoredControllerCount { get; private set; }
	}
}
