/*
 * Shows and applies one player's post-game experience. LevelProgress reads the profile's level and
 * progress, works out the experience earned, writes the new level and progress into the profile
 * straight away, and then animates the bar from the old values. The amount earned compares the
 * player's or team's score with a reference score, scales it by a modifier built from the mode's
 * settings, and clamps it to 0..3000. A player name is paid only once until ClearExpTracking runs.
 * The level-up loop runs twice: instantly on the profile, then visually in AnimateProgress using
 * this slot's own fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelSlot : MonoBehaviour
{
    private const float GameConstant = 0.5f;
    private const int LevelFactor = 100;
    public AudioClip levelUpSound;

    public UILabel levelLabel;
    public UISprite levelBGSprite;
    public TweenRotation levelBGRotation;
    public TweenScale levelLabelScale;
    public UISprite progressBar;
    public UILabel toNextLabel;
    public UILabel expLabel;
    public TweenAlpha expLabelAlpha;
    public UILabel levelUpLabel;
    public TweenPosition levelUpLabelPosition;
    public TweenAlpha levelUpLabelAlpha;


    private Player _player;
    private int _expGained;
    private int _level;
    private int _progress;
    private int _expRequired;

    private static readonly HashSet<string> _playersGainedExp = new HashSet<string>();

    public void HideLevelProgress()
    {
        gameObject.SetActive(false);
    }

    public void LevelProgress(Player p)
    {
        gameObject.SetActive(true);
        _player = p;
        CalculateExpGained();
        // These are read after CalculateExpGained and before CalculateLevelProgression changes the
        // profile, so the animation starts from the pre-game values.
        _level = _player.LobbyCharacter.profile.level;
        _progress = _player.LobbyCharacter.profile.levelProgress;
        _expRequired = GetExpRequired(_level);
        CalculateLevelProgression();
        StartCoroutine(AnimateProgress());
    }

    /// <summary>
    /// Level 1 needs 100 and level 2 needs 180. From level 3 on the value is 250 × 1.025^(level -
    /// 3), truncated, so level 3 needs 250 and level 4 needs 256.
    /// </summary>
    public static int GetExpRequired(int level)
    {
        return level == 1 ? 100 : level == 2 ? 180 : (int)(LevelFactor * (2.5f * Mathf.Pow(1.025f, (level - 3))));
    }

    private void CalculateExpGained()
    {
        if (LobbyController.trainingMode)
        {
            CalculateTrainingExpGained();
            return;
        }
        var info = GameSystem.gameMode.info;
        var defaultMode = info.useTeams ? info.teamInfo : GameSystem.gameMode.DefaultModeInfo;
        defaultMode = defaultMode ?? info;

        var defaultScore = info.score.score;
        var desiredScore = info.score.defaultScore;
        // Seconds since the game started, capped at the time limit.
        var actualTime = Mathf.Min(info.timeLimit, Mathf.RoundToInt(Time.time - GameSystem.Instance.GameStartTime));

        // With no set score but a reference, a score is extrapolated at the reference per 150
        // seconds: 75 s with a reference of 10 gives 5.
        if (defaultScore == 0 && desiredScore != 0)
        {
            defaultScore = (int)((float)actualTime / 150 * desiredScore);
        }

        // Without a reference, the modifier is the share of the reference mode's time limit that
        // was played; for example, 150 of 300 s gives 0.5. Otherwise it is the ratio of the two
        // scores. Each points rule below then multiplies it by the reference value over this
        // mode's value, so more points per event means less experience.
        var modifier = desiredScore == 0 ? (float)actualTime / defaultMode.timeLimit : (float)defaultScore / desiredScore;

        if (info.killScore >= 1)
        {
            modifier *= (float)defaultMode.killScore / info.killScore;
        }

        if (info.hillScore >= 1)
        {
            modifier *= (float)defaultMode.hillScore / info.hillScore;
        }

        if (info.pinataScore >= 1)
        {
            modifier *= (float)defaultMode.pinataScore / info.pinataScore;
        }

        if (info.lastManStandingScore >= 1)
        {
            modifier *= (float)defaultMode.lastManStandingScore / info.lastManStandingScore;
        }

        var playerScore = _player.score;
        if (info.useTeams)
        {
            // The team total starts from the player's own score and then adds every other team
            // member.
            foreach (var p in GameSystem.Instance.players)
            {
                if (p == null) continue;
                if (p.team == _player.team && p != _player)
                {
                    playerScore += p.score;
                }
            }
        }

        if (playerScore < 0) playerScore = 0;

        var connectedTeamScore = 0;

        // With no score yet, the reference becomes the best team total over teams 0 to 7, or the
        // best single score, but never less than half the sum of all scores; scores of 8, 6 and 2
        // give max(8, 16 / 2) = 8.
        if (defaultScore == 0)
        {
            if (info.useTeams)
            {
                for (int i = 0; i < 8; i++)
                {
                    var score = 0;
                    foreach (var p in GameSystem.Instance.players)
                    {
                        if (p == null) continue;
                        if (p.team == i)
                        {
                            score += p.score;
                        }
                    }
                    connectedTeamScore += score;
                    if (score > defaultScore)
                    {
                        defaultScore = score;
                    }
                }
            }
            else
            {
                foreach (var p in GameSystem.Instance.players)
                {
                    if (p == null) continue;
                    if (p.score > defaultScore)
                    {
                        defaultScore = p.score;
                    }
                    connectedTeamScore += p.score;
                }
            }
            defaultScore = Mathf.Max(defaultScore, connectedTeamScore / 2);
        }

        // For example, a score of 10 against a reference of 20 with a modifier of 1 gives 100 ×
        // (0.5 + 0.5) × 0.75 = 75.
        _expGained = (int)(LevelFactor * (((float)playerScore / defaultScore + GameConstant) * .75f * modifier));

        if (info.suicideScore > 0 || info.fallScore > 0)
        {
            // Modes that have a suicide or fall score give a flat 37 instead.
            _expGained = 37;
        }

        if (_expGained > 3000) _expGained = 3000;
        if (_expGained < 0) _expGained = 0;

        // A name already in this set gets nothing; the name is added after this check and
        // ClearExpTracking empties it.
        if (EndGameScreen.PlayersJoiningAtEndGame || _playersGainedExp.Contains(_player.playerName))
        {
            _expGained = 0;
        }
        _playersGainedExp.Add(_player.playerName);
    }

    public static void ClearExpTracking()
    {
        _playersGainedExp.Clear();
    }

    /// <summary>
    /// Only a TargetMode that sets a new record earns experience: 45, plus 60 for each unit of
    /// difference between GetBestMedalIndex for the new time and for the previous record.
    /// </summary>
    private void CalculateTrainingExpGained()
    {
        _expGained = 0;

        var mode = GameSystem.gameMode as TargetMode;
        if (mode != null)
        {
            if (mode.NewRecordSet)
            {
                _expGained = 45;
                _expGained += (int)((TargetMode.GetBestMedalIndex(mode.FinishTime) -
                                     TargetMode.GetBestMedalIndex(mode.PreviousBestRecord))
                                    * LevelFactor * .6f);
            }
        }
    }

    /// <summary>
    /// Applies the gained experience to the profile, doubled when special XP time and multiplayer
    /// coincide. Each pass spends what is needed for the next level, raises the level and calls
    /// LevelUp. For example, level 1 at 60/100 with 75 gained spends 40 to reach level 2 and leaves
    /// 35 of 180.
    /// </summary>
    private void CalculateLevelProgression()
    {
        var expPool = _expGained;
        var toNext = _expRequired - _progress;

        if (SpecialXPDayController.IsSpecialEXPTime && OnlineMenu.useMultiplayer)
        {
            expPool *= 2;
        }

        var level = _level;
        var required = _expRequired;
        var progress = _progress;
        while (toNext <= expPool)
        {
            expPool -= toNext;
            level++;
            required = GetExpRequired(level);
            toNext = required;
            progress = 0;
            _player.LobbyCharacter.profile.level = level;
            _player.LobbyCharacter.profile.levelProgress = progress + expPool;
            _player.LevelUp();
        }
        _player.LobbyCharacter.profile.levelProgress = progress + expPool;
    }

    private void SetProgressLabel(float progress, int required)
    {
        toNextLabel.text = string.Format("XP {0}/{1}", (int)progress, required);
    }

    /// <summary>
    /// Animates from the saved pre-game values and advances _level and _expRequired on its own; a
    /// local player gets an unlock added for each level reached.
    /// </summary>
    public IEnumerator AnimateProgress()
    {
        levelBGSprite.color = _player.col;

        levelLabel.text = _level.ToString();
        progressBar.fillAmount = (float)_progress / _expRequired;
        expLabel.enabled = false;
        levelUpLabelAlpha.ResetToBeginning();
        expLabelAlpha.ResetToBeginning();
        levelUpLabelPosition.ResetToBeginning();

        expLabel.alpha = 0;
        levelUpLabel.alpha = 0;

        var expPool = _expGained;
        var toNext = _expRequired - _progress;
        var progressForLabel = (float)_progress;
        var onePercent = (float)_expRequired / 100;
        SetProgressLabel(progressForLabel, _expRequired);

        // With nothing earned, the bar and the label stay at their starting values.
        if (expPool <= 0)
        {
            yield break;
        }

        yield return new WaitForSeconds(1);
        expLabel.enabled = true;
        if (SpecialXPDayController.IsSpecialEXPTime && OnlineMenu.useMultiplayer)
        {
            expPool *= 2;
            expLabel.text = string.Format("+2x{0} XP", _expGained);
        }
        else
        {
            expLabel.text = string.Format("+{0} XP", _expGained);
        }
        expLabelAlpha.PlayForward();

        yield return new WaitForSeconds(.5f);

        while (toNext <= expPool)
        {
            onePercent = (float)_expRequired / 100;
            progressBar.fillAmount = (float)_progress / _expRequired;

            // The bar fills by 1% every 0.005 s while the label rises by one hundredth of the
            // requirement, so a full bar takes at least 100 steps.
            while (progressBar.fillAmount < 1)
            {
                progressBar.fillAmount += 0.01f;
                progressForLabel += onePercent;
                SetProgressLabel(progressForLabel, _expRequired);
                yield return new WaitForSeconds(.005f);
            }

            expPool -= toNext;
            _level++;
            _expRequired = GetExpRequired(_level);
            toNext = _expRequired;

            if (_player.LobbyCharacter.Local) EndGameScreen.Instance.AddUnlock(_player.LobbyCharacter, _level);

            // Hiding expLabel here means the closing fade-out below only plays when no level was
            // gained.
            expLabel.enabled = false;
            _progress = 0;
            progressBar.fillAmount = 0;
            progressForLabel = 0f;

            AudioManager.PlayLevelUpSound(levelUpSound);

            levelUpLabelAlpha.ResetToBeginning();
            levelBGRotation.ResetToBeginning();
            levelLabelScale.ResetToBeginning();
            levelUpLabelPosition.ResetToBeginning();

            levelUpLabelAlpha.PlayForward();
            levelUpLabelPosition.PlayForward();
            levelBGRotation.PlayForward();
            levelLabelScale.PlayForward();

            yield return new WaitForSeconds(.25f);
            levelLabel.text = _level.ToString();
            levelLabelScale.PlayReverse();


            yield return new WaitForSeconds(.25f);
            levelUpLabelAlpha.PlayReverse();
            yield return new WaitForSeconds(.25f);
        }

        // The leftover keeps filling from the current bar position: at 60/100 with 20 more, the
        // bar goes from 0.6 to 0.8 and the label stops at 80.
        var remainderPercent = progressBar.fillAmount + (float)expPool / _expRequired;
        var finalProgress = _progress + expPool;

        while (progressBar.fillAmount < remainderPercent)
        {
            progressBar.fillAmount += 0.01f;
            progressForLabel += onePercent;
            SetProgressLabel(Mathf.Min(finalProgress,progressForLabel), _expRequired);
            yield return new WaitForSeconds(.005f);
        }

        SetProgressLabel(finalProgress, _expRequired);
        progressBar.fillAmount = remainderPercent;

        yield return new WaitForSeconds(.5f);
        if (expLabel.enabled)
        {
            expLabelAlpha.PlayReverse();
        }

        yield return null;
    }
}
