// Stand-in for InControl's InputDevice: a keyboard profile or a pad, with its controls indexed by
// InputControlType. A control the device lacks reads as InputControl.Null (always up), so
// `device.Action4.WasPressed` is safe on any device. InputDevice.Null is the "no device" value.
using System;
using UnityEngine;

namespace InControl
{
	public class InputDevice
	{
		public static readonly InputDevice Null = new InputDevice("None");

		public InputDevice(string name)
		{
			Name = name;
			Meta = "";
			Controls = new InputControl[(int)InputControlType.Count];
			LeftStick = new TwoAxisInputControl();
			RightStick = new TwoAxisInputControl();
			DPad = new TwoAxisInputControl();
		}

		public string Name { get; protected set; }

		public string Meta { get; protected set; }

		/// <summary>Indexed by (int)InputControlType; null where the device has no such control.</summary>
		public InputControl[] Controls { get; private set; }

		public bool IsAttached { get; internal set; }

		/// <summary>The InputManager tick of this device's last change of any control.</summary>
		public ulong LastChangeTick { get; private set; }

		public InputControl AddControl(InputControlType target, string handle)
		{
			InputControl control = new InputControl(handle, target);
			Controls[(int)target] = control;
			return control;
		}

		public InputControl GetControl(InputControlType target)
		{
			int index = (int)target;
			if (index < 0 || index >= Controls.Length)
			{
				return InputControl.Null;
			}
			return Controls[index] ?? InputControl.Null;
		}

		/// <summary>Reads this device's sources for one InputManager update.</summary>
		public virtual void Update(ulong updateTick, float deltaTime)
		{
			BeginControlUpdates();
			EndControlUpdates(updateTick);
		}

		protected void BeginControlUpdates()
		{
			foreach (InputControl control in Controls)
			{
				if (control != null)
				{
					control.BeginUpdate();
				}
			}
		}

		protected void EndControlUpdates(ulong updateTick)
		{
			bool changed = false;
			foreach (InputControl control in Controls)
			{
				if (control != null)
				{
					control.EndUpdate();
					changed |= control.HasChanged;
				}
			}
			LeftStick.Update(LeftStickX.Value, LeftStickY.Value);
			RightStick.Update(RightStickX.Value, RightStickY.Value);
			DPad.Update(DPadRight.Value - DPadLeft.Value, DPadUp.Value - DPadDown.Value);
			if (changed)
			{
				LastChangeTick = updateTick;
			}
		}

		internal void ClearControls()
		{
			foreach (InputControl control in Controls)
			{
				if (control != null)
				{
					control.Clear();
				}
			}
			LeftStick.Clear();
			RightStick.Clear();
			DPad.Clear();
		}

		public TwoAxisInputControl LeftStick { get; private set; }

		public TwoAxisInputControl RightStick { get; private set; }

		public TwoAxisInputControl DPad { get; private set; }

		/// <summary>The d-pad or the left stick, whichever is pushed further.</summary>
		public Vector2 Direction
		{
			get
			{
				Vector2 dpad = DPad.Vector;
				Vector2 stick = LeftStick.Vector;
				return dpad.sqrMagnitude > stick.sqrMagnitude ? dpad : stick;
			}
		}

		public InputControl LeftStickX { get { return GetControl(InputControlType.LeftStickX); } }
		public InputControl LeftStickY { get { return GetControl(InputControlType.LeftStickY); } }
		public InputControl RightStickX { get { return GetControl(InputControlType.RightStickX); } }
		public InputControl RightStickY { get { return GetControl(InputControlType.RightStickY); } }
		public InputControl LeftStickButton { get { return GetControl(InputControlType.LeftStickButton); } }
		public InputControl RightStickButton { get { return GetControl(InputControlType.RightStickButton); } }

		public InputControl DPadUp { get { return GetControl(InputControlType.DPadUp); } }
		public InputControl DPadDown { get { return GetControl(InputControlType.DPadDown); } }
		public InputControl DPadLeft { get { return GetControl(InputControlType.DPadLeft); } }
		public InputControl DPadRight { get { return GetControl(InputControlType.DPadRight); } }

		public InputControl Action1 { get { return GetControl(InputControlType.Action1); } }
		public InputControl Action2 { get { return GetControl(InputControlType.Action2); } }
		public InputControl Action3 { get { return GetControl(InputControlType.Action3); } }
		public InputControl Action4 { get { return GetControl(InputControlType.Action4); } }

		public InputControl LeftTrigger { get { return GetControl(InputControlType.LeftTrigger); } }
		public InputControl RightTrigger { get { return GetControl(InputControlType.RightTrigger); } }
		public InputControl LeftBumper { get { return GetControl(InputControlType.LeftBumper); } }
		public InputControl RightBumper { get { return GetControl(InputControlType.RightBumper); } }

		public InputControl Start { get { return GetControl(InputControlType.Start); } }
		public InputControl Back { get { return GetControl(InputControlType.Back); } }
		public InputControl Select { get { return GetControl(InputControlType.Select); } }
		public InputControl Menu { get { return GetControl(InputControlType.Menu); } }

		/// <summary>Any of the menu buttons (Start, Back, Select, Menu, Options, Pause, System, View) went down this update.</summary>
		public bool MenuWasPressed
		{
			get
			{
				return Start.WasPressed || Back.WasPressed || Select.WasPressed || Menu.WasPressed
					|| GetControl(InputControlType.Options).WasPressed || GetControl(InputControlType.Pause).WasPressed
					|| GetControl(InputControlType.System).WasPressed || GetControl(InputControlType.View).WasPressed;
			}
		}

		public bool StartWasPressed
		{
			get { return Start.WasPressed; }
		}

		/// <summary>Rumble, per motor: a stand-in pad has no motors to turn, so it is ignored.</summary>
		public virtual void Vibrate(float leftMotor, float rightMotor)
		{
		}

		public void Vibrate(float intensity)
		{
			Vibrate(intensity, intensity);
		}

		public void StopVibration()
		{
			Vibrate(0f, 0f);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
