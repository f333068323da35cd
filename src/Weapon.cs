/*
 * Runs one player's held weapon: which weapon prefab is instanced from the pool under the look
 * transform, aim pitch, firing, charging, reloading, hit tests against other players, and camera
 * shake and landing bob. Weapon changes go through SetWeapon, which sends an RPC to other clients
 * and then runs the same internal method locally. Alive players animate the change through
 * SwitchWeaponRoutine, while dead players, or any call before the first Update, swap at once. A
 * shot runs Shoot, then ChargeWeapon/ChargeWeaponCo or StartShoot, then the animator callback into
 * ShootLethal, which fires a projectile, repeated raycasts or one raycast; ShootVisuals then
 * spends a round and reloads when the clip is empty. Update applies and then zeroes the shake
 * offsets, so shake coroutines must add to them every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Weapon : MonoBehaviour
{
    /// <summary>
    /// Prefabs addressed by indices at or above weapons.Length: index weapons.Length + k maps to
    /// AdditionalWeapons[k]. Being static, the list is shared by every Weapon.
    /// </summary>
    public static readonly List<GameObject> AdditionalWeapons = new List<GameObject>();

    /// <summary>
    /// Base weapon prefabs. A position in this array is the weapon index used by SetWeapon, by the
    /// bits of the game mode's weaponMask and by the Index enum.
    /// </summary>
    public GameObject[] weapons;

    /// <summary>
    /// Pitch in degrees, changed by ElevationInput, SetElevation and shake kick. It is only clamped
    /// in Update, so between frames it can lie outside the min/max range.
    /// </summary>
    public float Elevation { get; private set; }

    public Transform lookTransform;
    /// <summary>
    /// Limits Update clamps Elevation to before it is applied to lookTransform.
    /// </summary>
    public float minElevation = -70;
    public float maxElevation = 70;
    public float elevationSpeed = 180;
    /// <summary>
    /// Layers that count as blocking in TestPlayerHit's line-of-sight raycasts.
    /// </summary>
    public LayerMask castLayers = -261;
    /// <summary>
    /// Reserve rounds. The reload predicate treats -1 as unlimited. When positive, InstantReload
    /// refills only from it: 2 spares with 1 of 5 loaded gives min(2+1, 5) = 3 loaded and leaves 2
    /// - (3-1) = 0 spares.
    /// </summary>
    public int spareRounds = -1;

    /// <summary>
    /// Raised with false when a shot, switch or reload starts, and with true when the weapon can
    /// fire again.
    /// </summary>
    public event System.Action<bool> OnShotReady;
    public event System.Action<bool> OnReload;
    public event System.Action<WeaponAnimator> OnChangeWeapon;
    public event System.Action<Projectile> OnCreateProjectile;
    /// <summary>
    /// Charge progress, raised only while the Chefolet charges. It is negative before the lethal
    /// start time.
    /// </summary>
    public event System.Action<float> OnChargingWeapon;
    public event System.Action OnPlayerConnected;

    /// <summary>
    /// Fills the shared cache lazily from the Player resource prefab's weapon list when the cache
    /// is empty or its first entry is a destroyed Unity object.
    /// </summary>
    public static WeaponProperties[] WeaponPrefabProperties { get { if (_weaponPrefabProperties == null || _weaponPrefabProperties[0] == null) SetWeaponPrefabs(Resources.Load<GameObject>("Player").GetComponent<Weapon>().weapons); return _weaponPrefabProperties; } private set { _weaponPrefabProperties = value; } }

    /// <summary>
    /// Read from the player's merged properties, so it reflects whichever weapon template
    /// SwitchWeaponInstant last added.
    /// </summary>
    public int ClipSize { get { return _player.PlayerProperties.weapon.clipSize; } }

    private float _targetElevation;
    private NetView _netView;
    private bool _isShooting = false;
    private int _shotsLoaded = 1;
    private Color _color;
    public WeaponAnimator Animator { get; private set; }
    public bool IsReloading { get; private set; }
    public Vector3 StartPosition { get; private set; }
    public ProjectileWeapon Projectile { get; private set; }
    /// <summary>
    /// Needs a nonzero round count, no shot in progress and a spawned weapon. Switching and
    /// reloading zero _shotsLoaded, which blocks Shoot and ChangeWeapons.
    /// </summary>
    public bool ShotReady { get { return _shotsLoaded != 0 && !_isShooting && _weapon != null; } }
    public int ShotsLoaded { get { return _weapon != null ? _shotsLoaded : 0; } }
    /// <summary>
    /// Also true when there is no animator at all.
    /// </summary>
    public bool NeedsReload { get { return Animator == null || Animator.HalfReloaded; } }
    private int _weaponIndex = -1;
    public int WeaponIndex { get { return _weaponIndex; } }
    /// <summary>
    /// Maps -1 and any out-of-range index to Pickup. While a pickup is held, _weaponIndex still
    /// holds the last base weapon, so callers that care must also check Pickup, as UsingWeapon
    /// does.
    /// </summary>
    public Index WeaponEnum
    {
        get
        {
            var index = (Index)_weaponIndex;
            if (index < 0 || index > Index.Pickup)
                index = Index.Pickup;
            return index;
        }
    }
    public bool Pickup { get; private set; }
    /// <summary>
    /// -2 is the "no switch pending" sentinel. -1 is a real target that means no weapon.
    /// </summary>
    public bool Switching { get { return !(_nextWeapon == -2); } }
    public Player Player { get { return _player; } }

    private Player _player;
    private GameObject _weapon;
    private WeaponSmokeTrail[] _trails;
    private bool _canChangeWeapons = true;
    private static WeaponProperties[] _weaponPrefabProperties;
    private Vector3 _weaponLocalPos;
    private int _fov;
    private PlayerCameraHook _playerCameraHook;
    public bool breakSwitching;
    private bool breakCharge;
    /// <summary>
    /// -1 means the current shot was not charged. ShootLethal computes the charge fraction from
    /// this and then resets it.
    /// </summary>
    private float _chargeStartTime = -1;
    /// <summary>
    /// Last index handed to SwitchWeaponInstant, including -1 and pickup indices. It is what
    /// joining players are told to equip.
    /// </summary>
    private int _lastSetWeapon = -1;
    private bool _switchEvenIfCarried;
    /// <summary>
    /// Captured when switching to a pickup. FullReloadIfNeeded reloads only if the replaced weapon
    /// was not full and idle.
    /// </summary>
    private bool _wasLoaded = true;
    /// <summary>
    /// Target of the running SwitchWeaponRoutine. Later requests overwrite it rather than starting
    /// a second routine.
    /// </summary>
    private int _nextWeapon = -2;


    /// <summary>
    /// Camera offsets summed by SetShakeProgress, applied once by Update and then zeroed.
    /// </summary>
    private Vector3 _shakeCamPos;
    private float _shakeCamRot;
    /// <summary>
    /// Spring state for the landing bob: _jolt accelerates _fakeVelocity, and both decay toward
    /// zero each frame.
    /// </summary>
    private float _fakeVelocity;
    private float _jolt;
    private float _lastVelocity;
    /// <summary>
    /// Set by PlayerSuicide. Respawn then starts with an empty clip and an animated reload instead
    /// of an instant refill.
    /// </summary>
    public bool oneShotSuicidePreventReload;

    /// <summary>
    /// Fills the shared properties cache from this instance's list if no valid cache exists yet,
    /// and hooks respawn to reset camera shake.
    /// </summary>
    protected void Awake()
    {
        _netView = GetComponent<NetView>();
        _player = GetComponent<Player>();
        if (_weaponPrefabProperties == null || _weaponPrefabProperties[0] == null)
            SetWeaponPrefabs(weapons);

        _player.OnRespawn += OnPlayerRespawn;
    }

    /// <summary>
    /// Coroutines stop when the object is disabled, so a switch left pending by an interrupted
    /// SwitchWeaponRoutine is completed instantly here.
    /// </summary>
    protected void OnEnable()
    {
        if (_nextWeapon != -2)
        {
            SwitchWeaponInstant(_nextWeapon);
            _nextWeapon = -2;
        }
    }

    /// <summary>
    /// An entry is null when its prefab has no WeaponProperties component.
    /// </summary>
    private static void SetWeaponPrefabs(GameObject[] weps)
    {
        _weaponPrefabProperties = new WeaponProperties[weps.Length];
        for (int i = 0; i < weps.Length; i++)
            _weaponPrefabProperties[i] = weps[i].GetComponent<WeaponProperties>();
    }

    /// <summary>
    /// Does nothing if the same weapon is already spawned, unless forced. The local call follows
    /// the RPC, so every client runs the same internal path.
    /// </summary>
    public void SetWeapon(int weaponIndex, bool evenIfCarried = false)
    {
        if (_weaponIndex == weaponIndex && !evenIfCarried && _weapon != null)
            return;

        if (evenIfCarried)
        {
            if (NetworkManager.InRoom)
                _netView.RPC(nameof(SetWeaponInternalEvenIfCarried), PhotonTargets.Others, weaponIndex);

            SetWeaponInternalEvenIfCarried(weaponIndex);
        }
        else
        {
            if (NetworkManager.InRoom)
                _netView.RPC(nameof(SetWeaponInternal), PhotonTargets.Others, weaponIndex);

            SetWeaponInternal(weaponIndex);
        }
    }

    [RPC]
    void SetWeaponInternal(int weaponIndex)
    {
        // Dead players and calls before the first Update swap without animation. Resetting
        // _nextWeapon also ends the loop of any running SwitchWeaponRoutine after its current
        // yield.
        if (_player.Alive && !_firstFrame)
            StartCoroutine(SwitchWeaponRoutine(weaponIndex));
        else
        {
            SwitchWeaponInstant(weaponIndex);
            _nextWeapon = -2;
        }
    }

    [RPC]
    void SetWeaponInternalEvenIfCarried(int weaponIndex)
    {
        // Same as SetWeaponInternal, but the routine respawns the weapon even when the index
        // equals the one already set.
        if (_player.Alive && !_firstFrame)
            StartCoroutine(SwitchWeaponRoutine(weaponIndex, true));
        else
        {
            SwitchWeaponInstant(weaponIndex);
            _nextWeapon = -2;
        }
    }

    /// <summary>
    /// Only one instance does the work. A later call just retargets _nextWeapon, ORs in the force
    /// flag and exits.
    /// </summary>
    IEnumerator SwitchWeaponRoutine(int weaponIndex, bool evenIfCarried = false)
    {
        if (_nextWeapon != -2)
        {
            _nextWeapon = weaponIndex;
            _switchEvenIfCarried |= evenIfCarried;
            yield break;
        }

        _nextWeapon = weaponIndex;
        _switchEvenIfCarried = evenIfCarried;

        // Repeats while the target differs from what was last instanced. For example, if a switch
        // from 0 to 3 is running and a request for 5 arrives during the bring-up of 3,
        // _lastSetWeapon 3 differs from 5 and another put-away/bring-up cycle runs.
        while ((_lastSetWeapon != _nextWeapon || _switchEvenIfCarried) && _nextWeapon != -2)
        {
            _switchEvenIfCarried = false;

            OnShotReady?.Invoke(false);

            // Zero rounds keeps ShotReady false for the whole animation.
            _shotsLoaded = 0;
            if (Projectile != null)
                Projectile.Clear();

            if (Animator != null)
                yield return StartCoroutine(Animator.PutAway());

            SwitchWeaponInstant(_nextWeapon);
            // SwitchWeaponInstant refills the clip, so it is emptied again until the bring-up
            // finishes.
            _shotsLoaded = 0;

            if (Animator != null)
                yield return StartCoroutine(Animator.BringUp());

            _shotsLoaded = ClipSize;
            IsReloading = false;
            _isShooting = false;
        }

        _nextWeapon = -2;
    }

    /// <summary>
    /// Returns the old instance to the pool and removes its golden-light camera hooks before
    /// spawning the new one.
    /// </summary>
    private void SwitchWeaponInstant(int weaponIndex)
    {
        if (_weapon != null)
        {
            if (Animator != null && Animator.useGoldenLight)
            {
                _playerCameraHook.PreCull -= GoldenGunLight.TurnOn;
                _playerCameraHook.PostRender -= GoldenGunLight.TurnOff;
            }

            ObjectPool.Repool(_weapon);
        }

        _lastSetWeapon = weaponIndex;

        // Base indices update _weaponIndex. Higher indices mark a pickup and record whether the
        // replaced weapon was full and idle.
        if (weaponIndex < weapons.Length)
        {
            _weaponIndex = weaponIndex;
            Pickup = false;
        }
        else
        {
            Pickup = true;
            _wasLoaded = (ShotReady && _shotsLoaded == ClipSize && !IsReloading);
        }

        // -1 leaves the player unarmed and removes the weapon properties layer. It returns before
        // the clip refill below.
        if (weaponIndex == -1)
        {
            _weapon = null;
            Animator = null;
            Projectile = null;
            _weapon = null;
            _trails = null;

            _player.ClearPropertiesLayer(PlayerProperties.Layer.Weapon);
            OnChangeWeapon?.Invoke(null);
            return;
        }
        else if (weaponIndex >= weapons.Length + AdditionalWeapons.Count)
        {
            if (AdditionalWeapons.Count > 0)
            {
                weaponIndex = weapons.Length;
            }
            else
            {
                CaptureTheFunController.EnsureSetup();
                if (weaponIndex >= weapons.Length + AdditionalWeapons.Count)
                {
                    weaponIndex = weapons.Length;
                    if (weaponIndex >= weapons.Length + AdditionalWeapons.Count)
                    {
                        Debug.LogError("Attempting to swap to invalid weapon; AdditionalWeapons.Count=" + AdditionalWeapons.Count);
                        return;
                    }
                }
            }
        }

        var weaponPrefab = weaponIndex < weapons.Length ? weapons[weaponIndex] : AdditionalWeapons[weaponIndex - weapons.Length];
        _weapon = ObjectPool.Retrieve(weaponPrefab);
        Animator = _weapon.GetComponent<WeaponAnimator>();
        Projectile = _weapon.GetComponent<ProjectileWeapon>();
        _trails = _weapon.GetComponentsInChildren<WeaponSmokeTrail>();
        _weapon.transform.parent = lookTransform;
        // _weaponLocalPos is the prefab's pose and the base for the FOV offset. SetFOVOffset then
        // recomputes StartPosition from it.
        _weaponLocalPos = weaponPrefab.transform.localPosition;
        StartPosition = _weapon.transform.localPosition;
        _weapon.transform.localRotation = weaponPrefab.transform.localRotation;
        SetFOVOffset(_fov);
        Animator.ResetSpeed();
        var props = _weapon.GetComponent<WeaponProperties>();
        // Adds the new weapon's properties template, so ClipSize at the end of this method already
        // reads the new weapon's clip size.
        _player.AddTemplate(props.weaponProperties, true);
        UpdateWeaponLayer();
        // Reapplies the stored colour, which also re-adds the golden-light hooks when the new
        // weapon uses them.
        SetColor(_color);

        Animator.SetJuggernaut(_player.IsJuggernaut);

        OnChangeWeapon?.Invoke(Animator);

        _shotsLoaded = ClipSize;
        IsReloading = false;
        _isShooting = false;
    }

    protected void OnDestroy()
    {
        // The subscription was made in Start on GameSystem.Instance, which outlives this player.
        GameSystem.Instance.OnPlayerJoinedDelayed -= OnGenericPlayerConnected;
    }

    public void UpdateWeaponLayer()
    {
        if (Animator != null)
            Animator.UpdateWeaponLayer(_player.VisualNumber);
    }

    /// <summary>
    /// Only acts after a pickup switch recorded a not-full base weapon.
    /// </summary>
    public void FullReloadIfNeeded()
    {
        if (!_wasLoaded)
            StartCoroutine(Reload());
    }

    /// <summary>
    /// In crate modes players start unarmed (-1); otherwise they start with the favourite allowed
    /// weapon. The local player broadcasts its choice. A remote copy only sets a weapon locally if
    /// none has been spawned yet, and since InitFavouriteWeapon returns -1 for remote players, that
    /// copy stays unarmed until the owner's RPC arrives.
    /// </summary>
    protected void Start()
    {
        var col = GetComponent<Player>().col;
        _playerCameraHook = GetComponentInChildren<PlayerCameraHook>();
        GameSystem.Instance.OnPlayerJoinedDelayed += OnGenericPlayerConnected;
        if (GameSystem.gameMode != null)
        {
            int indexInMask = InitFavouriteWeapon();
            if (_player.IsLocal)
                SetWeapon(GameSystem.gameMode.info.weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.WeaponCrates ? -1 : indexInMask);
            else if (_weapon == null)
                SetWeaponInternal(GameSystem.gameMode.info.weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.WeaponCrates ? -1 : indexInMask);

            // In team or ragdoll games, ClearZ is turned off on other players' weapons before this
            // camera renders and turned back on afterwards.
            if (GameSystem.gameMode.info.useTeams || MutatorManager.Active(Mutator.Ragdolls))
            {
                _playerCameraHook.PreRender += DisableOtherWeapons;
                _playerCameraHook.PostRender += EnableOtherWeapons;
            }
        }
        else if (_player.IsLocal)
            SetWeapon(0);
        else if (_weapon == null)
            SetWeaponInternal(0);
        // The colour is stored even if the weapon spawns later through the switch routine, because
        // SwitchWeaponInstant reapplies _color.
        SetColor(col);
    }

    public int startingWeaponIndexInMask = -1;
    /// <summary>
    /// Walks the bits of weaponMask and returns the favourite if its bit is set, else the lowest
    /// set bit. For example, mask 0b0110 with favourite 3 returns 1, and favourite 2 returns 2. It
    /// returns -1 for remote players or an empty mask.
    /// </summary>
    public int InitFavouriteWeapon()
    {
        int indexInMask = -1;
        int firstInMask = -1;
        if (_player.IsLocal)
        {
            for (int i = 0; i < weapons.Length; i++)
            {
                if (((1 << i) & GameSystem.gameMode.info.weaponMask) != 0)
                {
                    if (_player.LobbyCharacter.profile.favouriteWeapon == i)
                    {
                        indexInMask = i;
                        break;
                    }
                    else if (firstInMask == -1)
                        firstInMask = i;
                }
            }
        }
        if (indexInMask == -1)
            indexInMask = firstInMask;

        startingWeaponIndexInMask = indexInMask;
        return indexInMask;
    }

    private void EnableOtherWeapons()
    {
        foreach (var player in GameSystem.Instance.players)
            if (player != null && player != _player && player.Weapon.Animator != null)
                player.Weapon.Animator.EnableClearZ(true);
    }

    private void DisableOtherWeapons()
    {
        foreach (var player in GameSystem.Instance.players)
            if (player != null && player != _player && player.Weapon.Animator != null)
                player.Weapon.Animator.EnableClearZ(false);
    }

    /// <summary>
    /// Stores the colour so weapons spawned later get it as well.
    /// </summary>
    public void SetColor(Color color)
    {
        _color = color;
        if (Animator != null)
        {
            Animator.SetColor(color);

            if (Animator.useGoldenLight)
            {
                // Removed first, so a second SetColor for the same weapon adds no second pair.
                _playerCameraHook.PreCull -= GoldenGunLight.TurnOn;
                _playerCameraHook.PostRender -= GoldenGunLight.TurnOff;
                _playerCameraHook.PreCull += GoldenGunLight.TurnOn;
                _playerCameraHook.PostRender += GoldenGunLight.TurnOff;
            }
        }
    }

    /// <summary>
    /// Adds without clamping. Update clamps once per frame.
    /// </summary>
    public void ElevationInput(float angle)
    {
        Elevation += angle;
    }

    public void SetElevation(float angle)
    {
        Elevation = angle;
    }

    /// <summary>
    /// True until the first Update. Until then SetWeaponInternal swaps instantly instead of
    /// starting a coroutine.
    /// </summary>
    bool _firstFrame = true;
    protected void Update()
    {
        _firstFrame = false;

        // The weapon is parented to lookTransform, so it pitches with the aim.
        Elevation = Mathf.Clamp(Elevation, minElevation, maxElevation);
        lookTransform.localRotation = Quaternion.Euler(Elevation, 0, 0);

        if (Animator != null && _player.Alive)
        {
            var velocity = _player.Moveable.VelocityFromInput;
            var speed = velocity.magnitude;

            Animator.SetAnimationMovementSpeed(speed);
        }

        var playerCameraTransform = _player.Camera.transform;

        // Integrates the spring: the jolt drives a fake vertical velocity, which offsets the
        // camera height.
        _fakeVelocity += _jolt * Time.deltaTime * 5;
        _shakeCamPos.y += _fakeVelocity * 0.05f;
        // Detects a sharp rise in upward velocity (landing, or a strong upward push). For example,
        // last -10 and now 0 gives a delta of -10, and |-10| > |0| passes. vel = -(10^1.5)/5 ≈
        // -6.32 is added to the jolt, giving a shake rotation of about 1.26, a translation of
        // about 0.025 and a rumble of about 0.013.
        if (_lastVelocity - _player.Moveable.UpwardsVelocity < -4f && (Mathf.Abs(_lastVelocity) > Mathf.Abs(_player.Moveable.UpwardsVelocity) || _player.Moveable.UpwardsVelocity > 6f))
        {
            if (ConventionModeOptions.ScreenShake)
            {
                var vel = _lastVelocity - _player.Moveable.UpwardsVelocity;
                vel = -Mathf.Pow(-vel, 1.5f) / 5;
                _jolt += vel;
                vel = Mathf.Abs(vel);
                // screen shake
                var shakeInfo = new WeaponAnimator.WeaponShakeInfo();
                shakeInfo.duration = 0.2f;
                shakeInfo.cycles = 0.5f;
                shakeInfo.delay = 0;
                shakeInfo.kick = 0;
                shakeInfo.rotationSize = 0.2f * vel;
                shakeInfo.translationSize = 0.004f * vel;
                shakeInfo.rumble = Mathf.Clamp01(0.01f * vel - 0.05f);
                ScreenShake(shakeInfo);
            }
        }
        // Frame-rate-dependent decay of both spring terms toward zero.
        _fakeVelocity = Mathf.Lerp(_fakeVelocity, 0, Time.deltaTime * 10);
        _jolt = Mathf.Lerp(_jolt, 0, Time.deltaTime * 5);

        _lastVelocity = _player.Moveable.UpwardsVelocity;

        // The bob is relative to StartPosition, so SetFOVOffset must update StartPosition whenever
        // it moves the weapon.
        if (_weapon != null)
            _weapon.transform.localPosition = StartPosition + new Vector3(0, _fakeVelocity * 0.1f, 0);
        playerCameraTransform.localPosition = _shakeCamPos;
        playerCameraTransform.localRotation = Quaternion.Euler(0, 0, _shakeCamRot);

        // Shake added since the last Update is applied once and then cleared, so the shake
        // coroutines must add it again each frame.
        _shakeCamPos = Vector3.zero;
        _shakeCamRot = 0;
    }

    /// <summary>
    /// Tells only the newly joined client which weapon this player holds. That can be -1 or a
    /// pickup index.
    /// </summary>
    protected void OnGenericPlayerConnected(GenericNetworkPlayer newPlayer)
    {
        OnPlayerConnected?.Invoke();
        _netView.RPC(nameof(SetWeaponInternal), newPlayer, _lastSetWeapon);
    }

    void OnPlayerRespawn(Player p)
    {
        ResetScreenShake();
    }

    /// <summary>
    /// Values are compared directly with weapon indices, so their order is the weapons array order.
    /// Pickup is also WeaponEnum's fallback.
    /// </summary>
    public enum Index
    {
        Blunderbuss,
        HobbyHorse,
        GrenadeLauncher,
        CandleStick,
        Chefolet,
        RevolverRifle,
        Crossbow,
        BearBomb,
        Yoyo,
        Wallhacker,
        Pickup,
    }

    // Bits of the int weapon masks (bit n is Index n). Molotovs are the grenade launcher's.
    public static class WeaponFlags { public const int Molotovs = 1 << (int)Index.GrenadeLauncher; }

    /// <summary>
    /// _isShooting blocks re-entry until ShootLethal finishes the cooldown. Weapons with charge
    /// steps go through ChargeWeapon; the others fire straight away. Each path is broadcast and
    /// then run locally.
    /// </summary>
    public void Shoot()
    {
        if (!ShotReady || _isShooting || _weapon == null)
            return;

        _isShooting = true;
        _canChangeWeapons = false;
        BreakSwitching();

        if (_player.PlayerProperties.weapon.maxSteps > 0)
        {
            if (NetworkManager.InRoom)
                _netView.RPC(nameof(ChargeWeapon), PhotonTargets.Others);
            ChargeWeapon();
        }
        else
        {
            if (NetworkManager.InRoom)
                _netView.RPC(nameof(StartShoot), PhotonTargets.Others);
            StartShoot();
        }
    }

    [RPC]
    protected void StartShoot()
    {
        // Dead copies ignore the RPC. The lethal part runs from the animator's callback, so damage
        // lines up with the shot animation.
        if (!_player.Alive)
            return;

        if (OnShotReady != null)
            OnShotReady.Invoke(false);

        if (Animator != null)
            Animator.Shoot(() =>
            {
                StartCoroutine(ShootLethal());
            });
    }

    /// <summary>
    /// The Chefolet keeps its ready indicator and reports progress through OnChargingWeapon
    /// instead. The 0.2 second lead-in matches ChargeWeaponCo's timing. Only the owner runs the
    /// hold loop; remote copies wait for the StartShoot RPC it sends.
    /// </summary>
    [RPC]
    protected void ChargeWeapon()
    {
        if (!_player.Alive || Animator == null)
            return;

        if (OnShotReady != null && _weaponIndex != (int)Index.Chefolet)
            OnShotReady.Invoke(false);

        Animator.StartCharge(0.2f, _player.PlayerProperties.weapon.stepChargeTime);

        if (Projectile != null)
            Projectile.Charge(_player, 0.2f);

        _chargeStartTime = Time.time;
        if (_player.IsLocal)
            StartCoroutine(ChargeWeaponCo());
    }

    IEnumerator ChargeWeaponCo()
    {
        // For example, with stepChargeTime 0.5 and maxSteps 3, the charge is forced to end 0.2 +
        // 1.5 + 0.1 = 1.8 s after it starts. It can become lethal after 0.3 s and cannot release
        // before minumumChargeTime.
        float chargeEndTime = Time.time + 0.2f + _player.PlayerProperties.weapon.maxSteps * _player.PlayerProperties.weapon.stepChargeTime + 0.1f;
        float chargeLethalStartTime = Time.time + 0.3f;
        float minChargeEndTime = Time.time + _player.PlayerProperties.weapon.minumumChargeTime;
        bool shootInput = _player.PlayerInput.IsShootHeld;
        var initalAnimator = Animator;
        breakCharge = false;
        while ((shootInput || Time.time < minChargeEndTime) && Time.time < chargeEndTime)
        {
            // Hitscan weapons flagged lethalDuringCharge deal damage every frame of the charge
            // after the lethal start.
            if (Projectile == null && Animator.lethalDuringCharge && Time.time > chargeLethalStartTime)
            {
                AudioManager.Instance.ShotsFired();
                PerformRaycasts();
            }

            yield return null;

            // Stops if the weapon was switched or cleared mid-charge, without firing.
            if (Animator == null || Animator != initalAnimator)
                yield break;

            // Hold-style charges release when the button is let go. Two-click charges release on a
            // second press after the minimum time. breakCharge forces a release.
            if (!_player.PlayerInput.IsShootHeld && !Animator.twoClickCharge || (Animator.twoClickCharge && _player.PlayerInput.WasShootPressed && Time.time > minChargeEndTime) || breakCharge)
                shootInput = false;

            // With the 1.8 s example, 1.05 s into the charge the progress is (1.05 - 0.3) / 1.5 =
            // 0.5.
            if (OnChargingWeapon != null && _weaponIndex == (int)Index.Chefolet)
                OnChargingWeapon((Time.time - chargeLethalStartTime)/(chargeEndTime - chargeLethalStartTime));
        }

        StartShoot();

        if (NetworkManager.InRoom)
            _netView.RPC(nameof(StartShoot), PhotonTargets.Others);
    }

    /// <summary>
    /// Editor aid: draws the aim ray, 50 long for wall-piercing weapons, else to the first hit or
    /// 100, and a sphere every unit showing the hit radius growing with distance.
    /// </summary>
    protected void OnDrawGizmos()
    {
        float length = 100;

        if (Animator != null && Animator.goThroughWalls)
            length = 50;
        else if (Physics.Raycast(lookTransform.position, lookTransform.forward, out RaycastHit hit))
            length = hit.distance;

        Gizmos.DrawLine(lookTransform.position, lookTransform.position + lookTransform.forward * length);

        if (_player != null)
        {
            for (int i = 0; i < length; i++)
            {
                var rad = Mathf.Lerp(0, _player.PlayerProperties.weapon.maxRaduis, Mathf.Clamp01(i / _player.PlayerProperties.weapon.distToMaxWidth));
                Gizmos.DrawWireSphere(lookTransform.position + lookTransform.forward * i, rad);
            }
        }
    }

    /// <summary>
    /// Waits one frame. The charge fraction is (elapsed/step + 1)/(maxSteps + 1), clamped: 1.0 s
    /// with step 0.5 and 3 steps gives (2 + 1)/4 = 0.75. Uncharged shots use 1. Only the
    /// single-raycast path yields a hit distance for the particles.
    /// </summary>
    IEnumerator ShootLethal()
    {
        yield return null;
        float maxDist = float.MaxValue;

        if (Projectile != null)
            Projectile.Shoot(_player, _chargeStartTime > 0 ? Mathf.Clamp01((((Time.time - _chargeStartTime) / _player.PlayerProperties.weapon.stepChargeTime) + 1) / (_player.PlayerProperties.weapon.maxSteps + 1)) : 1);
        else if (_player.PlayerProperties.weapon.lethalTime > 0.01f)
            StartCoroutine(MultiLethal(_player.PlayerProperties.weapon.lethalTime));
        else
            maxDist = PerformRaycasts();

        _chargeStartTime = -1;

        ShootVisuals(maxDist);
        // _isShooting stays true through this cooldown, blocking the next shot.
        yield return new WaitForSeconds(_player.PlayerProperties.weapon.timeBetweenShots);

        _isShooting = false;

        if (ShotReady && OnShotReady != null)
            OnShotReady(true);
    }

    /// <summary>
    /// Repeats the hit test every frame for lethalTime seconds, so a target can be hit on several
    /// frames.
    /// </summary>
    IEnumerator MultiLethal(FloatProperty lethalTime)
    {
        float t = 0;
        while (t < lethalTime)
        {
            PerformRaycasts();
            yield return null;
            t += Time.deltaTime;
        }
    }

    private float PerformRaycasts()
    {
        return PerformRaycasts(lookTransform.forward, lookTransform.position);
    }
    /// <summary>
    /// Returns the distance for shot visuals: the world raycast hit, extended to the farthest hit
    /// player, or float.MaxValue for wall-piercing weapons. Only the owning view applies damage and
    /// hit noise; remote copies only compute the distance. Teammates are skipped when friendly fire
    /// is off.
    /// </summary>
    public float PerformRaycasts(Vector3 direction, Vector3 position, float radius = -1, float maxRange = Mathf.Infinity)
    {
        float maxDist = float.MaxValue;
        if (MutatorManager.Active(Mutator.ReverseShooting))
            direction *= -1;
        if (Physics.Raycast(position, direction, out RaycastHit globalRaycastHit))
            maxDist = globalRaycastHit.distance;

        bool hit = false;
        // iterate over all players
        for (int i = 0; i < GameSystem.Instance.players.Length; i++)
        {
            var player = GameSystem.Instance.players[i];
            if (player == null)
                continue;
            if (player.gameObject == gameObject || !player.Alive)
                continue;

            if (TestPlayerHit(player, out float dist, out Vector3 closestRayPoint, position, direction, radius, maxRange))
            {
                if (GameSystem.gameMode != null && GameSystem.gameMode.info.useTeams && !GameSystem.gameMode.info.friendlyFire && player != _player && player.team == _player.team)
                    continue;
                if (dist > maxDist)
                    maxDist = dist;
                hit = true;

                // send message to apply damage
                if (_netView.IsLocal)
                {
                    if (Animator.goThroughWalls && !_player.IsBot)
                    {
                        // Counts the non-trigger layer-0 colliders between shooter and victim for
                        // the through-wall kill achievement. Bots are excluded.
                        var diff = player.transform.position - transform.position;
                        var m = diff.magnitude;
                        var raycastHits = Physics.RaycastAll(transform.position, diff / m, m, 1 << 0);
                        var c = 0;
                        foreach (var hit2 in raycastHits)
                            if (!hit2.collider.isTrigger)
                                c++;
                        AchievementManager.KillsThroughWall(_player, c);
                    }

                    player.GotHit(_player, closestRayPoint, true);

                    if (NetworkManager.InRoom)
                        _netView.RPC(nameof(PlayHitNoise), PhotonTargets.Others);
                    PlayHitNoise();
                }
            }
        }
        // On-hit shake runs once per call, however many players were hit.
        if (hit && Animator.ShakeInfo.onlyOnHit)
            StartCoroutine(ScreenShakeInternal(Animator.ShakeInfo));

        return Animator.goThroughWalls ? float.MaxValue : maxDist;
    }

    [RPC]
    void PlayHitNoise()
    {
        if (!_player.Alive)
            return;

        if (Animator != null)
            Animator.PlayHitNoise();
    }

    /// <summary>
    /// Spends a round and starts the reload when the clip reaches zero. On-hit shake configs are
    /// left to PerformRaycasts.
    /// </summary>
    private void ShootVisuals(float maxDist)
    {
        if (_shotsLoaded > 0)
            _shotsLoaded--;
        Animator.ShootParticles(maxDist);

        if (_trails != null)
        {
            foreach (var trail in _trails)
                trail.Shoot();
        }

        if (_shotsLoaded == 0)
            StartCoroutine(Reload());

        _player.PlayerInput.PlayerShot();

        if (!Animator.ShakeInfo.onlyOnHit)
            StartCoroutine(ScreenShakeInternal(Animator.ShakeInfo));

        AudioManager.Instance.ShotsFired();
    }

    public void ScreenShake(WeaponAnimator.WeaponShakeInfo shakeInfo)
    {
        StartCoroutine(ScreenShakeInternal(shakeInfo));
    }

    /// <summary>
    /// The direction is biased upward: x is in [-0.5, 0.5] and y in [-0.5, 1.0] before normalising.
    /// t goes from 0 to 1 over duration. With cycles 0.5, at t = 0.5 the sine term is sin(0.25π) ≈
    /// 0.71, damped by (1 - t) to about 0.35 of full size. A zero duration makes t infinite after
    /// one pass.
    /// </summary>
    IEnumerator ScreenShakeInternal(WeaponAnimator.WeaponShakeInfo shakeInfo)
    {
        yield return new WaitForSeconds(shakeInfo.delay);
        var direction = new Vector2(Random.value - 0.5f, Random.value * 1.5f - 0.5f);
        var rotAmt = (Random.value - 0.5f) * shakeInfo.rotationSize;
        direction.Normalize();
        float t = 0;
        while (t < 1)
        {
            var f = t * shakeInfo.cycles;
            SetShakeProgress(shakeInfo, f, rotAmt, direction, t);
            yield return null;
            t += Time.deltaTime / shakeInfo.duration;
        }
    }

    /// <summary>
    /// Clears any shake offset the camera was left with.
    /// </summary>
    void ResetScreenShake()
    {
        var playerCameraTransform = _player.Camera.transform;
        playerCameraTransform.localPosition = Vector3.zero;
        playerCameraTransform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Translation is capped at 1 unit. The kick lowers Elevation by kick*dt/duration per frame,
    /// about kick degrees in total over the shake, which pitches the aim up. The rumble fades along
    /// a quarter cosine. Kick and rumble apply even when screen shake is turned off.
    /// </summary>
    public void SetShakeProgress(WeaponAnimator.WeaponShakeInfo shakeInfo, float f, float rotAmt, Vector2 direction, float t)
    {
        if (ConventionModeOptions.ScreenShake)
        {
            _shakeCamPos += (Vector3)direction * (Mathf.Sin(f * Mathf.PI) * (1 - t)) * Mathf.Min(shakeInfo.translationSize, 1);
            _shakeCamRot += rotAmt * Mathf.Sin(f * Mathf.PI) * (1 - t);
        }

        ElevationInput(-shakeInfo.kick * Time.deltaTime / shakeInfo.duration);
        _player.PlayerInput.Pulse(shakeInfo.rumble * Mathf.Cos(t * Mathf.PI / 2), 0.1f);
    }

    /// <summary>
    /// Inactive objects cannot run coroutines, so the reload completes instantly instead.
    /// </summary>
    public void StartReload()
    {
        if (!gameObject.activeSelf)
            InstantReload();
        else
            StartCoroutine(Reload());
        oneShotSuicidePreventReload = false;
    }

    public void InstantReload()
    {
        int loadedBefore = _shotsLoaded;
        // See spareRounds for a worked refill. At 0 or -1 spares the clip is filled completely.
        _shotsLoaded = spareRounds > 0 ? Mathf.Min(spareRounds + _shotsLoaded, ClipSize) : ClipSize;
        if (spareRounds > 0)
            spareRounds -= _shotsLoaded - loadedBefore;
        IsReloading = false;
        _isShooting = false;
        OnShotReady?.Invoke(true);
        OnReload?.Invoke(true);
    }

    /// <summary>
    /// Ignores calls while a reload is running. The animator is given the reload time, the number
    /// of missing rounds and a predicate saying whether rounds remain. InstantReload then sets the
    /// final counts. It requires a non-null Animator.
    /// </summary>
    protected IEnumerator Reload()
    {
        if (IsReloading)
            yield break;
        OnShotReady?.Invoke(false);
        IsReloading = true;

        yield return StartCoroutine(Animator.Reload(_player.PlayerProperties.weapon.reloadTime, ClipSize - _shotsLoaded, () => spareRounds > 0 || spareRounds == -1 || _player.IsJuggernaut));
        InstantReload();
    }

    /// <summary>
    /// Projects the target's position onto the ray, which assumes a normalised direction. The
    /// default radius grows linearly from 0 at the origin to maxRaduis at distToMaxWidth: with
    /// radius 1 and width distance 10, a target 5 ahead gets 0.5. Targets behind the origin or
    /// beyond the tighter of the two ranges miss.
    /// </summary>
    public bool TestPlayerHit(Player player, out float dist, out Vector3 closestRayPoint, Vector3 origin, Vector3 direction, float radius = -1, float maxRange = Mathf.Infinity)
    {
        // test if we hit
        var playerTransform = player.transform;
        dist = 0;
        float rayDist = Vector3.Dot(direction, playerTransform.position - origin);
        if (radius < 0)
            radius = Mathf.Lerp(0, _player.PlayerProperties.weapon.maxRaduis, Mathf.Clamp01(rayDist / _player.PlayerProperties.weapon.distToMaxWidth));
        closestRayPoint = origin + direction * (rayDist - 1.7f);
        if (rayDist < 0)
            return false;

        float myMaxRange = _player.PlayerProperties.weapon.maxRange;
        myMaxRange = myMaxRange > 0 ? System.Math.Min(myMaxRange, maxRange) : maxRange;
        if (myMaxRange > 0 && myMaxRange < rayDist)
            return false;

        dist = rayDist;

        // The closest bounds point to the ray point, minus its component along the ray, gives the
        // sideways miss distance compared with the radius.
        var pPos = playerTransform.GetComponent<Collider>().ClosestPointOnBounds(origin + rayDist * direction);
        var fromOrigin = pPos - origin;

        var projected = fromOrigin - direction * Vector3.Dot(fromOrigin, direction);

        if (Animator == null || !Animator.goThroughWalls)
        {
            // A wall blocks the hit only if both rays are blocked: the one to the bounds point and
            // the one to the player's centre, each stopping 0.1 short of its target.
            if ((pPos - origin).magnitude > 0.1f && (playerTransform.position - origin).magnitude > 0.1f && Physics.Raycast(origin, pPos - origin, (pPos - origin).magnitude - 0.1f, castLayers) && Physics.Raycast(origin, playerTransform.position - origin, (playerTransform.position - origin).magnitude - 0.1f, castLayers))
                return false;
        }

        return !player.HasSpawnProtection && projected.sqrMagnitude < radius * radius;
    }

    public void StopAllAnims()
    {
        if (Animator != null)
            Animator.StopAllAnims();
    }

    /// <summary>
    /// Requires GameSystem.gameMode to be set. After a suicide, the player respawns with an empty
    /// clip and an animated reload; otherwise the clip is filled instantly.
    /// </summary>
    public void Respawn()
    {
        if (Animator != null)
            Animator.RestartAnims();

        if (GameSystem.gameMode.info.weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.WeaponCrates)
            SetWeapon(-1);

        if (Projectile != null)
            Projectile.Clear();

        SetElevation(0);

        if (oneShotSuicidePreventReload)
        {
            _shotsLoaded = 0;
            StartCoroutine(Reload());
        }
        else
        {
            InstantReload();
        }
        oneShotSuicidePreventReload = false;
        _canChangeWeapons = true;
    }

    /// <summary>
    /// Wraps once: with 10 weapons, 9 + 1 gives 0 and 0 - 1 gives 9. Unarmed (-1) + 1 gives 0. It
    /// is ignored unless ShotReady.
    /// </summary>
    public void ChangeWeapons(int change)
    {
        if (!ShotReady)
            return;

        int weaponIndex = _weaponIndex + change;
        if (weaponIndex < 0)
            weaponIndex += weapons.Length;
        if (weaponIndex >= weapons.Length)
            weaponIndex -= weapons.Length;

        SetWeapon(weaponIndex);
    }

    /// <summary>
    /// The change is made one frame later, in a coroutine.
    /// </summary>
    public void ClearWeapon()
    {
        StartCoroutine(ClearWeaponDelayed());
    }

    IEnumerator ClearWeaponDelayed()
    {
        yield return null;
        SetWeapon(-1);
    }

    /// <summary>
    /// Pushes the weapon back for fields of view above 60: FOV 90 with scale 1 moves it 30 × 0.007
    /// = 0.21 toward -z. StartPosition follows, so the bob in Update keeps the offset.
    /// </summary>
    public void SetFOVOffset(int fov)
    {
        _fov = fov;
        if (_weapon != null)
        {
            _weapon.transform.localPosition = _weaponLocalPos + Vector3.back * (_fov - 60) * 0.007f * Animator.fovPositionScale;
            StartPosition = _weapon.transform.localPosition;
        }
    }

    public bool UsingWeapon(Index index)
    {
        return !Pickup && (int)index == WeaponIndex;
    }

    public void SetWeaponAfterReload(int weapon)
    {
        StartCoroutine(SetWeaponAfterReloadCo(weapon));
    }

    /// <summary>
    /// Each frame until the weapon is ready, breakCharge forces any active charge to release and
    /// fire before the switch.
    /// </summary>
    IEnumerator SetWeaponAfterReloadCo(int weapon)
    {
        yield return null;

        while (!ShotReady)
        {
            breakCharge = true;
            yield return null;
        }

        SetWeapon(weapon);
    }

    public void BreakSwitching()
    {
        breakSwitching = true;
    }

    public void CreateProjectile(Projectile proj)
    {
        OnCreateProjectile?.Invoke(proj);
    }

    /// <summary>
    /// pretendAimingDirect tests as if aimed straight at the target. The default distance-based
    /// radius is used.
    /// </summary>
    public bool WouldHit(Player player, bool pretendAimingDirect = false)
    {
        return TestPlayerHit(player, out float dist, out var closest, transform.position, pretendAimingDirect ? (player.transform.position - lookTransform.position).normalized : lookTransform.forward);
    }

    public void PlayerSuicide()
    {
        // Read by Respawn; StartReload and Respawn clear it.
        oneShotSuicidePreventReload = true;
    }
}
