using System;
using UnityEngine;

/// <summary>
/// The timer in the middle of the split screens. With a time limit it counts down the time left
/// (and raises OnTimeRemaining on each new whole second, for the announcer); in one-shot reloading
/// it counts down to the next shared reload; in training it counts the run's time up. The medal
/// shows the one-shot reload as a fill when both timers run, and the medal a training run would
/// earn now. GameUIManager lays it out and shows it only when GameUIManager.ShowTimer.
/// </summary>
public class OneShotTimer : MonoBehaviour
{
	private static readonly string[] MedalSprites = { "MedalNone", "MedalBronze", "MedalSilver", "MedalGold" };

	public static OneShotTimer Instance { get; private set; }

	/// <summary>
	/// Whole seconds left of the time limit, raised when the number changes.
	/// </summary>
	public static event Action<int> OnTimeRemaining;

	public UISprite backgroundSprite;
	public UIWidget medalSprite;

	private UIWidget _widget;
	private UILabel _label;
	private GameSystem _gameSystem;
	private float _gameEndTime;
	private int _lastSecondsRemaining = -1;
	private bool _running;

	protected void Awake()
	{
		Instance = this;
		_widget = GetComponent<UIWidget>();
		_label = GetComponentInChildren<UILabel>();
	}

	protected void Start()
	{
		GameSystem.OnCreate += OnGameSystemCreate;
		if (GameSystem.Instance != null)
		{
			OnGameSystemCreate(GameSystem.Instance);
		}
		Show(false);
	}

	protected void OnDestroy()
	{
		GameSystem.OnCreate -= OnGameSystemCreate;
		if (_gameSystem != null)
		{
			_gameSystem.OnStartGame -= OnStartGame;
			_gameSystem.OnPreGameOver -= OnPreGameOver;
		}
		if (Instance == this)
		{
			Instance = null;
		}
	}

	private void OnGameSystemCreate(GameSystem system)
	{
		if (system == _gameSystem)
		{
			return;
		}
		if (_gameSystem != null)
		{
			_gameSystem.OnStartGame -= OnStartGame;
			_gameSystem.OnPreGameOver -= OnPreGameOver;
		}
		_gameSystem = system;
		system.OnStartGame += OnStartGame;
		system.OnPreGameOver += OnPreGameOver;
	}

	/// <summary>
	/// The mode starts its own time limit in the same frame, from the same length. The label follows from the next
	/// Update, once GameSystem has set the game's start time.
	/// </summary>
	private void OnStartGame()
	{
		GameMode.GameModeInfo info = GameSystem.gameMode.info;
		_gameEndTime = Time.time + info.timeLimit;
		_lastSecondsRemaining = -1;
		_running = GameUIManager.ShowTimer;
		Show(_running);
		if (medalSprite != null)
		{
			medalSprite.enabled = LobbyController.trainingMode || (info.timeLimit > 0 && info.oneShotReloading);
		}
	}

	private void OnPreGameOver()
	{
		_running = false;
	}

	/// <summary>
	/// Takes the time left from the host, so a client that joined late counts the same end.
	/// </summary>
	public void SetGameEndTimeRemaining(float timeRemaining)
	{
		_gameEndTime = Time.time + timeRemaining;
	}

	protected void Update()
	{
		if (_running)
		{
			UpdateTimer();
		}
	}

	private void UpdateTimer()
	{
		if (GameSystem.Instance == null || GameSystem.gameMode == null)
		{
			return;
		}
		GameMode.GameModeInfo info = GameSystem.gameMode.info;

		if (LobbyController.trainingMode)
		{
			float elapsed = Mathf.Max(0f, Time.time - GameSystem.Instance.GameStartTime);
			SetText(string.Format("{0:0.00}", elapsed));
			UISprite medal = medalSprite as UISprite;
			if (medal != null && LobbyController.CurrentlyLoadedMap != null)
			{
				medal.spriteName = MedalSprites[TargetMode.GetBestMedalIndex(Mathf.Max(elapsed, 0.01f))];
			}
			return;
		}

		if (info.timeLimit > 0)
		{
			float remaining = Mathf.Max(0f, _gameEndTime - Time.time);
			SetText(TimeString(remaining));
			int seconds = Mathf.CeilToInt(remaining);
			if (seconds != _lastSecondsRemaining)
			{
				_lastSecondsRemaining = seconds;
				if (OnTimeRemaining != null)
				{
					OnTimeRemaining(seconds);
				}
			}

			UISprite reloadMedal = medalSprite as UISprite;
			if (info.oneShotReloading && reloadMedal != null)
			{
				reloadMedal.fillAmount = OneShotFraction(info);
			}
		}
		else if (info.oneShotReloading)
		{
			float reload = GameSystem.gameMode.GetOneshotTimeRemaining();
			// The reload countdown only starts once someone's weapon is empty.
			SetText(reload > info.oneShotTimer ? string.Empty : Mathf.CeilToInt(Mathf.Max(0f, reload)).ToString());
		}
	}

	/// <summary>
	/// Part of the one-shot reload wait still to go: 1 just after a reload or before the countdown
	/// starts, 0 at the reload.
	/// </summary>
	private static float OneShotFraction(GameMode.GameModeInfo info)
	{
		float reload = GameSystem.gameMode.GetOneshotTimeRemaining();
		if (info.oneShotTimer <= 0f || reload > info.oneShotTimer)
		{
			return 1f;
		}
		return Mathf.Clamp01(reload / info.oneShotTimer);
	}

	private static string TimeString(float time)
	{
		int seconds = Mathf.CeilToInt(time);
		return string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
	}

	private void SetText(string text)
	{
		if (_label != null)
		{
			_label.text = text;
		}
	}

	private void Show(bool show)
	{
		if (_widget != null)
		{
			_widget.alpha = show ? 1f : 0f;
		}
	}
}
