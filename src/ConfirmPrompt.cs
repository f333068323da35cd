/*
 * A single scene-wide modal prompt driven through static methods that reach the one instance
 * registered in Awake. ShowPrompt fills the message and button labels, stores the yes and no
 * callbacks in static fields, saves and overrides InputManagerController.allowAny, plays the fade
 * and scale tweens and raises a black defocus behind the prompt. A button press, or Escape one
 * frame later, runs the stored callback and then ClosePrompt, which restores allowAny and hands
 * the closing to whichever menu controller is present, falling back to HidePrompt. A countdown
 * variant invokes the no callback when its timer runs out, counting in real seconds while the game
 * is paused.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using System;

public class ConfirmPrompt : MonoBehaviour {

    private Vector3 yesButtonCenter = new Vector3(0, -50, 0);
    private Vector3 yesButtonLeft = new Vector3(-92, -50, 0);

    private static ConfirmPrompt _instance;

    private static Action _yesAction;
    private static Action _noAction;

    public TweenAlpha alpha;
    public TweenScale scale;

    public static bool Cancelable { get; private set; }
    public static bool IsActive { get; private set; }

    public static bool PriorityPromptActive = false;

    public GameObject yesButtonObject;

    private int _invokingMenuDepth = -1;

    /// <summary>
    /// Returns early while the prompt object is active, so a prompt requested while another is
    /// showing is dropped along with its callbacks. A null noMessage makes the prompt
    /// non-cancelable: the no button is hidden, the yes button is centered and Escape then presses
    /// yes.
    /// </summary>
    public static void ShowPrompt(String message, string yesMessage, string noMessage, Action yesAction, Action noAction, bool selectYes = true, bool priorityPrompt = false) {
        if(_instance.gameObject.activeSelf) {
            return;
        }

        _instance.gameObject.SetActive(true);

        // _prevAllowAny is static and is overwritten on every show; ClosePrompt writes it back to
        // allowAny.
        _prevAllowAny = InputManagerController.allowAny;
        InputManagerController.allowAny = true;

        if(LobbyController.Instance != null) {
            LobbyController.Instance.DeactivateMenu();
            LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.ExitPrompt;
        }

        _instance.yesButton.GetComponentInChildren<UILabel>().text = yesMessage;

        Cancelable = noMessage != null;
        print("Cancelable = " + Cancelable);
        _instance.noButton.gameObject.SetActive(Cancelable);

        if(Cancelable) {
            _instance.noButton.GetComponentInChildren<UILabel>().text = noMessage;
        }

        _instance.message.text = message;

        // The default button is both selected and sent a hover notification, so it appears
        // highlighted at once.
        _defaultSelected = selectYes ? _instance.yesButton.gameObject : _instance.noButton.gameObject;
        UICamera.selectedObject = _defaultSelected;
        UICamera.Notify(_defaultSelected, "OnHover", true);

        _yesAction = yesAction;
        _noAction = noAction;

        if(noMessage != null) {
            _instance.yesButtonObject.transform.localPosition = _instance.yesButtonLeft;
        }else{
            _instance.yesButtonObject.transform.localPosition = _instance.yesButtonCenter;
        }

        _instance.alpha.ResetToBeginning();

        _instance.scale.ResetToBeginning();

        _instance.alpha.PlayForward();
        _instance.scale.PlayForward();

        PriorityPromptActive = priorityPrompt;

        IsActive = true;
        // Reset to -1 on every show, so ShowInfo has to set its depth after this call has
        // returned.
        _instance._invokingMenuDepth = -1;

        GraphicsOptions.suppressCloseMenu = true;

        // The defocus is drawn at the prompt widget's own depth.
        BlackDefocus.In(_instance.GetComponent<UIWidget>().depth, -1f, -1f, 0.6f);
    }

    private static Action OnCloseAction;
    public static void SetOnCloseAction(Action action) {
        OnCloseAction = action;
    }

    public static void ShowPrompt(string message, Action yesAction, Action noAction, bool selectYes = true) {
        _instance.yesButtonObject.transform.localPosition = _instance.yesButtonLeft;
        ShowPrompt(message, ScriptLocalization.Menu_Generic_ConfirmPromptYes, ScriptLocalization.Menu_Generic_ConfirmPromptNo, yesAction, noAction, selectYes, false);
    }

    /// <summary>
    /// Waits one frame before calling ShowInfo.
    /// </summary>
    public static IEnumerator ShowInfoNextFrameCoroutine(string message, GameObject selectOnClose = null, int invokingMenuDepth = -1) {
        yield return null;
        ShowInfo(message, selectOnClose, invokingMenuDepth);
    }

    /// <summary>
    /// Shows a single Okay button; noMessage is null, so the prompt is not cancelable. The yes
    /// callback moves selection to selectOnClose when one is given. A depth above zero makes
    /// ClosePrompt hide the prompt and move the defocus to that depth instead of calling a menu
    /// controller.
    /// </summary>
    public static void ShowInfo(string message, GameObject selectOnClose = null, int invokingMenuDepth = -1) {
        _instance.yesButtonObject.transform.localPosition = _instance.yesButtonCenter;
        ShowPrompt(message, ScriptLocalization.Menu_Generic_ConfirmPromptOkay, null, () => {
            if(selectOnClose != null) {
                UICamera.selectedObject = selectOnClose;
            }
        }, null);

        if(invokingMenuDepth > 0) {
            _instance._invokingMenuDepth = invokingMenuDepth;
        }
    }

    bool _startedCountdown;
    float _countdownTime;
    /// <summary>
    /// The countdown fields are set before ShowPrompt so Update starts counting down on the next
    /// frame. Update skips its countdown while timeScale is 0, so PausedCountdown runs it in that
    /// case.
    /// </summary>
    public static void ShowCountdownPrompt(String message, float time, Action yesAction, Action noAction, bool selectYes = true) {
        _instance._startedCountdown = true;
        _instance._countdownTime = time;
        _instance._countdownMessage = message;
        ShowPrompt(message, ScriptLocalization.Menu_Generic_ConfirmPromptYes, ScriptLocalization.Menu_Generic_ConfirmPromptNo, yesAction, noAction, selectYes);
        if(Time.timeScale == 0) {
            _instance.StartCoroutine(_instance.PausedCountdown());
        }
    }

    string _countdownMessage = string.Empty;

    /// <summary>
    /// Counts down whole seconds using real-time waits. For a time of 5.7, seconds is 5: it shows
    /// 6, 5, 4, 3 and 2 seconds, then 0.7 is left over and the no callback fires. It does not fire
    /// if ClosePrompt has already cleared _startedCountdown.
    /// </summary>
    IEnumerator PausedCountdown() {
        int seconds = (int)_countdownTime;
        for(int i = 0; i < seconds; i++) {
            message.text = _countdownMessage + '\n' + String.Format("{0:0}", _countdownTime) + " s";
            _countdownTime -= 1;
            yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(1.0f));
        }

        if(_startedCountdown) {
            _startedCountdown = false;
            _noAction.Invoke();
        }
    }

    public static void HidePrompt() {
        BlackDefocus.Out();
        SetInactive();
        _instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears the static flags without hiding anything; it also runs on level load, so the flags do
    /// not carry over into a new scene.
    /// </summary>
    public static void SetInactive() {
        IsActive = false;
        PriorityPromptActive = false;
        GraphicsOptions.suppressCloseMenu = false;
    }

    /// <summary>
    /// Leaves the defocus up and moves it to the given depth, so the menu that opened the prompt
    /// stays dimmed. The flags are not cleared here; ClosePrompt clears them.
    /// </summary>
    public static void HidePromptKeepingFade(int depth) {
        _instance.gameObject.SetActive(false);
        BlackDefocus.SetDepth(depth);
    }

    public static void HidePromptNoDefocusOut() {
        _instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// The instance deactivates itself right after registering, so Awake must have run before any
    /// static Show call, and Update only runs while the prompt is shown.
    /// </summary>
    protected void Awake() {
        _instance = this;
        gameObject.SetActive(false);

    }

    public UILabel message;

    public UIButton yesButton;

    public UIButton noButton;

    private static GameObject _defaultSelected;
    private static bool _prevAllowAny;
    protected void Update() {
        // Priority prompts ignore Escape. The button press is deferred by one frame through a
        // coroutine.
        if(!PriorityPromptActive && InputManagerController.IsEscapeKeyDown()) {
            if(Cancelable) {
                StartCoroutine(DelayedNo());
            }else{
                StartCoroutine(DelayedYes());
            }
        }

        // The real-time countdown runs only while time is moving. The flag is cleared before the
        // no callback runs, so the callback fires once.
        if(_startedCountdown && Time.timeScale != 0) {
            _countdownTime -= Time.deltaTime;
            message.text = _countdownMessage + '\n' + String.Format("{0:0}", _countdownTime) + " s";
            if(_countdownTime <= 0) {
                _startedCountdown = false;
                _noAction.Invoke();
            }
        }
    }

    IEnumerator DelayedNo() {
        yield return null;
        NoButtonPress();
    }

    IEnumerator DelayedYes() {
        yield return null;
        YesButtonPress();
    }

    /// <summary>
    /// The closers are tried in a fixed order: an invoking menu depth, then the lobby, main menu,
    /// an active pause screen, an active end-game screen, and finally HidePrompt.
    /// </summary>
    private void ClosePrompt() {
        PriorityPromptActive = false;
        InputManagerController.allowAny = _prevAllowAny;

        if(_invokingMenuDepth != -1) {
            HidePromptKeepingFade(_invokingMenuDepth);
        }else if(LobbyController.Instance != null) {
            LobbyController.Instance.CloseExitPrompt();
        }else if(MainMenuController.Instance != null) {
            MainMenuController.Instance.CloseConfirmPrompt();
        }else if(PauseScreen.Instance != null && PauseScreen.Instance.Active) {
            PauseScreen.Instance.CloseExitPrompt();
        }else if(EndGameScreen.Instance != null && EndGameScreen.Instance.gameObject.activeSelf) {
            EndGameScreen.Instance.CloseConfirmPrompt();
        }else{
            HidePrompt();
        }

        // OnCloseAction fires once and is then cleared, so it has to be set again for each prompt.
        if(OnCloseAction != null) {
            OnCloseAction.Invoke();
            OnCloseAction = null;
        }

        _startedCountdown = false;

        GraphicsOptions.suppressCloseMenu = false;

        IsActive = false;
    }

    /// <summary>
    /// The callback runs before ClosePrompt, so it still sees IsActive as true and allowAny not yet
    /// restored.
    /// </summary>
    public void YesButtonPress() {
        if(_yesAction != null) {
            _yesAction.Invoke();
        }
        ClosePrompt();
    }

    public void NoButtonPress() {
        if(_noAction != null) {
            _noAction.Invoke();
        }
        ClosePrompt();
    }

    /// <summary>
    /// Returns null until an instance has registered.
    /// </summary>
    public static GameObject YesButton { get { return _instance != null ? _instance.yesButton.gameObject : null; } }
    public static GameObject NoButton { get { return _instance != null ? _instance.noButton.gameObject : null; } }

    private void OnLevelWasLoaded(int level) {
        SetInactive();
    }
}
