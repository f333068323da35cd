/*
 * Plays announcer voice lines when match events happen. Start hooks the static game-creation and
 * timer events. Each new game system then wires its start, per-player and end events, and hill
 * events are hooked at game start and removed at game end. Every handler picks clip arrays from
 * the selected AnnouncerVoice and sends them through PlayClip. PlayClip uses the numeric order of
 * AnnouncementPriority to decide whether to cut off, skip or layer over the line already playing.
 * _lastClip holds the live AudioSource, and MonitorClip clears it when playback ends, so a
 * non-null _lastClip means a line is playing.
 */
using System.Collections;
using UnityEngine;

public class Announcer : MonoBehaviour
{
    /// <summary>
    /// Only the numeric order of these values matters, because PlayClip compares them with &lt; and
    /// &gt;. Values below DontInterrupt (Multikill, StartMatch) cut off any playing line.
    /// HillCapture is the only value above AlwaysInterrupt: it is dropped while a line plays, and
    /// any new line cuts it off. Reordering or inserting members changes these rules.
    /// </summary>
    public enum AnnouncementPriority
    {
        Multikill,
        StartMatch,
        DontInterrupt,
        DeniedWin,
        HillMoved,
        ScoreToWin,
        DontQueue,
        Suicide,
        AlwaysInterrupt,
        HillCapture
    }

    /// <summary>
    /// SetAnnouncer indexes this array, so it needs at least one entry before SetAnnouncer runs.
    /// </summary>
    public AnnouncerVoice[] voicePacks = new AnnouncerVoice[1];

    private int _scoreToWin;

    /// <summary>
    /// Stays false until the first hill activation of a game, so that activation is silent and only
    /// later moves are announced. OnStartGame resets it.
    /// </summary>
    private bool _skipedFirstHillMove;

    /// <summary>
    /// Time.time of the last hill capture or contest line, used to space those lines at least 2
    /// seconds apart.
    /// </summary>
    private float _lastHillMessage;

    /// <summary>
    /// AudioSource of the announcement tracked as playing, or null when idle. Hill lines only start
    /// while it is null.
    /// </summary>
    private AudioSource _lastClip;

    /// <summary>
    /// Priority of the clip in _lastClip. The next PlayClip reads it to decide whether to stop that
    /// clip.
    /// </summary>
    private AnnouncementPriority _lastPriority;

    private AnnouncerVoice _announcerVoice;

    /// <summary>
    /// Static, so one setting covers every Announcer. It is passed to AudioManager each time a clip
    /// starts.
    /// </summary>
    public static float volume = 1f;

    public AnnouncerVoice AnnouncerVoice
    {
        get { return _announcerVoice; }
    }

    protected void Awake()
    {
    }

    protected void Start()
    {
        SetAnnouncer(GraphicsOptions.AnnouncerVoice);
        GameSystem.OnCreate += OnGameSystemCreate;
        OneShotTimer.OnTimeRemaining += OnTimeRemaining;
        // OnCreate may have fired before this component started, so an existing instance is hooked
        // directly.
        if (GameSystem.Instance != null)
        {
            OnGameSystemCreate(GameSystem.Instance);
        }
    }

    protected void OnDestroy()
    {
        // Static events keep a reference to this component, so they are removed here to stop them
        // calling it after it is destroyed.
        GameSystem.OnCreate -= OnGameSystemCreate;
        OneShotTimer.OnTimeRemaining -= OnTimeRemaining;
    }

    private void OnGameSystemCreate(GameSystem system)
    {
        // The voice option is re-read for each new game system, so a changed setting applies from
        // the next game.
        SetAnnouncer(GraphicsOptions.AnnouncerVoice);
        system.OnStartGame += OnStartGame;
        system.OnStartGamePlayer += OnStartGamePlayer;
        system.OnEndGame += OnEndGame;
    }

    /// <summary>
    /// An option value of 0 picks a random pack, and any other value n selects voicePacks[n - 1].
    /// For example, 2 selects voicePacks[1].
    /// </summary>
    public void SetAnnouncer(int announcer)
    {
        if (announcer == 0)
        {
            announcer = Random.Range(0, voicePacks.Length);
        }
        else
        {
            announcer--;
        }

        _announcerVoice = voicePacks[announcer];
    }

    private void OnStartGamePlayer(Player player)
    {
        if (player != null)
        {
            player.OnKillstreak += PlayerKillstreak;
            player.OnScoreChange += PlayerScoreChange;
            player.OnKill += PlayerKill;
            player.OnKilledWhilstScoring += OnPlayerKilledWhilstScoring;
        }
    }

    private void OnStartGame()
    {
        if (HillManager.Instance != null)
        {
            HillManager.Instance.OnHillContested += OnHillContested;
            HillManager.Instance.OnHillCaptured += OnHillCaptured;
            HillManager.Instance.OnHillActivate += OnHillActivate;
            _skipedFirstHillMove = false;
        }

        bool announcementPlayed = false;

        // Team modes try the team list first and fall back to the general list when no team entry
        // matches the mode's announcement type.
        if (GameSystem.gameMode.info.useTeams)
        {
            foreach (AnnouncerVoice.GameStart gameStart in AnnouncerVoice.teamGameStartAnnouncements)
            {
                // The loop does not break, so every matching entry is played. StartMatch
                // interrupts, so the last match is the one heard.
                if (gameStart.type == GameSystem.gameMode.info.announcementType)
                {
                    PlayClip(gameStart.clip, AnnouncementPriority.StartMatch);
                    announcementPlayed = true;
                }
            }

            if (!announcementPlayed)
            {
                Debug.LogErrorFormat("Unable to find clip for start of team {0}. Falling back to non-team clip.", GameSystem.gameMode.info.announcementType);
            }
        }

        if (!announcementPlayed)
        {
            foreach (AnnouncerVoice.GameStart gameStart in AnnouncerVoice.gameStartAnnouncements)
            {
                if (gameStart.type == GameSystem.gameMode.info.announcementType)
                {
                    PlayClip(gameStart.clip, AnnouncementPriority.StartMatch);
                    announcementPlayed = true;
                }
            }
        }

        // A None type is expected to have no clip, so no warning is logged for it.
        if (!announcementPlayed && GameSystem.gameMode.info.announcementType != GameMode.GameModeInfo.AnnouncementType.None)
        {
            Debug.LogWarningFormat("Unable to find clip for start of {0}", GameSystem.gameMode.info.announcementType);
        }

        // Cached for PlayerScoreChange. OnPlayerKilledWhilstScoring reads the live value instead.
        _scoreToWin = GameSystem.gameMode.info.score.score;
    }

    private void OnPlayerKilledWhilstScoring(Player victim, int score)
    {
        // Fires only when the victim was one point short, for example a score of 9 with a target
        // of 10.
        if (score == GameSystem.gameMode.info.score.score - 1)
        {
            PlayClip(AnnouncerVoice.deniedWin, AnnouncementPriority.DeniedWin);
        }
    }

    private void OnEndGame()
    {
        if (HillManager.Instance != null)
        {
            HillManager.Instance.OnHillContested -= OnHillContested;
            HillManager.Instance.OnHillCaptured -= OnHillCaptured;
            HillManager.Instance.OnHillActivate -= OnHillActivate;
        }
    }

    private void OnHillActivate(Hill hill)
    {
        if (_skipedFirstHillMove)
        {
            PlayClip(AnnouncerVoice.kingOfTheHill.hillMoved, AnnouncementPriority.HillMoved);
        }

        _skipedFirstHillMove = true;
    }

    private void OnHillCaptured(Player p)
    {
        // Hill lines never interrupt: they wait for silence and for 2 seconds since the previous
        // hill line.
        if (Time.time - _lastHillMessage > 2f && _lastClip == null)
        {
            PlayClip(AnnouncerVoice.kingOfTheHill.hillControlled, AnnouncementPriority.HillCapture);
            _lastHillMessage = Time.time;
        }
    }

    private void OnHillContested()
    {
        if (Time.time - _lastHillMessage > 2f && _lastClip == null)
        {
            PlayClip(AnnouncerVoice.kingOfTheHill.hillContested, AnnouncementPriority.HillCapture);
            _lastHillMessage = Time.time;
        }
    }

    private void PlayerKill(Player killer, Player victim)
    {
        // A missing killer or victim counts as a suicide, just as a self-kill does. Team kills
        // only count in team modes. Both wait 0.3 s and then play with Suicide priority.
        if (killer == victim || victim == null || killer == null)
        {
            PlayRandomDelayed(AnnouncerVoice.suicideAnnouncements, AnnouncementPriority.Suicide, 0.3f);
        }
        else if (killer.team == victim.team && GameSystem.gameMode.info.useTeams)
        {
            PlayRandomDelayed(AnnouncerVoice.teamkillAnnouncements, AnnouncementPriority.Suicide, 0.3f);
        }
    }

    private void OnTimeRemaining(int timeLeft)
    {
        foreach (AnnouncerVoice.ClipValuePair timeRemaining in AnnouncerVoice.timeRemainingAnnouncement)
        {
            // Only exact matches play, so a time-left value between configured amounts is silent.
            if (timeLeft == timeRemaining.amount)
            {
                PlayClip(timeRemaining.clip, AnnouncementPriority.ScoreToWin);
            }
        }
    }

    private void PlayRandomDelayed(AudioClip[] audioClips, AnnouncementPriority priority, float delay)
    {
        StartCoroutine(PlayRandomDelayedRoutine(audioClips, priority, delay));
    }

    private IEnumerator PlayRandomDelayedRoutine(AudioClip[] audioClips, AnnouncementPriority priority, float delay)
    {
        yield return new WaitForSeconds(delay);
        PlayClip(audioClips, priority);
    }

    private void PlayClip(AudioClip clip, AnnouncementPriority priority)
    {
        if (_lastClip != null)
        {
            // Example: a killstreak line (Multikill) arriving while a time-left line plays stops
            // that line. A playing hill line is stopped by any new request.
            if (priority < AnnouncementPriority.DontInterrupt || _lastPriority > AnnouncementPriority.AlwaysInterrupt)
            {
                _lastClip.Stop();
                _lastClip = null;
            }
        }
        // If the earlier line is still playing, a HillCapture request is dropped. Any other
        // priority starts without stopping it, and _lastClip moves to the new source.
        if(_lastClip != null && priority > AnnouncementPriority.AlwaysInterrupt)
        {
            return;
        }
        _lastClip = AudioManager.PlayClip(clip, AudioManager.ClipType.Announcer, volume, 1f);
        _lastPriority = priority;
        // MonitorClip captures _lastClip when it starts, so it has to be started after the
        // assignment above.
        StartCoroutine(MonitorClip());
    }

    private IEnumerator MonitorClip()
    {
        AudioClip clip = _lastClip.clip;
        AudioSource source = _lastClip;
        // Stops waiting when playback ends, when the source has been given a different clip, or
        // when a newer PlayClip has replaced _lastClip.
        while (source == _lastClip && _lastClip.isPlaying && _lastClip.clip == clip)
        {
            yield return null;
        }

        // Clears the slot only if no newer announcement took it over. Otherwise a line that is
        // still playing would be marked finished.
        if (_lastClip == source)
        {
            _lastClip = null;
        }
    }

    private void PlayClip(AudioClip[] audioClips, AnnouncementPriority priority)
    {
        // An empty array plays nothing. Otherwise one clip is chosen uniformly at random.
        if (audioClips.Length == 0) return;

        this.PlayClip(audioClips[Random.Range(0, audioClips.Length)], priority);
    }

    private void PlayerScoreChange(Player player, int total, int diff)
    {
        // Score losses, zero changes and non-positive totals are ignored.
        if (total <= 0 || diff <= 0)
        {
            return;
        }

        // Points still needed to win. For example, a target of 10 and a total of 7 give 3, which
        // plays the entry with amount 3 for the mode's score type.
        int change = _scoreToWin - total;
        foreach (AnnouncerVoice.ScoresToWin scoreToWin in AnnouncerVoice.scoreToWinAnnouncement)
        {
            if (scoreToWin.scoreType == GameSystem.gameMode.info.scoreType)
            {
                foreach (AnnouncerVoice.ClipValuePair announcement in scoreToWin.announcements)
                {
                    if (change == announcement.amount)
                    {
                        PlayClip(announcement.clip, AnnouncementPriority.ScoreToWin);
                    }
                }
            }
        }
    }

    private void PlayerKillstreak(int streakSize)
    {
        foreach (AnnouncerVoice.ClipValuePair killstreakAnnouncement in AnnouncerVoice.killstreakAnnouncement)
        {
            // Only streak sizes with an exact entry play. Multikill priority cuts off whatever is
            // playing.
            if (streakSize == killstreakAnnouncement.amount)
            {
                PlayClip(killstreakAnnouncement.clip, AnnouncementPriority.Multikill);
            }
        }
    }
}
