/*
 * At start, finds devices with the unknown-device profile among the connected input devices and
 * reports each distinct profile name once, as a warning event and a console message.
 */
using InControl;
using System.Collections.Generic;
using UnityEngine;

public class ReportUnsupportedController : MonoBehaviour
{
	protected void Start()
	{
		HashSet<string> unsupportedNames = new HashSet<string>();
		// Only the first four devices are checked, even when more are connected.
		for (int i = 0; i < InControl.InputManager.Devices.Count && i < 4; i++)
		{
			InControl.UnityInputDevice unityInputDevice = InControl.InputManager.Devices[i] as InControl.UnityInputDevice;
			bool isUnknown = unityInputDevice != null && unityInputDevice.Profile is InControl.UnityUnknownDeviceProfile;
			if (isUnknown)
			{
				unsupportedNames.Add(unityInputDevice.Profile.Name);
			}
		}
		using (HashSet<string>.Enumerator enumerator = unsupportedNames.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				string controllerName = enumerator.Current;
				GA.API.Error.NewEvent(GA_Error.SeverityType.warning, "UnsupportedController:" + controllerName);
				print("Unsupported controller " + controllerName);
			}
		}
	}
}
