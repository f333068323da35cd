/*
 * Finds controllers that the input library reports with an unknown profile, lets the player record
 * a button and axis mapping for one of them, and keeps those mappings in a text file between runs.
 * Awake loads the file into a name-to-mapping dictionary; Start and each finished calibration scan
 * the first four devices, applying saved mappings and raising a notice for the rest; OnDestroy
 * writes the dictionary back. Holding any control on an unknown device for one second starts
 * CalibrateController, which builds a string of letter-and-number pairs that
 * CustomDeviceMappingProfile turns into an override profile. The credits window also lives here,
 * shown with a tween and closed on escape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using InControl;
using UnityEngine;
using System.IO.IsolatedStorage;
using System.IO;
using System.Text.RegularExpressions;

public class ControllerConfig : MonoBehaviour
{
    public enum CalibrationStages
    {
        None,
        Release,
        HoldA,
        HoldB,
        HoldX,
        HoldY,
        HoldShoot,
        HoldStart,
        HoldBack,
        HoldLB,
        HoldRB,
        LStickX,
        LStickY,
        RStickX,
        RStickY
    }
    
    /// <summary>
    /// Set in Awake and cleared in OnDestroy so the static ClearBindings can reach the live
    /// dictionary.
    /// </summary>
    private static ControllerConfig _instance;

    /// <summary>
    /// Maps an unknown device's profile name to its calibration string, such as "b0b1a3".
    /// </summary>
    private readonly Dictionary<string, string> _calibrationSaves = new Dictionary<string, string>();

    /// <summary>
    /// Index of the device being calibrated, or -1 when idle.
    /// </summary>
    protected int CalibrationController { get; set; }

    private int _calibrationController = -1;
    /// <summary>
    /// Grows by one pair per completed stage during a calibration.
    /// </summary>
    private string _calibrationString;

    /// <summary>
    /// Presses seen on the first Update are ignored, so only later presses can start a calibration.
    /// </summary>
    private bool _firstFrame = true;

    private CalibrationStages _lastCalibrationSave;
    
    /// <summary>
    /// Any value but None stops Update from scanning and stops a second calibration from starting.
    /// </summary>
    private CalibrationStages _calibrationStage;
    public UILabel controllerNameLabel;
    public UILabel calibrationStageLabel;
    public GameObject configMenu;
    public GameObject detectionNotification;
    public UILabel detectionControllerName;

    /// <summary>
    /// Indexed by the stage's numeric value in the one-argument SetCalibrationStage.
    /// </summary>
    public string[] calibStageLabels;

    public UILabel holdToConfigureLabel;

    public static bool Unrecognised(int cNo)
    {
        return Unrecognised(InputManager.Devices[cNo]);
    }
    
    /// <summary>
    /// True only for a UnityInputDevice whose profile is a UnityUnknownDeviceProfile; any other
    /// device, or null, gives false.
    /// </summary>
    public static bool Unrecognised(InputDevice inputDevice)
    {
        UnityInputDevice uit = inputDevice as UnityInputDevice;
        UnityUnknownDeviceProfile uidp = uit == null ? null : uit.Profile as UnityUnknownDeviceProfile;
        return uidp != null;
    }
    
    protected void Awake()
    {
        // Loaded before Start so saved mappings can be applied on the first controller check.
        LoadSavedCalibrations();
        detectionNotification.SetActive(false);
        _instance = this;
    }

    protected void Start()
    {
        CheckAllControllers();
    }

    private void CheckAllControllers()
    {
        int unrecognisedControllers = 0;

        for (int cNo = 0; cNo < InputManager.Devices.Count && cNo < 4; ++cNo)
        {
            var device = InputManager.Devices[cNo];
            UnityInputDevice uit = device as UnityInputDevice;
            UnityUnknownDeviceProfile uidp = uit == null ? null : uit.Profile as UnityUnknownDeviceProfile; // This'll be null unless it's profile is a UnityUnknownDeviceProfile
            var unrecognised = uidp != null; // True if the device is an unrecognised controller
            
            if (unrecognised)
            {
                // With XInput on, or about to be used, calibration is not offered: the notice asks
                // the player to disable XInput, counts as one controller, hides the hold prompt,
                // and the scan stops.
                if (InputManager.EnableXInput || !InputManager.isSetup && ConventionModeOptions.UseXInput)
                {
                    detectionControllerName.text = ScriptLocalization.Menu_ControllerConfig_DisableXinput;
                    detectionControllerName.fontSize = 17;
                    detectionControllerName.alignment = NGUIText.Alignment.Center;
                    detectionControllerName.bottomAnchor.absolute = 10;
                    unrecognisedControllers = 1;
                    holdToConfigureLabel.enabled = false;
                    break;
                }

                // A device with a saved mapping gets it applied and is not counted.
                if (_calibrationSaves.ContainsKey(uidp.Name))
                {
                    SetControllerCalibration(uit, _calibrationSaves[uidp.Name]);
                }
                else
                {
                    unrecognisedControllers++;
                    // A long name is cut to run from index 28 to two characters before the end, so
                    // a 40-character name shows characters 28 through 37; with several unsaved
                    // devices the label keeps the last one's name.
                    if (uidp.Name.Length > 30)
                    {
                        detectionControllerName.text = uidp.Name.Substring(28, uidp.Name.Length - 30);
                    }
                    else
                    {
                        detectionControllerName.text = uidp.Name;
                    }
                }
            }
        }

        if (unrecognisedControllers > 1)
        {
            // Three unsaved controllers give "name (plus 2 more)".
            detectionControllerName.text += " (plus " + (unrecognisedControllers - 1) + " more)";
        }

        detectionNotification.SetActive(unrecognisedControllers > 0);
    }
    
    protected void OnDestroy()
    {
        SaveCalibrations();
        _instance = null;
    }
    
    protected void Reset()
    {
        // Unity calls Reset when the component is added or reset in the editor; the enum names
        // become the default stage labels.
        calibStageLabels = Enum.GetNames(typeof(CalibrationStages));
    }

    private void LoadSavedCalibrations()
    {
        // A missing file means no saved calibrations and is ignored. Each line is "name|mapping";
        // lines that do not split into exactly two parts are skipped.
        try
        {
            using (StreamReader reader = new StreamReader("CustomControls.txt"))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var SplitLine = line.Split('|');
                    if (SplitLine.Length == 2)
                    {
	                    // A name repeated in the file makes Add throw; the general catch logs it
	                    // and the lines after it are not read.
	                    _calibrationSaves.Add(SplitLine[0], SplitLine[1]);
                    }
                }
            }
        }
        catch (FileNotFoundException) {}
        catch (IsolatedStorageException ex)
        {
            if (!(ex.InnerException is FileNotFoundException))
            {
                Debug.LogException(ex.InnerException);
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    private void SaveCalibrations()
    {
        try
        {
	        // An empty dictionary leaves any existing file untouched, which is what lets
	        // ClearBindings' deletion outlast OnDestroy.
	        if (_calibrationSaves.Count > 0)
	        {
		        using (StreamWriter writer = new StreamWriter("CustomControls.txt"))
		        {
			        foreach (var calibration in _calibrationSaves)
			        {
				        writer.WriteLine(calibration.Key + "|" + calibration.Value);
			        }
		        }
	        }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    protected void Update()
    {
        if (_calibrationStage != CalibrationStages.None) return;

	    if (InputManager.EnableXInput || !InputManager.isSetup && ConventionModeOptions.UseXInput)
	    {
		    return;
	    }

        for (int cNo = 0; cNo < InputManager.Devices.Count && cNo < 4; ++cNo)
        {
            var device = InputManager.Devices[cNo];
            UnityInputDevice uit = device as UnityInputDevice;
            UnityUnknownDeviceProfile uidp = uit == null ? null : uit.Profile as UnityUnknownDeviceProfile; // This'll be null unless it's profile is a UnityUnknownDeviceProfile
            var unrecognised = uidp != null; // True if the device is an unrecognised controller

            if (unrecognised)
            {
                // The saved mapping is applied again on every frame the device still reports the
                // unknown profile.
                if (_calibrationSaves.ContainsKey(uidp.Name))
                {
                    SetControllerCalibration(uit, _calibrationSaves[uidp.Name]);
                }
                foreach (var control in uit.Controls)
                {
                    if (control != null)
                    {
                        // Each new press starts its own coroutine; the hold and stage checks
                        // inside CalibrateController decide whether it goes on.
                        if (control.WasPressed && !_firstFrame)
                        {
                            StartCoroutine(CalibrateController(uit, control, cNo));
                        }
                    }
                }
            }
        }
        _firstFrame = false;
	}
    
    public void SetControllerCalibration(UnityInputDevice device, string mapping)
    {
        // Splitting on a captured number group keeps the numbers, so "b0a3" becomes "b", "0", "a",
        // "3" and a trailing empty string, which the profile reads in pairs.
        var splitmap = Regex.Split(mapping, @"(\d+)");
        device.OverrideProfile(new CustomDeviceMappingProfile(splitmap));
    }

    private IEnumerator CalibrateController(UnityInputDevice inputDevice, InputControl control, int controllerIndex)
    {
        bool held = true;
        float t = 0f;
        // Once the control is released on any frame, held stays false for the rest of the second.
        while (t < 1f)   //Require 1 second hold
        {
            if (!control.IsPressed)
            {
                held = false;
            }
            yield return null;
            t += Time.deltaTime;
        }

        if (!held)
        {
            yield break;
        }

        // Another press may have begun a calibration while this one waited.
        if (_calibrationStage != CalibrationStages.None)
        {
            yield break;
        }

        configMenu.SetActive(true);
        controllerNameLabel.text = inputDevice.Name;
        CalibrationController = controllerIndex;
        _calibrationString = string.Empty;

        // The nine buttons are recorded in the order of the first nine entries of
        // CustomDeviceMappingProfile's table, with the shoot stage in the Right Trigger slot; the
        // four axes follow, giving thirteen pairs for a complete run.
        SetCalibrationStage(CalibrationStages.HoldA, ButtonFormat("(A)"));
        yield return StartCoroutine(CalibrateButton(inputDevice));
        
        SetCalibrationStage(CalibrationStages.HoldB, ButtonFormat("(B)"));
        yield return StartCoroutine(CalibrateButton(inputDevice));
    
        SetCalibrationStage(CalibrationStages.HoldX, ButtonFormat("(X)"));
        yield return StartCoroutine(CalibrateButton(inputDevice));
    
        SetCalibrationStage(CalibrationStages.HoldY, ButtonFormat("(Y)"));
        yield return StartCoroutine(CalibrateButton(inputDevice));
    
        SetCalibrationStage(CalibrationStages.HoldLB, ButtonFormat(ScriptLocalization.Menu_Calibration_HoldLeftBumper));
        yield return StartCoroutine(CalibrateButton(inputDevice));
    
        SetCalibrationStage(CalibrationStages.HoldRB, ButtonFormat(ScriptLocalization.Menu_Calibration_HoldRightBumper));
        yield return StartCoroutine(CalibrateButton(inputDevice));

        SetCalibrationStage(CalibrationStages.HoldStart, ButtonFormat(ScriptLocalization.Menu_Calibration_HoldStart));
        yield return StartCoroutine(CalibrateButton(inputDevice));

        SetCalibrationStage(CalibrationStages.HoldBack, ButtonFormat(ScriptLocalization.Menu_Calibration_HoldBack));
        yield return StartCoroutine(CalibrateButton(inputDevice));
        
        SetCalibrationStage(CalibrationStages.HoldShoot, ButtonFormat(ScriptLocalization.Menu_Calibration_HoldShoot));
        yield return StartCoroutine(CalibrateButton(inputDevice));

        //Calibrate Axes
        SetCalibrationStage(CalibrationStages.LStickX, ScriptLocalization.Menu_Calibration_LStickX);
        yield return StartCoroutine(CalibrateAxis(inputDevice, "Left Stick X", InputControlType.LeftStickX));
        
        SetCalibrationStage(CalibrationStages.LStickY, ScriptLocalization.Menu_Calibration_LStickY);
        yield return StartCoroutine(CalibrateAxis(inputDevice, "Left Stick Y", InputControlType.LeftStickY));
        
        SetCalibrationStage(CalibrationStages.RStickX, ScriptLocalization.Menu_Calibration_RStickX);
        yield return StartCoroutine(CalibrateAxis(inputDevice, "Right Stick X", InputControlType.RightStickX));
        
        SetCalibrationStage(CalibrationStages.RStickY, ScriptLocalization.Menu_Calibration_RStickY);
        yield return StartCoroutine(CalibrateAxis(inputDevice, "Right Stick Y", InputControlType.RightStickY));

        var profile = inputDevice.Profile as UnityUnknownDeviceProfile;
        if (profile != null)
        {
            var joystickName = profile.Name;
            // An empty profile name is stored and reported as "unknown".
            if (joystickName == string.Empty)
            {
                joystickName = "unknown";
            }

            GA.API.Design.NewEvent("Menu:Input:CalibrateController:" + joystickName + ":" + _calibrationString);
            // A mapping already saved under this name is replaced by the new one.
            _calibrationSaves[joystickName] = _calibrationString;
            SetControllerCalibration(inputDevice, _calibrationString);
        }

        // Returning to None restarts Update's scanning; the lobby slots and the notice are then
        // refreshed so the newly mapped device shows.
        _calibrationStage = CalibrationStages.None;
        CalibrationController = -1;
        configMenu.SetActive(false);

        var lobSlot = FindObjectOfType<LobbySlots>();
        if (lobSlot != null)
        {
            lobSlot.UpdateSlots();
        }
        CheckAllControllers();
    }

    private void SetCalibrationStage(CalibrationStages calibrationStage, string text)
    {
        _calibrationStage = calibrationStage;
        calibrationStageLabel.text = text;
    }

    private string ButtonFormat(string s)
    {
        // The localized template receives the button name, such as "(A)", as its first argument.
        return string.Format(ScriptLocalization.Menu_Calibration_HoldButton, s);
    }

    private void SetCalibrationStage(CalibrationStages calibrationStage)
    {
        _calibrationStage = calibrationStage;
        calibrationStageLabel.text = calibStageLabels[(int) calibrationStage];
    }

    private IEnumerator CalibrateAxis(UnityInputDevice inputDevice, string handle, InputControlType target)
    {
        // Movement during the first half second of a stage is not counted.
        yield return new WaitForSeconds(0.5f);

        var movements = new float[inputDevice.Controls.Length];

        while (true)
        {
            for (var index = 0; index < inputDevice.Controls.Length; index++)
            {
                var control = inputDevice.Controls[index];
                if (control == null) continue;

                // Movement adds up per control across frames: going 0 to 1 and back to 0 totals
                // 2.0 and passes 1.8. The first control over 1.8 is recorded with the letter a.
                movements[index] += Mathf.Abs(control.Value - control.LastValue);
                if (movements[index] > 1.8f)
                {
                    int i;
                    // The text after the handle's first space is parsed, and int.TryParse accepts
                    // the leading space. On failure nothing is appended, leaving the string one
                    // pair short.
                    if (!int.TryParse(control.Handle.Substring(control.Handle.IndexOf(' ')), out i))
                    {
                        Debug.LogError("Couldn't pass int in handle " + control.Handle);
                        yield break;
                    }
                    _calibrationString += "a" + i;
                    print("Control " + handle + "(" + target + ") mapped to axis " + i);
                    yield break;
                }
            }

            // Scanning repeats every frame until a control qualifies; there is no timeout.
            yield return null;
        }
    }

    private IEnumerator CalibrateButton(UnityInputDevice inputDevice)
    {
        while (true)
        {
            for (var index = 0; index < inputDevice.Controls.Length; index++)
            {
                var control = inputDevice.Controls[index];
                if (control != null)
                {
                    // The press must last half a second; if the control is let go early, scanning
                    // moves on and waits for another press.
                    if (control.WasPressed)
                    {
                        bool held = true;
                        float t = 0f;
                        while (t < 0.5f)   //Require .5 second hold to stop mis-pressing with the triggers
                        {
                            if (!control.IsPressed)
                            {
                                held = false;
                                break;
                            }
                            yield return null;
                            t += Time.deltaTime;
                        }
                        if (held)
                        {
                            int i;
                            if (!int.TryParse(control.Handle.Substring(control.Handle.IndexOf(' ')), out i))
                            {
                                Debug.LogError("Couldn't pass int in handle " + control.Handle);
                                yield break;
                            }
                            // The handle's first letter becomes the type, lowercased when it is A
                            // or B; a handle starting with B and parsing to 6 adds "b6".
                            var controlChar = control.Handle[0];
                            if (controlChar == 'A')
                            {
                                controlChar = 'a';
                            }
                            if (controlChar == 'B')
                            {
                                controlChar = 'b';
                            }
                            _calibrationString += string.Format("{0}{1}", controlChar, i);
                            yield break;
                        }
                    }
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Clearing the dictionary matters because SaveCalibrations skips an empty one, so OnDestroy
    /// does not recreate the deleted file.
    /// </summary>
    public static void ClearBindings()
    {
        if( _instance != null)
        {
            _instance._calibrationSaves.Clear();
        }

        if (File.Exists("CustomControls.txt"))
        {
            File.Delete("CustomControls.txt");

            // The player may quit or stay; closing the prompt returns selection to the
            // reset-bindings button.
            ConfirmPrompt.ShowPrompt(ScriptLocalization.Menu_Calibration_RestartPrompt,
				ScriptLocalization.Menu_Calibration_RestartPrompt_Exit,
				ScriptLocalization.Menu_Calibration_RestartPrompt_DontExit, () => Application.Quit(), () => { });

            ConfirmPrompt.SetOnCloseAction(() => UICamera.selectedObject = ControlOptions.resetBindingsButton);
        }
        else
        {
            // With no file there is nothing to clear, and an info box says so.
            ConfirmPrompt.ShowInfo(ScriptLocalization.Menu_Calibration_NoBindingsFound, ControlOptions.resetBindingsButton);
        }
    }
}

public class Credits : MonoBehaviour
{
    private TweenPosition _windowTween;
    private TweenAlpha _alphaTween;
    /// <summary>
    /// Lets Close animate out only once per Show.
    /// </summary>
    private bool _shown;

    public UISprite photonSprite;

    protected void Awake()
    {

    }

    protected void Start()
    {
        // Tweens are cached before the object hides itself, so Show can replay them.
        _windowTween = GetComponent<TweenPosition>();
        _alphaTween = GetComponent<TweenAlpha>();

        gameObject.SetActive(false);
    }
    
    public void Show()
    {
        MainMenuController.Instance.SetMainMenuEnabled(false);
        MainMenuController.Instance.CurrentSubMenu = MainMenuController.SubMenu.Credits;
        gameObject.SetActive(true);
        BlackDefocus.In(GetComponent<UIWidget>().depth, -1f, -1f);
        UICamera.selectedObject = null;
        _shown = true;

        // The window slides up from 200 units below while fading in.
        _windowTween.from = new Vector3(0, -200, 0);
        _windowTween.ResetToBeginning();
        _windowTween.PlayForward();
        _alphaTween.PlayForward();
    }

    protected void Update()
    {
        if (_shown && InputManagerController.IsEscapeKeyDown())
        {
            Close();
        }
    }

    public void Close()
    {
        if(!_shown) return;
        AnimateOut();
        _shown = false;
        AudioManager.CancelSound();
    }

    /// <summary>
    /// The object hides at once and the main menu returns with the credits button selected.
    /// </summary>
    private void AnimateOut()
    {
        BlackDefocus.Out();
        _alphaTween.ResetToBeginning();
        gameObject.SetActive(false);

        MainMenuController.Instance.SetMainMenuEnabled(true, MainMenuController.Instance.creditsButton.gameObject);
    }

    public void OpenFacebookLink()
    {
        Application.OpenURL("https://www.facebook.com/examplestudiogames");
    }

    public void OpenTwitterLink()
    {
        Application.OpenURL("https://twitter.com/ExampleStudioCo");
    }
}
    
/// <summary>
/// Builds a device profile from a split calibration string: a fixed table of thirteen targets in
/// calibration order, each given the button or axis number from its matching pair.
/// </summary>
public class CustomDeviceMappingProfile : UnityInputDeviceProfile
{
	public CustomDeviceMappingProfile(string[] mapping)
	{
		Name = "Custom Device Mapping";
		Meta = "Custom Device Mapping";

		SupportedPlatforms = new string[] { };

        JoystickNames = new string[] { };

		Sensitivity = 1f;
		LowerDeadZone = 0.2f;

		// These Source values are always replaced, because only entries passed through MapCustom
		// reach the final lists and MapCustom sets Source first; other fields, such as the
		// trigger's range and inversion, are kept.
		InputControlMapping[] mappings = {
			new InputControlMapping
			{
				Handle = "A",
				Target = InputControlType.Action1,
				Source = Button0
			},
			new InputControlMapping
			{
				Handle = "B",
				Target = InputControlType.Action2,
				Source = Button1
			},
			new InputControlMapping
			{
				Handle = "X",
				Target = InputControlType.Action3,
				Source = Button2
			},
			new InputControlMapping
			{
				Handle = "Y",
				Target = InputControlType.Action4,
				Source = Button3
			},
			new InputControlMapping
			{
				Handle = "Left Bumper",
				Target = InputControlType.LeftBumper,
				Source = Button4
			},
			new InputControlMapping
			{
				Handle = "Right Bumper",
				Target = InputControlType.RightBumper,
				Source = Button5
			},
			new InputControlMapping
			{
				Handle = "Start",
				Target = InputControlType.Start,
				Source = Button7
			},
			new InputControlMapping
			{
				Handle = "Back",
				Target = InputControlType.Back,
				Source = Button7
			},
			new InputControlMapping
			{
				Handle = "Right Trigger",
				Target = InputControlType.RightTrigger,
				Source = Analog2,
				SourceRange = InputControlMapping.Range.Negative,
				TargetRange = InputControlMapping.Range.Negative,
				Invert = true
			},
			new InputControlMapping
			{
				Handle = "Left Stick X",
				Target = InputControlType.LeftStickX,
				Source = Analog0
			},
			new InputControlMapping
			{
				Handle = "Left Stick Y",
				Target = InputControlType.LeftStickY,
				Source = Analog1,
				Invert = true
			},
			new InputControlMapping
			{
				Handle = "Right Stick X",
				Target = InputControlType.RightStickX,
				Source = Analog3
			},
			new InputControlMapping
			{
				Handle = "Right Stick Y",
				Target = InputControlType.RightStickY,
				Source = Analog4,
				Invert = true
			}
		};

        var sortedButtons = new List<InputControlMapping>();
        var sortedAnalogs = new List<InputControlMapping>();

        // A full calibration gives 13 pairs, or 27 strings, so the test passes and every entry,
        // Back included, gets a pair.
        var linuxMapping = mapping.Length >= mappings.Length*2;

        var m = 0;
        //Bind stuff according to mapping
        for (var j = 0; j * 2 + 1 < mapping.Length; ++j)
        {
            var thisMapping = mappings[m];
	        // When the string is shorter, Back takes no pair and j steps back so the next entry
	        // gets it: with twelve pairs, pair 7 lands on Right Trigger and pair 11 on Right Stick
	        // Y.
	        if (thisMapping.Target == InputControlType.Back && !linuxMapping)
	        {
		        j--;
	        }
	        else
	        {
		        MapCustom(thisMapping, mapping[j * 2], mapping[j * 2 + 1], sortedButtons, sortedAnalogs);
	        }
            m++;
        }

	    // Each entry goes to the list chosen by its pair's letter, not by the kind of target.
	    ButtonMappings = sortedButtons.ToArray();
		AnalogMappings = sortedAnalogs.ToArray();
	}

    private void MapCustom(InputControlMapping buttonMapping, string type, string mapping, List<InputControlMapping> buttons, List<InputControlMapping> analogs)
    {
        int i;
        // An unparseable number drops the entry from both lists with a warning.
        if (!int.TryParse(mapping, out i))
        {
            Debug.LogWarning("Couldn't pass int '" + mapping + "' in mapping string.");
            return;
        }
        // A letter other than a or b also drops the entry, without a warning.
        if (type == "a")
        {
            buttonMapping.Source = UnityInputDeviceProfile.Analog(i);
            analogs.Add(buttonMapping);
        }
        else if (type == "b")
        {
            buttonMapping.Source = UnityInputDeviceProfile.Button(i);
            buttons.Add(buttonMapping);
        }
    }
}
