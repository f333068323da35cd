/*
 * Drives the pre-round info panel: the game mode's name and description, plus a counter that shows
 * either the start countdown or how many players have joined. Awake fills the text at once, or one
 * frame later when GameSystem.gameMode is not yet set, and subscribes to the countdown and waiting
 * events that then control visibility. Under convention settings the normal widgets are hidden and
 * counter is repointed at conventionCounter, so all later countdown text lands on the convention
 * display.
 */
using UnityEngine;
using System.Collections;

public class StartGameInfo : MonoBehaviour
{
    public UILabel gameModeName;
    public UILabel gameModeDescription;
    public UILabel counter;
    public UILabel counterDescription;
    public UIWidget background;

    public GameObject conventionCountdown;
    public UILabel conventionCounter;

    protected void Awake()
    {
        if (GameSystem.gameMode != null)
            UpdateInfo();
        else
            StartCoroutine(UpdateInfoDelayed());

        var gameSystem = FindObjectOfType<GameSystem>();
        gameSystem.OnStartGameCountdown += ShowCountdown;
        gameSystem.OnWaitingForPlayers += ShowWaitingForPlayers;

        if (PlatformUtils.ConventionSettings)
        {
            background.gameObject.SetActive(false);
            gameModeName.transform.parent.gameObject.SetActive(false);
            gameModeDescription.enabled = false;
            counterDescription.enabled = false;
            counter.transform.parent.gameObject.SetActive(false);

            conventionCountdown.SetActive(true);
            counter = conventionCounter;
        }
    }

    private IEnumerator UpdateInfoDelayed()
    {
        yield return null;
        UpdateInfo();
    }

    private void UpdateInfo()
    {
        var info = GameSystem.gameMode.info;
        // The name is lowercased only for English; other languages keep it as written.
        gameModeName.text = I2.Loc.LocalizationManager.IsEnglish ? info.Name.ToLower() : info.Name;
        // ShortDescription is a format string whose {0} receives info.score.score.
        gameModeDescription.text = string.Format(info.ShortDescription, info.score.score);
        // Custom modes (any index other than -1) show the full description first, separated from
        // the short one by a blank line.
        if (info.customModeIndex != -1)
        {
            gameModeDescription.text = info.Description + "\n\n" + gameModeDescription.text;
        }
    }

    private void ShowCountdown(int countdown)
    {
        // Zero or below ends the countdown: the panel hides, the black defocus is removed
        // instantly and chat is disabled.
        if(countdown <= 0)
        {
            gameObject.SetActive(false);
            BlackDefocus.OutInstant();
            if (ChatSlotList.Instance != null)
                ChatSlotList.Instance.Disable();
        }
        else
        {
            // On a restart, the final tick before play fades the black defocus in at the
            // background's depth.
            if(GameSystem.Instance.Restarting && countdown == 1)
                BlackDefocus.In(background.depth, 0.5f, 0.5f, 1);
        
            gameObject.SetActive(true);
            UpdateInfo();

            counter.text = countdown.ToString();
            counterDescription.text = GameSystem.Instance.Restarting?I2.Loc.ScriptLocalization.Menu_Game_NextRoundIn:I2.Loc.ScriptLocalization.Menu_Game_StartingIn;
        }
        // Runs for every positive countdown value; zero keeps the chat list disabled.
        if (countdown > 0 && ChatSlotList.Instance != null)
            ChatSlotList.Instance.Enable();
    }

    private void ShowWaitingForPlayers(int players, int total)
    {
        // No joined players hides the panel; otherwise the counter reads joined over total, for
        // example 3/4.
        if (players <= 0)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);

        counter.text = players + "/" + total;
        counterDescription.text = I2.Loc.ScriptLocalization.Menu_Game_WaitingForPlayers;
    }
}
