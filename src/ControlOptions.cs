/*
 * Builds the controls section of the options window: mouse look inversion, look sensitivity, a
 * key-binding button, the XInput and vibration toggles and a reset-bindings button. InitButtons
 * fills the list once and sets the static initialised flag; Awake, Start and scene loads clear the
 * flag so the next call rebuilds it. Each control writes straight into ConventionModeOptions.
 * Opening the key-binding menu hides the options window and sets
 * GraphicsOptions.suppressCloseMenu; CloseKeyBindingMenu undoes both and restores selection and
 * the defocus depth.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ControlOptions : OptionsList
{
	public static ControlOptions Instance;

	private static bool _useXInput;
	private static bool _useRumble;

    public static GameObject bindingMenuButton;
    public static GameObject resetBindingsButton;

    private GameObject _xinputSetting;
    public static bool initialised = false;


	protected override void Awake()
	{
		if( Instance == null)
			Instance = this;
		base.Awake();
		// The list sits in the options window, hidden at the level load, so OnLevelWasLoaded misses it;
		// a flag left set by an earlier scene is cleared when the list first wakes, on the first opening.
		initialised = false;
	}



    protected void Start()
	{
        initialised = false;
    }

    void OnLevelWasLoaded(int level)
    {
        initialised = false;
    }

    public void InitButtons()
    {
        // The guard keeps repeated openings from adding a second copy of every control.
        if (initialised)
            return;

        if (this.HasSlots())
			ClearAll();

        AddCheckbox( I2.Loc.ScriptLocalization.Menu_Lobby_ProfileMenu_MouseLookInversion, ( on ) => ConventionModeOptions.MouseLookInverted = on, ConventionModeOptions.MouseLookInverted, false );
        
		AddSetting( I2.Loc.ScriptLocalization.Menu_Lobby_ProfileMenu_LookSensitivityMouse, ( i ) => LookSettingIncrement( i ), ( ) => LookSettingValue() );
        bindingMenuButton = AddButton(I2.Loc.ScriptLocalization.Menu_KeyBinding_Button, () => OpenKeyBindingMenu()).gameObject;
        _xinputSetting = AddCheckbox( I2.Loc.ScriptLocalization.Menu_Options_GameSetting_UseXInput, ( on ) =>
        {
            // The prompt only appears when the choice really changes. Its confirm action quits the
            // application, and the new value is stored in either case.
            if (ConventionModeOptions.UseXInput != on)
            {
                ConfirmPrompt.ShowPrompt(I2.Loc.ScriptLocalization.Menu_Calibration_RestartPrompt, I2.Loc.ScriptLocalization.Menu_Calibration_RestartPrompt_Exit, I2.Loc.ScriptLocalization.Menu_Calibration_RestartPrompt_DontExit, () => Application.Quit(), null);
            }
            // Once the prompt closes, controller focus goes back to this checkbox, not to whatever
            // the prompt left selected.
            ConfirmPrompt.SetOnCloseAction(() =>
                {
                    UICamera.selectedObject = _xinputSetting;
                });
            ConventionModeOptions.UseXInput = ( on );
        }, ConventionModeOptions.UseXInput, false ).gameObject;
		AddCheckbox( I2.Loc.ScriptLocalization.Menu_Options_GameSettings_ControllerVibration + " " + I2.Loc.ScriptLocalization.Menu_Xinput_XinputOnly, ( on ) => ConventionModeOptions.UseRumble = ( on ), ConventionModeOptions.UseRumble, false );
        resetBindingsButton = AddButton (I2.Loc.ScriptLocalization.Futureproof_ResetBindings, () => ClearBindings()).gameObject;

        // Set only after every control is added, so an exception part way through leaves the list
        // to be rebuilt on the next call.
        initialised = true;

        if (GraphicsOptions.Instance != null)
            GraphicsOptions.Instance.ResetConfirmPromptOnClose();
    }

    private void ClearBindings()
    {
        ConfirmPrompt.ShowPrompt(I2.Loc.ScriptLocalization.Menu_Calibration_DeleteConfirmation,
            I2.Loc.ScriptLocalization.Menu_Generic_ConfirmPromptYes,
            I2.Loc.ScriptLocalization.Menu_Generic_ConfirmPromptNo,
            () => StartCoroutine(ClearBindingsNextFrame()),
            () => {UICamera.selectedObject = resetBindingsButton;},true
            );
    }

    private IEnumerator ClearBindingsNextFrame()
    {
        yield return null;
        ControllerConfig.ClearBindings();
    }


    public void LookSettingIncrement( int i )
	{
		// Stops stepping at the ends, so the value stays about 0.1 to 3.0. At 2.95 a +1 step is
		// zeroed, while at 2.85 it goes to 2.95.
		if ( (ConventionModeOptions.MouseSensitivity < 0.1f && i < 0 )
		    || ( ConventionModeOptions.MouseSensitivity >= 2.9f && i > 0 ) )
		   i = 0;

			ConventionModeOptions.MouseSensitivity += i * 0.1f;
	}


	public string LookSettingValue()
	{
		// Shows tenths as a whole number, so 1.1 displays as "11". Rounding hides the float drift
		// that repeated 0.1 steps leave.
		return Mathf.Round( ConventionModeOptions.MouseSensitivity * 10f ).ToString();
	}

    public void OpenKeyBindingMenu()
    {
        KeyBindingMenu.Instance.ActivateFromSettings();
        GraphicsOptions.Instance.gameObject.SetActive(false);

        // Stays set while the binding menu is open and is cleared again in CloseKeyBindingMenu.
        GraphicsOptions.suppressCloseMenu = true;
    }

    public void CloseKeyBindingMenu()
    {
        GraphicsOptions.Instance.gameObject.SetActive(true);

        // Moves the overlay to depth 4, just below an options window at depth 5.
        BlackDefocus.SetDepth(5);
        UICamera.selectedObject = bindingMenuButton;
        GraphicsOptions.suppressCloseMenu = false;


    }
}
