/*
 * Drives a key-binding window that edits thirteen KeyCode fields, one per action, and writes them
 * to a keyboard profile only when saved. Activate copies current values from KeyboardProfile's
 * static fields, hands each field and a setter lambda to its KeyBindingButton, and plays the open
 * tweens. Presets change all fields at once and refresh every button. hasEdited marks unsaved
 * changes so closing asks to save, and discarding restores the preset chosen on opening. Where the
 * window returns on close depends on whether it was opened from settings, the lobby or
 * ControlCustomisation.
 */
using System;
using System.Collections;
using I2.Loc;
using InControl;
using UnityEngine;

public class KeyBindingMenu : MonoBehaviour
{
    /// <summary>
    /// Set by the most recent Awake; OpenMenu and Instance read it, and OnApplicationQuit clears
    /// it.
    /// </summary>
    private static KeyBindingMenu _instance;

    private TweenPosition _windowTween;
    private TweenAlpha _alphaTween;
    private LobbyController _lobbyController;
    private ControlCustomisation _controlCustomisation;

    /// <summary>
    /// Set only by ActivateFromSettings and cleared in Close, so it decides both which sub-menu
    /// Activate enters and where Close returns to.
    /// </summary>
    private bool _openedFromSettings;

    public OptionListSetting presetSetting;
    /// <summary>
    /// Preset at the moment the window opened; CloseWithoutSaving puts it back so preset cycling is
    /// undone when changes are discarded.
    /// </summary>
    private ConventionModeOptions.KeyboardPreset _initialPreset;

    public BoxCollider mouseBlockerCollider;

    /// <summary>
    /// Checked in Update so Escape does not close the window while it is set; this class never
    /// assigns it.
    /// </summary>
    public static bool isEditing;
    /// <summary>
    /// Set by preset changes and ResetToDefaults, cleared at the end of each Activate;
    /// TryCloseWithoutSaving prompts only when it is true.
    /// </summary>
    public static bool hasEdited = false;

    // Controls
    public KeyCode Up;
    public KeyCode Down;
    public KeyCode Left;
    public KeyCode Right;
    public KeyCode SwitchL;
    public KeyCode SwitchR;
    public KeyCode Shoot;
    public KeyCode Jump;
    public KeyCode Chat;
    public KeyCode ChatAlternate;
    public KeyCode Clues;
    public KeyCode Interact;
    public KeyCode Scoreboard;

    public KeyBindingButton upBinding, downBinding, leftBinding, rightBinding, switchLBinding, switchRBinding, shootBinding, jumpBinding, chatBinding, chatAlternateBinding, cluesBinding, interactBinding, scoreboardBinding;

    /// <summary>
    /// Written by SaveBindings; Activate fills it from the input devices, and if several carry a
    /// keyboard profile the last one scanned wins.
    /// </summary>
    private KeyboardProfile _keyboardProfile;

    /// <summary>
    /// Hooks the preset option's arrows and label text to this menu and caches scene objects, then
    /// deactivates the window so it starts hidden until Activate.
    /// </summary>
    private void Awake()
    {
        _instance = this;
        _controlCustomisation = FindObjectOfType<ControlCustomisation>();
        _lobbyController = FindObjectOfType<LobbyController>();
        _windowTween = GetComponent<TweenPosition>();
        _alphaTween = GetComponent<TweenAlpha>();

        presetSetting.myIncrement = IncrementKeyboardPreset;
        presetSetting.settingValue = KeyboardPresetValue;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Each button gets a lambda that writes its new key back into the matching field, plus the
    /// field's current value; it must run after SetInitialBindingValues so buttons start with the
    /// profile's keys.
    /// </summary>
    private void InitBindings()
    {
        upBinding.Init(code => Up = code, Up);
        downBinding.Init(code => Down = code, Down);
        leftBinding.Init(code => Left = code, Left);
        rightBinding.Init(code => Right = code, Right);
        switchLBinding.Init(code => SwitchL = code, SwitchL);
        switchRBinding.Init(code => SwitchR = code, SwitchR);
        chatBinding.Init(code => Chat = code, Chat);
        chatAlternateBinding.Init(code => ChatAlternate = code, ChatAlternate);
        jumpBinding.Init(code => Jump = code, Jump);
        shootBinding.Init(code => Shoot = code, Shoot);
        cluesBinding.Init(code => Clues = code, Clues);
        interactBinding.Init(code => Interact = code, Interact);
        scoreboardBinding.Init(code => Scoreboard = code, Scoreboard);
    }

    public void ActivateFromSettings()
    {
        _openedFromSettings = true;
        Activate();
    }

    public void Activate()
    {
        gameObject.SetActive(true);

        if (_openedFromSettings)
        {
            if (_lobbyController != null)
            {
                _lobbyController.CurrentSubMenu = LobbyController.SubMenu.KeyBinding;
            }
        }
        else
        {
            if (_lobbyController != null)
            {
                _lobbyController.CurrentSubMenu = LobbyController.SubMenu.KeyBinding;

                CustomiseProfile.HideMenu();
            }
            else if (_controlCustomisation != null)
            {
                _controlCustomisation.SetControlContainerActive(false, false);
            }
        }

        // Rewinding before playing makes the open animation start from its first frame on every
        // opening, not only the first.
        _windowTween.ResetToBeginning();
        _alphaTween.ResetToBeginning();

        _windowTween.PlayForward();
        _alphaTween.PlayForward();

        // Scans every device for a UnityInputDevice whose profile is a KeyboardProfile; later
        // matches overwrite earlier ones.
        foreach (var device in InputManager.Devices)
        {
            var iDevice = device as UnityInputDevice;
            if (iDevice != null)
            {
                var profile = iDevice.Profile as KeyboardProfile;
                if (profile != null)
                {
                    _keyboardProfile = profile;
                }
            }
        }

        _initialPreset = ConventionModeOptions.CurrentKeyboardPreset;
        presetSetting.RefreshText();

        // Fields are loaded from the profile before InitBindings passes them to the buttons, and
        // hasEdited is cleared afterwards so the fresh load does not count as a change.
        SetInitialBindingValues();
        InitBindings();
        hasEdited = false;

        UICamera.selectedObject = presetSetting.gameObject;

        BlackDefocus.SetDepth(GetComponent<UIWidget>().depth);
    }

    /// <summary>
    /// Depends on an Awake having set _instance.
    /// </summary>
    public static void OpenMenu()
    {
        _instance.Activate();
    }

    public void TryCloseWithoutSaving()
    {
        if (hasEdited)
        {
            // SaveBindings and CloseWithoutSaving are passed as the two prompt callbacks, and both
            // end by calling Close.
            ConfirmPrompt.ShowPrompt(ScriptLocalization.Menu_KeyBinding_UnsavedChanges, SaveBindings, CloseWithoutSaving, true);
                
        }
        else
        {
            CloseWithoutSaving();
        }
        AudioManager.CancelSound();
    }

    public void CloseWithoutSaving()
    {
        ConventionModeOptions.CurrentKeyboardPreset = _initialPreset;
        Close();
    }

    private void Update()
    {
        if (!isEditing && InputManagerController.IsEscapeKeyDown())
        {
            // Closing runs one frame later through CloseNextFrameNoSave rather than immediately.
            StartCoroutine(CloseNextFrameNoSave());
        }
    }

    private IEnumerator CloseNextFrameNoSave()
    {
        yield return null;
        TryCloseWithoutSaving();
    }

    /// <summary>
    /// From settings it hands back to ControlOptions and the lobby's Options sub-menu. Otherwise
    /// the lobby returns to profile options with the key-config button selected, or, without a
    /// lobby, the ControlCustomisation container is shown again.
    /// </summary>
    public void Close()
    {
        gameObject.SetActive(false);

        if (_openedFromSettings)
        {
            _openedFromSettings = false;
            ControlOptions.Instance.CloseKeyBindingMenu();

            if (_lobbyController != null)
            {
                _lobbyController.CurrentSubMenu = LobbyController.SubMenu.Options;
            }
        }
        else
        {
            if (_lobbyController != null)
            {
                _lobbyController.CurrentSubMenu = LobbyController.SubMenu.ProfileOptions;

                CustomiseProfile.ShowMenu(null);
                UICamera.selectedObject = CustomiseProfile.Instance.KeyConfigButton;
            }
            else
            if (_controlCustomisation != null)
            {
                _controlCustomisation.SetControlContainerActive(true, true);
            }
        }
    }

    /// <summary>
    /// Copies KeyboardProfile's static values into the editable fields only; the buttons are not
    /// refreshed here.
    /// </summary>
    public void SetInitialBindingValues()
    {
        Shoot = KeyboardProfile.Shoot;
        Up = KeyboardProfile.Up;
        Down = KeyboardProfile.Down;
        Left = KeyboardProfile.Left;
        Right = KeyboardProfile.Right;
        Jump = KeyboardProfile.Jump;
        SwitchL = KeyboardProfile.SwitchL;
        SwitchR = KeyboardProfile.SwitchR;
        Chat = KeyboardProfile.Chat;
        ChatAlternate = KeyboardProfile.ChatAlternate;
        Clues = KeyboardProfile.Clues;
        Interact = KeyboardProfile.Interact;
        Scoreboard = KeyboardProfile.Scoreboard;
    }

    /// <summary>
    /// Sets the same keys as the Wasd preset and refreshes every button, but leaves
    /// CurrentKeyboardPreset unchanged.
    /// </summary>
    public void ResetToDefaults()
    {
        SwitchL = KeyCode.Q;
        SwitchR = KeyCode.E;
        Up = KeyCode.W;
        Down = KeyCode.S;
        Left = KeyCode.A;
        Right = KeyCode.D;
        Chat = KeyCode.T;
        ChatAlternate = KeyCode.Return;
        Jump = KeyCode.Space;
        Shoot = KeyCode.Mouse0;
        Clues = KeyCode.Mouse1;
        Interact = KeyCode.F;
        Scoreboard = KeyCode.Tab;

        shootBinding.Refresh(Shoot);
        switchLBinding.Refresh(SwitchL);
        switchRBinding.Refresh(SwitchR);
        upBinding.Refresh(Up);
        downBinding.Refresh(Down);
        leftBinding.Refresh(Left);
        rightBinding.Refresh(Right);
        chatBinding.Refresh(Chat);
        chatAlternateBinding.Refresh(ChatAlternate);
        jumpBinding.Refresh(Jump);
        cluesBinding.Refresh(Clues);
        interactBinding.Refresh(Interact);
        scoreboardBinding.Refresh(Scoreboard);
        hasEdited = true;
    }

    /// <summary>
    /// Steps the preset by i and wraps between Wasd and Custom: from Custom with i = 1 the value
    /// passes Custom and becomes Wasd, and from Wasd with i = -1 it becomes Custom.
    /// </summary>
    private void IncrementKeyboardPreset(int i)
    {
        var preset = ConventionModeOptions.CurrentKeyboardPreset;
        preset = preset + i;
        if (preset > ConventionModeOptions.KeyboardPreset.Custom)
        {
            preset = ConventionModeOptions.KeyboardPreset.Wasd;
        }
        if (preset < ConventionModeOptions.KeyboardPreset.Wasd)
        {
            preset = ConventionModeOptions.KeyboardPreset.Custom;
        }
        ConventionModeOptions.CurrentKeyboardPreset = preset;
        switch (preset)
        {
            case ConventionModeOptions.KeyboardPreset.Wasd:
                SwitchL = KeyCode.Q;
                SwitchR = KeyCode.E;
                Up = KeyCode.W;
                Down = KeyCode.S;
                Left = KeyCode.A;
                Right = KeyCode.D;
                Chat = KeyCode.T;
                ChatAlternate = KeyCode.Return;
                Jump = KeyCode.Space;
                Shoot = KeyCode.Mouse0;
                Clues = KeyCode.Mouse1;
                Interact = KeyCode.F;
                Scoreboard = KeyCode.Tab;
                break;
            case ConventionModeOptions.KeyboardPreset.Ijkl:
                SwitchL = KeyCode.U;
                SwitchR = KeyCode.O;
                Up = KeyCode.I;
                Down = KeyCode.K;
                Left = KeyCode.J;
                Right = KeyCode.L;
                Chat = KeyCode.T;
                ChatAlternate = KeyCode.Return;
                Jump = KeyCode.Space;
                Shoot = KeyCode.Mouse0;
                Clues = KeyCode.Mouse1;
                Interact = KeyCode.H;
                Scoreboard = KeyCode.Tab;
                break;
            case ConventionModeOptions.KeyboardPreset.Zqsd:
                SwitchL = KeyCode.A;
                SwitchR = KeyCode.E;
                Up = KeyCode.Z;
                Down = KeyCode.S;
                Left = KeyCode.Q;
                Right = KeyCode.D;
                Chat = KeyCode.T;
                ChatAlternate = KeyCode.Return;
                Jump = KeyCode.Space;
                Shoot = KeyCode.Mouse0;
                Clues = KeyCode.Mouse1;
                Interact = KeyCode.F;
                Scoreboard = KeyCode.Tab;
                break;
            // Custom leaves the fields as they are, so the refresh below redisplays the current
            // keys.
            case ConventionModeOptions.KeyboardPreset.Custom:
                break;
            default:
                throw new ArgumentOutOfRangeException("value");
        }

        // Refreshing after the switch shows the new keys, and hasEdited makes a later close prompt
        // to save.
        shootBinding.Refresh(Shoot);
        switchLBinding.Refresh(SwitchL);
        switchRBinding.Refresh(SwitchR);
        upBinding.Refresh(Up);
        downBinding.Refresh(Down);
        leftBinding.Refresh(Left);
        rightBinding.Refresh(Right);
        chatBinding.Refresh(Chat);
        chatAlternateBinding.Refresh(ChatAlternate);
        jumpBinding.Refresh(Jump);
        cluesBinding.Refresh(Clues);
        interactBinding.Refresh(Interact);
        scoreboardBinding.Refresh(Scoreboard);
        hasEdited = true;
    }

    /// <summary>
    /// Label text for presetSetting: Custom uses a localized string, and other presets show the
    /// enum name upper-cased, e.g. Wasd becomes WASD.
    /// </summary>
    private string KeyboardPresetValue()
    {
        if (ConventionModeOptions.CurrentKeyboardPreset == ConventionModeOptions.KeyboardPreset.Custom)
        {
            return ScriptLocalization.Menu_KeyBinding_CustomPreset.ToUpper();
        }
        return ConventionModeOptions.CurrentKeyboardPreset.ToString().ToUpper();
    }

    /// <summary>
    /// Changes only the preset and its label; the key fields stay as they are.
    /// </summary>
    public void SetToCustom()
    {
        ConventionModeOptions.CurrentKeyboardPreset = ConventionModeOptions.KeyboardPreset.Custom;
        presetSetting.RefreshText();
    }

    /// <summary>
    /// Movement is passed as Left, Right, Down, Up; CurrentKeyboardPreset keeps whatever was
    /// chosen, unlike CloseWithoutSaving.
    /// </summary>
    public void SaveBindings()
    {
        _keyboardProfile.SetShootBinding(Shoot);
        _keyboardProfile.SetMovementBindings(Left, Right, Down, Up);
        _keyboardProfile.SetSwitchWeaponBindings(SwitchL, SwitchR);
        _keyboardProfile.SetChatBinding(Chat);
        _keyboardProfile.SetChatAlternateBinding(ChatAlternate);
        _keyboardProfile.SetJumpBinding(Jump);
        _keyboardProfile.SetCluesBinding(Clues);
        _keyboardProfile.SetInteractBinding(Interact);
        _keyboardProfile.SetScoreboardBinding(Scoreboard);
        Close();
    }

    public static KeyBindingMenu Instance
    {
        get { return _instance; }
    }

    public void OnApplicationQuit()
    {
        _instance = null;
    }
}
