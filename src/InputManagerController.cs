/*
 * Wraps InControl as one persistent input hub. Awake sets the manager up once and attaches a
 * keyboard device. Update pumps device state and switches controller button prompts. Static
 * queries report whether a button was pressed or released this frame. The queries share the
 * IgnoreAllInput flag, the ignoreControllers set and LastPressed, and the priority notification
 * blocks them by setting IgnoreAllInput until it closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InControl;
using UnityEngine;

public class InputManagerController : MonoBehaviour
{
	private static InputManagerController _instance;

	/// <summary>
	/// When true, devices in ignoreControllers are accepted again by the press and release queries.
	/// </summary>
	public static bool allowAny;

	private bool _overlayActive;

	public GameObject priorityNotificationPrefab;

	private bool _priorityNotificationActive;

	private string _priorityNotificationMessage;

	private GameObject _priorityNotification;

	/// <summary>
	/// Devices whose presses the queries skip unless allowAny is set; static, so it outlives
	/// scenes, and every Awake clears it.
	/// </summary>
	public static HashSet<InputDevice> ignoreControllers = new HashSet<InputDevice>();

	public static bool IgnoreAllInput
	{
		get;
		private set;
	}

	public static int KeyboardDevice
	{
		get;
		private set;
	}

	/// <summary>
	/// Device that satisfied the most recent accepted query, including the priority confirm check.
	/// </summary>
	public static InputDevice LastPressed
	{
		get;
		private set;
	}

	/// <summary>
	/// True unless the active device is a Unity device with a keyboard profile; a null active
	/// device also yields true.
	/// </summary>
	public static bool CurrentController
	{
		get
		{
			UnityInputDevice unityInputDevice = InputManager.ActiveDevice as UnityInputDevice;
			return !(unityInputDevice != null) || !(unityInputDevice.Profile is KeyboardProfile);
		}
	}

	public static void SetIgnoreAllInput(bool value)
	{
		Debug.Log("Ignore all input: " + value);
		InputManagerController.IgnoreAllInput = value;
	}

	public static bool IsSubmitKeyDown()
	{
		return InputManagerController.IsKeyDown(InputControlType.Action1);
	}

	/// <summary>
	/// Scans devices in order and returns on the first one that pressed the control this frame and
	/// is not filtered; an ignored device that pressed does not stop later devices from counting.
	/// </summary>
	private static bool IsKeyDown(InputControlType inputControlType)
	{
		if (InputManagerController.IgnoreAllInput)
		{
			return false;
		}
		for (int i = 0; i < InputManager.Devices.Count; i++)
		{
			InputDevice inputDevice = InputManager.Devices[i];
			if (inputDevice.GetControl(inputControlType).WasPressed)
			{
				if (InputManagerController.allowAny || !InputManagerController.ignoreControllers.Contains(inputDevice))
				{
					InputManagerController.LastPressed = inputDevice;
					return true;
				}
			}
		}
		return false;
	}

	private static bool IsKeyUp(InputControlType inputControlType)
	{
		if (InputManagerController.IgnoreAllInput)
		{
			return false;
		}
		for (int i = 0; i < InputManager.Devices.Count; i++)
		{
			InputDevice inputDevice = InputManager.Devices[i];
			if (inputDevice.GetControl(inputControlType).WasReleased)
			{
				if (InputManagerController.allowAny || !InputManagerController.ignoreControllers.Contains(inputDevice))
				{
					InputManagerController.LastPressed = inputDevice;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Rebuilds the ignore set as every current device minus LastPressed; if no device has been
	/// recorded yet, nothing is removed and every device is ignored.
	/// </summary>
	public static void IgnoreOtherControllersBesidesLastPressed()
	{
		InputManagerController.ignoreControllers.Clear();
		foreach (InputDevice device in InputManager.Devices)
		{
			InputManagerController.ignoreControllers.Add(device);
		}
		InputManagerController.ignoreControllers.Remove(InputManagerController.LastPressed);
	}

	public static bool IsConventionOverrideKeysDown()
	{
		// Each check rescans the devices, so both buttons must register their press in the same
		// frame; the Y check runs first and short-circuits.
		return InputManagerController.IsYKeyDown() && InputManagerController.IsXKeyDown();
	}

	public static bool IsAttractModeToggleKeysDown()
	{
		return InputManagerController.IsYKeyDown() && InputManagerController.IsXKeyDown();
	}

	public static bool IsStartKeyUp()
	{
		return InputManagerController.IsKeyUp(InputControlType.Start);
	}

	public static bool IsSubmitKeyUp()
	{
		return InputManagerController.IsKeyUp(InputControlType.Action1);
	}

	public static bool IsEscapeKeyUp()
	{
		return InputManagerController.IsKeyUp(InputControlType.Action2);
	}

	public static bool IsEscapeKeyDown()
	{
		return InputManagerController.IsKeyDown(InputControlType.Action2);
	}

	public static bool IsPauseKeyDown()
	{
		// Returns false while no GameSystem exists, even if the Start button was pressed.
		if (InputManagerController.IgnoreAllInput || GameSystem.Instance == null)
		{
			return false;
		}
		// The Escape key is read straight from Unity input, only during the main game, and marks
		// the pause as keyboard-driven.
		if (GameSystem.Instance != null && GameSystem.Instance.state == GameSystem.GameState.MainGame && Input.GetKeyDown(KeyCode.Escape))
		{
			PauseScreen.pausedFromKeyboard = true;
			return true;
		}
		return InputManagerController.IsKeyDown(InputControlType.Start);
	}

	public static bool IsScoreboardKeyDown()
	{
		return InputManagerController.IsBackKeyDown();
	}

	public static bool IsLeftStickButtonDown()
	{
		return InputManagerController.IsKeyDown(InputControlType.LeftStickButton);
	}

	public static bool IsLeftTriggerDown()
	{
		return InputManagerController.IsKeyDown(InputControlType.LeftTrigger);
	}

	public static bool IsRightTriggerDown()
	{
		return InputManagerController.IsKeyDown(InputControlType.RightTrigger);
	}

	public static bool IsBackKeyDown()
	{
		// Select is checked only when Back was not pressed.
		return InputManagerController.IsKeyDown(InputControlType.Back) || InputManagerController.IsKeyDown(InputControlType.Select);
	}

	public static bool IsStartKeyDown()
	{
		return InputManagerController.IsKeyDown(InputControlType.Start);
	}

	public static bool IsXKeyDown()
	{
		return InputManagerController.IsKeyDown(InputControlType.Action3);
	}

	public static bool IsYKeyDown()
	{
		return InputManagerController.IsKeyDown(InputControlType.Action4);
	}

	public static bool IsLBKeyDown()
	{
		return InputManagerController.IsKeyDown(InputControlType.LeftBumper);
	}

	public static bool IsRBKeyDown()
	{
		return InputManagerController.IsKeyDown(InputControlType.RightBumper);
	}

	protected void Awake()
	{
		// Runs before the singleton check, so even a duplicate that is about to be destroyed
		// resets the ignore set.
		InputManagerController.ignoreControllers.Clear();
		if (InputManagerController._instance == null)
		{
			print("Setup InputManager");
			InputManager.EnableXInput = ConventionModeOptions.UseXInput;
			InputManager.Setup();
			// Devices added by Setup come first, so the keyboard ends up last; with two devices
			// already present, Count becomes 3 and KeyboardDevice 2.
			InputManagerController.KeyboardDevice = -1;
			InputManager.AttachDevice(new UnityInputDevice(new KeyboardProfile()));
			InputManagerController.KeyboardDevice = InputManager.Devices.Count - 1;
			InputManagerController._instance = this;
			// Detached to the scene root, since DontDestroyOnLoad only keeps root objects across
			// scene loads.
			base.transform.parent = null;
			UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	protected void OnDisable()
	{
		// Clears the global block so it cannot stay set after this object is disabled.
		InputManagerController.IgnoreAllInput = false;
	}

	protected void Start()
	{
	}

	/// <summary>
	/// Reopens an active notification in the new scene, keeping the stored message and creating a
	/// new popup if the previous one no longer exists.
	/// </summary>
	protected void OnLevelWasLoaded(int level)
	{
		if (this._priorityNotificationActive)
		{
			InputManagerController.ShowPriorityNotification(this._priorityNotificationMessage);
		}
	}

	/// <summary>
	/// When opening, the block is set and cleared before the first yield; when closing, input stays
	/// blocked for two frames before the flag is cleared.
	/// </summary>
	private IEnumerator SetOverlayActiveNextFrame(bool setActive)
	{
		this._overlayActive = setActive;
		InputManagerController.IgnoreAllInput = true;
		if (!setActive)
		{
			yield return null;
			yield return null;
		}
		InputManagerController.IgnoreAllInput = false;
		yield break;
	}

	private IEnumerator ClosePriorityNotificationNextFrame()
	{
		yield return null;
		InputManagerController.ClosePriorityNotification(false);
		yield break;
	}

	protected void Update()
	{
		// Skipping InputManager.Update freezes every device's state, so pressed and released flags
		// are not refreshed while the overlay is up.
		if (!this._overlayActive)
		{
			InputManager.Update();
		}
		if (this._priorityNotificationActive)
		{
			this.HandlePrimaryUserControllerPrompt();
		}
		InputDevice activeDevice = InputManager.ActiveDevice;
		if (activeDevice != null)
		{
			UnityInputDevice unityInputDevice = activeDevice as UnityInputDevice;
			bool isKeyboard = unityInputDevice != null && unityInputDevice.Profile is KeyboardProfile;
			// The prompt style defaults to Xbox 360, comes from the profile for Unity devices, and
			// is Steam for Steam controller devices.
			ControllerEmoteButton.ControllerEmoteType controllerEmoteType = ControllerEmoteButton.ControllerEmoteType.Xbox360;
			if (unityInputDevice != null)
			{
				controllerEmoteType = unityInputDevice.Profile.emoteType;
			}
			else if (activeDevice is SteamControllerInputDevice)
			{
				controllerEmoteType = ControllerEmoteButton.ControllerEmoteType.Steam;
			}
			// Sums absolute stick and d-pad values; stick X at 0.5 plus d-pad up at 0.2 gives 0.7,
			// which is over 0.6 and counts as movement.
			if (Mathf.Abs(activeDevice.GetControl(InputControlType.LeftStickY)) + Mathf.Abs(activeDevice.GetControl(InputControlType.DPadUp)) + Mathf.Abs(activeDevice.GetControl(InputControlType.DPadDown)) + Mathf.Abs(activeDevice.GetControl(InputControlType.LeftStickX)) + Mathf.Abs(activeDevice.GetControl(InputControlType.DPadLeft)) + Mathf.Abs(activeDevice.GetControl(InputControlType.DPadRight)) > 0.6f)
			{
				if (!isKeyboard)
				{
					ControllerEmoteButton.TurnOnControllerEmotes(controllerEmoteType);
				}
				else
				{
					ControllerEmoteButton.TurnOffControllerEmotes();
				}
			}
			else
			{
				// Without enough movement, the first control pressed this frame decides the
				// prompts; keyboards turn them off in both branches.
				foreach (InputControl control in activeDevice.Controls)
				{
					if (control != null && control.WasPressed)
					{
						if (!isKeyboard)
						{
							ControllerEmoteButton.TurnOnControllerEmotes(controllerEmoteType);
						}
						else
						{
							ControllerEmoteButton.TurnOffControllerEmotes();
						}
						break;
					}
				}
			}
		}
	}

	private void HandlePrimaryUserControllerPrompt()
	{
	}

	private void SetNewPrimaryUserController(InputDevice device, ulong controllerID)
	{
	}

	/// <summary>
	/// Bypasses both IgnoreAllInput and the ignore set, so it can still detect a confirm press
	/// while the priority notification blocks other queries.
	/// </summary>
	private static bool PriorityConfirmKeyIsPressed()
	{
		for (int i = 0; i < InputManager.Devices.Count; i++)
		{
			InputDevice inputDevice = InputManager.Devices[i];
			if (inputDevice.GetControl(InputControlType.Action1).WasPressed)
			{
				InputManagerController.LastPressed = inputDevice;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Needs a live instance and a UIRoot in the scene; does nothing past level index 3 or under
	/// convention settings.
	/// </summary>
	public static void ShowPriorityNotification(string message = null)
	{
		if (Application.loadedLevel > 3 || PlatformUtils.ConventionSettings)
		{
			return;
		}
		if (InputManagerController._instance._priorityNotification == null)
		{
			InputManagerController._instance._priorityNotification = (GameObject)UnityEngine.Object.Instantiate(InputManagerController._instance.priorityNotificationPrefab, Vector3.zero, Quaternion.identity);
		}
		// A null message keeps the last stored one, which is how the level-load handler restores
		// it.
		if (message != null)
		{
			InputManagerController._instance._priorityNotificationMessage = message;
		}
		InputManagerController._instance._priorityNotificationActive = true;
		InputManagerController._instance._priorityNotification.transform.parent = UnityEngine.Object.FindObjectOfType<UIRoot>().transform;
		InputManagerController._instance._priorityNotification.transform.localScale = Vector3.one;
		InputManagerController._instance._priorityNotification.GetComponentInChildren<UILabel>().text = InputManagerController._instance._priorityNotificationMessage;
		BlackDefocus.In(50, -1f, -1f, 0.6f);
		InputManagerController.SetIgnoreAllInput(true);
	}

	public static void ClosePriorityNotification(bool force = false)
	{
		// Does nothing when no notification is active, unless force is set.
		if (!InputManagerController._instance._priorityNotificationActive && !force)
		{
			return;
		}
		if (InputManagerController._instance._priorityNotification != null)
		{
			UnityEngine.Object.Destroy(InputManagerController._instance._priorityNotification);
			InputManagerController._instance._priorityNotification = null;
		}
		InputManagerController._instance._priorityNotificationActive = false;
		BlackDefocus.Out();
		InputManagerController.SetIgnoreAllInput(false);
	}
}
