/*
 * Creates and updates on-screen direction indicators for one player's game screen. They point at
 * teammates, campers, the hill, piñata pickups, weapon caches and bomb bases. Awake subscribes to
 * events from the hill, base, pickup and weapon cache managers, and Start replays the state of
 * objects that are already live through those same handlers. Per-object indicators sit in arrays
 * indexed like the managers' collections, and they are hidden and shown again rather than
 * destroyed. The viewing player arrives only through the screen's OnInit, which rebuilds the
 * indicators tied to that player.
 */
using System.Collections.Generic;
using UnityEngine;

public class DirectionIndicatorManager : MonoBehaviour
{
	public GameObject teamIndicatorPrefab;
	public GameObject hillIndicatorPrefab;
	public GameObject pinataIndicatorPrefab;
	public GameObject weaponCacheIndicatorPrefab;
	public GameObject baseIndicatorPrefab;
	public GameObject campingIndicatorPrefab;
	private PlayerGameScreen _playerGameScreen;
	private HillManager _hillManager;
	private Player _player;
	private DirectionIndicator _hillIndicator;
	/// <summary>
	/// Allocated in Start with one slot per pickup, so the pickupIndex passed by OnAppear indexes
	/// it directly. It stays null when the controller has no Pickup array.
	/// </summary>
	private DirectionIndicator[] _pinataIndicator;
	/// <summary>
	/// Allocated on the first base activation with BaseManager.Bombs.Count slots and indexed by the
	/// index the base manager passes.
	/// </summary>
	private DirectionIndicator[] _baseIndicators;
	private DirectionIndicator[] _cacheIndicators;
	private WeaponCacheManager _weaponCacheManager;
	private CaptureTheFunController _captureTheFunController;
	private BaseManager _baseManager;
	/// <summary>
	/// Holds every teammate and camping indicator that Init creates, so a later Init can destroy
	/// them.
	/// </summary>
	private List<GameObject> _playerIndicators;

	protected void Awake()
	{
		_playerGameScreen = GetComponent<PlayerGameScreen>();
		_playerGameScreen.OnInit += Init;
		_playerIndicators = new List<GameObject>();
		_hillManager = HillManager.Instance;
		// Falls back to a scene search when the singleton Instance is not yet set. Only the weapon
		// cache manager is treated as optional afterwards.
		if (_hillManager == null) _hillManager = FindObjectOfType<HillManager>();
		_hillManager.OnHillActivate += OnHillActivate;
		_hillManager.OnHillChangeColor += OnHillChangeColor;
		_baseManager = BaseManager.Instance;
		if (_baseManager == null) _baseManager = FindObjectOfType<BaseManager>();
		_baseManager.OnBaseActivate += OnBaseActivate;
		_baseManager.OnBaseDeactivate += OnBaseDeactivate;
		_baseManager.OnBaseTimer += OnBaseTimer;
		_captureTheFunController = CaptureTheFunController.Instance;
		if (_captureTheFunController == null) _captureTheFunController = FindObjectOfType<CaptureTheFunController>();
		_captureTheFunController.OnAppear += OnPinataAppear;
		_captureTheFunController.OnHide += OnPinataDisappear;
		_weaponCacheManager = WeaponCacheManager.Instance;
		if (_weaponCacheManager == null) _weaponCacheManager = FindObjectOfType<WeaponCacheManager>();
		if (_weaponCacheManager != null)
		{
			_weaponCacheManager.OnCacheActivate += OnCacheActivate;
		}
	}

	protected void Start()
	{
		// The handlers below rebuild indicators for objects that became active before this
		// component subscribed.
		if (_hillManager.Hill != null)
		{
			OnHillActivate(_hillManager.Hill);
		}
		if (_captureTheFunController.Pickup != null)
		{
			int pickupCount = _captureTheFunController.Pickup.Length;
			_pinataIndicator = new DirectionIndicator[pickupCount];
			for (int i = 0; i < pickupCount; i++)
			{
				CaptureTheFunPickup captureTheFunPickup = _captureTheFunController.Pickup[i];
				if (!captureTheFunPickup.Hidden)
				{
					OnPinataAppear(captureTheFunPickup, i);
				}
			}
		}
		if (_weaponCacheManager != null && _weaponCacheManager.WeaponCaches != null)
		{
			foreach (WeaponCache weaponCache in _weaponCacheManager.WeaponCaches)
			{
				if (weaponCache.gameObject.activeSelf)
				{
					OnCacheActivate(weaponCache);
				}
			}
		}
		for (int k = 0; k < BaseManager.Bombs.Count; k++)
		{
			BombBase bombBase = BaseManager.Bombs[k];
			if (bombBase.gameObject.activeSelf)
			{
				OnBaseActivate(bombBase, k);
			}
			// A countdown above zero means a bomb is ticking, so the timer handler shows the
			// number on the indicator just created.
			if (bombBase.BombCountdown > 0)
			{
				OnBaseTimer(bombBase, k);
			}
		}
	}

	protected void OnDestroy()
	{
		// Unsubscribes from the long-lived managers so they stop calling into this destroyed
		// component.
		_hillManager.OnHillActivate -= OnHillActivate;
		_hillManager.OnHillChangeColor -= OnHillChangeColor;
		_captureTheFunController.OnAppear -= OnPinataAppear;
		_captureTheFunController.OnHide -= OnPinataDisappear;
		if (_weaponCacheManager != null)
		{
			_weaponCacheManager.OnCacheActivate -= OnCacheActivate;
		}
		_baseManager.OnBaseActivate -= OnBaseActivate;
		_baseManager.OnBaseDeactivate -= OnBaseDeactivate;
		_baseManager.OnBaseTimer -= OnBaseTimer;
	}

	private void OnBaseActivate(BombBase bombBase, int index)
	{
		if (_baseIndicators == null)
		{
			_baseIndicators = new DirectionIndicator[BaseManager.Bombs.Count];
		}
		if (_baseIndicators[index] == null)
		{
			// The off-screen arrow starts enabled only for the player's own base.
			DirectionIndicator directionIndicator = Track(baseIndicatorPrefab, _player, bombBase.transform, bombBase.Owner == _player);
			_baseIndicators[index] = directionIndicator;
			if (GameSystem.gameMode.info.useTeams)
			{
				directionIndicator.TintBase(bombBase.Owner.LobbyCharacter.teamColor);
				// In team mode the base index is compared with the team number, so a crosshair
				// marks every base except the one at the player's team index. For example, a
				// player on team 1 sees crosshairs on bases 0 and 2.
				if (index != _player.team)
				{
					directionIndicator.EnableCrosshairIcon(true);
				}
			}
			else
			{
				directionIndicator.TintBase(bombBase.Owner.col);
				if (bombBase.Owner != _player)
				{
					directionIndicator.EnableCrosshairIcon(true);
				}
			}
		}
		else
		{
			_baseIndicators[index].gameObject.SetActive(true);
		}
		// Text is cleared on every activation, and OnBaseTimer shows the countdown again when it
		// fires.
		_baseIndicators[index].HideText();
	}

	private void OnBaseDeactivate(BombBase bombBase, int index)
	{
		if (_baseIndicators != null && _baseIndicators[index] != null)
		{
			_baseIndicators[index].gameObject.SetActive(false);
		}
	}

	private void OnBaseTimer(BombBase bombBase, int index)
	{
		if (_baseIndicators == null || _baseIndicators[index] == null)
		{
			return;
		}
		DirectionIndicator directionIndicator = _baseIndicators[index];
		if (bombBase.BombCountdown > 0)
		{
			// While a bomb ticks, both the owner and the planter keep its arrow when off screen.
			// With owner A and planter B, A and B see it, and everyone else sees it only when on
			// screen.
			directionIndicator.ShowOffScreen = bombBase.Owner == _player || bombBase.BombPlanter == _player;
			directionIndicator.ShowText(bombBase.BombCountdown.ToString());
		}
		else
		{
			// Once the countdown ends, only the owner keeps the off-screen arrow.
			directionIndicator.ShowOffScreen = bombBase.Owner == _player;
			directionIndicator.HideText();
		}
	}

	private void OnHillActivate(Hill hill)
	{
		if (_hillIndicator == null)
		{
			// There is a single hill indicator, which is retargeted when a new hill activates.
			_hillIndicator = Track(hillIndicatorPrefab, _player, hill.transform, true);
		}
		else
		{
			_hillIndicator.TrackObject(_playerGameScreen, _player, hill.transform, true);
		}
		// Color is applied after tracking so a newly created or retargeted indicator matches the
		// hill's current color.
		OnHillChangeColor(hill.Color);
	}

	private void OnCacheActivate(WeaponCache cache)
	{
		if (_cacheIndicators == null)
		{
			_cacheIndicators = new DirectionIndicator[_weaponCacheManager.WeaponCaches.Length];
		}
		// The slot is the cache's position in WeaponCaches, found by reference.
		int cacheIndex = System.Array.IndexOf(_weaponCacheManager.WeaponCaches, cache);
		if (_cacheIndicators[cacheIndex] == null)
		{
			_cacheIndicators[cacheIndex] = Track(weaponCacheIndicatorPrefab, _player, cache.transform, false);
		}
		else
		{
			_cacheIndicators[cacheIndex].TrackObject(_playerGameScreen, _player, cache.transform, false);
		}
		// The sprite name is the weapon's guiName plus "Icon"; for example, guiName "Rocket" gives
		// "RocketIcon".
		_cacheIndicators[cacheIndex].SetSprite((string)Weapon.WeaponPrefabProperties[cache.weapon].weaponProperties.weapon.guiName + "Icon");
	}

	private void OnHillChangeColor(Color col)
	{
		if (_hillIndicator != null)
		{
			_hillIndicator.Tint(col);
		}
	}

	private void OnPinataAppear(CaptureTheFunPickup pickup, int pickupIndex)
	{
		// An indicator is created only once both Start has sized the array and Init has set the
		// player. A pickup that appears earlier gets one only when it appears again.
		if (_pinataIndicator != null && !(_player == null))
		{
			if (_pinataIndicator[pickupIndex] == null)
			{
				_pinataIndicator[pickupIndex] = Track(pinataIndicatorPrefab, _player, pickup.transform, true);
				_pinataIndicator[pickupIndex].SetSprite(pickup.spriteName);
			}
			else
			{
				// The indicator is reactivated here because OnPinataDisappear only deactivates it.
				_pinataIndicator[pickupIndex].gameObject.SetActive(true);
				_pinataIndicator[pickupIndex].TrackObject(_playerGameScreen, _player, pickup.transform, true);
			}
		}
	}

	private void OnPinataDisappear(CaptureTheFunPickup pickup, int pickupIndex)
	{
		if (_pinataIndicator != null && _pinataIndicator[pickupIndex] != null)
		{
			_pinataIndicator[pickupIndex].gameObject.SetActive(false);
		}
	}

	private void Init(Rect rect, Player player)
	{
		// Init can run again with a new player, so the earlier player-tied indicators are
		// destroyed before they are rebuilt.
		if (_playerIndicators.Count > 0)
		{
			foreach (GameObject playerIndicator in _playerIndicators)
			{
				Object.Destroy(playerIndicator);
			}
			_playerIndicators.Clear();
		}
		_player = player;
		if (GameSystem.gameMode.info.useTeams)
		{
			foreach (Player teammate in GameSystem.Instance.players)
			{
				if (teammate == null)
				{
					Debug.LogError("Attempted to place team indicator on null player");
				}
				else if (!(teammate == player) && teammate.team == player.team)
				{
					DirectionIndicator directionIndicator = Track(teamIndicatorPrefab, player, teammate.transform, false);
					directionIndicator.Tint(teammate.col);
					directionIndicator.ShowText(teammate.playerName);
					directionIndicator.TrackingPlayer = teammate;
					directionIndicator.SetMaxDistFromCenter(0.2f);
					_playerIndicators.Add(directionIndicator.gameObject);
				}
			}
		}
		// Camping markers are kept in _playerIndicators as well, so a repeated Init destroys the
		// earlier ones.
		if (GameSystem.gameMode.info.showCampers)
		{
			foreach (Player otherPlayer in GameSystem.Instance.players)
			{
				// Like the team loop, this loop skips a null entry in players.
				if (otherPlayer != null && otherPlayer != player)
				{
					DirectionIndicator campingIndicator = Track(campingIndicatorPrefab, player, otherPlayer.transform, true);
					campingIndicator.InitCamping(otherPlayer);
					_playerIndicators.Add(campingIndicator.gameObject);
				}
			}
		}
		// Retargets the hill indicator to the newly set player, since it may have been created
		// before Init, while _player was null.
		if (_hillManager.Hill != null)
		{
			OnHillActivate(_hillManager.Hill);
		}
	}

	private DirectionIndicator Track(GameObject indicatorPrefab, Player player, Transform target, bool showOffScreen)
	{
		GameObject indicatorObject = Object.Instantiate(indicatorPrefab);
		// Assigning transform.parent keeps the world scale, so the local scale is then reset to
		// the prefab's own value.
		indicatorObject.transform.parent = base.transform;
		indicatorObject.transform.localPosition = Vector3.zero;
		indicatorObject.transform.localScale = indicatorPrefab.transform.localScale;
		DirectionIndicator indicator = indicatorObject.GetComponent<DirectionIndicator>();
		// The new indicator tracks the target and stays parented to this object until it is
		// destroyed.
		indicator.TrackObject(_playerGameScreen, player, target, showOffScreen);
		return indicator;
	}
}
