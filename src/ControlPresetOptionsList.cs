/*
 * Shows a single controller-preset option and keeps an on-screen controller diagram in step with
 * it. InitSettings adds the option as slot 0, then SetInitialPresets caches the profile, remembers
 * the starting preset, picks the 360, PlayStation or Xbox One diagram from the lobby character's
 * controller, and points the four active label fields at that diagram's widgets. Each change goes
 * through IncrementControllerPreset, which wraps the value, and then OnIncrementController, which
 * relabels whichever widgets those fields hold at that moment.
 */
using I2.Loc;
using UnityEngine;

public class ControlPresetOptionsList : OptionsList
{
	/// <summary>
	/// Profile whose preset is shown and changed; set by SetInitialPresets, or lazily by
	/// ControllerPresetValue.
	/// </summary>
	private Profile profile;
	private Profile.ControllerPreset _initialControllerPreset;

	/// <summary>
	/// These four are what OnIncrementController toggles; SetDefault360 and SetInitialPresets
	/// overwrite them with one of the per-controller sets below.
	/// </summary>
	public GameObject leftTriggerLabel;
	public GameObject rightTriggerLabel;
	public UILabel leftStickLabel;
	public UILabel rightStickLabel;

	public GameObject container360;
	public GameObject leftTriggerLabel360;
	public GameObject rightTriggerLabel360;
	public UILabel leftStickLabel360;
	public UILabel rightStickLabel360;

	public GameObject containerPS4;
	public GameObject leftTriggerLabelPS4;
	public GameObject rightTriggerLabelPS4;
	public UILabel leftStickLabelPS4;
	public UILabel rightStickLabelPS4;
	public GameObject pcPS4ViewScoreboard;
	public GameObject ps4PS4ViewScoreboard;

	public GameObject containerXONE;
	public GameObject leftTriggerLabelXONE;
	public GameObject rightTriggerLabelXONE;
	public UILabel leftStickLabelXONE;
	public UILabel rightStickLabelXONE;

	/// <summary>
	/// Shown in place of the two stick labels by the Legacy and LegacyFlip presets, which describe
	/// each stick axis separately.
	/// </summary>
	public GameObject legacySticks;
	public GameObject legacyLeftStick;
	public GameObject legacyLeftStickLine;
	public GameObject legacyLeftStickPS4Line;
	public UILabel legacyLeftStickVertical;
	public UILabel legacyLeftStickHorizontal;
	public UILabel legacyRightStickVertical;
	public UILabel legacyRightStickHorizontal;

	protected override void Awake()
	{
		base.Awake();
	}

	public void InitSettings()
	{
	    // The extra OnIncrement handler redraws the diagram after every change made through this
	    // slot.
	    var controllerPresetSetting = AddSetting(ScriptLocalization.ControlSettings_ControllerPreset, IncrementControllerPreset, ControllerPresetValue);
	    controllerPresetSetting.GetComponent<OptionListSetting>().OnIncrement += OnIncrementController;
	}

	public void Clear()
	{
		ClearAll();
	}

	public void OnIncrementController()
	{
		// The flip presets show the left trigger label instead of the right and exchange the stick
		// texts; the legacy presets hide the stick labels' parents and fill the four axis labels
		// instead. A preset outside these four changes nothing.
		if (profile.controllerPreset == Profile.ControllerPreset.LeftieFlip)
		{
			rightTriggerLabel.SetActive(false);
			leftTriggerLabel.SetActive(true);
			leftStickLabel.transform.parent.gameObject.SetActive(true);
			rightStickLabel.transform.parent.gameObject.SetActive(true);
			legacySticks.gameObject.SetActive(false);
			leftStickLabel.text = ScriptLocalization.ControlSettings_Aim;
			rightStickLabel.text = ScriptLocalization.ControlSettings_Movement;
		}
		else if (profile.controllerPreset == Profile.ControllerPreset.Standard)
		{
			rightTriggerLabel.SetActive(true);
			leftTriggerLabel.SetActive(false);
			leftStickLabel.transform.parent.gameObject.SetActive(true);
			rightStickLabel.transform.parent.gameObject.SetActive(true);
			legacySticks.gameObject.SetActive(false);
			leftStickLabel.text = ScriptLocalization.ControlSettings_Movement;
			rightStickLabel.text = ScriptLocalization.ControlSettings_Aim;
		}
		else if (profile.controllerPreset == Profile.ControllerPreset.Legacy)
		{
			rightTriggerLabel.SetActive(true);
			leftTriggerLabel.SetActive(false);
			leftStickLabel.transform.parent.gameObject.SetActive(false);
			rightStickLabel.transform.parent.gameObject.SetActive(false);
			legacySticks.gameObject.SetActive(true);
			legacyLeftStickVertical.text = ScriptLocalization.Menu_ControllerPreset_MoveForwardBack;
			legacyLeftStickHorizontal.text = ScriptLocalization.Menu_ControllerPreset_Rotate;
			legacyRightStickVertical.text = ScriptLocalization.Menu_ControllerPreset_LookUpDown;
			legacyRightStickHorizontal.text = ScriptLocalization.Menu_ControllerPreset_Strafe;
		}
		else if (profile.controllerPreset == Profile.ControllerPreset.LegacyFlip)
		{
			rightTriggerLabel.SetActive(false);
			leftTriggerLabel.SetActive(true);
			leftStickLabel.transform.parent.gameObject.SetActive(false);
			rightStickLabel.transform.parent.gameObject.SetActive(false);
			legacySticks.gameObject.SetActive(true);
			legacyRightStickVertical.text = ScriptLocalization.Menu_ControllerPreset_MoveForwardBack;
			legacyRightStickHorizontal.text = ScriptLocalization.Menu_ControllerPreset_Rotate;
			legacyLeftStickVertical.text = ScriptLocalization.Menu_ControllerPreset_LookUpDown;
			legacyLeftStickHorizontal.text = ScriptLocalization.Menu_ControllerPreset_Strafe;
		}
	}

	private void IncrementControllerPreset(int i)
	{
		// Adds the step and wraps into 0 to 3: a value at 3 stepped by +1 becomes 4 and turns into
		// Standard, and 0 stepped by -1 becomes -1 and turns into LegacyFlip.
		var value = GetProfile().controllerPreset;
		value = (Profile.ControllerPreset)((int)value + i);
		if ((int)value >= 4)
		{
			value = Profile.ControllerPreset.Standard;
		}

		if ((int)value < 0)
		{
			value = Profile.ControllerPreset.LegacyFlip;
		}

		profile.controllerPreset = value;
	}

	private string ControllerPresetValue()
	{
		// Covers text requests made while the cached profile is still unset.
		if (profile == null)
		{
			profile = GetProfile();
		}
		// The term key is the prefix plus the enum member's name, so Legacy looks up
		// "Menu_ControllerPreset_Legacy".
		return LocalizationManager.GetTermTranslation("Menu_ControllerPreset_" + profile.controllerPreset);
	}

    private Profile GetProfile()
    {
        // A ControlCustomisation in the scene supplies the profile; without one,
        // CustomiseProfile.Profile is used.
        var cc = FindObjectOfType<ControlCustomisation>();
        if (cc != null)
        {
            return cc.GetProfile();
        }
        return CustomiseProfile.Profile;
    }

	public void SetInitialPresets()
	{
		// Kept for RevertPresetsOnCancel, which relies on this method having run.
		_initialControllerPreset = GetProfile().controllerPreset;
		profile = GetProfile();
		// Slot 0 is the setting InitSettings added, so InitSettings must run first.
		GetSlot(0).GetComponent<OptionListSetting>().RefreshText();
		var lobbyCharacterWithProfile = LobbyCharacter.GetLobbyCharacterWithProfile(profile);
		if (lobbyCharacterWithProfile == null)
		{
			SetDefault360();
			OnIncrementController();
			return;
		}
		// The platform's default type applies unless the controller is a UnityInputDevice, whose
		// profile supplies its own type.
		var type = ControllerEmoteButton.PlatformEmoteType();
		var uit = lobbyCharacterWithProfile.Controller as InControl.UnityInputDevice;
		if (uit != null)
		{
			type = uit.Profile.emoteType;
		}
		switch (type)
		{
		case ControllerEmoteButton.ControllerEmoteType.Xbox360:
			SetDefault360();
			break;
		case ControllerEmoteButton.ControllerEmoteType.PlayStation:
			container360.SetActive(false);
			containerXONE.SetActive(false);
			containerPS4.SetActive(true);
			// Rebinding the label fields makes the OnIncrementController call at the end act on
			// the PlayStation widgets.
			leftTriggerLabel = leftTriggerLabelPS4;
			rightTriggerLabel = rightTriggerLabelPS4;
			leftStickLabel = leftStickLabelPS4;
			rightStickLabel = rightStickLabelPS4;
			// This layout also moves the legacy left-stick widget, uses its own connector line and
			// switches which scoreboard hint is shown.
			legacyLeftStick.transform.localPosition = new Vector3(-367f, -41f, 0f);
			legacyLeftStickLine.SetActive(false);
			legacyLeftStickPS4Line.SetActive(true);
			pcPS4ViewScoreboard.gameObject.SetActive(true);
			ps4PS4ViewScoreboard.gameObject.SetActive(false);
			break;
		case ControllerEmoteButton.ControllerEmoteType.XboxOne:
			container360.SetActive(false);
			containerXONE.SetActive(true);
			containerPS4.SetActive(false);
			leftTriggerLabel = leftTriggerLabelXONE;
			rightTriggerLabel = rightTriggerLabelXONE;
			leftStickLabel = leftStickLabelXONE;
			rightStickLabel = rightStickLabelXONE;
			legacyLeftStick.transform.localPosition = new Vector3(-364f, 144f, 0f);
			legacyLeftStickLine.SetActive(true);
			legacyLeftStickPS4Line.SetActive(false);
			break;
		default:
			SetDefault360();
			break;
		}
		OnIncrementController();
	}

    /// <summary>
    /// Used both when no lobby character exists and for any controller type other than PlayStation
    /// or Xbox One.
    /// </summary>
    private void SetDefault360()
    {
        container360.SetActive(true);
        containerXONE.SetActive(false);
        containerPS4.SetActive(false);
        leftTriggerLabel = leftTriggerLabel360;
        rightTriggerLabel = rightTriggerLabel360;
        leftStickLabel = leftStickLabel360;
        rightStickLabel = rightStickLabel360;
        legacyLeftStick.transform.localPosition = new Vector3(-374f, 154f, 0f);
        legacyLeftStickLine.gameObject.SetActive(true);
        legacyLeftStickPS4Line.SetActive(false);
    }

	public void RevertPresetsOnCancel()
	{
		profile.controllerPreset = _initialControllerPreset;
	}
}
