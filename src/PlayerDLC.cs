/*
 * Swaps weapon prefabs on the player's Weapon component for downloadable replacements and keeps
 * other clients in step. Start subscribes to the weapon's player-connected event and launches
 * DLCRoutine. For each owned package, the routine checks every replacement against the lobby
 * profile's chosen replacement ID for that weapon slot. Each match is sent to other players by RPC
 * and, on the first run only, applied locally. When another player connects, the routine runs
 * again just to resend the RPCs. Incoming RPCs apply straight away once Start has run; otherwise
 * they go through a coroutine.
 */
using UnityEngine;
using System.Collections;

public class PlayerDLC : MonoBehaviour
{
	[System.Serializable]
	public class DLC
	{
		[System.Serializable]
		public struct WeaponReplacement
		{
			public GameObject newWeapon;
			public int index;
			public int replacementID;
			public string skinName;
		}

		public string name;
		public int id;
		public WeaponReplacement[] weaponReplacements;
		public int level = 1;
		public int consoleLevel = 1;

		public int UnlockLevel
		{
			get
			{
				return level;
			}
		}

		public bool Owned
		{
			get
			{
				// An id of -1 counts as owned without asking the platform.
				return id == -1 || PlatformUtils.IsDLCOwned(id);
			}
		}
	}

	public DLC[] dlcPackages;
	private NetView _netView;
	private Weapon _weapon;
	private Player _player;
	/// <summary>
	/// Set in Start; RPCs that arrive before then take the delayed path.
	/// </summary>
	private bool _hasStarted = false;
	
	protected void Awake()
	{
		_weapon = GetComponent<Weapon>();
		_player = GetComponent<Player>();
	}

	protected void OnDestroy()
	{
		_weapon.OnPlayerConnected -= SetWeaponSkinOverNetwork;
	}

	protected void Start()
	{ 						    
		_weapon.OnPlayerConnected += SetWeaponSkinOverNetwork;

		_hasStarted = true;
		StartCoroutine(DLCRoutine(true));
		// Assigned after StartCoroutine, which still works because DLCRoutine yields a frame
		// before it reads _netView.
		_netView = GetComponent<NetView>();
	}

	private IEnumerator DLCRoutine(bool setForSelf)
	{ 
		yield return null; // Allow time for the PlayerProfile to sync (which happens just after this script awakes)
		if(!_netView.IsLocal)
		{ 
			yield break;
		}

		foreach (DLC dlc in dlcPackages)
		{
			if (dlc.Owned)
			{
				foreach (DLC.WeaponReplacement weaponReplacement in dlc.weaponReplacements)
				{
					// The profile array is indexed by weapon slot and holds the chosen replacement
					// ID, so a replacement counts only when both its slot and its ID match.
					if (_player.LobbyCharacter.profile.weaponReplacements[weaponReplacement.index] == weaponReplacement.replacementID)
					{					                     
						if(NetworkManager.InRoom)
						{ 
							// Sends slot and ID so each remote copy of this player runs
							// ApplyWeaponReplacement itself; nothing is sent outside a room.
							_netView.RPC("UsingWeaponReplacement", PhotonTargets.Others, weaponReplacement.index, weaponReplacement.replacementID);
						}

						// False when the routine is rerun for a newly connected player, so the
						// local weapon is not rebuilt just to resend RPCs.
						if(setForSelf)
						{
							ApplyWeaponReplacement(weaponReplacement.index, weaponReplacement.replacementID);
						}
					}
				}
			}
			else
			{
				print(string.Format("DLC '{0}' not installed", dlc.name));
			}
		}
	}

	public void SetWeaponSkinOverNetwork() 
	{ 
		StartCoroutine(DLCRoutine(false));
	}
	
	private void ApplyWeaponReplacement(int weaponReplacement, int replacementID)
	{ 
		foreach (DLC dlc in dlcPackages)
		{
			foreach (DLC.WeaponReplacement w in dlc.weaponReplacements)
			{
				if (w.replacementID == replacementID && w.index == weaponReplacement)
				{
					// Replaces the prefab in the slot; the model changes at once only if that slot
					// is held and the weapon is not a pickup, otherwise it shows the next time the
					// slot is equipped.
					_weapon.weapons[weaponReplacement] = w.newWeapon;
					if(_weapon.WeaponIndex == weaponReplacement && ! _weapon.Pickup)
					{ 
						_weapon.SetWeapon(_weapon.WeaponIndex, true);
					}
				}
			}
		}
	}

	[RPC]
	protected void UsingWeaponReplacement(int weaponReplacement, int replacementID)
	{
		if(_hasStarted)
		{
			ApplyWeaponReplacement(weaponReplacement, replacementID); 
		}
		else
		{ 
			StartCoroutine(ApplyWeaponReplacementDelayed(weaponReplacement, replacementID));
		}
	}

	private IEnumerator ApplyWeaponReplacementDelayed(int weaponReplacement, int replacementID)
	{ 
		float timeout = Time.time;
		while(!_hasStarted && Time.time < timeout)
		{ 
			yield return null;
		}
		ApplyWeaponReplacement(weaponReplacement, replacementID);
	}

	private void ApplyDLC(DLC dlc, uint useReplacement)
	{
		foreach (DLC.WeaponReplacement weaponReplacement in dlc.weaponReplacements)
		{
			// useReplacement is a bitmask of weapon slots: 5 (binary 101) enables slots 0 and 2.
			// Only replacements with ID 1 qualify.
			if ((useReplacement & (1 << weaponReplacement.index)) != 0 && weaponReplacement.replacementID == 1)
			{
				_weapon.weapons[weaponReplacement.index] = weaponReplacement.newWeapon;
				if (_weapon.WeaponIndex == weaponReplacement.index && !_weapon.Pickup)
				{ 
					_weapon.SetWeapon(_weapon.WeaponIndex, true);
				}
			}
		}
	}

	[RPC]
	protected void OwnsDLC(int id, int useReplacement)
	{
		// Every package receives the same mask. Before Start has run, each application is deferred
		// one frame.
		foreach (DLC dlc in dlcPackages)
		{
			if(_hasStarted)
			{
				ApplyDLC(dlc, (uint)useReplacement);
			}
			else
			{ 
				StartCoroutine(ApplyDLCDelayed(dlc, (uint)useReplacement));
			}
		}
	}
	
	private IEnumerator ApplyDLCDelayed(DLC dlcPackage, uint useReplacement)
	{ 
		yield return null;
		ApplyDLC(dlcPackage, useReplacement);
	}
}
