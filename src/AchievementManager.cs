using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks the local players' feats during a match, in each map scene. When the match starts it
/// creates a PlayerAchievements for each local human player, ticks them every frame, and at the
/// end of the game runs their match-end checks and lets them go. The map-specific feats read the
/// map's objects set here: the Museum's centre hill and the Helix's colour zones.
/// </summary>
public class AchievementManager : MonoBehaviour
{
	public enum Achievement
	{
		crossbow,
		yoyo,
		dangerClose,
		museum,
		helix,
		podland,
		jumpParty,
		revolverRifle,
		spin,
		variety,
		candelabra,
		bearBomb,
		oneShot,
		shafted,
		chefolet,
		blunderbuss,
		grenadeLauncher,
		murderMystery,
		trifold,
		temple,
		hobbyHorse,
		customHouse,
		garden
	}

	/// <summary>
	/// The Museum's centre hill (empty on other maps).
	/// </summary>
	public Hill museumCenterHill;
	/// <summary>
	/// The map's colour zones; the Helix feat asks them where each kill happened.
	/// </summary>
	public MurderMysteryZones colorZones;

	private GameSystem _gameSystem;
	private readonly Dictionary<Player, PlayerAchievements> _playerAchievements = new Dictionary<Player, PlayerAchievements>();

	/// <summary>
	/// A local human's hit through solid walls (wallCount colliders between shooter and victim)
	/// counts for the wallhacker feat, which the data platform tracks.
	/// </summary>
	public static void KillsThroughWall(Player player, int wallCount)
	{
		if (player == null || wallCount <= 0)
		{
			return;
		}
		DataPlatformWrapper.SendAchievementWallhacker(player.LobbyCharacter);
	}

	protected void Awake()
	{
		if (colorZones == null)
		{
			colorZones = FindObjectOfType<MurderMysteryZones>();
		}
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
			_gameSystem.OnEndGame -= OnEndGame;
		}
		CleanUpAll();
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
			_gameSystem.OnEndGame -= OnEndGame;
		}
		_gameSystem = system;
		system.OnStartGamePlayer += OnStartGamePlayer;
		system.OnEndGame += OnEndGame;
	}

	/// <summary>
	/// Raised for every player when the match starts and for each player joining it later.
	/// </summary>
	private void OnStartGamePlayer(Player player)
	{
		if (player == null || !player.IsLocal || player.IsBot || _playerAchievements.ContainsKey(player))
		{
			return;
		}
		_playerAchievements[player] = new PlayerAchievements(player, this);
	}

	protected void Update()
	{
		foreach (PlayerAchievements achievements in _playerAchievements.Values)
		{
			achievements.Tick();
		}
	}

	private void OnEndGame()
	{
		foreach (PlayerAchievements achievements in _playerAchievements.Values)
		{
			achievements.EndGame();
		}
		CleanUpAll();
	}

	private void CleanUpAll()
	{
		foreach (PlayerAchievements achievements in _playerAchievements.Values)
		{
			achievements.CleanUp();
		}
		_playerAchievements.Clear();
	}
}
