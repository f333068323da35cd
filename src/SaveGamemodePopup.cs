/*
 * Runs the popup that names and saves the current lobby settings as a custom game mode. Activate
 * hides the lobby settings menu and opens the window with its tweens and the defocus overlay. It
 * fills the fields from the current mode when that mode is already custom. The buttons or
 * controller Start and X lead to SaveGamemodeInternal, which checks the name and then
 * FinaliseSaveMode saves, notifies and closes a frame later. Close returns to the settings menu
 * but is refused while _validating is set; ForceClose clears that flag first. Update also times
 * out a pending validation after six seconds and saves anyway.
 */
using UnityEngine;
using System.Collections;

public class SaveGamemodePopup : MonoBehaviour
{
    LobbyGameSettings _gameSettings;
    QuadrantNotification _notification;

    public UIInput modeName;
    public UIInput modeDescription;

    private TweenPosition _windowTween;
    private TweenAlpha _alphaTween;

    public UILabel primaryUserLabel;
    public UILabel promptLabel;
    public UILabel editNameLabel;
    public WarningBubble warning;
    public GameObject overwriteButton;

    private bool _validating = false, _overwrite;
    private float _validationTimer = 0f;

    public static SaveGamemodePopup Instance;

    public bool Validating { get { return _validating; } }

    protected void Awake()
    {
        _windowTween = GetComponent<TweenPosition>();
        _alphaTween = GetComponent<TweenAlpha>();
        _gameSettings = FindObjectOfType<LobbyGameSettings>();
        _notification = FindObjectOfType<QuadrantNotification>();
        Instance = this;

        primaryUserLabel.enabled = false;
    }

    protected void Start()
    {
        gameObject.SetActive(false);
    }

    public void Update()
    {
        if (ControllerEmoteButton.UsingController)
        {
            // Controller shortcuts: Start saves as new, and X overwrites only while the overwrite
            // button is shown, that is for an existing custom mode.
            if (InputManagerController.IsStartKeyDown())
                SaveGamemode();
            else if (overwriteButton.activeSelf && InputManagerController.IsXKeyDown())
                OverwriteGamemode();
        }

        string inputString = ControllerEmoteButton.ActiveDevicePlatformModifier() + "(A)";
        editNameLabel.enabled = ControllerEmoteButton.UsingController;
        // The hint names the description field when it is focused and the name field otherwise,
        // with the platform's A-button glyph put into the format.
        editNameLabel.text = string.Format(UICamera.selectedObject == modeDescription.gameObject ?
            I2.Loc.ScriptLocalization.Menu_SaveGameMode_Popup_EditDescription :
            I2.Loc.ScriptLocalization.Menu_SaveGameMode_Popup_Edit, inputString);

        if(_validating)
        {
            _validationTimer += Time.deltaTime;
            // After more than six seconds of waiting, the pending notification is shut, the name
            // is marked invalid and the save goes ahead anyway.
            if (_validationTimer > 6f)
            {
                _validationTimer = 0f;
                _notification.InstantClosePriorityNotification(true);
                _validating = false;
                GameSetting.SetProperty(GameSetting.Setting.CustomNameIsValid, false);
                FinaliseSaveMode();
            }
        }
    }

    public void Activate()
    {
        _gameSettings.ShowMenu(false, false);

        gameObject.SetActive(true);
        UICamera.selectedObject = modeName.gameObject;
        LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.SaveGameMode;
        // Close is added to the lobby's close event on each activation.
        LobbyController.Instance.OnCloseSaveGameMode += Close;

        // Rewinding before playing makes the slide and fade start from the beginning on every
        // opening, not from where the last one stopped.
        _windowTween.ResetToBeginning();
        _alphaTween.ResetToBeginning();

        _windowTween.PlayForward();
        _alphaTween.PlayForward();

        warning.ResetWarning();

        // A custom mode index of 0 or more means the current mode was loaded from a save. Its name
        // and description are prefilled for editing or overwriting.
        bool isCustomMode = LobbyController.Instance.GameMode.info.customModeIndex >= 0;
        if (isCustomMode)
        {
            modeName.value = LobbyController.Instance.GameMode.info.Name;
            modeDescription.value = LobbyController.Instance.GameMode.info.Description;
            promptLabel.text = I2.Loc.ScriptLocalization.Menu_CustomGameMode_OverridePrompt;
        }
        else
        {
            modeName.value = string.Empty;
            modeDescription.value = string.Empty;
            promptLabel.text = I2.Loc.ScriptLocalization.Menu_CustomGameMode_Prompt;
        }

        overwriteButton.SetActive(isCustomMode);

        UICamera.selectedObject = modeName.gameObject;

        // Puts the overlay one depth below this popup's widget.
        BlackDefocus.In(GetComponent<UIWidget>().depth);
    }

    public void SaveGamemode()
    {
        SaveGamemodeInternal(false);
    }

    public void OverwriteGamemode()
    {
        SaveGamemodeInternal(true);
    }

    public void SaveGamemodeInternal(bool overwrite)
    {
        _overwrite = overwrite;

        warning.ResetWarning();

        // An empty name only shows the warning; nothing is saved and the popup stays open.
        if (!string.IsNullOrEmpty(modeName.value))
        {
            FinaliseSaveMode();
        }
        else
        {
            warning.ShowWarning(I2.Loc.ScriptLocalization.Menu_CustomGameMode_ErrorMessage);
        }
    }

    private void FinaliseSaveMode()
    {
        _validating = false;

        CustomGamemodes.SaveGamemode(modeName.value, modeDescription.value, _overwrite);

        if (!_overwrite)
        {
            _notification.DisplayAndHideNotification(I2.Loc.ScriptLocalization.Menu_CustomGameMode_Saved);
            // Only a new save flags the mode list as stale; an overwrite keeps the same entry.
            GameModeList.invalidateGamemodes = true;
        }
        else
            _notification.DisplayAndHideNotification(I2.Loc.ScriptLocalization.Menu_CustomGameMode_Overwritten);

        // Closing waits one frame through the coroutine instead of happening during the current
        // input handling.
        StartCoroutine(CloseNextFrame());

        AudioManager.ClickSound();
    }

    private IEnumerator CloseNextFrame()
    {
        yield return null;
        Close();
    }

    public void Close()
    {
        if (_validating)
            return;

        _gameSettings.ShowMenu(true, false);
        _gameSettings.SelectFirst();

        gameObject.SetActive(false);
    }

    public void ForceClose()
    {
        _validating = false;
        Close();
    }
}
