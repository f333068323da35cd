/*
 * Runs the main menu. Awake keeps one instance and resets shared lobby, online and settings state,
 * and Start restores time scale, audio, input and network state. An engagement screen plays a
 * pitch animation until CompleteEngagement reveals the menu, enables its buttons and re-enables
 * input. SetMainMenuEnabled switches buttons and key navigation together and picks the focused
 * item, while Update reselects an item when focus is lost and handles quality hotkeys. The play
 * methods set OnlineMenu and LobbyController flags, then fade out and load the Lobby scene.
 */
using System.Collections;
using I2.Loc;

using UnityEngine;

public class MainMenuController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake after the duplicate check and cleared on application quit.
    /// </summary>
    private static MainMenuController _instance;
    public static bool hasVisitedMenu;

	public UIButton trainingButton;
	public UIButton playButton;
    public UIButton onlineButton;
    public UIButton optionsButton;
    public UIButton creditsButton;
    public UIButton exitButton;
    public UIButton hostGameButton;

	public static MenuOptionButton previouslySelectedMenuButton;
    public bool disableMultiplayer;
    private SubMenu _currentSubMenu;
	/// <summary>
	/// Write-only; Update's automatic selection runs only while this is None, and enabling the main
	/// menu resets it to None.
	/// </summary>
	public SubMenu CurrentSubMenu
	{
		set
        {
			_currentSubMenu = value;
		}
	}
    /// <summary>
    /// Number of quality levels, read once in Awake; Update offers hotkeys for at most the first
    /// eight.
    /// </summary>
    int qualitySettingLevels;
	private bool _isEnabled;
    public event System.Action OnUpdateOptions;
    public event System.Action OnUpdateAudioOptions;

    /// <summary>
    /// Time of the last frame that had a selection; a gap of more than 0.5 seconds with nothing
    /// selected triggers automatic selection.
    /// </summary>
    private float _nonNullSelected;

	public static bool ShownEngagementScreen = false;

    private bool _primaryUserSet = false;
    public GameObject primaryUserInfo;


	public UILabel engagementText;
    public UILabel primaryUserLabel;

	public TweenPosition titleTween;
	public TweenAlpha menuTweenAlpha;

	/// <summary>
	/// Created once in Awake, so InitEngagementScreen starts and CompleteEngagement stops the same
	/// coroutine.
	/// </summary>
	private IEnumerator _pitchCoroutine;
	public TweenAlpha pitchTween;

	bool _shownPitch = false;

    protected void Awake()
    {
		// A second controller destroys itself before touching any shared state.
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
        qualitySettingLevels = QualitySettings.names.Length;
        MouseControl.ShowMouse(true);
        hasVisitedMenu = true;

        // make sure stats are done
        DataPlatformWrapper.EndSession(0);

        LobbyCharacter.characters = null;

        LobbyController.lobbySize = 4;
        OnlineMenu.lobbySize = 4;
        GenericSettings<RoomSetting>.ClearAllSettings();
        GenericSettings<GameSetting>.ClearAllSettings();
        MutatorManager.UpdateMutatorsEnabled(0);

        NetworkStateHandler.CleanUp();
        OnlineMenu.InPreJoinLobby = false;

		// Registered only after the resets above have run.
		_instance = this;

		NetworkStateHandler.UsingChat = false;

		OnlineMenu.photonIsReady = false;

        OnlineMenu.openInMatchmaking = false;
        OnlineMenu.openInCustomGame = false;

		SetMainMenuEnabled(true);

        LobbyController.partyMode = LobbyController.PartyMode.None;
		pitchTween.gameObject.SetActive(false);
		// Only creates the iterator; it runs once InitEngagementScreen starts it.
		_pitchCoroutine = ShowPitch();
    }

	public void RefreshForTranslation()
	{

	}

    void Start()
    {
		Time.timeScale = 1;
        AudioManager.Instance.inMenu = true;

		InputManagerController.allowAny = true;

		ScreenFader.Instance.FadeInDelayed();

        if (PhotonNetwork.canDisconnect)
            PhotonNetwork.Disconnect();

		MouseControl.DisableMouse();

        primaryUserInfo.SetActive(false);

        PlatformManager.UpdatePresence(PlatformManager.PresenceState.InMenu);
    }

	/// <summary>
	/// Hides the engagement text, shows the pitch after one frame, then fades the text in two
	/// seconds later.
	/// </summary>
	private IEnumerator ShowPitch()
	{
		engagementText.alpha = 0;
		yield return null;
		pitchTween.gameObject.SetActive(true);
		yield return new WaitForSeconds(2f);
        engagementText.GetComponent<TweenAlpha>().PlayForward();
	}

	/// <summary>
	/// Starts the pitch, rewinds the menu and title tweens and disables the menu; the selection is
	/// cleared only when no confirm prompt is open.
	/// </summary>
	private void InitEngagementScreen()
	{
		StartCoroutine(_pitchCoroutine);

		menuTweenAlpha.ResetToBeginning();
		titleTween.ResetToBeginning();

		if (!ConfirmPrompt.IsActive)
		    UICamera.selectedObject = null;

		SetMainMenuEnabled(false);
	}

	/// <summary>
	/// Stops the pitch, blocks all input and marks the primary user set so Update may reselect,
	/// then plays the menu tweens. The menu is enabled after 0.1 seconds and input is unblocked
	/// after a further 0.4, so presses during the transition are ignored.
	/// </summary>
	private IEnumerator CompleteEngagement()
	{
		StopCoroutine(_pitchCoroutine);
		engagementText.GetComponent<TweenAlpha>().enabled = false;
		pitchTween.gameObject.SetActive(false);

		InputManagerController.SetIgnoreAllInput(true);

        if (!ConfirmPrompt.IsActive)
		    UICamera.selectedObject = null;

        _primaryUserSet = true;
        ShownEngagementScreen = true;

        yield return null;
		engagementText.alpha = 0;
		menuTweenAlpha.PlayForward();
		titleTween.PlayForward();

        primaryUserInfo.SetActive(true);

        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(0.1f));
		SetMainMenuEnabled(true);

        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(0.4f));

		InputManagerController.SetIgnoreAllInput(false);
    }

	/// <summary>
	/// Starts CompleteEngagement; the parameter does not affect it.
	/// </summary>
	private void SetPrimaryUserOnEngagement(bool firstTryWithGuest = true)
	{
		StartCoroutine(CompleteEngagement());
    }

    private void ChangePrimaryUser()
    {
    }

    void Update()
    {
        if (_currentSubMenu == SubMenu.None && _primaryUserSet)
        {
            if (UICamera.selectedObject != null)
            {
                _nonNullSelected = Time.time;
            }
            else if (Time.time - _nonNullSelected > 0.5f)
            {
                // With no navigable items, the timer restarts instead of selecting.
                if (UIKeyNavigation.list.size == 0)
                {
                    _nonNullSelected = Time.time;
                }
                else
                {
                    // Picks the item with the smallest x minus y, favouring positions to the left
                    // and high up: an item at (0, 1) scores -1 and wins over one at (1, 0) scoring
                    // 1.
                    float topMost = float.MaxValue;
                    UIKeyNavigation topItem = null;
                    foreach (UIKeyNavigation item in UIKeyNavigation.list)
                    {
                        var pos = item.transform.position;
                        if (pos.x - pos.y < topMost)
                        {
                            topMost = pos.x - pos.y;
                            topItem = item;
                        }
                    }

                    if (topItem != null)
                    {
                        Debug.Log("Nothing was selected, selecting " + topItem.gameObject.name, topItem);
                        UICamera.selectedObject = topItem.gameObject;
                    }
                }
            }
        }

        // Ctrl plus one of the consecutive key codes starting at 286 selects the matching quality
        // level; the third key selects level 2.
        for (int level = 0; level < qualitySettingLevels && level < 8; level++)
        {
            if (Input.GetKeyDown((KeyCode)(286 + level)))
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    QualitySettings.SetQualityLevel(level);
                }
            }
        }
        MouseControl.MouseBailoutCheck();
    }

    /// <summary>
    /// Enables or disables all seven buttons and their key navigation together, and the online
    /// button stays off whenever disableMultiplayer is set. Enabling also selects either the given
    /// object, which must carry a MenuOptionButton, or the play button a frame later, and resets
    /// the submenu to None.
    /// </summary>
    public void SetMainMenuEnabled(bool isEnabled, GameObject selectedObject = null)
    {
		_isEnabled = isEnabled;

        trainingButton.isEnabled = isEnabled;
        playButton.isEnabled = isEnabled;
        onlineButton.isEnabled = isEnabled && !disableMultiplayer;
        optionsButton.isEnabled = isEnabled;
        creditsButton.isEnabled = isEnabled;
        exitButton.isEnabled = isEnabled;
        hostGameButton.isEnabled = isEnabled;

		
        trainingButton.GetComponent<UIKeyNavigation>().enabled = isEnabled;
        playButton.GetComponent<UIKeyNavigation>().enabled = isEnabled;
        onlineButton.GetComponent<UIKeyNavigation>().enabled = isEnabled && !disableMultiplayer;
        optionsButton.GetComponent<UIKeyNavigation>().enabled = isEnabled;
        creditsButton.GetComponent<UIKeyNavigation>().enabled = isEnabled;
        exitButton.GetComponent<UIKeyNavigation>().enabled = isEnabled;
        hostGameButton.GetComponent<UIKeyNavigation>().enabled = isEnabled;
		if (isEnabled)
		{
			if (selectedObject == null)
                StartCoroutine(SelectPlayNextFrame());
            else
            {
                UICamera.selectedObject = selectedObject;
                selectedObject.GetComponent<MenuOptionButton>().SelectUponClosingSubMenu();
            }
            _currentSubMenu = SubMenu.None;
        }
    }

    /// <summary>
    /// Uses the non-defocusing hide when a submenu is open, and re-enables the main menu unless
    /// graphics options are active.
    /// </summary>
    public void CloseConfirmPrompt()
    {
        if (_currentSubMenu == SubMenu.None)
            ConfirmPrompt.HidePrompt();
        else
            ConfirmPrompt.HidePromptNoDefocusOut();
        if (!GraphicsOptions.Instance.Active)
        {
            SetMainMenuEnabled(true);
        }
    }

    /// <summary>
    /// Waits a frame and selects Play only if the menu is still enabled, so a quick disable cancels
    /// it.
    /// </summary>
    private IEnumerator SelectPlayNextFrame()
    {
        yield return null;
		if (_isEnabled)
		{
			UICamera.Notify(playButton.gameObject, "OnHover", true);
			UICamera.selectedObject = playButton.gameObject;
		}
    }

    public void Play()
    {
        OnlineMenu.useMultiplayer = false;
        LobbyController.trainingMode = false;

        StartCoroutine(StartPlay());
    }

    public void Training()
    {
        OnlineMenu.useMultiplayer = false;
        LobbyController.trainingMode = true;
        OnlineMenu.openInMatchmaking = false;
        OnlineMenu.openInCustomGame = false;

        StartCoroutine(StartPlay());
    }

	/// <summary>
	/// Disables any-input, fades out, waits 0.5 seconds and loads Lobby with level prefix 0. The
	/// part before the first yield runs inside StartCoroutine, so flags the caller sets afterwards
	/// are still in place when the level loads.
	/// </summary>
	private IEnumerator StartPlay()
	{
        InputManagerController.allowAny = false;

        
        ScreenFader.Instance.FadeOut();
        yield return new WaitForSeconds(0.5f);

        NetworkManager.SetLevelPrefix(0);
		
        PlatformUtils.LoadLevel("Lobby");

    }

    /// <summary>
    /// Play clears useMultiplayer; setting it true afterwards still takes effect because StartPlay
    /// loads the lobby only after its wait.
    /// </summary>
    public void PlayMultiplayer()
    {
        Play();
        OnlineMenu.useMultiplayer = true;
    }

    public void PlayMatchmaking()
    {
        OnlineMenu.openInMatchmaking = true;
        OnlineMenu.openInCustomGame = false;
        PlayMultiplayer();
    }

    public void PlayHostGame()
    {
        OnlineMenu.openInCustomGame = true;
        OnlineMenu.openInMatchmaking = false;
        PlayMultiplayer();
    }


    public void Exit()
    {
        // Confirming quits the application; cancelling hides the prompt and returns focus to the
        // exit button.
        ConfirmPrompt.ShowPrompt(ScriptLocalization.Menu_Main_ExitPrompt, QuitApplication, this.CancelQuit, false);
    }

    public void CancelQuit()
    {
        ConfirmPrompt.HidePrompt();
        UICamera.selectedObject = exitButton.gameObject;
    }

    public void QuitApplication()
    {
        UICamera.selectedObject = null;
        ScreenFader.Instance.FadeOutAndBlock();
        Application.Quit();
    }

    public static MainMenuController Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Clears the static instance.
    /// </summary>
    public void OnApplicationQuit()
    {
        _instance = null;
    }

    /// <summary>
    /// Tracks which submenu is open; None lets Update manage selection.
    /// </summary>
    public enum SubMenu
    {
        None,
        Options,
        AudioOptions,
        Credits,
        ExitPrompt,
    }
}
