/*
 * Runs a four-tab options window (graphics, game, audio, controls) by wiring each setting widget
 * in Awake to an increment callback and a value-text callback on this class. Graphics edits are
 * kept in static fields and only applied and stored by SaveGraphicsSettings. If the player closes
 * the window or leaves the graphics tab with unsaved edits, a confirm prompt either saves them or
 * reloads the stored values through InitialiseGraphicsValues. A changed resolution adds a
 * 10-second countdown prompt that either commits it or reverts it. Audio volumes, field of view,
 * announcer and ragdoll clearing are written to CustomPlayerPrefs as soon as they change. Update
 * only handles tab cycling, start and escape while the window is active.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;

public class GraphicsOptions : MonoBehaviour
{
    /// <summary>
    /// Declaration order sets the cycling order in CycleTab (Graphics, Game, Audio, Controls), and
    /// _numTabs counts the members. A new member joins the cycle automatically but needs a case in
    /// every switch on _tab.
    /// </summary>
    private enum OptionsTab
    {
        Graphics,
        Game,
        Audio,
        Controls
    }

    public const bool IsConsole = false;
    /// <summary>
    /// Assigned in Awake; the static fullscreen shortcut uses it to refresh the label only when it
    /// is not null.
    /// </summary>
    private static GraphicsOptions _instance;

    public string qualityLevelName = "Normal";

    private static bool _hasSetGraphics;
    /// <summary>
    /// Stays at 60 until EnsureLoaded reads the stored value.
    /// </summary>
    private static int _fieldOfView = 60;

    /// <summary>
    /// While true, Update ignores the escape key.
    /// </summary>
    public static bool suppressCloseMenu;

    /// <summary>
    /// Cleared in Awake and set by ExitGraphicsWithoutSaving, so other code can tell that the last
    /// close discarded graphics edits.
    /// </summary>
    public static bool CancelledGraphicsSettings = false;

    private MainMenuController _mainMenuController;
    private LobbyController _lobbyController;
    /// <summary>
    /// Gates Update, repeat calls to Activate, and the return-to-parent-menu step in
    /// CloseMenuCleanup. It is cleared while a save or countdown prompt is up, so Update stops
    /// reacting to keys until the prompt resolves.
    /// </summary>
    private bool _active;
    private PauseScreen _pauseScreen;
    private TweenPosition _windowTween;
    private TweenAlpha _alphaTween;

    // Tabs
    private OptionsTab _tab;
    /// <summary>
    /// Number of OptionsTab members (four), used by CycleTab to wrap around.
    /// </summary>
    private int _numTabs;

    /// <summary>
    /// These three track the sprite, root object and button of the tab on show. Each Select*Tab
    /// method greys out and hides them before replacing them with its own.
    /// </summary>
    private UISprite _selectedTabSprite;

    public UISprite graphicsTabSprite;
    public UISprite audioTabSprite;
    public UISprite gameTabSprite;
    public UISprite controlsTabSprite;
    private GameObject _selectedTab;
    private UIButton _selectedTabButton;
    public Color tabActiveColor;
    public Color tabInactiveColor;

    public UIButton graphicsTabButton;
    public GameObject graphicsTab;
    public UIButton audioTabButton;
    public GameObject audioTab;
    public UIButton gameTabButton;
    public GameObject gameTab;
    public UIButton controlsTabButton;
    public GameObject controlsTab;
    /// <summary>
    /// Remembers where the player was heading when the save prompt interrupted a tab change; only
    /// CycleGraphicsTabNoSave reads it.
    /// </summary>
    private OptionsTab _graphicsTabCycleToTab;
    /// <summary>
    /// Set by the quality, AA, vsync, fullscreen and resolution increments, but not by the FOV or
    /// ragdoll increments. Cleared by InitialiseGraphicsValues, SaveGraphicsSettings and
    /// CycleGraphicsTabNoSave.
    /// </summary>
    private bool _needToSaveGraphicsChange;
    private Terrain _terrainSettings;
    private QuadrantNotification _graphicsSavedNotification;
    // -----

    // Graphics
    public OptionListSetting qualitySetting;
    public SliderSetting detailSetting;
    public OptionListSetting aaSetting;
    public OptionListSetting vsyncSetting;
    public OptionListSetting fullscreenSetting;
    public OptionListSetting resolutionSetting;
    public OptionListSetting fovSetting;
    public OptionListSetting ragdollSetting;
    public CheckboxSetting ragdollCheckboxSetting;

    private static bool _useRagdollClearing;
    private static float _detailLevel;
    /// <summary>
    /// Ragdoll cap kept as a multiple of 50 from 0 to RagdollNoLimit, where RagdollNoLimit itself
    /// means no cap.
    /// </summary>
    private static int _ragdollCap;
    private static int _vsyncLevel;
    private static float _lastScreenChange;

    private static int _qualityLevelIndex;
    private static int _aaIndex;

    /// <summary>
    /// Index into Screen.resolutions. It is -1 only briefly inside InitialiseGraphicsValues, or
    /// when the platform reports no resolutions.
    /// </summary>
    private static int _resolutionIndex;
    /// <summary>
    /// True while the resolution countdown prompt is waiting; CloseMenu does nothing in that state.
    /// </summary>
    private bool _resolutionCountdown;

    /// <summary>
    /// Fullscreen choice; only SaveGraphicsSettings applies it to the screen. It starts from
    /// Screen.fullScreen, and the keyboard shortcut toggles it too.
    /// </summary>
    private static bool _fullscreenOn;
    // -----

    // Audio
    private bool _openedAudioTab;
    private static float _globalVolume;
    private static float _sfxVolume;
    private static float _musicVolume;
    private static float _announcerVolume;
    public SliderSetting globalVolumeSlider;
    public SliderSetting sfxSlider;
    public SliderSetting musicSlider;
    public SliderSetting announcerSlider;
    public OptionListSetting announcerSetting;

    /// <summary>
    /// 0 means a random announcer; a value from 1 to voicePacks.Length picks voicePacks[_announcer
    /// - 1].
    /// </summary>
    private static int _announcer;
    private static bool _useControllerSpeaker = false;
    public CheckboxSetting speakerSetting;
    private Announcer _announcerManager;
    // -----

    // Game
    public UILabel primaryUserLabel;
    public OptionListSetting conventionMode;
    public OptionListSetting announcerSelect;
    public ControllerEmoteButton tabLeft;
    public ControllerEmoteButton tabRight;
    // -----

    private static bool _hasLoaded;

    /// <summary>
    /// Set when the window was opened straight onto the controls tab. Start then leaves that tab
    /// visible, and closing in the lobby goes back to the profile menu.
    /// </summary>
    private bool _openToControlsTab;

    private bool NeedToConfirmGraphicsSettingsForUnityBug = false;

    public static GraphicsOptions Instance
    {
        get { return _instance; }
    }

    public bool Active
    {
        get { return _active; }
    }

    public static bool UseControllerSpeaker
    {
        get
        {
            EnsureLoaded();
            return false;
        }
        set
        {
            EnsureLoaded();
            _useControllerSpeaker = value;
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.UseControllerSpeaker, _useControllerSpeaker ? 1 : 0);
        }
    }

    /// <summary>
    /// Loads lazily like the other static settings; the setter stores 1 or 0 at once, with no save
    /// step.
    /// </summary>
    public static bool UseRagdollClearing
    {
        get
        {
            EnsureLoaded();
            return _useRagdollClearing;
        }
        set
        {
            EnsureLoaded();
            _useRagdollClearing = value;
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.UseRagdollClearing, _useRagdollClearing ? 1 : 0);
        }
    }

    /// <summary>
    /// Any value below 30, whether read or written, becomes 60. For example, a stored 10 reads back
    /// as 60, and a stored 0 left by a bad pref cannot reach the camera.
    /// </summary>
    public static int FieldOfView
    {
        get
        {
            EnsureLoaded();
            if (_fieldOfView < 30)
            {
                _fieldOfView = 60;
            }
            return _fieldOfView;
        }
        set
        {
            EnsureLoaded();
            _fieldOfView = value;
            if (_fieldOfView < 30)
            {
                _fieldOfView = 60;
            }
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.FieldOfView, _fieldOfView);
        }
    }

    /// <summary>
    /// Each static property calls this first, so code that reads a setting before any Awake still
    /// gets the stored value. Defaults when a key is absent: FOV 60, announcer 1, controller
    /// speaker on, ragdoll clearing off, ragdoll cap RagdollNoLimit.
    /// </summary>
    private static void EnsureLoaded()
    {
        if (!_hasLoaded)
        {
            _fieldOfView = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.FieldOfView, 60);
            _announcer = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.Announcer, 1);
            _useControllerSpeaker = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.UseControllerSpeaker, 1) == 1;
            _useRagdollClearing = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.UseRagdollClearing, 0) == 1;
            _ragdollCap = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.RagdollCap, RagdollNoLimit);
            _hasLoaded = true;
        }
    }

    /// <summary>
    /// MaxRagdolls is 200, so RagdollNoLimit is 250: one 50-step above the highest numeric cap,
    /// used as the "no limit" marker.
    /// </summary>
    static int MaxRagdolls = 200;
    static int RagdollNoLimit = MaxRagdolls + 50;

    protected void Awake()
    {
        _instance = this;
        FullscreenDetection.EnsureInstance();
        _mainMenuController = FindObjectOfType<MainMenuController>();
        _lobbyController = FindObjectOfType<LobbyController>();
        _windowTween = GetComponent<TweenPosition>();
        _alphaTween = GetComponent<TweenAlpha>();
        _pauseScreen = FindObjectOfType<PauseScreen>();
        _announcerManager = FindObjectOfType<Announcer>();
        _graphicsSavedNotification = GetComponentInChildren<QuadrantNotification>();
        primaryUserLabel.enabled = false;

        CancelledGraphicsSettings = false;

        // Hooks opening to the first host found, in this order: pause screen, then main menu, then
        // lobby. The window starts hidden in each case; if none is found it stays active.
        if (_pauseScreen != null)
        {
            gameObject.SetActive(false);
            // The event passes a bool, and only true opens the window.
            _pauseScreen.OnShowPauseOptions += delegate(bool active)
            {
                if (active)
                {
                    Activate();
                }
            };
        }
        else if (_mainMenuController != null)
        {
            gameObject.SetActive(false);
            // The main menu's options event is bound to closing this window, not opening it.
            _mainMenuController.OnUpdateOptions += CloseMenu;
        }
        else if (_lobbyController != null)
        {
            gameObject.SetActive(false);
            _lobbyController.OnOpenOptionsMenu += delegate()
            {
                // Disables whichever lobby submenu was showing and marks Options as current before
                // activating. ignoreControllers is emptied first.
                if (_lobbyController.CurrentSubMenu == LobbyController.SubMenu.MainMenu)
                {
                    _lobbyController.SetMainMenuEnabled(false);
                }
                else if (_lobbyController.CurrentSubMenu == LobbyController.SubMenu.OnlineMenu)
                {
                    OnlineMenu.Instance.SetOnlineMenuEnabled(false);
                }
                _lobbyController.CurrentSubMenu = LobbyController.SubMenu.Options;
                InputManagerController.ignoreControllers.Clear();
                Activate();
            };
            _lobbyController.OnCloseOptionsMenu += CloseMenu;
        }

        // Plain assignment replaces any handler already on the widget. Quality below uses += to
        // chain two handlers instead.
        fullscreenSetting.myIncrement = IncrementFullscreen;
        fullscreenSetting.settingValue = GetFullscreenValue;

        InitialiseGraphicsValues();

        // Graphics options
        qualitySetting.myIncrement += IncrementQualityLevel;
        qualitySetting.myIncrement += RefreshOptionsText;
        qualitySetting.settingValue = GetQualityLevel;

        aaSetting.myIncrement = IncrementAALevel;
        aaSetting.settingValue = GetAALevel;

        vsyncSetting.myIncrement = IncrementVsync;
        vsyncSetting.settingValue = GetVsync;

        resolutionSetting.myIncrement = IncrementResolution;
        resolutionSetting.settingValue = GetResolutionValue;

        fovSetting.myIncrement = IncrementFOV;
        fovSetting.settingValue = FOVValue;

        ragdollSetting.myIncrement = IncrementRagdollSetting;
        ragdollSetting.settingValue = GetRagdollSettingValue;

        // Reading through the property runs EnsureLoaded and replaces values below 30 with 60.
        _fieldOfView = FieldOfView;
        // -----

        // Audio
        _globalVolume = CustomPlayerPrefs.GetFloat(CustomPlayerPrefs.Setting.GlobalVolume, 0.75f);
        _sfxVolume = CustomPlayerPrefs.GetFloat(CustomPlayerPrefs.Setting.SfxVolume, 1f);
        _musicVolume = CustomPlayerPrefs.GetFloat(CustomPlayerPrefs.Setting.MusicVolume, 1f);
        _announcerVolume = CustomPlayerPrefs.GetFloat(CustomPlayerPrefs.Setting.AnnouncerVolume, 1f);
        Announcer.volume = _announcerVolume;

        globalVolumeSlider.myIncrement = IncrementGlobalVolume;
        globalVolumeSlider.settingValue = _globalVolume;
        // mySetValue handlers store the value and apply it at once, so audio needs no save step.
        globalVolumeSlider.mySetValue = SetGlobalVolume;

        musicSlider.myIncrement = IncrementMusicVolume;
        musicSlider.settingValue = _musicVolume;
        musicSlider.mySetValue = SetMusicVolume;

        sfxSlider.myIncrement = IncrementSfxVolume;
        sfxSlider.settingValue = _sfxVolume;
        sfxSlider.mySetValue = SetSfxVolume;

        announcerSlider.myIncrement = IncrementAnnouncerVolume;
        announcerSlider.settingValue = _announcerVolume;
        announcerSlider.mySetValue = SetAnnouncerVolume;

        announcerSetting.myIncrement = IncrementAnnouncer;
        announcerSetting.settingValue = AnnouncerSettingValue;

        // -----

        // Tabs
        graphicsTab.SetActive(true);
        _tab = OptionsTab.Graphics;
        _numTabs = System.Enum.GetValues(typeof(OptionsTab)).Length;
        _selectedTab = graphicsTab;
        _selectedTabButton = graphicsTabButton;
        _selectedTabSprite = graphicsTabSprite;
        graphicsTabSprite.color = tabActiveColor;
        graphicsTabButton.defaultColor = tabActiveColor;

        // In convention settings, the music, sfx and announcer sliders lose key navigation and are
        // drawn at half alpha. The global volume slider stays usable.
        if (PlatformUtils.ConventionSettings)
        {
            // don't let person adjust music/sfx when on convention mode
            musicSlider.GetComponent<UIKeyNavigation>().enabled = false;
            musicSlider.GetComponent<UISprite>().alpha = 0.5f;
            sfxSlider.GetComponent<UIKeyNavigation>().enabled = false;
            sfxSlider.GetComponent<UISprite>().alpha = 0.5f;
            announcerSlider.GetComponent<UIKeyNavigation>().enabled = false;
            announcerSlider.GetComponent<UISprite>().alpha = 0.5f;
        }

        // Game
        speakerSetting.gameObject.SetActive(false);

        // The checkbox writes through UseRagdollClearing, so each toggle is stored at once.
        ragdollCheckboxSetting.myIncrement = delegate (bool b)
        {
            UseRagdollClearing = b;
        };
        ragdollCheckboxSetting.SetValue(UseRagdollClearing);

        // Applies the stored cap to the Ragdoll limits straight away, before any save.
        SetRagdollCap();
    }

    /// <summary>
    /// Waits one frame, then applies the resolution index and fullscreen flag.
    /// </summary>
    public IEnumerator InitialiseResolutionDelayed()
    {
        yield return null;
        Screen.SetResolution(Screen.resolutions[_resolutionIndex].width, Screen.resolutions[_resolutionIndex].height, _fullscreenOn);
    }

    private void ModifyTabsForConsole()
    {
        graphicsTabSprite.gameObject.SetActive(false);
        controlsTabSprite.gameObject.SetActive(false);
        audioTabSprite.leftAnchor.absolute = 9;
        audioTabSprite.rightAnchor.absolute = 336;
        gameTabSprite.leftAnchor.absolute = -345;
        gameTabSprite.rightAnchor.absolute = -18;
    }

    /// <summary>
    /// Pushes the stored volumes into the audio systems. By now Awake's FieldOfView read has run
    /// EnsureLoaded, so IncrementAnnouncer(0) applies the stored announcer unchanged while folding
    /// it into range.
    /// </summary>
    private void InitialiseAudioValues()
    {
        AudioManager.Instance.SetVolume(_musicVolume);
        AudioListener.volume = _globalVolume;
        AudioManager.Instance.SetSfxVolume(_sfxVolume);
        Announcer.volume = _announcerVolume;
        IncrementAnnouncer(0);
    }

    /// <summary>
    /// Rebuilds the graphics values from prefs and the live engine state, dropping any unsaved
    /// edits; both discard paths rely on this. Quality comes from QualitySettings and fullscreen
    /// from Screen.fullScreen, not from prefs. AA defaults to 0 and vsync to 1.
    /// </summary>
    private void InitialiseGraphicsValues()
    {
        _aaIndex = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.AAIndex, 0);
        _vsyncLevel = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.VSyncCount, 1);

        _ragdollCap = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.RagdollCap, RagdollNoLimit);

        // On first run this only seeds the Fullscreen pref with 1; the fullscreen value itself
        // still comes from the screen below.
        if (!CustomPlayerPrefs.HasKey(CustomPlayerPrefs.Setting.Fullscreen))
        {
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.Fullscreen, 1);
        }

        _fullscreenOn = Screen.fullScreen;
        FullscreenDetection.EnsureInstance();

        _qualityLevelIndex = QualitySettings.GetQualityLevel();

        // A stored index is used only if it is in range; otherwise the last entry is used. For
        // example, with 5 resolutions a stored 7 becomes -1, then 4. With 0 resolutions the index
        // stays -1, which GetResolutionValue handles by showing "N/A".
        _resolutionIndex = -1;
        if (CustomPlayerPrefs.HasKey(CustomPlayerPrefs.Setting.ResolutionIndex))
        {
            _resolutionIndex = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.ResolutionIndex, 0);
            if (_resolutionIndex > Screen.resolutions.Length - 1 || _resolutionIndex < 0)
            {
                _resolutionIndex = -1;
            }
        }
        if (_resolutionIndex == -1)
        {
            _resolutionIndex = Screen.resolutions.Length - 1;
        }

        // Labels are refreshed and the dirty flag cleared, so the window shows exactly what is
        // stored.
        qualitySetting.RefreshText();
        aaSetting.RefreshText();
        vsyncSetting.RefreshText();
        fullscreenSetting.RefreshText();
        resolutionSetting.RefreshText();
        ragdollSetting.RefreshText();
        _needToSaveGraphicsChange = false;
        _hasSetGraphics = true;
    }

    public static bool FullscreenOn()
    {
        return _fullscreenOn;
    }

    /// <summary>
    /// One frame after Awake, hides every tab except graphics, and also keeps controls visible when
    /// the window was opened onto it.
    /// </summary>
    private IEnumerator Start()
    {
        yield return null;

        if (audioTab.activeSelf)
        {
            audioTab.SetActive(false);
        }
        if (gameTab.activeSelf)
        {
            gameTab.SetActive(false);
        }
        if (!_openToControlsTab)
        {
            controlsTab.SetActive(false);
        }

        // Audio is applied and graphics are saved at startup only when a splash screen instance
        // exists.
        if (SplashScreen.Instance != null)
        {
            InitialiseAudioValues();
        }

        if (SplashScreen.Instance != null)
        {
            // A missing "SeenSplash" key marks the first run. The last resolution entry is then
            // applied in fullscreen.
            if (!PlayerPrefs.HasKey("SeenSplash"))
            {
                // if it is the first run, make sure the resolution is set to the maximum
                _resolutionIndex = (Screen.resolutions.Length - 1);
                Screen.SetResolution(Screen.resolutions[_resolutionIndex].width, Screen.resolutions[_resolutionIndex].height, true);
            }
            // Applies the stored AA, vsync and ragdoll cap to the engine.
            SaveOtherGraphics();
        }
    }

    public void RefreshForTranslation()
    {
        announcerSetting.RefreshText();
    }

    /// <summary>
    /// The int is ignored; the signature only lets this method chain onto
    /// qualitySetting.myIncrement.
    /// </summary>
    public void RefreshOptionsText(int i)
    {
        qualitySetting.RefreshText();
        aaSetting.RefreshText();
    }

    /// <summary>
    /// The checks run in this order. A pending countdown blocks the close, and so does a false
    /// return from ConventionModeOptions. Unsaved graphics edits then raise the prompt; otherwise
    /// the window closes at once. The click sound plays on the prompt and close paths only.
    /// </summary>
    public void CloseMenu()
    {
        if (_resolutionCountdown)
        {
            return;
        }

        if (!ConventionModeOptions.Instance.CloseMenu())
        {
            return;
        }

        if (_needToSaveGraphicsChange)
        {
            _active = false;
            EnableGraphicsSettingsItems(false);
            // Choosing save keeps the window open, and CompleteSaveGraphicsSettings sets it active
            // again. Only the discard choice goes on to close.
            ConfirmPrompt.ShowPrompt(ScriptLocalization.Menu_Main_Options_Graphics_SaveChanges, SaveGraphicsSettings, ExitGraphicsWithoutSaving, true);
        }
        else
        {
            CloseMenuCleanup();
            print("Cleanup");
        }
        AudioManager.ClickSound();
    }

    /// <summary>
    /// Switches key navigation on the seven graphics widgets, including FOV and ragdoll. It freezes
    /// them while a prompt covers the window.
    /// </summary>
    private void EnableGraphicsSettingsItems(bool on)
    {
        qualitySetting.GetComponent<UIKeyNavigation>().enabled = on;
        aaSetting.GetComponent<UIKeyNavigation>().enabled = on;
        vsyncSetting.GetComponent<UIKeyNavigation>().enabled = on;
        fullscreenSetting.GetComponent<UIKeyNavigation>().enabled = on;
        fovSetting.GetComponent<UIKeyNavigation>().enabled = on;
        resolutionSetting.GetComponent<UIKeyNavigation>().enabled = on;
        ragdollSetting.GetComponent<UIKeyNavigation>().enabled = on;
    }

    public void ForceClose()
    {
        CloseMenuCleanup();
    }

    /// <summary>
    /// The parent menu is restored only while _active is true. That is why
    /// ExitGraphicsWithoutSaving sets _active before calling this.
    /// </summary>
    private void CloseMenuCleanup()
    {
        if (_active)
        {
            if (_pauseScreen != null)
            {
                UICamera.selectedObject = _pauseScreen.buttons[2].gameObject;
                _pauseScreen.AudioOptions();
                BlackDefocus.SetDepth(0);
            }
            else if (_mainMenuController != null)
            {
                UICamera.selectedObject = _mainMenuController.optionsButton.gameObject;
                _mainMenuController.SetMainMenuEnabled(true, _mainMenuController.optionsButton.gameObject);BlackDefocus.Out();
                _mainMenuController.CurrentSubMenu = MainMenuController.SubMenu.None;
            }
            else if (_lobbyController != null)
            {
                // When the window was opened onto controls from the lobby profile screen, closing
                // returns there and clears the flag, so the next close goes to the root menu.
                if (_openToControlsTab)
                {
                    _lobbyController.CurrentSubMenu = LobbyController.SubMenu.ProfileOptions;
                    CustomiseProfile.ShowMenu();
                    _openToControlsTab = false;
                }
                else
                {
                    BlackDefocus.Out();
                    _lobbyController.ReturnToRootMenu();
                }
            }
        }
        
        // The following steps run on every close, even when the window was not active: hide the
        // saved notice, keep the language change, write prefs to storage, then hide the window if
        // it is showing.
        _graphicsSavedNotification.sprite.alpha = 0f;
        ConventionModeOptions.Instance.SaveLanguageChange();

        CustomPlayerPrefs.Save();
        _active = false;
        if (gameObject.activeSelf)
        {
            StartCoroutine(AnimateOut());
        }
    }

    /// <summary>
    /// Sets _active first so the cleanup returns to the parent menu. It then reloads the stored
    /// graphics values and hides the prompt, keeping the fade at this widget's depth.
    /// </summary>
    private void ExitGraphicsWithoutSaving()
    {
        _active = true;
        InitialiseGraphicsValues();
        CancelledGraphicsSettings = true;
        ConfirmPrompt.HidePromptKeepingFade(GetComponent<UIWidget>().depth);
        CloseMenuCleanup();
    }

    /// <summary>
    /// Rewinds both tweens so the next Activate plays them from the start, then hides the window in
    /// the same frame.
    /// </summary>
    private IEnumerator AnimateOut()
    {
        _windowTween.ResetToBeginning();
        _alphaTween.ResetToBeginning();
        gameObject.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Repeat calls while open are ignored. Items are re-enabled in case a prompt left them frozen.
    /// The window slides in from 200 units below while fading in.
    /// </summary>
    public void Activate()
    {
        if (_active)
        {
            return;
        }

        _active = true;
        gameObject.SetActive(true);
        EnableGraphicsSettingsItems(true);

        if (_mainMenuController != null)
        {
            _mainMenuController.SetMainMenuEnabled(false);
            _mainMenuController.CurrentSubMenu = MainMenuController.SubMenu.Options;
            BlackDefocus.In(GetComponent<UIWidget>().depth, -1, -1, 0.6f);
        }
        else if (_lobbyController != null)
        {
            BlackDefocus.In(GetComponent<UIWidget>().depth, -1, -1, 0.6f);
        }
        if (ConventionModeOptions.Instance != null)
        {
            ConventionModeOptions.Instance.RefreshLanguage();
        }
        _windowTween.from = new Vector3(0,-200,0);
        _windowTween.PlayForward();

        _alphaTween.PlayForward();

        // The convention options list is rebuilt when it has no slots or was never initialised.
        if (!ConventionModeOptions.Instance.HasSlots() || !ConventionModeOptions.initialised)
        {
            ConventionModeOptions.Instance.InvalidateLoadedGameOptions();
            ConventionModeOptions.Instance.InitList();
        }
        if (ControlOptions.Instance != null)
        {
            ControlOptions.Instance.InitButtons();
        }

        // _tab survives closing, so the window reopens on the last tab and selects that tab's
        // first item.
        switch (_tab)
        {
            case OptionsTab.Graphics:
                UICamera.selectedObject = qualitySetting.gameObject;
                break;
            case OptionsTab.Audio:
                UICamera.selectedObject = globalVolumeSlider.gameObject;
                break;
            case OptionsTab.Game:
                ConventionModeOptions.Instance.SelectFirst();
                break;
            case OptionsTab.Controls:
                ControlOptions.Instance.SelectFirst();
                break;
        }

        StartCoroutine(HighlightFirstNextFrame());
    }

    /// <summary>
    /// Waits a frame after the selection set above, then sends it a hover so it shows as
    /// highlighted.
    /// </summary>
    private IEnumerator HighlightFirstNextFrame()
    {
        yield return null;
        UICamera.Notify(UICamera.selectedObject, "OnHover", true);
    }

    void Update()
    {
        if (!_active)
        {
            return;
        }

        // LB moves one tab back and RB one tab forward, wrapping at both ends.
        if (InputManagerController.IsLBKeyDown())
        {
            CycleTab(-1);
        }
        else if (InputManagerController.IsRBKeyDown())
        {
            CycleTab(1);
        }

        if (!ConfirmPrompt.IsActive && InputManagerController.IsStartKeyDown())
        {
            if (KeyBindingMenu.Instance.gameObject.activeSelf)
            {
                // the menu will handle the key, otherwise we'll get a
                // second IsRebindingAKey event
                return;
            }

            // On the graphics tab, Start saves rather than closes; on the other tabs it closes one
            // frame later.
            if (_tab == OptionsTab.Graphics)
            {
                AudioManager.ClickSound();
                SaveGraphicsSettings();
            }
            else
            {
                StartCoroutine(CloseNextFrame());
            }
        }

        if (!suppressCloseMenu && InputManagerController.IsEscapeKeyDown() && _active)
        {
            StartCoroutine(CloseNextFrame());
        }

        // In convention mode, the override keys flip the convention settings and reload the Lobby
        // scene so the change takes effect.
        if (PlatformUtils.ConventionMode && InputManagerController.IsConventionOverrideKeysDown())
        {
            PlatformUtils.ConventionSettings = !PlatformUtils.ConventionSettings;
            PlatformUtils.LoadLevel("Lobby");
        }
    }

    private IEnumerator CloseNextFrame()
    {
        yield return null;
        CloseMenu();
    }

    /// <summary>
    /// Works only in the lobby. It hides the profile menu, opens the window and switches to
    /// controls, and the flag makes closing return to the profile menu.
    /// </summary>
    public void OpenControlOptions()
    {
        if (_lobbyController == null) return;
        CustomiseProfile.HideMenu();
        _lobbyController.CurrentSubMenu = LobbyController.SubMenu.Options;
        Activate();
        SelectControlsTab();
        _openToControlsTab = true;
    }

    /// <summary>
    /// The pause menu version only switches tabs and sets the flag; it assumes the window is
    /// already open.
    /// </summary>
    public void ControlOptionsFromPauseMenu()
    {
        _openToControlsTab = true;
        SelectControlsTab();
    }

    /// <summary>
    /// Stores the destination, freezes the graphics items and asks to save. The save choice stays
    /// on graphics; only the discard choice goes on to the stored tab.
    /// </summary>
    private void CycleGraphicsTabCheck(OptionsTab tab)
    {
        _graphicsTabCycleToTab = tab;
        EnableGraphicsSettingsItems(false);
        _active = false;
        ConfirmPrompt.ShowPrompt(ScriptLocalization.Menu_Main_Options_Graphics_SaveChanges, SaveGraphicsSettings, CycleGraphicsTabNoSave, true);
    }

    /// <summary>
    /// Clears the dirty flag before switching, so the Select*Tab call below does not raise the
    /// prompt again.
    /// </summary>
    private void CycleGraphicsTabNoSave()
    {
        _active = true;
        _needToSaveGraphicsChange = false;
        InitialiseGraphicsValues();
        ConfirmPrompt.HidePromptKeepingFade(GetComponent<UIWidget>().depth);
        switch (_graphicsTabCycleToTab)
        {
            case OptionsTab.Graphics:
                SelectGraphicsTab();
                break;
            case OptionsTab.Audio:
                SelectAudioTab();
                break;
            case OptionsTab.Game:
                SelectGameTab();
                break;
            case OptionsTab.Controls:
                SelectControlsTab();
                break;
        }
    }

    /// <summary>
    /// With unsaved graphics edits, the prompt is shown and the destination is stored as _tab + i,
    /// before any wrap-around.
    /// </summary>
    private void CycleTab(int i)
    {
        if (_tab == OptionsTab.Graphics && _needToSaveGraphicsChange)
        {
            EnableGraphicsSettingsItems(false);
            _graphicsTabCycleToTab = _tab + i;
            _active = false;
            ConfirmPrompt.ShowPrompt(ScriptLocalization.Menu_Main_Options_Graphics_SaveChanges, SaveGraphicsSettings, CycleGraphicsTabNoSave, true);
            return;
        }
        // Wraps at both ends. For example, Controls (3) + 1 = 4 = _numTabs, which becomes
        // Graphics; Graphics - 1 = -1, which becomes Controls.
        _tab += i;
        if (_tab == (OptionsTab)_numTabs)
        {
            _tab = OptionsTab.Graphics;
        }
        else if (_tab == (OptionsTab)(-1))
        {
            _tab = (OptionsTab)(_numTabs-1);
        }
        switch (_tab)
        {
            case OptionsTab.Graphics:
                SelectGraphicsTab();
                break;
            case OptionsTab.Audio:
                SelectAudioTab();
                break;
            case OptionsTab.Game:
                SelectGameTab();
                break;
            case OptionsTab.Controls:
                SelectControlsTab();
                break;
        }
        // The tab sound plays only when the tab actually changes, not when the prompt is shown.
        GetComponent<AudioSource>().Play();
    }

    /// <summary>
    /// Has no dirty check because it stays on the graphics tab. It re-enables the graphics items
    /// and refreshes their labels.
    /// </summary>
    public void SelectGraphicsTab()
    {
        _selectedTab.SetActive(false);
        _selectedTabButton.defaultColor = tabInactiveColor;
        _selectedTabSprite.color = tabInactiveColor;

        graphicsTab.SetActive(true);
        graphicsTabButton.defaultColor = tabActiveColor;
        graphicsTabSprite.color = tabActiveColor;

        _tab = OptionsTab.Graphics;
        _selectedTab = graphicsTab;
        _selectedTabButton = graphicsTabButton;
        _selectedTabSprite = graphicsTabSprite;

        UICamera.selectedObject = qualitySetting.gameObject;
        UICamera.Notify(qualitySetting.gameObject, "OnHover", true);

        EnableGraphicsSettingsItems(true);

        qualitySetting.RefreshText();
        vsyncSetting.RefreshText();
        fullscreenSetting.RefreshText();
        ragdollSetting.RefreshText();
    }

    /// <summary>
    /// With unsaved graphics edits, this raises the save prompt and returns without switching.
    /// </summary>
    public void SelectAudioTab()
    {
        if (_needToSaveGraphicsChange)
        {
            CycleGraphicsTabCheck(OptionsTab.Audio);
            return;
        }
        _openedAudioTab = true;
        _selectedTab.SetActive(false);
        _selectedTabButton.defaultColor = tabInactiveColor;
        _selectedTabSprite.color = tabInactiveColor;

        audioTab.SetActive(true);
        audioTabButton.defaultColor = tabActiveColor;
        audioTabSprite.color = tabActiveColor;

        _tab = OptionsTab.Audio;
        _selectedTab = audioTab;
        _selectedTabButton = audioTabButton;
        _selectedTabSprite = audioTabSprite;

        UICamera.selectedObject = globalVolumeSlider.gameObject;
        UICamera.Notify(globalVolumeSlider.gameObject, "OnHover", true);
    }

    public void SelectGameTab()
    {
        if (_needToSaveGraphicsChange)
        {
            CycleGraphicsTabCheck(OptionsTab.Game);
            return;
        }
        _selectedTab.SetActive(false);
        _selectedTabButton.defaultColor = tabInactiveColor;
        _selectedTabSprite.color = tabInactiveColor;

        gameTab.SetActive(true);
        gameTabButton.defaultColor = tabActiveColor;
        gameTabSprite.color = tabActiveColor;

        _tab = OptionsTab.Game;
        _selectedTab = gameTab;
        _selectedTabButton = gameTabButton;
        _selectedTabSprite = gameTabSprite;

        // Focuses the first entry of the tab's OptionsList.
        gameTab.GetComponent<OptionsList>().SelectFirst();
    }

    public void SelectControlsTab()
    {
        if (_needToSaveGraphicsChange)
        {
            CycleGraphicsTabCheck(OptionsTab.Controls);
            return;
        }
        // The control buttons are rebuilt before the tab is shown.
        if (ControlOptions.Instance != null)
        {
            ControlOptions.Instance.InitButtons();
        }
        _selectedTab.SetActive(false);
        _selectedTabButton.defaultColor = tabInactiveColor;
        _selectedTabSprite.color = tabInactiveColor;

        controlsTab.SetActive(true);
        controlsTabButton.defaultColor = tabActiveColor;
        controlsTabSprite.color = tabActiveColor;

        _tab = OptionsTab.Controls;
        _selectedTab = controlsTab;
        _selectedTabButton = controlsTabButton;
        _selectedTabSprite = controlsTabSprite;

        controlsTab.GetComponent<OptionsList>().SelectFirst();
    }

    /// <summary>
    /// Audio values are stored on every change, so saving here only closes the window.
    /// </summary>
    public void SaveAudioSettings()
    {
        CloseMenu();
    }

    public void SaveGameSettings()
    {
        CloseMenu();
    }

    /// <summary>
    /// Applies and stores the quality level, AA, vsync, ragdoll cap and fullscreen, then applies
    /// the resolution. The resolution index itself is stored only in CompleteSaveGraphicsSettings.
    /// </summary>
    public void SaveGraphicsSettings()
    {
        if(_needToSaveGraphicsChange)
            ConfirmPrompt.HidePrompt();
        BlackDefocus.In(GetComponent<UIWidget>().depth, -1, -1, 0.6f);
        _needToSaveGraphicsChange = false;

        // The second argument lets the engine make costly changes too when switching level.
        QualitySettings.SetQualityLevel(_qualityLevelIndex, true);

        // Save settings in playerprefs
        CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.AAIndex, _aaIndex);
        CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.VSyncCount, _vsyncLevel);
        CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.RagdollCap, _ragdollCap);

        SaveOtherGraphics();

        Screen.SetResolution(Screen.resolutions[_resolutionIndex].width, Screen.resolutions[_resolutionIndex].height, _fullscreenOn);

        // The label refresh waits two frames so it reads the resolution after the change has taken
        // effect.
        StartCoroutine(RefreshOption(resolutionSetting));

        if (GameSystem.Instance != null)
        {
            UIRect.UpdateOnResizeRects();
        }

        StartCoroutine(RefreshOption(fullscreenSetting));

        if (_fullscreenOn)
        {
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.Fullscreen, 1);
        }
        else
        {
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.Fullscreen, 0);
        }

        // For example, with stored index 3 and new index 5, a 10-second countdown starts.
        // Confirming stores 5; timing out or declining restores 3. When saving from a prompt,
        // _active is false, so the change is committed without a countdown.
        if (_resolutionIndex != CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.ResolutionIndex, 0) && _active)
        {
            ConfirmPrompt.ShowCountdownPrompt(ScriptLocalization.Menu_Main_Options_Graphics_SaveResolution, 10, CompleteSaveGraphicsSettings, RevertResolutionChanges, true);
            EnableGraphicsSettingsItems(false);
            _resolutionCountdown = true;
        }
        else
        {
            CompleteSaveGraphicsSettings();
        }

        // In a running game, each player's camera gets the FOV; in the lobby, the slots are
        // refreshed a frame later instead.
        if (GameSystem.Instance != null)
        {
            foreach (Player p in GameSystem.Instance.players)
            {
                if (p == null) continue;
                p.SetCameraFOV(_fieldOfView);
            }
        }
        else if (_lobbyController != null)
        {
            StartCoroutine(_lobbyController.UpdateLobbySlotsDelayed());
        }
    }

    /// <summary>
    /// Does nothing in the editor. Otherwise it restores the stored index and finishes the save,
    /// which writes that same index back.
    /// </summary>
    private void RevertResolutionChanges()
    {
        if (Application.isEditor) return;

        int oldResolutionIndex = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.ResolutionIndex, 0);

        Screen.SetResolution(Screen.resolutions[oldResolutionIndex].width, Screen.resolutions[oldResolutionIndex].height, _fullscreenOn);
        StartCoroutine(RefreshOption(resolutionSetting));

        if (GameSystem.Instance != null)
        {
            UIRect.UpdateOnResizeRects();
        }
        _resolutionIndex = oldResolutionIndex;
        StartCoroutine(RefreshOption(resolutionSetting));

        CompleteSaveGraphicsSettings();
    }

    /// <summary>
    /// Stores the resolution index, shows the saved notice for 0.5 seconds, unfreezes the graphics
    /// items, reselects the quality widget and makes the window active again.
    /// </summary>
    private void CompleteSaveGraphicsSettings()
    {
        ConfirmPrompt.HidePromptKeepingFade(GetComponent<UIWidget>().depth);

        CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.ResolutionIndex, _resolutionIndex);

        StartCoroutine(_graphicsSavedNotification.DisplayNotification(ScriptLocalization.Menu_Main_Options_Graphics_Saved, 0.5f));
        EnableGraphicsSettingsItems(true);
        _resolutionCountdown = false;
        UICamera.selectedObject = qualitySetting.gameObject;
        UICamera.Notify(UICamera.selectedObject, "OnHover", true);
        _active = true;
    }

    /// <summary>
    /// Turns the AA index into a sample count of 2^index, with 1 treated as 0. So indexes 0, 1, 2
    /// and 3 give off, 2, 4 and 8. The vsync level is passed to the engine unchanged.
    /// </summary>
    private void SaveOtherGraphics()
    {
        int q = ((int)Mathf.Pow(2, _aaIndex));
        if (q < 2)
        {
            q = 0;
        }
        QualitySettings.antiAliasing = q;

        QualitySettings.vSyncCount = _vsyncLevel;

        SetRagdollCap();

        CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.RagdollCap, _ragdollCap);
    }

    /// <summary>
    /// A negative cap is ignored. The hard limit is about four thirds of the soft limit, cut down
    /// to a whole number: a cap of 150 gives 199, 250 gives 333, and 0 gives 0 for both.
    /// </summary>
    public void SetRagdollCap()
    {
        if (_ragdollCap < 0) return;
        Ragdoll.softRagdollLimit = _ragdollCap;
        Ragdoll.hardRagdollLimit = (int)(_ragdollCap * 1.333333333333f);
    }

    /// <summary>
    /// Steps by 50 and wraps. For example, 250 + 50 = 300 becomes 0, and 0 - 50 becomes 250 (no
    /// limit). Clearing turns on for every numeric cap and off for no limit.
    /// </summary>
    public void IncrementRagdollSetting(int i)
    {
        _ragdollCap += i * 50;

        if (_ragdollCap > RagdollNoLimit)
        {
            _ragdollCap = 0;
        }
        else if (_ragdollCap < 0)
        {
            _ragdollCap = RagdollNoLimit;
        }

        UseRagdollClearing = _ragdollCap != RagdollNoLimit;
    }

    /// <summary>
    /// The no-limit marker shows as localised text; other caps show as plain numbers.
    /// </summary>
    public string GetRagdollSettingValue()
    {
        if (_ragdollCap == RagdollNoLimit)
        {
            return ScriptLocalization.Menu_Graphics_RagdollNoLimit;
        }
        return _ragdollCap.ToString();
    }

    /// <summary>
    /// Only levels 0 to 3 have names. Any other index returns the previous qualityLevelName, which
    /// starts as "Normal".
    /// </summary>
    public string GetQualityLevel()
    {
        switch (_qualityLevelIndex)
        {
            case 0:
                qualityLevelName = ScriptLocalization.Menu_Main_Options_Graphics_Quality_VeryLow;
                break;
            case 1:
                qualityLevelName = ScriptLocalization.Menu_Main_Options_Graphics_Quality_Low;
                break;
            case 2:
                qualityLevelName = ScriptLocalization.Menu_Main_Options_Graphics_Quality_Normal;
                break;
            case 3:
                qualityLevelName = ScriptLocalization.Menu_Main_Options_Graphics_Quality_High;
                break;
        }
        return qualityLevelName;
    }

    /// <summary>
    /// Wraps through 0 to 3, so 3 + 1 becomes 0 and 0 - 1 becomes 3.
    /// </summary>
    public void IncrementQualityLevel(int i)
    {
        _needToSaveGraphicsChange = true;
        _qualityLevelIndex += i;
        if (_qualityLevelIndex > 3)
        {
            _qualityLevelIndex = 0;
        }
        else if (_qualityLevelIndex < 0)
        {
            _qualityLevelIndex = 3;
        }
    }

    public void IncrementAALevel(int i)
    {
        _needToSaveGraphicsChange = true;
        _aaIndex += i;
        if (_aaIndex > 3)
        {
            _aaIndex = 0;
        }
        else if (_aaIndex < 0)
        {
            _aaIndex = 3;
        }
    }

    /// <summary>
    /// Uses the same mapping as SaveOtherGraphics, so the label reads "0X", "2X", "4X" or "8X".
    /// </summary>
    public string GetAALevel()
    {
        int i = ((int)Mathf.Pow(2, _aaIndex));
        if (i < 2)
        {
            i = 0;
        }
        return "" + i + "X";
    }

    /// <summary>
    /// Wraps through 0 to 2: off, every vblank, every second vblank.
    /// </summary>
    public void IncrementVsync(int i)
    {
        _needToSaveGraphicsChange = true;
        _vsyncLevel += i;
        if (_vsyncLevel > 2)
        {
            _vsyncLevel = 0;
        }
        else if (_vsyncLevel < 0)
        {
            _vsyncLevel = 2;
        }
    }

    public string GetVsync()
    {
        string returnString = "";
        switch (_vsyncLevel)
        {
            case 0:
                returnString = ScriptLocalization.Menu_Main_Options_Graphics_VSync_Off;
                break;
            case 1:
                returnString = ScriptLocalization.Menu_Main_Options_Graphics_VSync_EveryVBlank;
                break;
            case 2:
                returnString = ScriptLocalization.Menu_Main_Options_Graphics_VSync_EveryOther;
                break;
        }
        return returnString;
    }

    /// <summary>
    /// The step is ignored; any press flips fullscreen, and it only takes effect on save.
    /// </summary>
    public void IncrementFullscreen(int i)
    {
        _needToSaveGraphicsChange = true;

        _fullscreenOn = !_fullscreenOn;
    }

    /// <summary>
    /// The shortcut stores the new flag at once, with no save step, and refreshes the label when an
    /// instance exists. The screen mode is not changed here.
    /// </summary>
    public static void IncrementFullscreenFromShortcut()
    {
        _fullscreenOn = !_fullscreenOn;

        if (_fullscreenOn)
        {
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.Fullscreen, 1);
        }
        else
        {
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.Fullscreen, 0);
        }
        if (_instance != null)
            _instance.fullscreenSetting.RefreshText();
    }

    public string GetFullscreenValue()
    {
        return _fullscreenOn ? ScriptLocalization.Menu_Main_Options_Graphics_Fullscreen_Full : ScriptLocalization.Menu_Main_Options_Graphics_Fullscreen_Windowed;
    }

    /// <summary>
    /// Wraps within the available resolutions. For example, with 4 entries, index 3 + 1 becomes 0
    /// and 0 - 1 becomes 3.
    /// </summary>
    public void IncrementResolution(int i)
    {
        _needToSaveGraphicsChange = true;
        int resokutions = Screen.resolutions.Length;
        _resolutionIndex += i;
        if (_resolutionIndex >= resokutions)
        {
            _resolutionIndex = 0;
        }
        else if (_resolutionIndex < 0)
        {
            _resolutionIndex = resokutions - 1;
        }
    }

    /// <summary>
    /// Waits two frames before redrawing the label, so it shows the screen state after a resolution
    /// or fullscreen change.
    /// </summary>
    private IEnumerator RefreshOption(OptionListSetting optionListSetting)
    {
        yield return null;
        yield return null;
        optionListSetting.RefreshText();
    }

    public string GetResolutionValue()
    {
        if (Screen.resolutions.Length == 0)
        {
            return "N/A";
        }
        return "" + Screen.resolutions[_resolutionIndex].width + "x" + Screen.resolutions[_resolutionIndex].height;
    }

    /// <summary>
    /// Reads the four volumes from prefs again, applies them through the setters (which also store
    /// them), and moves the sliders to match.
    /// </summary>
    public void InitAudioPrefsAfterAssigningPrimaryUser()
    {
        print("Init audio after assigning primary user!");
        SetGlobalVolume(CustomPlayerPrefs.GetFloat(CustomPlayerPrefs.Setting.GlobalVolume, 0.75f));
        SetSfxVolume(CustomPlayerPrefs.GetFloat(CustomPlayerPrefs.Setting.SfxVolume, 1f));
        SetMusicVolume(CustomPlayerPrefs.GetFloat(CustomPlayerPrefs.Setting.MusicVolume, 1f));
        SetAnnouncerVolume(CustomPlayerPrefs.GetFloat(CustomPlayerPrefs.Setting.AnnouncerVolume, 1f));

        globalVolumeSlider.settingValue = _globalVolume;
        globalVolumeSlider.RefreshSlider();
        sfxSlider.settingValue = _sfxVolume;
        sfxSlider.RefreshSlider();
        musicSlider.settingValue = _musicVolume;
        musicSlider.RefreshSlider();
        announcerSlider.settingValue = _announcerVolume;
        announcerSlider.RefreshSlider();

        if (AudioManager.Instance != null)
        {
            // Clearing the flag makes EnsureLoaded read every lazy setting again, not just the
            // announcer. The announcer is then applied to the AudioManager's component.
            _hasLoaded = false;
            EnsureLoaded();
            Announcer a = AudioManager.Instance.GetComponent<Announcer>();
            if (a != null)
                a.SetAnnouncer(_announcer);
            announcerSetting.RefreshText();
            print("re init announcer");
        }
    }

    /// <summary>
    /// Clamps to the range 0 to 1, then applies and stores the value at once. For example, 0.95 +
    /// 0.1 gives 1.
    /// </summary>
    public void IncrementGlobalVolume(float i)
    {
        _globalVolume += i;
        if (_globalVolume >= 1)
        {
            _globalVolume = 1;
        }
        else if (_globalVolume < 0)
        {
            _globalVolume = 0;
        }
        AudioListener.volume = _globalVolume;
        CustomPlayerPrefs.SetFloat(CustomPlayerPrefs.Setting.GlobalVolume, _globalVolume);
    }

    /// <summary>
    /// Unlike the increment, this does not clamp; it clicks only after the audio tab has been
    /// opened and while CurrentController is set.
    /// </summary>
    public void SetGlobalVolume(float n)
    {
        _globalVolume = n;
        CustomPlayerPrefs.SetFloat(CustomPlayerPrefs.Setting.GlobalVolume, _globalVolume);
        AudioListener.volume = _globalVolume;
        if (_openedAudioTab && InputManagerController.CurrentController)
        {
            AudioManager.ClickSound();
        }
    }

    public void IncrementMusicVolume(float i)
    {
        _musicVolume += i;
        if (_musicVolume >= 1)
        {
            _musicVolume = 1;
        }
        else if (_musicVolume < 0)
        {
            _musicVolume = 0;
        }

        CustomPlayerPrefs.SetFloat(CustomPlayerPrefs.Setting.MusicVolume, _musicVolume);
        AudioManager.Instance.SetVolume(_musicVolume);
    }

    public void SetMusicVolume(float n)
    {
        _musicVolume = n;
        CustomPlayerPrefs.SetFloat(CustomPlayerPrefs.Setting.MusicVolume, _musicVolume);
        AudioManager.Instance.SetVolume(_musicVolume);
    }

    public void IncrementSfxVolume(float i)
    {
        _sfxVolume += i;
        if (_sfxVolume >= 1)
        {
            _sfxVolume = 1;
        }
        else if (_sfxVolume < 0)
        {
            _sfxVolume = 0;
        }
        CustomPlayerPrefs.SetFloat(CustomPlayerPrefs.Setting.SfxVolume, _sfxVolume);
        AudioManager.Instance.SetSfxVolume(_sfxVolume);
        // After the audio tab has been opened, plays the killConfirmed clip as a sample at the new
        // sfx level.
        if (_openedAudioTab && InputManagerController.CurrentController && AudioManager.Instance != null)
        {
            AudioManager.PlayClip(AudioManager.Instance.killConfirmed, AudioManager.ClipType.Sfx, 1, 1);
        }
    }

    public void SetSfxVolume(float n)
    {
        _sfxVolume = n;
        CustomPlayerPrefs.SetFloat(CustomPlayerPrefs.Setting.SfxVolume, _sfxVolume);
        AudioManager.Instance.SetSfxVolume(_sfxVolume);
    }

    public void IncrementAnnouncerVolume(float i)
    {
        _announcerVolume += i;
        if (_announcerVolume >= 1)
        {
            _announcerVolume = 1;
        }
        else if (_announcerVolume < 0)
        {
            _announcerVolume = 0;
        }
        CustomPlayerPrefs.SetFloat(CustomPlayerPrefs.Setting.AnnouncerVolume, _announcerVolume);
        Announcer.volume = _announcerVolume;
    }

    public void SetAnnouncerVolume(float n)
    {
        _announcerVolume = n;
        CustomPlayerPrefs.SetFloat(CustomPlayerPrefs.Setting.AnnouncerVolume, _announcerVolume);
        Announcer.volume = _announcerVolume;
    }

    /// <summary>
    /// For example, announcer 2 shows the localised name of voicePacks[1].
    /// </summary>
    public string AnnouncerSettingValue()
    {
        if (_announcer == 0)
        {
            return ScriptLocalization.Menu_Main_Options_Game_RandomAnnouncer;
        }
        return LocalizationManager.GetTermTranslation(_announcerManager.voicePacks[_announcer - 1].name);
    }

    /// <summary>
    /// Cycles through voicePacks.Length + 1 values, with 0 meaning random. For example, with 3
    /// packs, 3 + 1 = 4 becomes 0 and 0 - 1 becomes 3. The result is stored and applied to the
    /// AudioManager's Announcer.
    /// </summary>
    public void IncrementAnnouncer(int i)
    {
        _announcer += i;
        if (_announcer > _announcerManager.voicePacks.Length)
        {
            _announcer -= (_announcerManager.voicePacks.Length + 1);
        }
        if (_announcer < 0)
        {
            _announcer += (_announcerManager.voicePacks.Length + 1);
        }

        AnnouncerVoice = _announcer;

        if (AudioManager.Instance != null)
        {
            Announcer a = AudioManager.Instance.GetComponent<Announcer>();
            if (a != null)
                a.SetAnnouncer(AnnouncerVoice);
        }
    }

    /// <summary>
    /// Loads lazily; the setter stores the value at once.
    /// </summary>
    public static int AnnouncerVoice
    {
        get
        {
            EnsureLoaded();
            return _announcer;
        }
        set
        {
            EnsureLoaded();
            _announcer = value;
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.Announcer, _announcer);
        }
    }

    /// <summary>
    /// Moves in 5-degree steps, clamped between 50 and 110 rather than wrapping. The value is
    /// stored at once, but player cameras change only in SaveGraphicsSettings. For example, a
    /// stored 40 plus one step gives 45, which clamps to 50.
    /// </summary>
    private void IncrementFOV(int i)
    {
        _fieldOfView += i * 5;
        if (_fieldOfView > 110)
        {
            _fieldOfView = 110;
        }
        else if (_fieldOfView < 50)
        {
            _fieldOfView = 50;
        }
        FieldOfView = _fieldOfView;
    }

    private string FOVValue()
    {
        return "" + _fieldOfView;
    }

    /// <summary>
    /// Clears the confirm prompt's on-close action one frame later, through a coroutine.
    /// </summary>
    public void ResetConfirmPromptOnClose()
    {
        StartCoroutine(ResetConfirmPromptOnCloseDelayed());
    }

    private IEnumerator ResetConfirmPromptOnCloseDelayed()
    {
        yield return null;
        ConfirmPrompt.SetOnCloseAction(null);
    }
}
