/*
 * Runs the capture-the-fun rules: pickups spawn on the map, a player who grabs one is switched to
 * a special weapon, and local holders score once per second until death, a drop or a reset puts
 * the pickup back. Pickup, _pickupTime, WithWeapon and SomeoneIsWithWeapon are parallel arrays
 * indexed by pickup number, and OnStartGame must build them before the other methods are used;
 * ValidateState rebuilds them if an RPC arrives first. Public entry points send the matching RPC
 * to all clients when in a room and call it directly when offline. _pickupTime holds the
 * round-relative grab time, float.MaxValue when free, and the earliest grab wins.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class CaptureTheFunController : MonoBehaviour
{
    /// <summary>
    /// One selectable look for the mode: weapon, pickup and particle prefabs, the DLC id checked
    /// with PlatformUtils.IsDLCOwned, and the profile toggle bit that enables it.
    /// </summary>
    [Serializable]
    public class dlcSet
    {
        public GameObject funWeaponPrefab;
        public GameObject funPickupPrefab;
        public GameObject funParticlePrefab;
        public Profile.Toggleables toggleable;
        public int id = -1;
    }

    public enum PickupType
    {
        Fun,
        /// <summary>
        /// Time shares Fun's value of 0, so Bomb is 1 and Money is 2.
        /// </summary>
        Time = Fun,
        Bomb,
        Money
    }

    public dlcSet[] prefabs;

    public dlcSet bombAssaultSet;
    public dlcSet moneySet;

    /// <summary>
    /// Index into Weapon.AdditionalWeapons; the weapon number passed to SetWeapon is this plus the
    /// player's own weapons.Length. It stays -1 when the chosen set has no weapon prefab.
    /// </summary>
    private int _funWeaponIndex;
    public Player[] WithWeapon { get; private set; }
    public bool[] SomeoneIsWithWeapon { get; private set; }
    private float _roundStartTime;
    private float[] _pickupTime;
    private float _nextScoreAt;
    public static CaptureTheFunController Instance { get; private set; }

    public CaptureTheFunPickup[] Pickup { get; private set; }
    public event Action<CaptureTheFunPickup, int> OnAppear;
    public event Action<CaptureTheFunPickup, int> OnHide;

    private NetView _netView;
    private GameObject _funParticles;
    protected void Awake()
    {
        // Static singleton; the pickups reach the controller through it.
        Instance = this;

        _netView = GetComponent<NetView>();
    }

    protected void Start()
    {
        GameSystem.Instance.OnStartGameCountdown += OnStartGameCountdown;
        NetworkManager.OnGenericPlayerDisconnected += OnGenericPlayerDisconnected;
    }

    protected void OnDestroy()
    {
        NetworkManager.OnGenericPlayerDisconnected -= OnGenericPlayerDisconnected;
    }

    public void OnStartGame(GameMode gameMode)
    {
        print("CTF init for gamemode " + gameMode.info.LoggingName);
        int pickups = gameMode.info.pickupCount;

        // Team Bomb Assault always uses one pickup, whatever pickupCount says.
        if (gameMode is BombAssault && gameMode.info.useTeams)
        {
            pickups = 1;
        }

        OnStartGame(pickups, gameMode.info.pickupType);
    }

    private Vector3[] _appearPos;

    public void OnStartGame(int pickupCount = 1, PickupType pickupType = PickupType.Fun)
    {
        // Skips a second start within 0.2 s, because EnsureSetup and ValidateState can both call
        // this for the same round.
        if (pickupCount == 0 || Math.Abs(_roundStartTime - Time.time) < 0.2f)
        {
            return;
        }

        print("Initialising Capture the Fun");

        var selected = prefabs[0];
        // The break only leaves the inner loop, so the last owned and toggled-on set in prefabs
        // wins; prefabs[0] is the fallback.
        for (int i = 0;i < prefabs.Length; i++)
        {
            if (PlatformUtils.IsDLCOwned(prefabs[i].id))
            {
                foreach (var lobbyChar in LobbyCharacter.characters)
                {
                    if (lobbyChar.Local && (lobbyChar.profile.toggleables & (1 << (int)prefabs[i].toggleable)) != 0)
                    {
                        selected = prefabs[i];
                        break;
                    }
                }
            }
        }

        // Bomb and Money modes ignore the DLC choice.
        if (pickupType == PickupType.Bomb)
        {
            selected = bombAssaultSet;
        }

        if (pickupType == PickupType.Money)
        {
            selected = moneySet;
        }

        _funWeaponIndex = Weapon.AdditionalWeapons.IndexOf(selected.funWeaponPrefab);
        // Registers the weapon prefab once and warms the pool with one instance per pickup.
        if (_funWeaponIndex == -1 && selected.funWeaponPrefab != null)
        {
            _funWeaponIndex = Weapon.AdditionalWeapons.Count;
            Weapon.AdditionalWeapons.Add(selected.funWeaponPrefab);
            ObjectPool.WarmPool(selected.funWeaponPrefab, pickupCount, false);
        }

        //update pickups
        if (Pickup != null)
        {
            // A restart destroys the previous round's pickups before new ones are made.
            foreach (CaptureTheFunPickup ctfPickup in Pickup)
            {
                Destroy(ctfPickup.gameObject);
            }
        }
        Pickup = new CaptureTheFunPickup[pickupCount];
        _pickupTime = new float[Pickup.Length];
        WithWeapon = new Player[Pickup.Length];
        SomeoneIsWithWeapon = new bool[Pickup.Length];

        // Keeps positions already received through SetPickupInternal when the count is unchanged,
        // so the new pickups spawn there.
        if (_appearPos == null || _appearPos.Length != Pickup.Length)
        {
            _appearPos = new Vector3[Pickup.Length];
        }

        for (int i = 0; i < Pickup.Length; i++)
        {
            Pickup[i] = Instantiate(selected.funPickupPrefab).GetComponent<CaptureTheFunPickup>();

            Pickup[i].transform.position = _appearPos[i];

            // float.MaxValue marks the pickup as free; any real grab time is smaller and passes
            // the check in PickedUpMult.
            _pickupTime[i] = float.MaxValue;
        }

        // One particle object is created and reused across rounds; it stays hidden until someone
        // holds a pickup.
        if (_funParticles == null && selected.funParticlePrefab != null)
        {
            _funParticles = Instantiate(selected.funParticlePrefab);
        }
        if (_funParticles != null)
        {
            _funParticles.SetActive(false);
        }

        _roundStartTime = Time.time;

        for (int i = 0; i < Pickup.Length; i++)
        {
            // ResetPickup acts only on the authority, which then sends positions to everyone.
            ResetPickup(i);
        }

        GameSystem.Instance.OnPreGameOver += OnPreGameOver;
        GameSystem.Instance.OnPlayerJoinedDelayed += OnPlayerJoined;
    }

    /// <summary>
    /// Power down pickup whilst countdown goes
    /// </summary>
    private void OnStartGameCountdown(int counter)
    {
        // While the countdown runs, the authority hides every pickup.
        if (counter != 0 && NetworkManager.IsAuthority && Pickup != null)
        {
            for (int i = 0; i < Pickup.Length; i++)
            {
                DisablePickup(i);
            }
        }

        if (counter == 0 && NetworkManager.IsAuthority && Pickup != null)
        {
            if (GameSystem.gameMode.info.pickupCount > 0)
            {
                // At zero only as many pickups return as half the player array length, rounded
                // down: 5 players and 3 pickups bring back 2.
                for (int i = 0; i < Mathf.Min(Pickup.Length, GameSystem.Instance.players.Length / 2); i++)
                {
                    print($"Resetting pickup {i}, players.length={GameSystem.Instance.players.Length}");
                    ResetPickup(i);
                }
            }
        }
    }

    /// <summary>
    /// Sends a joining player the state of each pickup: holder and grab time, ground position, or
    /// disabled.
    /// </summary>
    private void OnPlayerJoined(GenericNetworkPlayer player)
    {
        for (int i = 0; i < WithWeapon.Length; i++)
        {
            if (WithWeapon[i] != null)
            {
                _netView.RPC("PickedUpMult", player, Array.IndexOf(GameSystem.Instance.players, WithWeapon[i]), i, _pickupTime[i]);
                print("1 " + i);
            }
            else if (Pickup[i].gameObject.activeSelf)
            {
                // Time 0 still applies on the joiner: its _pickupTime is float.MaxValue, which is
                // more than 100 past 0, so DropPickupRemote accepts it.
                _netView.RPC("DropPickupRemote", player, i, Pickup[i].transform.position, 0f);
                print("2 " + i);
            }
            else
            {
                _netView.RPC("DisablePickupRemote", player, i);
                print("3 " + i);
            }
        }
    }

    private void OnPreGameOver()
    {

        // Unsubscribes what OnStartGame subscribed, so the next start can add them again.
        GameSystem.Instance.OnPreGameOver -= OnPreGameOver;
        GameSystem.Instance.OnPlayerJoinedDelayed -= OnPlayerJoined;

        // float.MaxValue stops the per-second scoring in Update.
        _nextScoreAt = float.MaxValue;

        for (int i = 0; i < _pickupTime.Length; i++)
        {
            _pickupTime[i] = float.MaxValue;
        }
    }

    private void Update()
    {
        // Once per second each local holder scores pinataScore for every slot it fills, so a
        // player holding two pickups scores twice.
        if (WithWeapon != null && Time.time > _nextScoreAt)
        {
            foreach (var someone in WithWeapon)
            {
                if (someone != null && someone.IsLocal)
                {
                    someone.ScoreUp(GameSystem.gameMode.info.pinataScore, false);
                }
            }
            _nextScoreAt = Time.time + 1;

            //reset pickups that fell out of the game
            for (int i = 0; i < Pickup.Length; i++)
            {
                // A destroyed holder compares equal to null in Unity while the flag still says
                // held; such pickups are respawned.
                if (WithWeapon[i] == null && SomeoneIsWithWeapon[i])
                {
                    ResetPickup(i);
                }
            }
        }
    }

    protected void OnGenericPlayerDisconnected(GenericNetworkPlayer otherPlayer)
    {

        if (Pickup == null || Pickup[0] == null)
        {
            return;
        }

        for (int i = 0; i < Pickup.Length; i++)
        {
            // A disconnecting holder's pickup is respawned only while it is hidden, that is still
            // being carried.
            if (WithWeapon[i] != null && WithWeapon[i].LobbyCharacter.PlayerID == otherPlayer.ID)
            {
                if (Pickup[i].Hidden)
                {
                    ResetPickup(i);
                }
            }

            if (WithWeapon[i] == null && SomeoneIsWithWeapon[i])
            {
                ResetPickup(i);
            }
        }
    }

    public void PlayerHasDisconnected(Player otherPlayer)
    {
        if (Pickup == null || Pickup[0] == null)
        {
            return;
        }

        for (int i = 0; i < Pickup.Length; i++)
        {
            // Same clean-up as OnGenericPlayerDisconnected, matched by Player reference instead of
            // player ID.
            if (WithWeapon[i] != null && WithWeapon[i] == otherPlayer)
            {
                if (Pickup[i].Hidden)
                {
                    ResetPickup(i);
                }
            }
        }

        for (int i = 0; i < Pickup.Length; i++)
        {
            if (WithWeapon[i] == null && SomeoneIsWithWeapon[i])
            {
                ResetPickup(i);
            }
        }
    }

    public void PlayerPickedUp(Player player, int pickup)
    {
        PlayerPickedUp(player, Pickup[pickup]);
    }
    
    public void PlayerPickedUp(Player player, CaptureTheFunPickup pickup)
    {
        // Only the local client starts a grab; other clients learn of it through the RPC.
        if (player.IsLocal)
        {
            // Outside Money mode a player can hold one pickup at a time, so a second grab is
            // ignored.
            if (GameSystem.gameMode.info.pickupType != PickupType.Money)
            {
                foreach (var thisPlayer in WithWeapon)
                {
                    if (thisPlayer == player)
                    {
                        return;
                    }
                }
            }

            if (NetworkManager.InRoom)
            {
                // Sends the grab time relative to round start so clients with different clocks can
                // compare it.
                _netView.RPC("PickedUpMult", PhotonTargets.All, Array.IndexOf(GameSystem.Instance.players, player), Array.IndexOf(Pickup, pickup), Time.time - _roundStartTime);
            }
            else
            {
                PickedUpMult(Array.IndexOf(GameSystem.Instance.players, player), Array.IndexOf(Pickup, pickup), Time.time - _roundStartTime);
            }
        }
    }

    [RPC]
    protected void PickedUp(int playerIndex, float time)
    {
        // Single-pickup form of the RPC; it always targets pickup 0.
        ValidateState(time);

        PickedUpMult(playerIndex, 0, time);
    }

    private void ValidateState(float time)
    {
        // Moves the local round start back when a sender's elapsed time is ahead: locally 10 s
        // elapsed and 12 s received sets _roundStartTime to Time.time - 12.
        if (time > Time.time - _roundStartTime)
        {
            _roundStartTime = Time.time - time;
        }

        if (Pickup == null)
        {
            print("CTF pickups null, reinit");
            OnStartGame(GameSystem.gameMode);
        }
    }

    private bool IsPickupIndex(int pickup)
    {
        return Pickup != null && _pickupTime != null && WithWeapon != null &&
               pickup >= 0 && pickup < Pickup.Length;
    }

    [RPC]
    protected void PickedUpMult(int playerIndex, int pickupIndex, float time)
    {
        ValidateState(time);

        if (!IsPickupIndex(pickupIndex) || playerIndex < 0 || playerIndex >= GameSystem.Instance.players.Length)
        {
            Debug.LogWarningFormat("Ignoring pickup {0} for player {1}", pickupIndex, playerIndex);
            return;
        }

        // Only a grab earlier than the current one replaces the holder; a later or equal claim
        // leaves the first holder in place.
        if (time < _pickupTime[pickupIndex])
        {
            if (WithWeapon[pickupIndex] != null)
            {
                // The previous holder is switched off the fun weapon with SetWeapon on its own
                // WeaponIndex.
                WithWeapon[pickupIndex].Weapon.SetWeapon(WithWeapon[pickupIndex].Weapon.WeaponIndex, true);
            }

            var player = GameSystem.Instance.players[playerIndex];

            if (player != null)
            {
                if (_funWeaponIndex != -1)
                {
                    player.Weapon.SetWeapon(_funWeaponIndex + player.Weapon.weapons.Length, false);
                }

                if (player.IsLocal)
                {
                    bool alreadyWithWeapon = false;

                    // Subscribes DropPickup only on a player's first held pickup, so one death
                    // does not run it twice.
                    foreach (var someone in WithWeapon)
                    {
                        if (someone == player)
                        {
                            alreadyWithWeapon = true;
                        }
                    }
                    if (!alreadyWithWeapon)
                    {
                        player.OnDeath += DropPickup;
                        // With pickupsDropped at 1 or more, respawning also drops the pickup.
                        if (GameSystem.gameMode.info.pickupsDropped >= 1)
                        {
                            player.OnRespawn += DropPickup;
                        }
                    }

                    // pickupWorth is added on grab and taken back in DropPickupRemote.
                    player.ScoreUp(GameSystem.gameMode.info.pickupWorth, true);
                }

                WithWeapon[pickupIndex] = player;
                SomeoneIsWithWeapon[pickupIndex] = true;
            }

            _pickupTime[pickupIndex] = time;
            _nextScoreAt = time + 1;

            if (_funParticles != null && player != null)
            {
                _funParticles.SetActive(true);

                // The particles follow the newest holder.
                _funParticles.transform.parent = player.transform;
                _funParticles.transform.localPosition = Vector3.zero;
            }

            _nextScoreAt = Time.time + 1;
        }

        // Hiding and clearing prompts happen even when the claim lost, since the pickup is held by
        // someone either way.
        Pickup[pickupIndex].Hide();

        if (OnHide != null)
        {
            OnHide(Pickup[pickupIndex], pickupIndex);
        }

        foreach (var player in GameSystem.Instance.players)
        {
            if (player != null)
            {
                player.PlayerInteractManager.ClearInteraction(Pickup[pickupIndex]);
            }
        }
    }

    private void DropPickup(Player player)
    {
        //player dropped
        int count = 0;

        // count is how many pickups this player holds and feeds the share kept below.
        foreach (var someone in WithWeapon)
        {
            if (player == someone)
            {
                count++;
            }
        }

        int dropCount = 0;

        for (int i = 0; i < WithWeapon.Length; i++)
        {
            var someone = WithWeapon[i];

            if (player == someone)
            {
                dropCount += 1;

                float drop = GameSystem.gameMode.info.pickupsDropped;

                if (drop < 1)
                {
                    // Below 1, pickupsDropped is the share dropped, at least one: 5 held at 0.5
                    // gives 2.5, which RoundToInt would round to 2, but the 0.01 makes it 3, so
                    // the first 3 drop and 2 stay.
                    int retain = Mathf.Max(1, Mathf.RoundToInt(count * drop + 0.01f));
                    if (retain < dropCount)
                    {
                        continue;
                    }
                }

                Vector3 dropPos = player.transform.position;
                if (count > 1)
                {
                    // Several pickups dropped together are scattered slightly apart.
                    dropPos += Random.onUnitSphere * 0.1f;
                }

                if (player.Alive)
                {
                    // A living player drops ahead: 0.8 units forward, or 0.2 short of a layer-0
                    // surface within 2 units.
                    if (Physics.Raycast(dropPos, player.transform.forward, out var hit, 2, 1))
                    {
                        dropPos += player.transform.forward * (hit.distance - 0.2f);
                    }
                    else
                    {
                        dropPos += player.transform.forward * 0.8f;
                    }
                }

                //drop pickup
                if (NetworkManager.InRoom)
                {
                    _netView.RPC("DropPickupRemote", PhotonTargets.All, i, dropPos, Time.time - _roundStartTime);
                }
                else
                {
                    DropPickupRemote(i, dropPos, Time.time - _roundStartTime);
                }
            }
        }

        bool withWeapon = false;
        foreach (var someone in WithWeapon)
        {
            if (someone == player)
            {
                withWeapon = true;
            }
        }
        // Once the player holds nothing, the death and respawn handlers added in PickedUpMult are
        // removed.
        if (!withWeapon)
        {
            player.OnDeath -= DropPickup;
            if (GameSystem.gameMode.info.pickupsDropped >= 1)
            {
                player.OnRespawn -= DropPickup;
            }
        }
    }

    [RPC]
    protected void DropPickupRemote(int pickup, Vector3 position, float time)
    {
        ValidateState(time);

        if (!IsPickupIndex(pickup))
        {
            Debug.LogWarningFormat("Ignoring drop of pickup {0}", pickup);
            return;
        }

        // Accepts a drop later than the grab, or any drop when the stored time is over 100 ahead,
        // which covers a free pickup at float.MaxValue.
        if (time > _pickupTime[pickup] || _pickupTime[pickup] > time + 100)
        {
            if (WithWeapon[pickup] != null)
            {
                if (_funWeaponIndex != -1)
                {
                    WithWeapon[pickup].Weapon.SetWeapon(WithWeapon[pickup].Weapon.WeaponIndex, true);
                }

                if (WithWeapon[pickup].Alive)
                {
                    WithWeapon[pickup].Weapon.FullReloadIfNeeded();
                }

                if (WithWeapon[pickup].IsLocal)
                {
                    // Only the holder's own client removes the grab bonus, since score changes are
                    // made locally.
                    WithWeapon[pickup].ScoreUp(-GameSystem.gameMode.info.pickupWorth, true);
                }
            }

            _pickupTime[pickup] = float.MaxValue;

            Pickup[pickup].transform.position = position;

            Pickup[pickup].gameObject.SetActive(true);
            // Runs before WithWeapon is cleared so the pickup takes the dropper's facing.
            Pickup[pickup].DroppedByPlayer(WithWeapon[pickup]);

            if (_funParticles != null)
            {
                _funParticles.SetActive(false);
            }

            if (OnAppear != null)
            {
                OnAppear(Pickup[pickup], pickup);
            }

            WithWeapon[pickup] = null;
            SomeoneIsWithWeapon[pickup] = false;
        }
    }

    /// <summary>
    /// Returns pickup number
    /// </summary>
    public int DisablePickup(Player player)
    {
        // Only the first pickup held by the player is disabled.
        for (int i = 0; i < WithWeapon.Length; i++)
        {
            if (WithWeapon[i] == player)
            {
                DisablePickup(i);
                return i;
            }
        }

        return -1;
    }

    public void DisablePickup(int pickup)
    {
        if (NetworkManager.InRoom)
        {
            _netView.RPC("DisablePickupRemote", PhotonTargets.All, pickup);
        }
        else
        {
            DisablePickupRemote(pickup);
        }
    }

    [RPC]
    protected void DisablePickupRemote(int pickup)
    {
        // -1 never exceeds elapsed time, so the clock is untouched and only the null-pickup
        // rebuild can happen.
        ValidateState(-1);

        if (WithWeapon == null)
        {
            Debug.LogFormat("Attempting to disable pickup {0} when WithWeapon is null (join mid game?)", pickup);
            return;
        }

        if (pickup < 0 || pickup >= WithWeapon.Length)
        {
            Debug.LogWarningFormat("Attempting to disable pickup {0} from array length {1}", pickup, WithWeapon.Length);
            return;
        }

        if (WithWeapon[pickup] != null)
        {
            WithWeapon[pickup].Weapon.SetWeapon(WithWeapon[pickup].Weapon.WeaponIndex, true);
        }

        WithWeapon[pickup] = null;
        SomeoneIsWithWeapon[pickup] = false;

        _pickupTime[pickup] = float.MaxValue;

        Pickup[pickup].gameObject.SetActive(false);

        if (OnHide != null)
        {
            OnHide(Pickup[pickup], pickup);
        }

        if (_funParticles != null)
        {
            _funParticles.SetActive(false);
        }
    }

    public void ResetPickup(int pickup)
    {
        if (NetworkManager.IsAuthority)
        {

            Vector3 pickupPos = global::Pickup.GetPickupPos();

            // Up to 35 passes move the spot with GetPickupPos whenever it lies within 2 units
            // (squared 4) of another pickup; after that the last spot is used as is.
            for (int i = 0; i < 35; i++)
            {

                for (int checkAgainst = 0; checkAgainst < Pickup.Length; checkAgainst++)
                {
                    var otherPickup = Pickup[checkAgainst];

                    if (checkAgainst == pickup)
                    {
                        continue;
                    }

                    if ((pickupPos - otherPickup.transform.position).sqrMagnitude < 4)
                    {
                        pickupPos = global::Pickup.GetPickupPos(pickupPos);
                    }
                }
            }

            // Pickup 3, for example, is shifted 0.03 along x from the chosen spot.
            pickupPos.x += 0.01f * pickup;

            if (!NetworkManager.InRoom)
            {
                SetPickupInternal(pickup, pickupPos);
            }
            else
            {
                _netView.RPC("SetPickupInternal", PhotonTargets.All, pickup, pickupPos);
            }
        }
    }

    public void ResetPickup(CaptureTheFunPickup pickup)
    {
        for (int i = 0; i < Pickup.Length; i++)
        {
            if (Pickup[i] == pickup)
            {
                ResetPickup(i);
            }
        }
    }

    [RPC]
    private void SetPickupInternal(int pickup, Vector3 pickupPos)
    {
        // Before pickups exist, the configured count bounds the index so the position can still be
        // stored.
        int pickupLimit = Pickup != null ? Pickup.Length : GameSystem.gameMode.info.pickupCount;
        if (pickup < 0 || pickup >= pickupLimit)
        {
            Debug.LogWarningFormat("Ignoring position for pickup {0} of {1}", pickup, pickupLimit);
            return;
        }

        // _appearPos grows to fit, keeping the position for OnStartGame to use.
        if (_appearPos == null)
        {
            _appearPos = new Vector3[pickup + 1];
        }
        else if (_appearPos.Length <= pickup)
        {
            Array.Resize(ref _appearPos, pickup + 1);
        }

        if (WithWeapon != null)
        {
            if (WithWeapon[pickup] != null)
            {
                WithWeapon[pickup].Weapon.SetWeapon(WithWeapon[pickup].Weapon.WeaponIndex, true);
            }

            WithWeapon[pickup] = null;
            SomeoneIsWithWeapon[pickup] = false;
        }

        if (_pickupTime != null)
        {
            _pickupTime[pickup] = float.MaxValue;
        }

        _appearPos[pickup] = pickupPos;

        if (Pickup != null)
        {
            Pickup[pickup].transform.position = pickupPos;
            // WakeUp activates the pickup and restarts its 30-second timer.
            Pickup[pickup].WakeUp();

            if (OnAppear != null)
            {
                OnAppear(Instance.Pickup[pickup], pickup);
            }
        }
    }
    /// <summary>
    /// Drops pickup, returns true if they had a pickup
    /// </summary>
    public bool TryDropPickup(Player player)
    {
        if (WithWeapon == null)
        {
            return false;
        }

        // With autoPickup the pickup cannot be dropped by hand.
        if (GameSystem.gameMode.info.autoPickup)
        {
            return false;
        }

        bool hadCancelled = false;

        foreach (var someone in WithWeapon)
        {
            if (someone == player)
            {
                // DropPickup drops every held pickup at once; while the weapon is switching
                // nothing drops, yet true is still returned.
                if (!someone.Weapon.Switching)
                {
                    DropPickup(player);
                    return true;
                }

                hadCancelled = true;
            }
        }

        return hadCancelled;
    }

    public bool HasPickup(Player player)
    {
        if (WithWeapon == null)
        {
            return false;
        }

        foreach (var someone in WithWeapon)
        {
            if (someone == player)
            {
                return true;
            }
        }

        return false;
    }

    public static void EnsureSetup()
    {
        // Reruns the start for the current mode; a call within 0.2 s of the last start does
        // nothing.
        Instance.OnStartGame(GameSystem.gameMode);
    }
}
