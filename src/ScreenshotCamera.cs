/*
 * Flies a rigidbody camera from the active controller and saves screenshots. FixedUpdate turns
 * sticks, face buttons and bumpers into velocity and rotation each physics step. Update writes
 * timestamped images into a Screenshots folder one level up, which Start creates while hiding and
 * locking the cursor.
 */
using InControl;
using System;
using System.IO;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class ScreenshotCamera : MonoBehaviour
{
	private Vector3 currentInputs;

	private float verticalInputs;

	private Rigidbody thisBody;

	private Vector3 mouseInputs;

	private float camPitch;

	private float cameraSensitivty = 100f;

	private string filename = string.Empty;

	private void Start()
	{
		this.thisBody = base.GetComponent<Rigidbody>();
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
		if (!Directory.Exists("..\\Screenshots\\"))
		{
			Directory.CreateDirectory("..\\Screenshots\\");
		}
	}

	private void Update()
	{
		InputDevice activeDevice = InputManager.ActiveDevice;
		if (activeDevice.LeftTrigger.WasPressed)
		{
			this.TimeDate();
			// The left trigger saves at twice the screen resolution, the menu button at four
			// times.
			Application.CaptureScreenshot(this.filename + "standardRes.png", 2);
		}
		if (activeDevice.MenuWasPressed)
		{
			this.TimeDate();
			Application.CaptureScreenshot(this.filename + "highRes.png", 4);
		}
	}

	private void FixedUpdate()
	{
		InputDevice activeDevice = InputManager.ActiveDevice;
		// Bumpers roll about the forward axis at half sensitivity; with a 0.02 s step a held
		// bumper turns 1 degree per step, while full right stick turns 2.
		this.camPitch = ((float)activeDevice.LeftBumper - (float)activeDevice.RightBumper) * Time.fixedDeltaTime * (this.cameraSensitivty / 2f);
		this.mouseInputs = new Vector3(-(float)activeDevice.RightStickY * Time.fixedDeltaTime * this.cameraSensitivty, (float)activeDevice.RightStickX * Time.fixedDeltaTime * this.cameraSensitivty, this.camPitch);
		// Action1 moves up and Action4 down; holding both cancels out.
		this.verticalInputs = (float)activeDevice.Action1 - (float)activeDevice.Action4;
		this.currentInputs = new Vector3((float)activeDevice.LeftStickX, this.verticalInputs, (float)activeDevice.LeftStickY);
		// Full stick gives 6 units per second, or 15 while the left stick is clicked.
		if (activeDevice.LeftStickButton.IsPressed)
		{
			this.currentInputs *= 15f;
		}
		else
		{
			this.currentInputs *= 6f;
		}
		this.currentInputs = base.transform.TransformDirection(this.currentInputs);
		this.thisBody.velocity = this.currentInputs;
		this.thisBody.transform.Rotate(base.transform.right, this.mouseInputs.x, Space.World);
		this.thisBody.transform.Rotate(base.transform.up, this.mouseInputs.y, Space.World);
		this.thisBody.transform.Rotate(base.transform.forward, this.mouseInputs.z, Space.World);
	}

	private void TimeDate()
	{
		// Replaces colon and slash characters in the current time text, since these cannot appear
		// in Windows file names.
		this.filename = DateTime.Now.ToString();
		this.filename = this.filename.Replace(":", "_");
		this.filename = this.filename.Replace("/", "_");
		this.filename = "..\\Screenshots\\screenshot_" + this.filename;
	}
}
