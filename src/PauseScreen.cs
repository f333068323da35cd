/*
 * Runs the in-game pause menu: it subscribes to the game system's pause callback, slides and fades
 * the window in on pause, and hides it on resume. On opening, Activate finds which player paused,
 * and SetTitleBar shows that player's name and colour and gates button 0 and the controls button
 * on there being one. Awake must run before Start, since it sets the static Instance, lays out
 * training or convention variants and wires resume's key navigation. Quit and ToLobby disable the
 * buttons while a confirm prompt is up, and CancelQuit restores them. Controls and AudioOptions
 * flip their own toggles and, with them, the game's adjustingControls flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PauseScreen : MonoBehaviour
{
    public UIWidget widget;

	#region Pause type
	/// <summary>
	/// Static, so it survives across instances; it is reset in Awake and on unpause. When true,
	/// Activate picks the keyboard player instead of the player whose device was pressed last.
	/// </summary>
	public static bool pausedFromKeyboard = false;
    #endregion
    public Player pausedPlayer;
    public UILabel pausedPlayerLabel;
    public UISprite pausedTitleSprite;
    public UIButton resumeButton;
    public UIButton[] buttons;
    public UIKeyNavigation[] buttonNavs;
    public UILabel quitLabel;
    public GameObject exitGameButton;
    public GameObject restartButton;
    public UIWidget controlsButton;

    public static PauseScreen Instance
    {
        get;
        private set;
    }    

    /// <summary>
    /// Flipped on each AudioOptions call; opening the audio options hides the menu and closing
    /// shows it again.
    /// </summary>
    private bool _audioOptions;
    private bool _controls;

    /// <summary>
    /// Both events are invoked without a null check, so each needs a subscriber before AudioOptions
    /// or Controls runs.
    /// </summary>
    public event Action<bool> OnShowPauseOptions;
    public event Action<bool> OnShowControlsOptions;

    private TweenPosition _windowTween;
    private TweenAlpha _tweenAlpha;

    private bool _active;
    public bool Active
    {
        get
        {
            return _active;
        }
    }
    private void Awake()
    {
        _windowTween = GetComponent<TweenPosition>();
        _tweenAlpha = GetComponent<TweenAlpha>();

		Instance = this;
		// Training and convention layouts make the window taller, show the restart button and move
		// the controls button down to make room.
		if (LobbyController.trainingMode || PlatformUtils.ConventionSettings) {
			GetComponent<UIWidget> ().height = 540;
			restartButton.SetActive (true);
			controlsButton.topAnchor.absolute = -81;
			controlsButton.bottomAnchor.absolute = -146;
		}

		// The convention layout dims buttons 1 and 4 and turns off their navigation, so the upward
		// wrap from resume targets buttons[2] instead of the exit button.
		GameObject quitButtonInGameUpButton = exitGameButton;
		if (PlatformUtils.ConventionSettings) {
            buttons[4].GetComponent<UISprite>().alpha = 0.5f;
			buttonNavs [4].enabled = false;
            restartButton.GetComponentInChildren<I2.Loc.Localize>().enabled = false;
            restartButton.GetComponentInChildren<UILabel>().text = "Rematch";

            buttons [1].GetComponent<UISprite> ().alpha = 0.5f;
			buttonNavs [1].enabled = false;
			quitButtonInGameUpButton = buttons[2].gameObject;
		}

		// Linking both directions makes key navigation wrap: up from resume reaches the chosen
		// target, and down from that target returns to resume.
		resumeButton.GetComponent<UIKeyNavigation>().onUp = quitButtonInGameUpButton;
		quitButtonInGameUpButton.GetComponent<UIKeyNavigation>().onDown = (resumeButton.gameObject);

        pausedFromKeyboard = false;
    }

    protected void Start()
    {
        // Calling OnPauseGame(false) right after subscribing starts the menu hidden, by the same
        // path used to unpause.
        GameSystem.Instance.OnPauseGameScreen += OnPauseGame;
        OnPauseGame(false);
        RefreshLabels();
        MouseControl.DisableMouse();

        if (PlatformUtils.ConventionSettings)
        {
            // Start and end positions share the x value, so the window slides in vertically only.
            transform.localPosition = new Vector3(-485, 0, 0);
            _windowTween.from = new Vector3(-485, -100, -100);
            _windowTween.to = new Vector3(-485, 0, 0);
            BlackDefocus.MakeDefocusDarker();
        }

    }

    public void RefreshLabels()
    {
        // Only an authority outside matchmaking returns to the lobby; any other case returns to
        // the menu.
        if (NetworkManager.IsAuthority && !NetworkManager.IsMatchmaking)
            quitLabel.text = I2.Loc.ScriptLocalization.Menu_Game_Paused_ReturnToLobby;
        else
            quitLabel.text = I2.Loc.ScriptLocalization.Menu_Game_Paused_ReturnToMenu;

        SetTitleBar();
    }

	public void UnPause()
	{ 
        GameSystem.Instance.TogglePauseGame();
    }

    /// <summary>
    /// Both branches confirm with LoadLobby; only the prompt text differs by authority.
    /// </summary>
    public void ToLobby() {
        EnableButtons(false);
        if (NetworkManager.IsAuthority)
        {
            ConfirmPrompt.ShowPrompt(I2.Loc.ScriptLocalization.Menu_Lobby_ReturnToLobby, GameSystem.LoadLobby, CancelQuit, false);
        }
        else
        {
            ConfirmPrompt.ShowPrompt(I2.Loc.ScriptLocalization.Menu_Lobby_ReturnToOnlineMenu, GameSystem.LoadLobby, CancelQuit, false);
        }

    }

	public void Quit()
	{
		EnableButtons(false);
        ConfirmPrompt.ShowPrompt(I2.Loc.ScriptLocalization.Menu_Main_ExitPrompt, QuitApplication, CancelQuit, false);
	}

    /// <summary>
    /// buttons and buttonNavs are parallel arrays read by the same index, and inactive buttons are
    /// left alone. Re-enabling goes through SetTitleBar because button 0 must stay disabled while
    /// no player paused.
    /// </summary>
    private void EnableButtons(bool on) {
        for (int i = 0; i < buttons.Length; i++)
        {
            if (!buttons[i].gameObject.activeInHierarchy)
                continue;
            buttons[i].enabled = on;
            buttonNavs[i].enabled = on;
        }
        if(on)
            SetTitleBar();

    }

    public void CancelQuit()
    {
        EnableButtons(true);
        UICamera.selectedObject = resumeButton.gameObject;
        UICamera.Notify(resumeButton.gameObject, "OnHover", true);
    }

    private void QuitApplication()
    {
        // Clearing the selection before the fade keeps menu input from acting while the
        // application quits.
        UICamera.selectedObject = null;
        ScreenFader.Instance.FadeOutAndBlock();
        Application.Quit();
    }

    public void Controls()
	{
        // A keyboard player goes to the audio and graphics control options instead of toggling the
        // controls screen.
        if (pausedPlayer.LobbyCharacter.keyboardPlayer)
        {
            AudioOptions();
            GraphicsOptions.Instance.ControlOptionsFromPauseMenu();
            return;
        }

		// The menu hides while controls are shown; on return, the controls button is selected and
		// shown in its hover state.
		_controls = !_controls;
		gameObject.SetActive (!_controls);

		if (!_controls)
		{
            UICamera.selectedObject = controlsButton.gameObject;
            controlsButton.GetComponent<UIButton>().state = UIButtonColor.State.Hover;
		}

		GameSystem.Instance.adjustingControls = !GameSystem.Instance.adjustingControls;
        print((OnShowPauseOptions == null) + ", " + (OnShowControlsOptions == null));
        OnShowControlsOptions(_controls);
		BlackDefocus.SetDepth (0);
	}

    public void AudioOptions()
    {
        _audioOptions = !_audioOptions;
        GameSystem.Instance.adjustingControls = !GameSystem.Instance.adjustingControls;
        print((OnShowPauseOptions == null) + ", " + (OnShowControlsOptions == null));
        OnShowPauseOptions(_audioOptions);
		if(_audioOptions)
		{
			DisableMenu();
		}else
		{
			gameObject.SetActive (true);
			_active = true;
		}
    }

    private void DisableMenu()
    {
        _active = false;
        InputManagerController.ignoreControllers.Clear();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// pausedPlayer is cleared before the menu hides, and the coroutine yields one frame
    /// afterwards.
    /// </summary>
    IEnumerator AnimateOut()
    {        
        pausedPlayer = null;
        DisableMenu();
        yield return null;
    }

    public void RestartLevel()
    {
        Application.LoadLevel(Application.loadedLevel);
    }

	public void Activate()
	{
        // Resetting both tweens before each activation makes every pause replay the full slide and
        // fade from the start.
        _windowTween.ResetToBeginning();
        _tweenAlpha.ResetToBeginning();
		gameObject.SetActive(true);
		_active = true;
        RefreshLabels();       
        _windowTween.PlayForward();
        _tweenAlpha.PlayForward();

        pausedPlayer = null;
        // The last matching player wins, and no match leaves null. For example, if player 2's
        // device was pressed last and the pause did not come from the keyboard, player 2 is
        // chosen.
        foreach (Player p in GameSystem.Instance.players)
        {
            if (p == null) continue;
            if ((!pausedFromKeyboard && p.PlayerInput.InputDevice == InputManagerController.LastPressed) || (pausedFromKeyboard && p.LobbyCharacter.keyboardPlayer))
            {
                pausedPlayer = p;
            }
        }
        SetTitleBar();
    }

    private void SetTitleBar()
    {
        // With no paused player, the label is empty, the title uses a fixed colour, the controls
        // button is at half alpha and button 0 is disabled.
        if(pausedPlayer != null)
        {
            pausedPlayerLabel.text = pausedPlayer.playerName.ToUpper();
            pausedTitleSprite.color = pausedPlayer.col;
            controlsButton.alpha = 1;
            buttonNavs[0].enabled = true;
            buttons[0].enabled = true;
        }
        else
        {
            pausedPlayerLabel.text = string.Empty;
            pausedTitleSprite.color = new Color(1, 0, 84/255f);
            controlsButton.alpha = 0.5f;
            buttonNavs[0].enabled = false;
            buttons[0].enabled = false;
        }
    }

    void OnPauseGame(bool paused)
    {
        if (paused)
        {
            Activate();
            // The fade sits at depth 0, behind the pause menu, as CloseExitPrompt keeps it.
            BlackDefocus.In(0, duration: 0.6f);
			UICamera.selectedObject = resumeButton.gameObject;
            UICamera.Notify(resumeButton.gameObject, "OnHover", true);
        }
        else
        {
            pausedFromKeyboard = false;
            StartCoroutine(AnimateOut());
            BlackDefocus.Out();
        }
    }

    /// <summary>
    /// While the end-game screen is active, the prompt is hidden with its fade. Otherwise the fade
    /// stays at depth 0 behind the pause menu.
    /// </summary>
    public void CloseExitPrompt()
    {
        if (EndGameScreen.Instance.gameObject.activeSelf)
            ConfirmPrompt.HidePrompt();
        else
            ConfirmPrompt.HidePromptKeepingFade(depth: 0);
    }

    void Update()
    {
        // This is checked every frame, so attract mode toggles on every frame the override keys
        // are reported down.
        if(PlatformUtils.ConventionMode && InputManagerController.IsConventionOverrideKeysDown())
        {
            PlatformUtils.ToggleAttractMode();
        }
    }
    public GameObject consoleOnlineHotkeys;
    public UILabel partyAppLabel;
    public UILabel inviteFriendsLabel;
}
