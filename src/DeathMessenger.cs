using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// Kill feed of a match, on a label of the game UI: the last few kills and deaths, each shown for a
/// few seconds. The lines are in the current language, or in English when the options ask for
/// English kill messages (CheckKillMessageType re-reads that choice and rewrites the feed).
/// </summary>
public class DeathMessenger : MonoBehaviour
{
	private const int MaxLines = 4;
	private const float LineTime = 5f;

	private const string KilledTerm = "Game_KillMessage_Killed";
	private const string DiedTerm = "Game_KillMessage_Died";
	private const string KilledEnglish = "{0} killed {1}";
	private const string DiedEnglish = "{0} died";

	private class Entry
	{
		public string killer;
		public string victim;
		public float time;
	}

	public static DeathMessenger Instance { get; private set; }

	private readonly List<Entry> _entries = new List<Entry>();
	private UILabel _label;
	private GameSystem _gameSystem;
	private bool _useEnglish;
	private Player _lastKiller, _lastVictim;
	private int _lastKillFrame = -1;

	protected void Awake()
	{
		Instance = this;
		_label = GetComponent<UILabel>();
		if (_label == null)
		{
			_label = GetComponentInChildren<UILabel>();
		}
		CheckKillMessageType();
	}

	protected void Start()
	{
		GameSystem.OnCreate += OnGameSystemCreate;
		if (GameSystem.Instance != null)
		{
			OnGameSystemCreate(GameSystem.Instance);
		}
	}

	protected void OnDestroy()
	{
		GameSystem.OnCreate -= OnGameSystemCreate;
		if (_gameSystem != null)
		{
			_gameSystem.OnStartGamePlayer -= OnStartGamePlayer;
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
			_gameSystem.OnStartGamePlayer -= OnStartGamePlayer;
		}
		_gameSystem = system;
		system.OnStartGamePlayer += OnStartGamePlayer;
	}

	private void OnStartGamePlayer(Player player)
	{
		if (player != null)
		{
			player.OnKill -= OnKill;
			player.OnKill += OnKill;
		}
	}

	/// <summary>
	/// Uses English lines when the player chose English kill messages or the game is in English.
	/// </summary>
	public void CheckKillMessageType()
	{
		_useEnglish = ConventionModeOptions.UseEnglishKillMessages || LocalizationManager.IsEnglish;
		Refresh();
	}

	private void OnKill(Player killer, Player victim)
	{
		if (victim == null)
		{
			return;
		}
		// One kill may be reported by more than one player in the same frame.
		if (killer == _lastKiller && victim == _lastVictim && Time.frameCount == _lastKillFrame)
		{
			return;
		}
		_lastKiller = killer;
		_lastVictim = victim;
		_lastKillFrame = Time.frameCount;

		_entries.Add(new Entry
		{
			killer = (killer != null && killer != victim) ? killer.playerName : null,
			victim = victim.playerName,
			time = Time.time
		});
		if (_entries.Count > MaxLines)
		{
			_entries.RemoveAt(0);
		}
		Refresh();
	}

	protected void Update()
	{
		if (_entries.Count > 0 && Time.time - _entries[0].time > LineTime)
		{
			_entries.RemoveAt(0);
			Refresh();
		}
	}

	private void Refresh()
	{
		if (_label == null)
		{
			return;
		}
		string killed = Message(KilledTerm, KilledEnglish);
		string died = Message(DiedTerm, DiedEnglish);
		List<string> lines = new List<string>();
		foreach (Entry entry in _entries)
		{
			lines.Add(entry.killer != null ? string.Format(killed, entry.killer, entry.victim) : string.Format(died, entry.victim));
		}
		_label.text = string.Join("\n", lines.ToArray());
	}

	private string Message(string term, string english)
	{
		if (_useEnglish)
		{
			return english;
		}
		string translation = LocalizationManager.GetTermTranslation(term);
		return (string.IsNullOrEmpty(translation) || translation == term) ? english : translation;
	}
}
