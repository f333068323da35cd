/*
 * Maps a keyboard and mouse onto InControl's gamepad controls, with each rebindable key held in a
 * static field that is persisted under its own PlayerPrefs key. The constructor loads the stored
 * keys first and then builds the button and analog mapping arrays from them. The Set methods write
 * the new key to PlayerPrefs, update the static field and, for keys that drive a mapping, swap
 * that mapping's source by array index. The static KeyString helpers read the same fields to build
 * on-screen prompt labels.
 */
using UnityEngine;
using InControl;

public class KeyboardProfile : UnityInputDeviceProfile
{
	/// <summary>
	/// Static, so every instance and any caller sees the same bindings; the Set methods and
	/// InitialiseKeyCodes are the only writers here.
	/// </summary>
	public static KeyCode SwitchL;
	public static KeyCode SwitchR;
	public static KeyCode Up;
	public static KeyCode Down;
	public static KeyCode Left;
	public static KeyCode Right;
	public static KeyCode Chat;
	public static KeyCode ChatAlternate;
	public static KeyCode Jump;
	public static KeyCode Shoot;
	public static KeyCode Clues;
	public static KeyCode Interact;
	public static KeyCode Scoreboard;

	public KeyboardProfile()
	{
		Name = "Screencheat Keyboard/Mouse Profile";

		Sensitivity = 1.0f;
		LowerDeadZone = 0.0f;
		
		Meta = "A keyboard and mouse combination profile appropriate for Screencheat.";

		SupportedPlatforms = new[]
		{
			"Windows",
			"Mac",
			"Linux"
		};
		
		// Must run before the mapping arrays are built, because they read the static fields;
		// without it every rebindable mapping would be built from default(KeyCode), which is
		// KeyCode.None.
		InitialiseKeyCodes();
		
		// Order matters: the Set methods patch entries by position, with Shoot at 0, SwitchL at 1,
		// SwitchR at 2, Jump at 3 and Interact at 7. Inserting or reordering entries breaks those
		// setters.
		ButtonMappings = new[] {

			new InputControlMapping
			{
				Handle = "Fire - Mouse",
				Target = InputControlType.RightTrigger,
				Source = KeyCodeButton( Shoot )
			},	
			new InputControlMapping {
				Handle = "Switch Weapon - Left",
				Target = InputControlType.LeftBumper,
				Source = KeyCodeButton( SwitchL )
			  },
			new InputControlMapping {
				Handle = "Switch Weapon - Right",
				Target = InputControlType.RightBumper,
				Source = KeyCodeButton( SwitchR )
			  },
			  
			new InputControlMapping
			{
				Handle = "Jump",
				Target = InputControlType.Action1,
				Source = KeyCodeButton( Jump )
			},	
			
			new InputControlMapping {
				Handle = "DPad Left",
				Target = InputControlType.DPadLeft,
				Source = KeyCodeButton( KeyCode.LeftArrow )
			},
			new InputControlMapping {
				Handle = "DPad Right",
				Target = InputControlType.DPadRight,
				Source = KeyCodeButton( KeyCode.RightArrow )
			},				  
			new InputControlMapping {
				Handle = "Back",
				Target = InputControlType.Action2,
				Source = KeyCodeButton( KeyCode.Escape )
			},			  
			new InputControlMapping
			{
				Handle = "X",
				Target = InputControlType.Action3,
				Source = KeyCodeButton( Interact )
			},	
			new InputControlMapping {
				Handle = "DPad Up",
				Target = InputControlType.DPadUp,
				Source = KeyCodeButton( KeyCode.UpArrow )
			},
			new InputControlMapping {
				Handle = "DPad Down",
				Target = InputControlType.DPadDown,
				Source = KeyCodeButton( KeyCode.DownArrow )
			},				
			
		};
		
		// SetMovementBindings and ResetBindings replace entries 0 and 1 by index, so the two
		// movement axes must stay first.
		AnalogMappings = new[] {
			new InputControlMapping {
				// InControl's KeyCodeAxis takes the negative key first, so Left drives the
				// negative X direction and Right the positive one; Down and Up work the same way
				// for Y.
				Handle = "Move X",
				Target = InputControlType.LeftStickX,
				Source = KeyCodeAxis( Left, Right )
			},
			new InputControlMapping {
				Handle = "Move Y",
				Target = InputControlType.LeftStickY,
				Source = KeyCodeAxis( Down, Up )
			},			
			new InputControlMapping {
				Handle = "Look X",
				Target = InputControlType.RightStickX,
				Source = MouseXAxis,
				Raw = true
			},
			new InputControlMapping {
				Handle = "Look Y",
				Target = InputControlType.RightStickY,
				Source = MouseYAxis,
				Raw = true
			},
			new InputControlMapping {
				Handle = "Look Z",
				Target = InputControlType.ScrollWheel,
				Source = MouseScrollWheel,
				Raw = true
			}
		};
	}

	public void InitialiseKeyCodes()
	{
		// GetInt returns the given default when the key has never been stored, so a first run gets
		// Mouse0, W, S and so on; stored values are the enum's integer value cast back to KeyCode.
		Shoot = (KeyCode)PlayerPrefs.GetInt( "ShootBinding", (int)KeyCode.Mouse0 );
		Up = (KeyCode)PlayerPrefs.GetInt( "UpBinding", (int)KeyCode.W );
		Down = (KeyCode)PlayerPrefs.GetInt( "DownBinding", (int)KeyCode.S );
		Left = (KeyCode)PlayerPrefs.GetInt( "LeftBinding", (int)KeyCode.A );
		Right = (KeyCode)PlayerPrefs.GetInt( "RightBinding", (int)KeyCode.D );
		Jump = (KeyCode)PlayerPrefs.GetInt( "JumpBinding", (int)KeyCode.Space );
		SwitchL = (KeyCode)PlayerPrefs.GetInt( "SwitchLBinding", (int)KeyCode.Q );
		SwitchR = (KeyCode)PlayerPrefs.GetInt( "SwitchRBinding", (int)KeyCode.E );
		Chat = (KeyCode)PlayerPrefs.GetInt( "ChatBinding", (int)KeyCode.T );
		ChatAlternate = (KeyCode)PlayerPrefs.GetInt( "ChatAlternateBinding", (int)KeyCode.Return );
		Clues = (KeyCode)PlayerPrefs.GetInt( "CluesBinding", (int)KeyCode.Mouse1 );
		Interact = (KeyCode)PlayerPrefs.GetInt( "InteractBinding", (int)KeyCode.F );
		Scoreboard = (KeyCode)PlayerPrefs.GetInt( "ScoreboardBinding", (int)KeyCode.Tab );
	}

	/// <summary>
	/// Chat, ChatAlternate, Scoreboard and Clues have no mapping in this profile, so their setters
	/// only persist the key and update the static field.
	/// </summary>
	public void SetChatBinding( KeyCode binding )
	{
		PlayerPrefs.SetInt( "ChatBinding", (int)binding );
		Chat = binding;
	}

	public void SetChatAlternateBinding( KeyCode binding )
	{
		PlayerPrefs.SetInt( "ChatAlternateBinding", (int)binding );
		ChatAlternate = binding;
	}

	public void SetScoreboardBinding( KeyCode binding )
	{
		PlayerPrefs.SetInt( "ScoreboardBinding", (int)binding );
		Scoreboard = binding;
	}

	/// <summary>
	/// Entry 0 of ButtonMappings is the fire mapping, so the new key takes effect on this profile
	/// without rebuilding it.
	/// </summary>
	public void SetShootBinding( KeyCode binding )
	{
		PlayerPrefs.SetInt( "ShootBinding", (int)binding );
		Shoot = binding;
		ButtonMappings[0].Source = KeyCodeButton( binding );
	}

	public void SetJumpBinding( KeyCode binding )
	{
		PlayerPrefs.SetInt( "JumpBinding", (int)binding );
		Jump = binding;
		ButtonMappings[3].Source = KeyCodeButton( binding );
	}

	/// <summary>
	/// Both keys are saved and applied together, patching entries 1 and 2.
	/// </summary>
	public void SetSwitchWeaponBindings( KeyCode left, KeyCode right )
	{
		PlayerPrefs.SetInt( "SwitchLBinding", (int)left );
		PlayerPrefs.SetInt( "SwitchRBinding", (int)right );
		SwitchL = left;
		SwitchR = right;
		ButtonMappings[1].Source = KeyCodeButton( left );
		ButtonMappings[2].Source = KeyCodeButton( right );
	}

	/// <summary>
	/// Parameters come in negative/positive pairs per axis, matching how KeyCodeAxis is called
	/// below.
	/// </summary>
	public void SetMovementBindings( KeyCode left, KeyCode right, KeyCode down, KeyCode up )
	{
		PlayerPrefs.SetInt( "UpBinding", (int)up );
		PlayerPrefs.SetInt( "DownBinding", (int)down );
		PlayerPrefs.SetInt( "LeftBinding", (int)left );
		PlayerPrefs.SetInt( "RightBinding", (int)right );
		Up = up;
		Down = down;
		Left = left;
		Right = right;
		AnalogMappings[0].Source = KeyCodeAxis( left, right );
		AnalogMappings[1].Source = KeyCodeAxis( down, up );
	}

	public void SetCluesBinding( KeyCode binding )
	{
		PlayerPrefs.SetInt( "CluesBinding", (int)binding );
		Clues = binding;
	}

	public void SetInteractBinding( KeyCode binding )
	{
		PlayerPrefs.SetInt( "InteractBinding", (int)binding );
		Interact = binding;
		ButtonMappings[7].Source = KeyCodeButton( binding );
	}

	/// <summary>
	/// Puts only the movement axes and weapon-switch buttons back to their default keys;
	/// PlayerPrefs and the static fields are left unchanged, so the next InitialiseKeyCodes call
	/// loads the stored keys again.
	/// </summary>
	public void ResetBindings()
	{
		AnalogMappings[0].Source = KeyCodeAxis( KeyCode.A, KeyCode.D );
		AnalogMappings[1].Source = KeyCodeAxis( KeyCode.S, KeyCode.W );
		ButtonMappings[1].Source = KeyCodeButton( KeyCode.Q );
		ButtonMappings[2].Source = KeyCodeButton( KeyCode.E );
	}

	/// <summary>
	/// Returns the fixed label while the default key is bound; otherwise it formats the enum name,
	/// for example Jump bound to KeyCode.J gives "( J )".
	/// </summary>
	public static string JumpKeyString()
	{
		string keyString = "(SPACE)";
		if( Jump != KeyCode.Space )
			keyString = string.Format( "( {0} )", Jump.ToString() );
		return keyString;
	}

	public static string InteractKeyString()
	{
		string keyString = "(F)";
		if( Interact != KeyCode.F )
			keyString = string.Format( "( {0} )", Interact.ToString() );
		return keyString;
	}

	public static string CluesKeyString()
	{
		string keyString = "(RMB)";
		if( Clues != KeyCode.Mouse1 )
			keyString = string.Format( "( {0} )", Clues.ToString() );
		return keyString;
	}

	public static string SwitchLKeyString()
	{
		string keyString = "(Q)";
		if( SwitchL != KeyCode.Q )
			keyString = string.Format( "( {0} )", SwitchL.ToString() );
		return keyString;
	}

	public static string SwitchRKeyString()
	{
		string keyString = "(E)";
		if( SwitchR != KeyCode.E )
			keyString = string.Format( "( {0} )", SwitchR.ToString() );
		return keyString;
	}
}
