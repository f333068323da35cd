using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class WeaponCacheManager : MonoBehaviour
{
	/// <summary>
	/// Used to send cache weapon lists to other players as RPCs.
	/// </summary>
	private NetView _netView;

	public event Action<WeaponCache> OnCacheActivate;

	public static WeaponCacheManager Instance { get; private set; }
	public WeaponCache[] WeaponCaches { get; private set; }

	private GameObject[] _crateInstances;

	protected void Awake()
	{
		// Collected once in Awake, and every per-index array here is sized to match this list.
		WeaponCaches = GetComponentsInChildren<WeaponCache>();
		_netView = GetComponent<NetView>();

		if (_netView == null)
		{
			Debug.LogErrorFormat("No NetView on {0}! Creating one to supress errors, but this needs to be fixed in scene!", gameObject.name);
			_netView = gameObject.AddComponent<NetView>();
		}

		// Start false, since the gamemode tells you to turn on or not
		foreach (WeaponCache wc in WeaponCaches)
		{
			wc.gameObject.SetActive(false);
		}

		// Last instance to wake wins; no teardown clears it.
		Instance = this;
	}

	protected void Start()
	{
		Weapon playerWeapons = GameSystem.Instance.playerPrefab.GetComponent<Weapon>();
		// One crate visual per weapon index; entries stay null for weapons without a crate prefab.
		_crateInstances = new GameObject[playerWeapons.weapons.Length];
		for (int i = 0; i < _crateInstances.Length; i++)
		{
			WeaponProperties prop = playerWeapons.weapons[i].GetComponent<WeaponProperties>();
			if (prop != null && prop.weaponCratePrefab != null)
			{
				_crateInstances[i] = (GameObject)Instantiate(prop.weaponCratePrefab);
				_crateInstances[i].transform.parent = transform;
				_crateInstances[i].SetActive(false);
			}
		}

		// Wait until start so it's in the game behaviors list in game system (non critical, but needs to be here)
		GameSystem.Instance.OnPregame += OnStartGame;
		GameSystem.Instance.OnPlayerJoinedDelayed += OnPlayerJoinedDelayed;
	}

	private void OnPlayerJoinedDelayed(GenericNetworkPlayer joiner)
	{
		// Update just the new player
		if (GameSystem.gameMode.info.weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.WeaponCrates)
		{
			int[] weapons = new int[WeaponCaches.Length];
			for (int i = 0; i < WeaponCaches.Length; i++)
			{
				weapons[i] = WeaponCaches[i].weapon;
			}
			// A late joiner gets the current weapon list only when crates are the active mode.
			_netView.RPC("SetCaches", joiner, weapons);
		}
	}

	public int GetRandomWeapon(int dontUseWeapon)
	{
		string str = string.Empty;
		foreach (WeaponCache wc in WeaponCaches)
		{
			str += wc.weapon + ",";
		}
		print ("Getting weapon wcl=" + WeaponCaches.Length + "; " + str);

		// When excluding a weapon the last cache is left out of the draw and used instead if the
		// draw hits the excluded one; this assumes the last cache does not also hold it.
		int randWep = WeaponCaches[Random.Range(0, WeaponCaches.Length - (dontUseWeapon == -1 ? 0 : 1))].weapon;
		if (randWep == dontUseWeapon)
		{
			return WeaponCaches[WeaponCaches.Length - 1].weapon;
		}
		return randWep;
	}

	public WeaponCache GetRandomCrate()
	{
		// Throws if there are no caches.
		return WeaponCaches[Random.Range(0, WeaponCaches.Length)];
	}

	private void OnStartGame()
	{
		// Toggle weapon caches based on gamemode
		if (GameSystem.gameMode == null || GameSystem.gameMode.info.weaponSwapType != GameMode.GameModeInfo.WeaponSwapType.WeaponCrates)
		{
			if (WeaponCaches != null)
			{
				foreach (WeaponCache wc in WeaponCaches)
				{
					wc.gameObject.SetActive(false);
				}
			}
			return;
		}
		else
		{
			foreach (WeaponCache wc in WeaponCaches)
			{
				wc.gameObject.SetActive(true);
			}
		}

		// Only the NetView owner chooses weapons; other clients wait for the SetCaches RPC.
		if (!_netView.IsLocal) return;

		// Host sets the weapons
		var available = new List<int> {
			0, // Assault
			2, // Shotgun
			5, // sniper
			6, // sticky
		};
		// Mask bits overwrite the default list from the front; defaults not overwritten stay
		// available, and extra bits are added to the end.
		int availableUsed = 0;
		int weaponCount = GameSystem.Instance.playerPrefab.GetComponent<Weapon>().weapons.Length;
		var weapons = new int[WeaponCaches.Length];
		for (int i = 0; i < weaponCount; i++)
		{
			// Bit i of the mask allows weapon index i, for example mask 5 allows indices 0 and 2.
			if ((GameSystem.gameMode.info.weaponCrateMask & 1 << i) != 0)
			{
				// A default named by a bit further on changes places with the slot it would
				// overwrite, so it is not listed twice.
				int at = available.IndexOf(i);
				if (at > availableUsed)
				{
					available[at] = available[availableUsed];
				}
				if (availableUsed < available.Count)
				{
					available[availableUsed++] = i;
				}
				else
				{
					available.Add(i);
					availableUsed++;
				}
			}
		}
		var pool = new List<int>(available);
		for (int i = 0; i < WeaponCaches.Length; i++)
		{
			// Draws without replacement; when more caches than available weapons empty the list,
			// it is refilled from the full pool.
			if (available.Count == 0)
			{
				available.AddRange(pool);
			}
			weapons[i] = available[Random.Range(0, available.Count)];
			available.Remove(weapons[i]);
		}

		print ("SetCaches");
		if (NetworkManager.InRoom)
		{
			// Others get it by RPC and the host applies it locally, so all clients see the same
			// list.
			_netView.RPC("SetCaches", PhotonTargets.Others, weapons);
		}

		SetCaches(weapons);
	}

	/// <summary>
	/// Used as an RPC
	/// </summary>
	[RPC]
	protected void SetCaches(int[] weapons)
	{
		if (!IsValidCacheList(weapons))
		{
			Debug.LogWarning("SetCaches received an invalid weapon list");
			return;
		}
		print ("SetCaches recieved" + weapons.Length);
		StartCoroutine(SetCachesDelayed(weapons));
	}

	private bool IsValidCacheList(int[] weapons)
	{
		// Extra entries are ignored; only the first WeaponCaches.Length are checked against the
		// player's weapon count.
		if (weapons == null || WeaponCaches == null || weapons.Length < WeaponCaches.Length) return false;
		int weaponCount = GameSystem.Instance.playerPrefab.GetComponent<Weapon>().weapons.Length;
		for (int i = 0; i < WeaponCaches.Length; i++)
		{
			if (weapons[i] < 0 || weapons[i] >= weaponCount) return false;
		}
		return true;
	}
	private IEnumerator SetCachesDelayed(int[] weapons)
	{
		for (int i = 0; i < WeaponCaches.Length; i++)
		{
			WeaponCaches[i].weapon = weapons[i];
			WeaponCaches[i].gameObject.SetActive(true);
		}

		// Wait for cache conversions to be set
		while (OnCacheActivate == null || _crateInstances == null)
		{
			yield return null;
		}

		// Reset all caches to false
		foreach (GameObject crate in _crateInstances)
		{
			if (crate != null)
			{
				crate.SetActive(false);
			}
		}

		for (int i = 0; i < WeaponCaches.Length; i++)
		{
			WeaponCache wc = WeaponCaches[i];
			wc.weapon = weapons[i];

			// Initialize the "empty" weapon box to have a proper prefab
			GameObject crate = weapons[i] < _crateInstances.Length ? _crateInstances[weapons[i]] : null;
			if (crate != null)
			{
				crate.SetActive(true);
				Transform crateTrans = crate.transform;
				// Keeps the crate's local pose while changing parent, so it sits at the same
				// offset under each cache.
				Quaternion crateRot = crateTrans.localRotation;
				Vector3 cratePos = crateTrans.localPosition;
				crateTrans.parent = wc.transform;
				crateTrans.localRotation = crateRot;
				crateTrans.localPosition = cratePos;
			}
			else
			{
				print ("Crate is null");
			}

			// Update functions referencing a specific weapon crate
			if (OnCacheActivate != null)
			{
				OnCacheActivate(wc);
			}
		}
	}
}
