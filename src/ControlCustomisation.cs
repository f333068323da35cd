/*
 * Edits look inversion and look sensitivity for the paused player's lobby character from the pause
 * screen. PauseScreen's OnShowControlsOptions event triggers Activate, which copies the
 * character's values into the toggle and into _lookSensitivity. The sensitivity list setting reads
 * and steps that field through two callbacks. CloseMenu writes both values back to the character
 * and its profile, hides the panel and hands control back through PauseScreen.Controls.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SocialPlatforms;

public class ControlCustomisation : MonoBehaviour
{
    public static ControlCustomisation Instance;


    public UISprite titleBackgroundSprite;

    public UIToggle lookInversion;
    public OptionListSetting lookSensitivity;
    private float _lookSensitivity = 1f;
    private PauseScreen _pauseScreen;
    private LobbyCharacter _lobbyCharacter;

    private TweenPosition _windowTween;
    private TweenAlpha _alphaTween;

    public GameObject controlContainer;
    public UIButton advancedSettingsButton;
    public UIButton keyBindingButton;

    private bool _active;
    public bool Active { get { return _active; } }

    protected void Awake()
    {
        Instance = this;
        // Needs a PauseScreen in the scene, because the subscription below uses the result of
        // FindObjectOfType.
        _pauseScreen = FindObjectOfType<PauseScreen>();

        _windowTween = GetComponent<TweenPosition>();
        _alphaTween = GetComponent<TweenAlpha>();

        _pauseScreen.OnShowControlsOptions += OnPauseScreenOnOnShowControlsOptions;       
    }

    private void OnPauseScreenOnOnShowControlsOptions(bool activate)
    {
        if(activate) Activate();
    }

    protected void Start()
    {
        // The panel starts hidden, and the subscription made in Awake still reaches Activate,
        // which shows it again.
        gameObject.SetActive(false);
        lookSensitivity.settingValue += LookSettingValue;
        lookSensitivity.myIncrement += LookSettingIncrement;
        lookSensitivity.RefreshText();

        UIEventListener.Get(advancedSettingsButton.gameObject).onClick += (go) => ControlPresetMenu.Instance.Activate();
    }

    private void LookSettingIncrement(int i)
    {
        print("Increment look " + i + " sensitvity: " + _lookSensitivity);
        if (_lobbyCharacter != null)
        {
            // A step is dropped when the value is below 0.1 going down or at least 2.9 going up,
            // which keeps it near 0.0 to 3.0. Changes are ignored while no character is loaded.
            if (_lookSensitivity < 0.1f && i < 0 || _lookSensitivity >= 2.9f && i > 0)
            {
                i = 0;
            }

            _lookSensitivity += i * 0.1f;
            print("look sens " + _lookSensitivity);
        }
    }

    private string LookSettingValue()
    {
        if (_lobbyCharacter == null)
        {
            // With no character loaded the label shows 10, the display for a sensitivity of 1.0.
            // Otherwise 1.3 shows as 13.
            return "10";
        }
        else
        {
            return Mathf.Round(_lookSensitivity * 10).ToString();
        }
    }

    protected void Update()
    {
        if( Active )
        {
            if(InputManagerController.IsEscapeKeyDown() || (InputManagerController.IsStartKeyDown() && _pauseScreen != null))
            {
                // Closing waits one frame, so the panel stays active for the rest of this frame's
                // input handling.
                StartCoroutine(CloseNextFrame());
            }            
        }
    }

    private IEnumerator CloseNextFrame()
    {
        yield return null;
        CloseMenu();
    }

    public void CloseMenu()
    {
        _active = false;
        if (_lobbyCharacter != null)
        {
            // Values are saved only when Activate loaded a character.
            _lobbyCharacter.Inverted = lookInversion.value;
            _lobbyCharacter.profile.lookSensitivity = _lookSensitivity;
        }
        _pauseScreen.Controls();
        gameObject.SetActive(false);
        AudioManager.ClickSound();
    }

    private void Activate()
    {
        if (PauseScreen.Instance.pausedPlayer == null)
        {
            CloseMenu();
            return;
        }

        _lobbyCharacter = PauseScreen.Instance.pausedPlayer.LobbyCharacter;

        titleBackgroundSprite.color = PauseScreen.Instance.pausedPlayer.col;
        gameObject.SetActive(true);

        // A spectator has no lobby character, so the panel closes again and an info prompt is
        // shown, anchored on the pause screen's controls button.
        if(_lobbyCharacter == null)
        {
            CloseMenu();

            ConfirmPrompt.ShowInfo(I2.Loc.ScriptLocalization.Menu_Game_CustomControls_SpectatorWarning, _pauseScreen.controlsButton.gameObject, -1);
            return;
        }

        lookInversion.value = _lobbyCharacter.Inverted;
        _lookSensitivity = _lobbyCharacter.profile.lookSensitivity;
        // Runs after _lookSensitivity is loaded, so the label shows this character's value.
        lookSensitivity.RefreshText();

        _active = true;

        if (_windowTween != null && _alphaTween != null)
        {
            _windowTween.ResetToBeginning();
            _alphaTween.ResetToBeginning();
            _windowTween.PlayForward();
            _alphaTween.PlayForward();
        }

        UICamera.selectedObject = lookInversion.gameObject;
        
        if(LobbyController.Instance != null)
        {
            LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.ProfileOptions;
            LobbyController.Instance.DeactivateMenu();
        }
	}

    public void SetControlContainerActive(bool on, bool bindingButton = false)
    {
        controlContainer.SetActive(on);
        // _active follows the container, so Update only closes the panel on escape or start while
        // the container is shown.
        _active = on;

        if (on)
        {
            UICamera.selectedObject = advancedSettingsButton.gameObject;
            UICamera.selectedObject.GetComponent<UIButton>().state = UIButtonColor.State.Hover;
            BlackDefocus.SetDepth(GetComponent<UIWidget>().depth);
        }
    }

    public Profile GetProfile()
    {
        // Only valid after Activate has loaded a character. Before that _lobbyCharacter is null
        // and this throws.
        return _lobbyCharacter.profile;
    }
}
