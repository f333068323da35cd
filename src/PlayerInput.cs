using System;
using InControl;
using UnityEngine;

/// <summary>
/// Reads one player's InControl device: the keyboard-and-mouse profile or a pad laid out by the
/// profile's controller preset. A bot hands its AIWeaponHandler in, which then answers the shoot
/// and interact questions that the weapon and the bases ask. Charge weapons force the walk forward
/// and slow the look; the weapon picker suppresses everything but walking and looking.
/// </summary>
public class PlayerInput : MonoBehaviour
{
	/// <summary>
	/// Stick look at full deflection, in degrees per second, before the profile's sensitivity.
	/// </summary>
	private const float StickYawSpeed = 200f;
	private const float StickPitchSpeed = 130f;
	/// <summary>
	/// Degrees per unit of mouse movement, before the mouse sensitivity option.
	/// </summary>
	private const float MouseDegrees = 2f;
	private const float StickDeadZone = 0.15f;
	/// <summary>
	/// A shot pressed while the weapon is busy still fires if it gets ready within this time.
	/// </summary>
	private const float ShotBufferTime = 0.2f;

	public InputDevice InputDevice { get; private set; } = InputDevice.Null;
	public AIWeaponHandler AIWeaponHandler { get; set; }
	public bool forceForwardMovement { get; set; }
	public bool slowLook { get; set; }
	/// <summary>
	/// The look speed limit in degrees per second while slowLook is on.
	/// </summary>
	public float slowLookAmount { get; set; } = 30f;
	/// <summary>
	/// Non-zero in the switch-foot mode: walking and jumping come from the device of the player
	/// this many seats further on.
	/// </summary>
	public int FootOffset { get; set; }
	/// <summary>
	/// Set by the weapon picker while it may switch; a switch press outside it is refused.
	/// </summary>
	public bool canSwitchWeapons { get; set; }
	/// <summary>
	/// Only walking and looking get through (the weapon picker uses the other buttons).
	/// </summary>
	public bool SupressNonBasic { get; set; }

	public bool keyboard
	{
		get
		{
			var unityDevice = InputDevice as UnityInputDevice;
			return unityDevice != null && unityDevice.Profile is KeyboardProfile;
		}
	}

	/// <summary>
	/// The glyph prefix of this device's buttons in prompts ("[XONE]", "[PS4]" or none).
	/// </summary>
	public string EmotePrefix
	{
		get
		{
			var unityDevice = InputDevice as UnityInputDevice;
			if (unityDevice == null || keyboard)
				return string.Empty;
			return ControllerEmoteButton.PlatformModifier(unityDevice.Profile.emoteType);
		}
	}

	public bool IsShootHeld
	{
		get
		{
			if (AIWeaponHandler != null)
				return AIWeaponHandler.IsShootHeld;
			return !SupressNonBasic && FireControl().IsPressed;
		}
	}

	public bool WasShootPressed
	{
		get
		{
			if (AIWeaponHandler != null)
				return AIWeaponHandler.WasShootPressed;
			return !SupressNonBasic && FireControl().WasPressed;
		}
	}

	/// <summary>
	/// A shot was pressed now or shortly before and has not been fired yet.
	/// </summary>
	internal bool WantsToShoot
	{
		get { return WasShootPressed || (!SupressNonBasic && Time.time <= _shotBufferedUntil); }
	}

	internal bool WasJumpPressed
	{
		get { return !SupressNonBasic && FootInput().InputDevice.Action1.WasPressed; }
	}

	internal bool WasInteractPressed
	{
		get { return !SupressNonBasic && InputDevice.Action3.WasPressed; }
	}

	internal bool WasInteractReleased
	{
		get { return InputDevice.Action3.WasReleased; }
	}

	internal bool WasSwitchWeaponPressed
	{
		get { return InputDevice.LeftBumper.WasPressed || InputDevice.RightBumper.WasPressed; }
	}

	/// <summary>
	/// Pads flip look inversion with Y, as in the lobby.
	/// </summary>
	internal bool WasInvertTogglePressed
	{
		get { return !SupressNonBasic && !keyboard && InputDevice.Action4.WasPressed; }
	}

	private Player _player;
	private float _shotBufferedUntil = float.MinValue;
	private float _pulseStrength;
	private float _pulseEnd = float.MinValue;

	protected void Awake()
	{
		_player = GetComponent<Player>();
	}

	protected void Update()
	{
		if (AIWeaponHandler == null && !SupressNonBasic && FireControl().WasPressed)
			_shotBufferedUntil = Time.time + ShotBufferTime;

		if (_pulseStrength > 0f && Time.time > _pulseEnd)
			StopPulse();
	}

	protected void OnDisable()
	{
		StopPulse();
	}

	public void SetInputDevice(InputDevice device)
	{
		StopPulse();
		InputDevice = device ?? InputDevice.Null;
	}

	public bool IsInteracting()
	{
		if (AIWeaponHandler != null)
			return AIWeaponHandler.IsInteracting();
		return !SupressNonBasic && InputDevice.Action3.IsPressed;
	}

	/// <summary>
	/// The walk input in Moveable's frame: x to the right, y negative forward.
	/// </summary>
	public Vector2 LeftStickVector()
	{
		if (forceForwardMovement)
			return Vector2.down;
		var foot = FootInput();
		Vector2 move = foot.MoveStick();
		return new Vector2(move.x, -move.y);
	}

	/// <summary>
	/// This frame's turn (x) and pitch (y, positive down as Weapon.Elevation) in degrees.
	/// </summary>
	internal Vector2 LookDelta()
	{
		Vector2 look = LookStick();
		float yaw, pitch;
		if (keyboard)
		{
			float sensitivity = ConventionModeOptions.MouseSensitivity > 0f ? ConventionModeOptions.MouseSensitivity : 1f;
			yaw = look.x * MouseDegrees * sensitivity;
			pitch = -look.y * MouseDegrees * sensitivity;
		}
		else
		{
			var profile = OwnerProfile();
			float sensitivity = profile != null && profile.lookSensitivity > 0f ? profile.lookSensitivity : 1f;
			// Squared response keeps small deflections precise.
			yaw = look.x * Mathf.Abs(look.x) * StickYawSpeed * sensitivity * Time.deltaTime;
			pitch = -look.y * Mathf.Abs(look.y) * StickPitchSpeed * sensitivity * Time.deltaTime;
		}
		if (_player != null && _player.LobbyCharacter != null && _player.LobbyCharacter.Inverted)
			pitch = -pitch;
		if (slowLook)
		{
			float limit = slowLookAmount * Time.deltaTime;
			yaw = Mathf.Clamp(yaw, -limit, limit);
			pitch = Mathf.Clamp(pitch, -limit, limit);
		}
		return new Vector2(yaw, pitch);
	}

	/// <summary>
	/// The weapon fired: a buffered press is used up.
	/// </summary>
	public void PlayerShot()
	{
		_shotBufferedUntil = float.MinValue;
	}

	/// <summary>
	/// Rumbles the pad at strength for duration seconds; a stronger pulse takes over a weaker one.
	/// </summary>
	public void Pulse(float strength, float duration)
	{
		if (strength <= 0f || duration <= 0f || !ConventionModeOptions.UseRumble || keyboard || InputDevice == null || InputDevice == InputDevice.Null)
			return;
		if (Time.time > _pulseEnd || strength > _pulseStrength)
			_pulseStrength = Mathf.Clamp01(strength);
		_pulseEnd = Mathf.Max(_pulseEnd, Time.time + duration);
		InputDevice.Vibrate(_pulseStrength);
	}

	private void StopPulse()
	{
		if (_pulseStrength > 0f && InputDevice != null)
			InputDevice.StopVibration();
		_pulseStrength = 0f;
		_pulseEnd = float.MinValue;
	}

	private Profile OwnerProfile()
	{
		return _player != null && _player.LobbyCharacter != null ? _player.LobbyCharacter.profile : null;
	}

	private Profile.ControllerPreset Preset()
	{
		var profile = OwnerProfile();
		return keyboard || profile == null ? Profile.ControllerPreset.Standard : profile.controllerPreset;
	}

	/// <summary>
	/// Flipped presets fire with the left trigger; the keyboard's fire key is its right trigger.
	/// </summary>
	private InputControl FireControl()
	{
		var preset = Preset();
		if (preset == Profile.ControllerPreset.LeftieFlip || preset == Profile.ControllerPreset.LegacyFlip)
			return InputDevice.LeftTrigger;
		return InputDevice.RightTrigger;
	}

	/// <summary>
	/// Standard walks with the left stick and looks with the right; LeftieFlip swaps them. Legacy
	/// walks forward and back on the left stick, turns on its side axis, strafes on the right
	/// stick's side axis and looks up and down with its forward axis; LegacyFlip swaps the sticks.
	/// </summary>
	private Vector2 MoveStick()
	{
		var device = InputDevice;
		Vector2 left = device.LeftStick.Vector;
		Vector2 right = device.RightStick.Vector;
		Vector2 move;
		switch (Preset())
		{
			case Profile.ControllerPreset.LeftieFlip:
				move = right;
				break;
			case Profile.ControllerPreset.Legacy:
				move = new Vector2(right.x, left.y);
				break;
			case Profile.ControllerPreset.LegacyFlip:
				move = new Vector2(left.x, right.y);
				break;
			default:
				move = left;
				break;
		}
		return DeadZone(move);
	}

	private Vector2 LookStick()
	{
		var device = InputDevice;
		Vector2 left = device.LeftStick.Vector;
		Vector2 right = device.RightStick.Vector;
		if (keyboard)
			return right;
		Vector2 look;
		switch (Preset())
		{
			case Profile.ControllerPreset.LeftieFlip:
				look = left;
				break;
			case Profile.ControllerPreset.Legacy:
				look = new Vector2(left.x, right.y);
				break;
			case Profile.ControllerPreset.LegacyFlip:
				look = new Vector2(right.x, left.y);
				break;
			default:
				look = right;
				break;
		}
		return DeadZone(look);
	}

	private Vector2 DeadZone(Vector2 stick)
	{
		if (keyboard)
			return Vector2.ClampMagnitude(stick, 1f);
		float magnitude = stick.magnitude;
		if (magnitude < StickDeadZone)
			return Vector2.zero;
		float scaled = Mathf.Clamp01((magnitude - StickDeadZone) / (1f - StickDeadZone));
		return stick / magnitude * scaled;
	}

	/// <summary>
	/// Whose device walks and jumps this player: its own, or in the switch-foot mode that of the
	/// player FootOffset seats on (when that player has a device).
	/// </summary>
	private PlayerInput FootInput()
	{
		if (FootOffset == 0 || _player == null || GameSystem.Instance == null || GameSystem.Instance.players == null)
			return this;
		var players = GameSystem.Instance.players;
		int index = Array.IndexOf(players, _player);
		if (index < 0 || players.Length < 2)
			return this;
		int offset = ((FootOffset % players.Length) + players.Length) % players.Length;
		var other = players[(index + offset) % players.Length];
		if (other == null || other.PlayerInput == null || other.PlayerInput.InputDevice == null || other.PlayerInput.InputDevice == InputDevice.Null)
			return this;
		return other.PlayerInput;
	}
}
