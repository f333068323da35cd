// Stand-in for InControl's InputManager: the list of attached devices, their per-update reading and
// the active device. The game calls Update itself once a frame (InputManagerController). `isSetup`
// (lower case) is the game's own addition.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
	public static class InputManager
	{
		private static readonly List<InputDevice> AttachedDevices = new List<InputDevice>();

		private static InputDevice _activeDevice = InputDevice.Null;

		public static event Action<InputDevice> OnDeviceAttached;

		public static event Action<InputDevice> OnDeviceDetached;

		public static event Action<InputDevice> OnActiveDeviceChanged;

		/// <summary>The attached devices in the order they were attached.</summary>
		public static readonly ReadOnlyCollection<InputDevice> Devices = AttachedDevices.AsReadOnly();

		/// <summary>Asks for XInput pads; the stand-in pads are Unity joysticks either way.</summary>
		public static bool EnableXInput { get; set; }

		public static bool isSetup { get; private set; }

		/// <summary>Counts the updates: 1 after the first Update.</summary>
		public static ulong CurrentTick { get; private set; }

		/// <summary>The device with the most recent change of any control; InputDevice.Null before any input.</summary>
		public static InputDevice ActiveDevice
		{
			get { return _activeDevice ?? InputDevice.Null; }
		}

		public static void Setup()
		{
			if (isSetup)
			{
				return;
			}
			isSetup = true;
			Debug.Log("InControl (stand-in) set up, " + AttachedDevices.Count + " device(s) attached.");
		}

		/// <summary>Detaches every device and forgets the setup (the tests start each run afresh).</summary>
		public static void Reset()
		{
			foreach (InputDevice device in AttachedDevices.ToArray())
			{
				DetachDevice(device);
			}
			isSetup = false;
			CurrentTick = 0;
			_activeDevice = InputDevice.Null;
			StandInGamepads.Reset();
		}

		/// <summary>Reads every attached device once, then picks the active device.</summary>
		public static void Update()
		{
			CurrentTick++;
			foreach (InputDevice device in AttachedDevices.ToArray())
			{
				device.Update(CurrentTick, Time.deltaTime);
			}
			InputDevice newest = ActiveDevice;
			foreach (InputDevice device in AttachedDevices)
			{
				if (device.LastChangeTick > newest.LastChangeTick)
				{
					newest = device;
				}
			}
			SetActiveDevice(newest);
			StandInGamepads.InputManagerUpdated();
		}

		public static void AttachDevice(InputDevice inputDevice)
		{
			if (inputDevice == null || inputDevice == InputDevice.Null || AttachedDevices.Contains(inputDevice))
			{
				return;
			}
			AttachedDevices.Add(inputDevice);
			inputDevice.IsAttached = true;
			if (OnDeviceAttached != null)
			{
				OnDeviceAttached(inputDevice);
			}
		}

		public static void DetachDevice(InputDevice inputDevice)
		{
			if (inputDevice == null || !AttachedDevices.Remove(inputDevice))
			{
				return;
			}
			inputDevice.IsAttached = false;
			inputDevice.ClearControls();
			if (_activeDevice == inputDevice)
			{
				SetActiveDevice(InputDevice.Null);
			}
			if (OnDeviceDetached != null)
			{
				OnDeviceDetached(inputDevice);
			}
		}

		private static void SetActiveDevice(InputDevice device)
		{
			if (device == _activeDevice)
			{
				return;
			}
			_activeDevice = device;
			if (OnActiveDeviceChanged != null)
			{
				OnActiveDeviceChanged(device);
			}
		}
	}
}
