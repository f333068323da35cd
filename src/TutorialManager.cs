/*
 * Decides which lobby hint bubble to show and remembers which hints are still pending between
 * sessions. Awake loads one show flag per Tutorial value and the lobby entry count from
 * CustomPlayerPrefs into static state. PrepareTutorial and DismissTutorial later save those flags,
 * and OnDestroy saves the count. TrackLobbyUsage raises bot and lobby settings hints as the player
 * keeps returning to the lobby. The lobby calls the ShowTutorials methods, which pick at most one
 * pending hint by priority, and ShowTutorial anchors the single shared bubble next to the matching
 * button and fades it in.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Count is not a tutorial; loops use it as the number of real values.
    /// </summary>
    public enum Tutorial
    {
        Mutators = 0,
        LobbySettings = 1,
        BotSettings = 2,
        ControlSchemes = 3,
        PlayerSettings = 4,
        Count = 5
    }

    public static TutorialManager Instance;

    public UISprite tutorialWidget;
    public UILabel tutorialLabel;

    public TweenAlpha tweenAlpha;

    public GameObject gameSettingsButton;
    public GameObject mutatorsButton;
    public GameObject playerSettingsButton;
    public GameObject botSettingsButton;
    public GameObject lobbySettingsButton;

    protected void Awake()
    {
        Instance = this;
        tutorialWidget.gameObject.SetActive(false);

        for (int i = 0; i < (int) Tutorial.Count; i++)
        {
            Tutorial tutorial = (Tutorial) i;
            // Only a stored 1 marks a tutorial as pending; a missing setting defaults to 0, which
            // means not shown.
            tutorialsToShow[tutorial] = CustomPlayerPrefs.GetInt(GetSettingFromTutorial(tutorial), 0) == 1;
        }

        _timesEnteredLobby = CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.Tutorial_TimesEnteredLobby, 0);
    }

    /// <summary>
    /// Maps each tutorial to its show flag setting; Count or an unknown value falls back to the
    /// lobby settings flag.
    /// </summary>
    private static CustomPlayerPrefs.Setting GetSettingFromTutorial(Tutorial tutorial)
    {
        switch (tutorial)
        {
            case Tutorial.Mutators:
                return CustomPlayerPrefs.Setting.ShowTutorial_Mutators;
            case Tutorial.LobbySettings:
                return CustomPlayerPrefs.Setting.ShowTutorial_LobbySettings;
            case Tutorial.BotSettings:
                return CustomPlayerPrefs.Setting.ShowTutorial_BotSettings;
            case Tutorial.ControlSchemes:
                return CustomPlayerPrefs.Setting.ShowTutorial_ControlSchemes;
            case Tutorial.PlayerSettings:
                return CustomPlayerPrefs.Setting.ShowTutorial_PlayerSettings;
        }

        return CustomPlayerPrefs.Setting.ShowTutorial_LobbySettings;
    }

    protected void OnDestroy()
    {
        CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.Tutorial_TimesEnteredLobby, _timesEnteredLobby);
        CustomPlayerPrefs.Save();
    }

    /// <summary>
    /// The mutator and player settings hints are offered only while this is true.
    /// </summary>
    private static bool IsConsole = false;
    /// <summary>
    /// Static, so pending flags outlive the component; every Tutorial value below Count is filled
    /// in Awake before any lookup.
    /// </summary>
    private static Dictionary<Tutorial, bool> tutorialsToShow = new Dictionary<Tutorial, bool>();

    // Count how many times the player has entered the lobby
    private static int _timesEnteredLobby = 0;
    
    public static void TrackLobbyUsage()
    {
        if (PlatformUtils.ConventionMode || LobbyController.trainingMode) return;
        
        // Bot settings come first: on the sixth entry (count 6) the hint is raised if bot settings
        // were never opened. The else means lobby settings is checked only when that fails, from
        // the 31st entry, if lobby settings were never opened and the menu allows them. These
        // flags are set in memory only and are not saved.
        _timesEnteredLobby++;
        if (_timesEnteredLobby > 5 && CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.Tutorial_OpenedBotSettings) != 1)
        {
            tutorialsToShow[Tutorial.BotSettings] = true;
        }
        else if (_timesEnteredLobby > 30 && CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.Tutorial_OpenedLobbySettings) != 1 && OnlineMenu.ShowLobbySettings)
        {
            tutorialsToShow[Tutorial.LobbySettings] = true;
        }
    }

    public static int PlayerSettingsUnlockLevel = 22;
    
    /// <summary>
    /// Marks a tutorial pending both in memory and in saved prefs, so it survives a restart until
    /// dismissed.
    /// </summary>
    public static void PrepareTutorial(Tutorial tutorial)
    {
        tutorialsToShow[tutorial] = true;
        CustomPlayerPrefs.SetInt(GetSettingFromTutorial(tutorial), 1);
        CustomPlayerPrefs.Save();
    }

    public void ShowTutorialsInRootMenu()
    {
        // Hints appear only for the authority, outside training, with at least one ready player,
        // on the root lobby menu and with no matchmaking in progress.
        if (LobbyController.trainingMode || !NetworkManager.IsAuthority || LobbyController.PlayersReady == 0 || LobbyController.Instance.CurrentSubMenu != LobbyController.SubMenu.RootMenu || OnlineMenu.Instance.xboxMatchmakingState != OnlineMenu.XBOX_MATCHMAKING_STATE.None)
        {
            return;
        }
        
        // Priority order is mutators, bot settings, lobby settings, player settings; a pending
        // lobby hint below the level threshold blocks the player settings hint that cycle.
        if (IsConsole && tutorialsToShow[Tutorial.Mutators])
        {
            ShowTutorial(Tutorial.Mutators);
        }
        else if (tutorialsToShow[Tutorial.BotSettings])
        {
            ShowTutorial(Tutorial.BotSettings);
        }
        else if (tutorialsToShow[Tutorial.LobbySettings])
        {
            if (LobbyCharacter.GetHighestPlayerLevel() > 10)
            { 
                ShowTutorial(Tutorial.LobbySettings);
            }
        }
        else if (IsConsole && tutorialsToShow[Tutorial.PlayerSettings])
        {
            if (LobbyCharacter.GetHighestPlayerLevel() >= PlayerSettingsUnlockLevel)
            {
                ShowTutorial(Tutorial.PlayerSettings);
            }
        }
    }

    public void ShowTutorialsInGameSettings()
    {
        // Both checks run independently, so a later ShowTutorial call replaces the bubble the
        // earlier one set, leaving mutators on top when both are pending.
        if (playerSettingsButton != null && IsConsole && tutorialsToShow[Tutorial.PlayerSettings])
        {
            ShowTutorial(Tutorial.PlayerSettings, stage: 1);
        }
        
        if (mutatorsButton != null && IsConsole && tutorialsToShow[Tutorial.Mutators])
        {
            ShowTutorial(Tutorial.Mutators, stage: 1);
        }
    }

    public void HideTutorial()
    {
        tutorialWidget.gameObject.SetActive(false);
    }

    /// <summary>
    /// AnchorPoint.Set takes a fraction of the anchor's size and a pixel offset. With the arrow on
    /// the right, the bubble spans from 300 to 8 pixels left of the anchor's left edge; otherwise
    /// it spans from 20 to 318 pixels right of its right edge. The label's 45 pixel inset is on the
    /// arrow side.
    /// </summary>
    public void SetText(string text, GameObject anchor, bool arrowOnRight, int depth, bool compactHeight = false)
    {
        tutorialWidget.SetAnchor(anchor);
        tutorialLabel.text = text;
        
        if (arrowOnRight)
        {
            tutorialWidget.flip = UISprite.Flip.Horizontally;
            
            tutorialLabel.leftAnchor.Set(0, 9);
            tutorialLabel.rightAnchor.Set(1, -45);
            
            tutorialWidget.leftAnchor.Set(0, -300 );
            tutorialWidget.rightAnchor.Set(0, -8);
        }
        else
        {
            tutorialWidget.flip = UISprite.Flip.Nothing;

            tutorialLabel.leftAnchor.Set(0, 45);
            tutorialLabel.rightAnchor.Set(1, -9);
            
            tutorialWidget.leftAnchor.Set(1, 20 );
            tutorialWidget.rightAnchor.Set(1, 318);
        }

        // The normal height extends 3 pixels past the anchor on each side; the compact one sits 5
        // pixels inside it.
        if (!compactHeight)
        {
            tutorialWidget.bottomAnchor.Set(0, -3);
            tutorialWidget.topAnchor.Set(1, 3);
        }
        else
        {
            tutorialWidget.bottomAnchor.Set(0, 5);
            tutorialWidget.topAnchor.Set(1, -5);
        }

        tutorialWidget.depth = depth;
        // The label is one depth above the sprite, so its text draws over the bubble.
        tutorialLabel.depth = depth + 1;
    }

    public void ShowTutorial(Tutorial tutorial, int stage = 0)
    {
        if (PlatformUtils.ConventionMode)
        {
            return;
        }

        tutorialWidget.gameObject.SetActive(true);

        switch (tutorial)
        {
            case Tutorial.Mutators:
                // Stage 0 points at the game settings button in the root menu; stage 1 points at
                // the button inside the settings screen, with a higher depth.
                if (stage == 0)
                {
                    SetText(ScriptLocalization.Tutorial_NewMutators, gameSettingsButton, false, depth: 3);
                }
                else
                {
                    SetText(ScriptLocalization.Tutorial_NewMutators, mutatorsButton, true, depth: 14);
                }
                break;
            case Tutorial.LobbySettings:
                // Compact height is used while the bots-leave info bubble is shown.
                SetText(ScriptLocalization.Tutorial_LobbySettings, lobbySettingsButton, false, depth: 3, compactHeight: LobbyController.Instance.botsLeaveInfoBubble.gameObject.activeSelf);
                break;
            case Tutorial.BotSettings:
                SetText(ScriptLocalization.Tutorial_BotSettings, botSettingsButton, false, depth: 3);
                break;             
            case Tutorial.PlayerSettings:
                if (IsConsole)
                {
                    if (stage == 0)
                    {
                        SetText(ScriptLocalization.Tutorial_PlayerSettings, gameSettingsButton, false, depth: 3);
                    }
                    else
                    {
                        SetText(ScriptLocalization.Tutorial_PlayerSettings, playerSettingsButton, true, depth: 14);
                    }
                }
                break;
            default:
                throw new ArgumentOutOfRangeException("tutorial", tutorial, null);
        }

        // Resetting first makes every show fade in from the start, even if an earlier fade was
        // still running.
        tweenAlpha.ResetToBeginning();
        tweenAlpha.PlayForward();
    }

    /// <summary>
    /// Clears the pending flag in memory and in prefs. Dismissing lobby or bot settings also
    /// records them as opened, which stops TrackLobbyUsage from raising them again.
    /// </summary>
    public void DismissTutorial(Tutorial tutorial)
    {
        tutorialWidget.gameObject.SetActive(false);
        tutorialsToShow[tutorial] = false;

        if (tutorial == Tutorial.LobbySettings)
        {
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.Tutorial_OpenedLobbySettings, 1);
        }
        else if (tutorial == Tutorial.BotSettings)
        {
            CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.Tutorial_OpenedBotSettings, 1);
        }

        CustomPlayerPrefs.SetInt(GetSettingFromTutorial(tutorial), 0);
        CustomPlayerPrefs.Save();
    }
}
