// Stands in for NGUI's UICamera: the UI's event system for keyboard and pad. It keeps the selected object (setting
// it sends OnSelect(false) to the old one and OnSelect(true) to the new one) and the hovered object, which follows
// the selection (OnHover(false) / OnHover(true)). Each frame the first enabled UICamera reads the arrow keys and
// Return, and the active pad's d-pad, left stick and Action1 (InControl): a direction sends OnKey(arrow key) to the
// selected object (its UIKeyNavigation then moves the selection), Return / Action1 sends it OnClick. While a UIInput
// is selected the keyboard belongs to the field. There is no pointer: useMouse is only kept.
using System.Collections.Generic;
using InControl;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static readonly List<UICamera> list = new List<UICamera>();


	/// <summary>The key being sent (OnKey / OnClick), KeyCode.None otherwise.</summary>
	public static KeyCode currentKey = KeyCode.None;

	/// <summary>Whether the mouse may drive the UI (the game switches it; the stand-in has no pointer).</summary>
	public bool useMouse = true;
	public bool useKeyboard = true;
	public bool useController = true;

	private static GameObject sSelected;
	private static GameObject sHovered;
	private static GameObject sPressed;
	private static ulong sLastPadTick;
	private static InputDevice sLastPadDevice;
	private static int sSubmitConsumedFrame = -1;

	/// <summary>The object keyboard and pad act on.</summary>
	public static GameObject selectedObject
	{
		get { return sSelected; }
		set
		{
			if (sSelected == value) return;
			GameObject old = sSelected;
			sSelected = value;
			if (old != null) Notify(old, "OnSelect", false);
			if (sSelected != value) return;
			if (value != null)
			{
				Notify(value, "OnSelect", true);
				if (sSelected == value) Notify(value, "OnHover", true);
			}
			else
			{
				hoveredObject = null;
			}
		}
	}

	/// <summary>The highlighted object; it follows the selection.</summary>
	public static GameObject hoveredObject
	{
		get { return sHovered; }
		set
		{
			if (sHovered == value) return;
			if (value != null)
			{
				Notify(value, "OnHover", true);
				return;
			}
			GameObject old = sHovered;
			sHovered = null;
			if (old != null) Notify(old, "OnHover", false);
		}
	}

	/// <summary>True while the selected object is a text field being typed into.</summary>
	public static bool inputHasFocus
	{
		get
		{
			if (sSelected == null || !sSelected.activeInHierarchy) return false;
			UIInput input = sSelected.GetComponent<UIInput>();
			return input != null && input.enabled;
		}
	}

	/// <summary>
	/// Sends the message to the object's scripts when the object is active. OnHover(true) also makes it the hovered
	/// object (the previous one gets OnHover(false)); OnHover(false) to the hovered object clears it.
	/// </summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		if (funcName == "OnHover" && obj is bool over)
		{
			if (over && sHovered != go)
			{
				GameObject old = sHovered;
				sHovered = go;
				if (old != null) Notify(old, "OnHover", false);
				if (sHovered != go || !go.activeInHierarchy) return;
			}
			else if (!over && sHovered == go)
			{
				sHovered = null;
			}
		}
		go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>A text field took this frame's Return as its submit; it does not also click.</summary>
	internal static void ConsumeSubmit()
	{
		sSubmitConsumedFrame = Time.frameCount;
	}

	protected void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	protected void OnDisable()
	{
		list.Remove(this);
	}

	protected void Update()
	{
		// One camera reads the input for all.
		if (list.Count == 0 || list[0] != this) return;
		int frame = Time.frameCount;

		bool up = false, down = false, left = false, right = false, submit = false, submitUp = false;
		if (useKeyboard && !inputHasFocus)
		{
			up = Input.GetKeyDown(KeyCode.UpArrow);
			down = Input.GetKeyDown(KeyCode.DownArrow);
			left = Input.GetKeyDown(KeyCode.LeftArrow);
			right = Input.GetKeyDown(KeyCode.RightArrow);
			submit = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
			submitUp = Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter);
		}
		if (useController)
		{
			InputDevice device = InputManager.ActiveDevice;
			ulong tick = InputManager.CurrentTick;
			// Each InControl update is read once; the keyboard's own InControl device is left to the keys above.
			if ((tick != sLastPadTick || device != sLastPadDevice) && IsPad(device))
			{
				sLastPadTick = tick;
				sLastPadDevice = device;
				up |= device.DPad.Up.WasPressed || device.LeftStick.Up.WasPressed;
				down |= device.DPad.Down.WasPressed || device.LeftStick.Down.WasPressed;
				left |= device.DPad.Left.WasPressed || device.LeftStick.Left.WasPressed;
				right |= device.DPad.Right.WasPressed || device.LeftStick.Right.WasPressed;
				submit |= device.Action1.WasPressed;
				submitUp |= device.Action1.WasReleased;
			}
		}
		if (sSubmitConsumedFrame == frame) submit = false;

		if (up) SendKey(KeyCode.UpArrow);
		if (down) SendKey(KeyCode.DownArrow);
		if (left) SendKey(KeyCode.LeftArrow);
		if (right) SendKey(KeyCode.RightArrow);
		// As NGUI does: the submit key presses the selected object, and its release clicks it if it is still selected.
		if (submit) sPressed = sSelected;
		if (submitUp)
		{
			GameObject pressed = sPressed;
			sPressed = null;
			if (pressed != null && pressed == sSelected)
			{
				currentKey = KeyCode.Return;
				Notify(pressed, "OnClick", null);
				currentKey = KeyCode.None;
			}
		}
	}

	private static bool IsPad(InputDevice device)
	{
		if (device == null || ReferenceEquals(device, InputDevice.Null)) return false;
		UnityInputDevice unityDevice = device as UnityInputDevice;
		return unityDevice == null || unityDevice.JoystickId > 0;
	}

	private static void SendKey(KeyCode key)
	{
		if (sSelected == null) return;
		currentKey = key;
		Notify(sSelected, "OnKey", key);
		currentKey = KeyCode.None;
	}
}
