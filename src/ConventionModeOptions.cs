/*
 * Keeps the game's option values in static fields that EnsureLoaded reads lazily from
 * CustomPlayerPrefs on first access, and every property setter except Language writes its value
 * straight back. Some setters also push the change into live scene objects, such as the lobby chat
 * box, a colourblind texture switcher or the death messenger. The instance, an OptionsList, builds
 * a menu in InitList whose callbacks go through these properties. A language step moves _language,
 * SaveLanguageChange commits it, the static UpdateLanguage applies it and refreshes translated
 * text across many systems, and the list is rebuilt. Clearing _hasLoaded makes the next access
 * re-read every stored value.
 */
using System;
using System.Collections;

using I2.Loc;

using UnityEngine;

public class ConventionModeOptions : OptionsList
{
    /// <summary>
    /// Set by Awake only for the first instance; InitSettings checks it before loading.
    /// </summary>
    public static ConventionModeOptions Instance;
    
    /// <summary>
    /// Guard for EnsureLoaded; while false, the next property access re-reads all stored values and
    /// replaces whatever is in the static fields, including an uncommitted _language.
    /// </summary>
    private static bool _hasLoaded;
    private static bool _useConventionMode;
    private static ScreenSplitStyle _screenSplit;
    private static bool _colorblindMode;
    private static bool _showPlayerNames;
    private static bool _screenShake;
    private static bool _useXInput;
    private static bool _useRumble;
    private static bool _disableTextChat;
    private static bool _mouseLookInversion;
    private static float _mouseSensitivity;
    /// <summary>
    /// Index into LocalizationManager.Sources[0].mLanguages; IncrementLanguage moves it before
    /// SaveLanguageChange commits it.
    /// </summary>
    private static int _language;
    /// <summary>
    /// Set by IncrementLanguage and cleared by InitList; SaveLanguageChange does nothing while it
    /// is false.
    /// </summary>
    private static bool _hasChangedLanguage;
    /// <summary>
    /// True for three frames after a language step, so IncrementLanguage ignores further input
    /// meanwhile.
    /// </summary>
    private bool _changingLanguage;
    private static KeyboardPreset _keyboardPreset;
    /// <summary>
    /// Assigned by InitList only when PlatformUtils.ConventionSettings is off; RefreshLanguage
    /// checks it for null before refreshing its text.
    /// </summary>
    public static OptionListSetting languageSetting;
    private static bool _useEnglishKillMessages;
    /// <summary>
    /// Reset by InitList, so the first ToggleQuickplayMode call after the list is built does not
    /// clear the lobby.
    /// </summary>
    private bool _quickPlaySetOnce;
    private GameObject controlSettingsButton;
    /// <summary>
    /// Cleared in Awake and set once InitList has built the list.
    /// </summary>
    public static bool initialised;

	/// <summary>
	/// False only in offline, non-training play with convention mode on: ConventionMode true,
	/// useMultiplayer false and trainingMode false give !(true) = false, while any online or
	/// training session keeps progression on.
	/// </summary>
	public static bool UseLevelProgression => !(ConventionMode && !OnlineMenu.useMultiplayer && !LobbyController.trainingMode);
    /// <summary>
    /// Like the other properties below, both accessors call EnsureLoaded first, so a value set
    /// before the first read is not overwritten by a later lazy load; the setter stores the boolean
    /// as 1 or 0.
    /// </summary>
    public static bool ConventionMode
    {
        get
        {
            EnsureLoaded();
            return _useConventionMode;
        }
        set
        {
            EnsureLoaded();
            _useConventionMode = value;
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.ConventionMode, _useConventionMode ? 1 : 0);
        }
    }

    public static int Language
    {
        get
        {
            EnsureLoaded();
            return _language;
        }
        // Only the field changes here; SaveLanguageChange persists the language by name under
        // I2Language.
        set
        {
            EnsureLoaded();
            _language = value;
        }
    }

    public static bool DisableTextChat
    {
        get
        {
            EnsureLoaded();
            return _disableTextChat;
        }
        set
        {
            EnsureLoaded();
            _disableTextChat = value;
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.DisableTextChat, _disableTextChat ? 1 : 0);
			// The chat box's parent object is shown or hidden only while in a room and when the
			// lobby and its chat box exist; otherwise only the stored value changes.
			if (LobbyController.Instance != null && LobbyController.Instance.lobbyChatbox != null && NetworkManager.InRoom)
			{
                LobbyController.Instance.lobbyChatbox.transform.parent.gameObject.SetActive(!value);
			}
        }
    }

    public static bool ShowPlayerNames
    {
        get
        {
            EnsureLoaded();
            return _showPlayerNames;
        }
        set
        {
            EnsureLoaded();
            _showPlayerNames = value;
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.ShowPlayerNames, _showPlayerNames ? 1 : 0);
        }
    }

    public static ScreenSplitStyle ScreenSplit
    {
        get
        {
            EnsureLoaded();
            return _screenSplit;
        }
        set
        {
            EnsureLoaded();
            _screenSplit = value;
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.ScreenSplit, (int)_screenSplit);
        }
    }

    public static bool ColorblindMode
    {
        get
        {
            EnsureLoaded();
            return _colorblindMode;
        }
        set
        {
            EnsureLoaded();
            _colorblindMode = value;
            
            // Only the first ColourBlindTextureSwitch found in the scene is updated; with none
            // found, the value is just stored.
            var activeSwitcher = FindObjectOfType<ColourBlindTextureSwitch>();
            if (activeSwitcher != null)
            {
                activeSwitcher.SetColorblind(_colorblindMode);
            }

            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.ColorblindMode, _colorblindMode ? 1 : 0);
        }
    }

    public static bool ScreenShake
    {
        get
        {
            EnsureLoaded();
            return _screenShake;
        }
        set
        {
            EnsureLoaded();
            _screenShake = value;
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.ScreenShake, _screenShake ? 1 : 0);
        }
    }

    public static bool MouseLookInverted
    {
        get
        {
            EnsureLoaded();
            return _mouseLookInversion;
        }
        set
        {
            EnsureLoaded();
            _mouseLookInversion = value;
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.MouseLookInversion, _mouseLookInversion ? 1 : 0);
        }
    }

    public static float MouseSensitivity
    {
        get
        {
            EnsureLoaded();
            return _mouseSensitivity;
        }
        set
        {
            EnsureLoaded();
            _mouseSensitivity = value;
            CustomPlayerPrefs.SetFloat(CustomPlayerPrefs.Setting.MouseSensitivity, _mouseSensitivity);
        }
    }

    public static bool UseEnglishKillMessages
    {
        get { EnsureLoaded(); return _useEnglishKillMessages; }
        set
        {
            EnsureLoaded();
            _useEnglishKillMessages = value;
            // Lets an existing death messenger pick its message language at once.
            if (DeathMessenger.Instance != null)
                DeathMessenger.Instance.CheckKillMessageType();
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.UseEnglishKillMessages, _useEnglishKillMessages ? 1 : 0);
        }
    }

    public static bool UseXInput
    {
        get
        {
            EnsureLoaded();
            return _useXInput;
        }
        set
        {
            EnsureLoaded();
            _useXInput = value;
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.UseXInput, _useXInput ? 1 : 0);
        }
    }

    public static bool UseRumble
    {
        get
        {
            EnsureLoaded();
            return _useRumble;
        }
        set
        {
            EnsureLoaded();
            _useRumble = value;
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.UseRumble, _useRumble ? 1 : 0);
        }
    }

    public static KeyboardPreset CurrentKeyboardPreset
    {
        get
        {
            EnsureLoaded();
            return _keyboardPreset;
        }
        set
        {
            EnsureLoaded();
            _keyboardPreset = value;
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.KeyboardPreset, (int)_keyboardPreset);
        }
    }

    /// <summary>
    /// Does no work and reports that the menu may close.
    /// </summary>
    public bool CloseMenu()
    {
        return true;
    }

    /// <summary>
    /// Forces a reload but loads at once only when an instance exists; otherwise the next property
    /// access does the loading.
    /// </summary>
    public static void InitSettings()
	{
        print("Init convention mode settings!");
		_hasLoaded = false;
		if (Instance != null)
            EnsureLoaded();
        else
            Debug.Log("Error: Convention Mode Settings not ready to be init'd");
    }

    /// <summary>
    /// Defaults when nothing is stored: convention mode, colourblind mode, player names, inverted
    /// look, disabled chat and English kill messages are off; screen shake, XInput and rumble are
    /// on; split is Horizontal, sensitivity 1 and the preset Wasd. The language index comes from
    /// the localization manager, not from stored values.
    /// </summary>
    private static void EnsureLoaded()
    {
        if (!_hasLoaded)
        {
            _useConventionMode = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.ConventionMode, 0) == 1;
            _language = LocalizationManager.IndexOfCurrentLanguage;
            _screenSplit = (ScreenSplitStyle)CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.ScreenSplit, (int)ScreenSplitStyle.Horizontal);
            _colorblindMode = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.ColorblindMode, 0) == 1;
            _showPlayerNames = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.ShowPlayerNames, 0) == 1;
            _screenShake = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.ScreenShake, 1) == 1;
            _useXInput = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.UseXInput, 1) == 1;
            _useRumble = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.UseRumble, 1) == 1;
            _mouseLookInversion = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.MouseLookInversion, 0) == 1;
            _disableTextChat = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.DisableTextChat, 0) == 1;
            _mouseSensitivity = CustomPlayerPrefs.GetFloat(CustomPlayerPrefs.Setting.MouseSensitivity, 1f);
            _useEnglishKillMessages = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.UseEnglishKillMessages, 0) == 1;
            
            // When the "MainMenu" scene cannot be loaded, convention mode is forced on in memory
            // without being saved.
            if (!Application.CanStreamedLevelBeLoaded("MainMenu"))
            {
                Debug.LogWarning("Couldn't load mainMenu");
                _useConventionMode = true;
            }

            _keyboardPreset = (KeyboardPreset)CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.KeyboardPreset, (int)KeyboardPreset.Wasd);

            _hasLoaded = true;
        }
    }

	/// <summary>
	/// Scans the first source's languages for the current language name; when nothing matches,
	/// _language keeps its old value.
	/// </summary>
	private void InitialiseLanguage()
    {
        string currentLanguage = LocalizationManager.CurrentLanguage;
        for (int i = 0; i < LocalizationManager.Sources[0].mLanguages.Count; i++)
        {
            if (LocalizationManager.Sources[0].mLanguages[i].Name == currentLanguage)
            {
                _language = i;
            }
        }
    }

    /// <summary>
    /// Re-reads the current language index and, if the language setting exists, redraws its label.
    /// </summary>
    public void RefreshLanguage()
	{
		InitialiseLanguage();
        if (languageSetting != null)
            languageSetting.RefreshText();
	}

	/// <summary>
	/// Only the first instance becomes Instance, and initialised stays false until InitList runs.
	/// </summary>
	protected override void Awake() {
		if (Instance == null)
		{
			Instance = this;
		}
		base.Awake();
        initialised = false;
    }

    /// <summary>
    /// Drops the cached values and reloads them from storage at once.
    /// </summary>
    public void InvalidateLoadedGameOptions()
    {
        _hasLoaded = false;
        EnsureLoaded();
    }

    /// <summary>
    /// Rebuilds the option list from scratch; which rows appear depends on whether the pause screen
    /// is open, on PlatformUtils.ConventionSettings and on whether the current language is English.
    /// </summary>
    public void InitList()
    {
        if (HasSlots())
            ClearAll();

        _quickPlaySetOnce = false;

        InitialiseLanguage();

        // The convention mode checkbox is offered only outside the pause screen and when
        // convention settings are off.
        if (PauseScreen.Instance == null && !PlatformUtils.ConventionSettings)
        {
            AddCheckbox(ScriptLocalization.Menu_Main_Options_Game_ConventionMode, ToggleQuickplayMode, ConventionMode);
        }
        // The shown value is the translation of a term built from the enum name, e.g.
        // "ScreenSplitType_Horizontal" for Horizontal.
        AddSetting(ScriptLocalization.Futureproof_TwoPlayerSplit, IncrementScreenSplit, () => { return LocalizationManager.GetTermTranslation("ScreenSplitType_" + ScreenSplit); });
        AddCheckbox(ScriptLocalization.Futureproof_PlayerNames, TogglePlayerNames, ShowPlayerNames);
        AddCheckbox(ScriptLocalization.Futureproof_ColorblindMode, on => ColorblindMode = on, ColorblindMode);
        AddCheckbox(ScriptLocalization.Futureproof_Screenshake, on => ScreenShake = on, ScreenShake);
        AddCheckbox(ScriptLocalization.Menu_Game_Setting_DisableTextChat, on => DisableTextChat = on, DisableTextChat);
        if (!PlatformUtils.ConventionSettings)
            languageSetting = AddSetting(ScriptLocalization.Futureproof_Language, IncrementLanguage, LanguageName);
        // Only non-English players are offered English kill messages.
        if (!LocalizationManager.IsEnglish)
            AddCheckbox(ScriptLocalization.Menu_Options_GameSetting_UseEnglishKillMessages, on => UseEnglishKillMessages = on, UseEnglishKillMessages);
        // Cleared here so the rebuild inside SaveLanguageChange does not leave a pending change
        // behind.
        _hasChangedLanguage = false;
        MouseControl.DisableMouse();
        initialised = true;
    }

    /// <summary>
    /// Stores the new mode; from the second call after InitList onward, in an active offline lobby,
    /// it also unslots every player and clears the ignored controller list.
    /// </summary>
    private void ToggleQuickplayMode(bool on)
    {
        ConventionMode = on;

        if (_quickPlaySetOnce && LobbyController.Instance != null && LobbyController.Instance.gameObject.activeSelf && !OnlineMenu.useMultiplayer)
        {
            LobbyController.Instance.UnslotAllPlayers();
            InputManagerController.ignoreControllers.Clear();
		}

		_quickPlaySetOnce = true;
    }

	/// <summary>
	/// Stores the choice and, while a game system exists, rebuilds the player screens.
	/// </summary>
	private void TogglePlayerNames(bool on)
	{
		ShowPlayerNames = on;

		if (GameSystem.Instance != null)
		{
			GameUIManager.Instance.ReInitScreens();
		}
	}

    /// <summary>
    /// Steps through the three split styles with wraparound: Vertical (0) with i = -1 gives -1 and
    /// wraps to HorizontalFull, and HorizontalFull (2) with i = 1 gives 3 and wraps to Vertical.
    /// Screens are rebuilt while a game system exists.
    /// </summary>
    private void IncrementScreenSplit(int i)
    {
        var split = ScreenSplit;
        split += i;
        if ((int)split < 0)
        {
            split = ScreenSplitStyle.HorizontalFull;
        }
        if ((int)split > 2)
        {
            split = ScreenSplitStyle.Vertical;
        }
        ScreenSplit = split;

        if (GameSystem.Instance != null)
        {
            GameUIManager.Instance.ReInitScreens(true);
        }
    }
    
    /// <summary>
    /// Moves to the next or previous language with wraparound, skipping any name containing
    /// "Australia" or "Swedish"; with five languages, index 4 plus 1 becomes 0. Calls during the
    /// three-frame block are ignored.
    /// </summary>
    private void IncrementLanguage(int i)
    {
        if (_changingLanguage)
        {
            return;
        }
        do
        {
            _language += i;
            if (_language > LocalizationManager.Sources[0].mLanguages.Count - 1)
            {
                _language = 0;
            }
            else if (_language < 0)
            {
                _language = LocalizationManager.Sources[0].mLanguages.Count - 1;
            }
        }
        while (LocalizationManager.Sources[0].mLanguages[_language].Name.Contains("Australia") || LocalizationManager.Sources[0].mLanguages[_language].Name.Contains("Swedish"));
            
        // Marks the change so SaveLanguageChange commits it straight away.
        _hasChangedLanguage = true;
        SaveLanguageChange();
        StartCoroutine(BlockChangingLanguage());
    }

    /// <summary>
    /// Holds _changingLanguage for three frames, then releases it.
    /// </summary>
    private IEnumerator BlockChangingLanguage()
    {
        _changingLanguage = true;
        yield return null;
        yield return null;
        yield return null;
        _changingLanguage = false;
    }

    /// <summary>
    /// Commits a pending language step: stores the index, applies the language everywhere, rebuilds
    /// the list in the new language, reselects the language row and persists the language name.
    /// </summary>
    public void SaveLanguageChange()
    {
        if (_hasChangedLanguage)
        {
            Language = _language;
            UpdateLanguage(_language);
            // ClearAll runs before InitList so the rebuilt slots carry the new translations;
            // InitList also clears _hasChangedLanguage.
            ClearAll();
            InitList();
            // Keeps focus on the language row after the rebuild.
            UICamera.selectedObject = languageSetting.gameObject;
            CustomPlayerPrefs.SetString(CustomPlayerPrefs.Setting.I2Language, LocalizationManager.Sources[0].mLanguages[_language].Name);
            print("SAVE LANGUAGE TO " + LocalizationManager.Sources[0].mLanguages[_language].Name);
        }
    }

    /// <summary>
    /// Sets the I2 current language from an index, then clears cached menus and calls refresh hooks
    /// on each live object found that shows translated text.
    /// </summary>
    public static void UpdateLanguage(int language = -1)
    {
        // With -1 the saved name is looked up; if it isn't found, the current language is kept,
        // or the first language if that has no index either.
        if (language == -1)
        {
            string savedLanguage = CustomPlayerPrefs.GetString(CustomPlayerPrefs.Setting.I2Language, LocalizationManager.CurrentLanguage);
            for (int i = 0; i < LocalizationManager.Sources[0].mLanguages.Count; i++)
            {
                LanguageData possibleLanguage = LocalizationManager.Sources[0].mLanguages[i];
                if (possibleLanguage.Name == savedLanguage)
                {
                    language = i;
                    break;
                }
            }
            if (language == -1)
            {
                language = Mathf.Max(0, LocalizationManager.IndexOfCurrentLanguage);
            }
        }

        // The index must lie within the first source's language list.
        LocalizationManager.CurrentLanguage = LocalizationManager.Sources[0].mLanguages[language].Name;

        // These flags make the affected menus and lists rebuild with new text the next time they
        // are used.
        GameModeList.invalidateGamemodes = true;
        
        if (OnlineMenu.Instance != null)
        {
            OnlineMenu.Instance.SetOnlineLobbyLabels();
        }

        LobbyGameSettings.RefreshForTranslation();

        Profile.RefreshDefaultProfileNames();
        GraphicsOptions.Instance.RefreshForTranslation();
        LobbyWeaponSwitch.initialised = false;
        LobbyMapSwitch.initialised = false;
        BotSettings.initialised = false;
        OnlineOptions.initialised = false;
        ControlOptions.initialised = false;

        LobbyController.RefreshBotNamesForTranslation();
        
        if (LobbyController.Instance != null)
        {
            LobbyController.Instance.RefreshForTranslation();
            LobbyController.Instance.lobbySlots.UpdateNameFontForAll();
            foreach (LobbyPlayerSlot slot in FindObjectsOfType<LobbyPlayerSlot>())
            {
                slot.tutorialTextInitialised = false;
            }
        }
        
        if (MainMenuController.Instance != null)
        {
            MainMenuController.Instance.RefreshForTranslation();
        }

        if (PauseScreen.Instance != null)
        {
            PauseScreen.Instance.RefreshLabels();
        }
        
        if (DeathMessenger.Instance != null)
        {
            DeathMessenger.Instance.CheckKillMessageType();
        }

        if (SpecialXPDayController.Instance != null)
        {
            SpecialXPDayController.Instance.DisplayMessage();
        }

        foreach (MurderMysteryClues mm in FindObjectsOfType<MurderMysteryClues>())
        {
            mm.RefreshTextForTranslation();
        }

        foreach (WeaponSwitchPanel wp in FindObjectsOfType<WeaponSwitchPanel>())
        {
            wp.RefreshTextForTranslation();
        }

        foreach (PlayerGameScreen pg in FindObjectsOfType<PlayerGameScreen>())
        {
            pg.RefreshTextForTranslation();
        } 
    }

    /// <summary>
    /// Label for the language row: "English (Australia)" shows a fixed label, and any other
    /// language shows the current translation of the language-name term.
    /// </summary>
    private string LanguageName()
    {
        string fullname = LocalizationManager.Sources[0].mLanguages[_language].Name;
        if (fullname == "English (Australia)")
        {
            return "Debug Langauge";
        }
        return LocalizationManager.GetTermTranslation("Language_CurrentLanguageName");
    }

    /// <summary>
    /// Returns the On or Off label for convention mode.
    /// </summary>
    private string SettingValue()
    {
        return ConventionMode ? ScriptLocalization.Menu_GameSettings_On : ScriptLocalization.Menu_GameSettings_Off;
    }

    /// <summary>
    /// Flips convention mode whatever the step. Turning it on disables the mouse. Turning it off
    /// ends mouse convention handling and enables mouse input on the first UICamera found.
    /// </summary>
    private void IncrementMode(int i)
    {
        ConventionMode = !ConventionMode;
        if (ConventionMode)
        {
            MouseControl.DisableMouse();
        }
        else
        {
            MouseControl.EndConventionMode();
            FindObjectOfType<UICamera>().useMouse = true;
        }
    }

    /// <summary>
    /// WSAD is an alias with the same value as Wasd, so the distinct presets are 0 to 3 and Count
    /// equals 4; values are stored as int.
    /// </summary>
    public enum KeyboardPreset : int
    {
        Wasd,
        WSAD = Wasd,
        Ijkl,
        Zqsd,
        Custom,
        Count
    }
    /// <summary>
    /// Stored as int; IncrementScreenSplit relies on the values running from 0 to 2.
    /// </summary>
    public enum ScreenSplitStyle : int
    {
        Vertical,
        Horizontal,
        HorizontalFull
    }
}
