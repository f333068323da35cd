/*
 * Shows the game-over banner. It starts hidden, and when GameSystem raises its pre-game-over event
 * it activates, plays the game-over clip with music muted, fills the winner label, tints every
 * child particle system with the winner's colour and starts the fireworks. While it is active,
 * Update plays an explosion sound whenever a firework's particle count drops. It hides itself
 * again at end of game or at a new countdown, and the music mute is lifted when the clip ends or
 * the object is disabled or destroyed.
 */
using System.Collections;
using UnityEngine;

public class GameOverPrompt : MonoBehaviour
{
    public ParticleSystem[] fireworks;
    public UILabel winnerLabel;
    public AudioClip gameOverSound;
    [Range(0,1)]
    public float gameOverVolume = 1;
    public AudioClipContainer fireworkExplodeSound = new AudioClipContainer();

    private int[] _fireworkCount;

    private AudioSource _audio;

    private bool _mutingSound;

    public TweenScale tweenScale;
    public TweenAlpha tweenAlpha;

    /// <summary>
    /// Editor Reset callback: fills fireworks with the ParticleSystems found on direct children
    /// only.
    /// </summary>
    protected void Reset()
    {
        var list = new System.Collections.Generic.List<ParticleSystem>();
        foreach (Transform child in transform)
        {
            var ps = child.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                list.Add(ps);
            }
        }
        fireworks = list.ToArray();
    }
    protected void OnDisable()
    {
        UnMute();
    }
    protected void OnDestroy()
    {
        UnMute();
    }
    
    protected void Start()
    {
        GameSystem.Instance.OnPreGameOver += OnPreGameOver;
        GameSystem.Instance.OnEndGame += () => { gameObject.SetActive(false); };
        GameSystem.Instance.OnStartGameCountdown += i => { gameObject.SetActive(false); };
        
        if (winnerLabel == null)
        {
            winnerLabel = GetComponentInChildren<UILabel>();
        }

        gameObject.SetActive(false);

        _audio = GetComponent<AudioSource>();

        if (_audio == null)
        {
            _audio = gameObject.AddComponent<AudioSource>();
        }

        // Update indexes fireworks in step with this array, so the two must keep the same length.
        _fireworkCount = new int[fireworks.Length];
    }

    protected void Update()
    {
        for (int i = 0; i < _fireworkCount.Length; i++)
        {
            // A lower count than last frame means particles died, which is taken as a burst; for
            // example, 30 then 5 plays one sound.
            if (_fireworkCount[i] > fireworks[i].particleCount)
            {
                fireworkExplodeSound.Play();
            }
            _fireworkCount[i] = fireworks[i].particleCount;
        }
    }

    private void OnPreGameOver()
    {
        gameObject.SetActive(true);

        var source = AudioManager.PlayClip(gameOverSound, volume:gameOverVolume);

        StartCoroutine(MonitorGameOverSource(source));

       
        winnerLabel.text = string.Format(GameSystem.gameMode.info.useTeams ? I2.Loc.ScriptLocalization.Menu_Game_GameOver_TeamWins : I2.Loc.ScriptLocalization.Menu_Game_GameOver_PlayerWins,
                                         GameSystem.Instance.WinnerName);
        if (GameSystem.Instance.WonByDefault)
        {
            winnerLabel.text += "\n" + I2.Loc.ScriptLocalization.Game_GameOver_PlayersLeftDefaultWin;
        }


        tweenAlpha.ResetToBeginning();
        tweenScale.ResetToBeginning();

        tweenAlpha.PlayForward();
        tweenScale.PlayForward();

        foreach (var ps in GetComponentsInChildren<ParticleSystem>())
        {
            ps.GetComponent<Renderer>().GetCachedMaterial().SetColor("_TintColor", GameSystem.Instance.WinnerColor);
        }

        foreach (var particleSystem in fireworks)
        {
            particleSystem.Play();
        }

        // enable chat
        ChatSlotList.Instance.Enable();
    }

    /// <summary>
    /// Waits until the source stops or is given another clip; the music stays muted until then.
    /// </summary>
    private IEnumerator MonitorGameOverSource(AudioSource gameOverSource)
    {
        var audioClip = gameOverSource.clip;
        
        _mutingSound = true;
        AudioManager.tempMuteMusic = true;
        while (gameOverSource.isPlaying && gameOverSource.clip == audioClip)
        {
            yield return null;
        }
        UnMute();
    }

    private void UnMute()
    {
        // The flag makes sure that only a mute this prompt set is cleared. OnDisable covers the
        // case where the coroutine is stopped because the object was deactivated.
        if (_mutingSound)
        {
            AudioManager.tempMuteMusic = false;
            _mutingSound = false;
        }
    }
}
