/*
 * Drives a weapon's Animator and the effects attached to it. Awake caches components and state
 * hashes. Shooting, charging, reloading, putting away and bringing up each set an Animator
 * trigger, and coroutines then poll IsInAnim each frame to wait on or time the matching state.
 * FixAnimDuration rescales Animator.speed so a state lasts a requested time. Animation events in
 * the clips call ShootEffect, HalfReload, ShellLoaded, HideShell and ShowShell. Charge and reload
 * progress go to WeaponChargeEffects, ChargeMovement and WallhackerScope when those components are
 * present.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;

public class WeaponAnimator : MonoBehaviour
{
	/// <summary>
	/// Smoothed MoveSpeed value, kept between calls so each call can blend toward the new input.
	/// </summary>
	float _lastFrameMovement = 0f;
	private Animator _animator;
	/// <summary>
	/// Callback stored by Shoot and run at most once by the ShootEffect animation event, which then
	/// clears it.
	/// </summary>
	private System.Action _shootAction;
	
	public GameObject muzzleFlash;
	public AnimationClip flashAnimation;
	public ParticleSystem fireArc;
	public GameObject particles;
	public Transform muzzleOrigin;
	public Renderer[] coloredRenderers;

	public Renderer[] shells;
	public bool showAllShellsOnRespawn = false;

	public bool useLoadedTrigger = false;
    public bool noShootTrigger = false;
    public bool chargeSpeedAnimation = false;
    public bool twoClickCharge = false;
	public bool goThroughWalls = false;
	
    public bool useGoldenLight = false;

    public bool hasWeaponSwitchTriggers = false;
    public bool disablePutAway = false;

    public BoxCollider[] juggernautParticleSpace;
    public GameObject juggernautParticlePrefab;

    public event System.Action OnChangeVisualLayer;

    public WeaponChargeEffects WeaponChargeEffects { get; private set; }

    protected void Awake()
    {
        if (muzzleFlash != null)
        {
            _muzzleAnim = muzzleFlash.GetComponent<Animation>();
            _muzzleRenderer = muzzleFlash.GetComponent<MeshRenderer>();
            _muzzleRenderer.enabled = false;
            // The clip named by flashAnimation must exist on the muzzle flash's Animation
            // component; hideMuzzleFlash waits this long before hiding the flash.
            _flashLength = _muzzleAnim.GetClip(flashAnimation.name).length;
        }

		_animator = GetComponent<Animator>();

        WeaponChargeEffects = GetComponent<WeaponChargeEffects>();		
		_chargeMovement = GetComponent<ChargeMovement>();
		_wallhackerScope = GetComponent<WallhackerScope>();
        _shellRelease = GetComponent<ShellRelease>();

        _reloadHash = Animator.StringToHash("Base Layer.Reload");
        _chargeStartHash = Animator.StringToHash("Base Layer.ChargeStart");
        _chargeLoopHash = Animator.StringToHash("Base Layer.ChargeLoop");
        _putAwayHash = Animator.StringToHash("Base Layer.PutAway");
        _bringUpHash = Animator.StringToHash("Base Layer.BringUp");
        // Names are hashed exactly as given, so they must be full state paths. Reload waits for
        // each of these states to finish after the main reload.
        if (additionalReloadAnimations.Length > 0)
        {
            _additionalReloadHashes = new int[additionalReloadAnimations.Length];
            for (int i=0;i<additionalReloadAnimations.Length;++i)
            {
                string animName = additionalReloadAnimations[i];
                _additionalReloadHashes[i] = Animator.StringToHash(animName);
            }
        }

        // With no colliders assigned, every child BoxCollider becomes an anchor. All anchors are
        // disabled so they only serve as places for SetJuggernaut to put particles.
        if (juggernautParticleSpace == null || juggernautParticleSpace.Length == 0)
        {
            juggernautParticleSpace = GetComponentsInChildren<BoxCollider>();
        }

        foreach (Collider space in juggernautParticleSpace)
        {
            space.enabled = false;
        }

        // Renderers using the Custom/ClearDepth shader are collected for EnableClearZ to swap
        // materials on.
        Renderer[] rends = GetComponentsInChildren<Renderer>();
        foreach(Renderer rend in rends)
        {
            if (rend.sharedMaterial.shader.name == "Custom/ClearDepth")
            {
                _clearRenderers.Add(rend);
            }
        }

        // Yaw at Awake; BringUp derives the reverse-shooting rotation from it.
        _originalYRotation = transform.eulerAngles.y;

		WeaponSmokeTrail[] smokeTrails = GetComponentsInChildren<WeaponSmokeTrail>();
		foreach (WeaponSmokeTrail trail in smokeTrails)
		{
			trail.RegisterAnimator(this);
		}

        // The first colored renderer's color is reapplied to all colored renderers, so the mutator
        // override in SetColor also takes effect at startup.
        if (coloredRenderers.Length > 0)
        {
            SetColor(coloredRenderers[0].material.color);
        }
    }

	/// <summary>
	/// Input is divided by 5 and clamped, so 5 or more counts as full speed. Each call moves the
	/// value 10% toward the input: from 0 with movement 10 it goes to 0.1, then 0.19.
	/// </summary>
	public void SetAnimationMovementSpeed(float movement) {

		// clamp to 0-1
		movement = Mathf.Clamp01(movement / 5f);
		
		_lastFrameMovement = _lastFrameMovement * 0.9f + movement * 0.1f;
		_animator.SetFloat("MoveSpeed", _lastFrameMovement);
    } 

    /// <summary>
    /// Animator speed may have been left at 0 by StopAllAnims or a paused Reload. The muzzle flash
    /// may still be visible if its hide coroutine stopped when the object was disabled.
    /// </summary>
    protected void OnEnable()
    {
        ResetSpeed();

        if(showAllShellsOnRespawn)
        {
            foreach(Renderer shell in shells)
            {
                shell.enabled = true;
            }
        }

        if (muzzleFlash != null)
        {
            _muzzleRenderer.enabled = false;
        }
    }

    public void ResetSpeed()
    {
        _animator.speed = 1f;
    }

    /// <summary>
    /// The two materials are static, so all instances share them. The first clear renderer's shared
    /// material becomes the default. On the first disable, rend.material makes an instance with
    /// _ClipValue set to -1, and that one instance is then given to every clear renderer.
    /// </summary>
    public void EnableClearZ(bool enableClear)
    {
        for (int j = 0; j < _clearRenderers.Count; ++j)
        {
            Renderer rend = _clearRenderers[j];

            if (_clearZDefault == null)
            {
                _clearZDefault = rend.sharedMaterial;
            }

            if (_clearZOff == null && !enableClear)
            {
                _clearZOff = rend.material;
                _clearZOff.SetFloat("_ClipValue", -1f);
            }

            // assigns material to a default, or the ZOff version
            rend.sharedMaterial = enableClear ? _clearZDefault : _clearZOff;
        }

        if (enableClear)
        {
            _clearRenderersEnabled = 0;
        }
    }

    /// <summary>
    /// Ends the charge on every charge helper that is present. With noShootTrigger the callback
    /// runs at once instead of waiting for the ShootEffect event.
    /// </summary>
    public void Shoot(System.Action shootAction)
    {
        _animator.SetTrigger("Shoot");
        if (WeaponChargeEffects != null)
        {
            WeaponChargeEffects.EndCharge();
        }

        if (_chargeMovement != null)
        {
            _chargeMovement.EndCharge();
        }

        if (_wallhackerScope != null)
        {
            _wallhackerScope.EndCharge();
        }

        if (noShootTrigger)
        {
            if (shootAction != null) shootAction();
            _shootAction = null;
        }

        _shootAction = shootAction;
    }

    /// <summary>
    /// Times the ChargeStart state to startDuration, and in parallel runs Charge to feed warmup and
    /// charge progress.
    /// </summary>
    public void StartCharge(float startDuration, float chargeDuration)
    {
        _animator.SetTrigger("Charge");
        if (WeaponChargeEffects != null)
        {
            WeaponChargeEffects.StartCharge();
        }

        if (_chargeMovement != null)
        {
            _chargeMovement.StartCharge();
        }

        if (_wallhackerScope != null)
        {
            _wallhackerScope.StartCharge();
        }

        StartCoroutine(FixAnimDuration(startDuration, _chargeStartHash));
        StartCoroutine(Charge(startDuration, chargeDuration));
    }

    /// <summary>
    /// The warmup phase runs until ChargeLoop is current or next. The loop phase ends when the
    /// state is left or the HalfReload event sets _breakChargeLoop. Progress is
    /// elapsed/chargeDuration and is not clamped. With chargeDuration 2, after 1 s progress is 0.5
    /// and the speed factor is 0.7 + 0.25 = 0.95.
    /// </summary>
    IEnumerator Charge(float startDuration, float chargeDuration)
    {
        float startTime = Time.time;
        while (!IsInAnim(_chargeLoopHash))
        {
            if (WeaponChargeEffects != null)
            {
                WeaponChargeEffects.SetWarmupAmount((Time.time - startTime) / startDuration * 0.7f);
            }
            yield return null;
        }
        // One extra frame after entering the loop state, before the current speed is read as the
        // base for scaling.
        yield return null;

        float startSpeed = _animator.speed;
        float startCharge = Time.time;
        _breakChargeLoop = false;
        while (IsInAnim(_chargeLoopHash) && !_breakChargeLoop)
        {
            yield return null;

            if (_chargeMovement != null)
            {
                _chargeMovement.ChargeAmount((Time.time - startCharge) / chargeDuration);
            }

            float speed = 0.7f + 0.5f*(Time.time - startCharge) / chargeDuration;
            if (WeaponChargeEffects != null)
            {
                WeaponChargeEffects.SetChargeAmount((Time.time - startCharge) / chargeDuration);
            }

            if (chargeSpeedAnimation)
            {
                _animator.speed = startSpeed * speed;
            }
        }

        // Speed is reset to 1 rather than to startSpeed.
        if (chargeSpeedAnimation)
        {
            _animator.speed = 1f;
        }
    }

    /// <summary>
    /// Animation event. A non-empty string parameter is forwarded to PlaySound through SendMessage.
    /// Clearing the callback means later events in the same clip don't fire it again.
    /// </summary>
    protected void ShootEffect(AnimationEvent e)
	{
		if (e.stringParameter.Length > 0)
		{
			SendMessage("PlaySound", e);
		}

        if (_shootAction != null) _shootAction();
        _shootAction = null;
    }

	public void ShootParticles(float maxDist)
	{
		Transform parent = transform.parent;
		if (muzzleFlash != null)
        {
			_muzzleAnim.Play();
			_muzzleRenderer.enabled = true;
			StartCoroutine(hideMuzzleFlash(_flashLength));
        }

        if (fireArc != null)
        {
            fireArc.Play();
        }

        if (particles != null)
		{
			// The pooled instance is placed at muzzleOrigin with the parent's rotation and cleared
			// of old particles. It returns to the pool after duration plus startLifetime, for
			// example 0.5 + 1 = 1.5 s.
			GameObject particlesInstance = ObjectPool.Retrieve(particles, muzzleOrigin.position, parent.rotation);

            ParticleSystem ps = particlesInstance.GetComponent<ParticleSystem>();
			ps.Clear();

			ObjectPool.Repool(particlesInstance, ps.duration + ps.startLifetime);
		}
	}

    IEnumerator hideMuzzleFlash(float len)
    {
        yield return new WaitForSeconds(len);
        _muzzleRenderer.enabled = false;
    }   

	IEnumerator FixParticles(ParticleSystem system)
	{
		float playbackSpeed = system.playbackSpeed;

		system.playbackSpeed = 1000;
		yield return null;
		yield return null;
		system.playbackSpeed = playbackSpeed;

		system.Play();
	}

	/// <summary>
	/// intParameter indexes shells. When duplicateShells is not -1, the shell that many slots later
	/// is toggled too: with duplicateShells 2, event value 1 hides shells[1] and shells[3].
	/// </summary>
	protected void HideShell(AnimationEvent e)
	{
		shells[e.intParameter].enabled = false;
		if (duplicateShells != -1)
		{
			shells[e.intParameter + duplicateShells].enabled = false;
		}
	}

	protected void ShowShell(AnimationEvent e)
	{
		shells[e.intParameter].enabled = true;
		if (duplicateShells != -1)
		{
			shells[e.intParameter + duplicateShells].enabled = true;
		}
    }

	/// <summary>
	/// Counts down the repeats set by Reload. With 3 repeats and events carrying 1, the third event
	/// sets Loaded, but only when useLoadedTrigger is set.
	/// </summary>
	protected void ShellLoaded(AnimationEvent e)
    {
        _animationRepeats -= e.intParameter;
		if (_animationRepeats <= 0 && useLoadedTrigger)
		{
			_animator.SetTrigger("Loaded");
		}
	}

    public string[] additionalReloadAnimations;
    private int[] _additionalReloadHashes;

    /// <summary>
    /// Animation event marking the reload's midpoint for Reload's canFullLoad check; it also ends
    /// Charge's loop.
    /// </summary>
    protected void HalfReload(AnimationEvent e)
    {
        HalfReloaded = true;
        _breakChargeLoop = true;
    }

    public bool HalfReloaded { get; private set; }

	/// <summary>
	/// Meant to be yielded on by the caller. Without canFullLoad it just waits on FixAnimDuration.
	/// With canFullLoad it steps FixAnimDuration by hand, one frame per MoveNext. Once HalfReloaded
	/// is set, a false canFullLoad saves the speed in _animSpeed and freezes the Animator at 0.
	/// When canFullLoad turns true, the saved speed is restored and _animSpeed goes back to -1.
	/// </summary>
	public IEnumerator Reload(float duration, int animationRepeats = 1, System.Func<bool> canFullLoad = null)
	{
        _animator.SetTrigger("Reload");

        if (useLoadedTrigger)
        {
            _animator.ResetTrigger("Loaded");
        }

        if (_shellRelease != null)
        {
            _shellRelease.shellsToRelease = animationRepeats;
        }

        _animationRepeats = animationRepeats;

        if (canFullLoad == null)
        {
            yield return StartCoroutine(FixAnimDuration(duration, _reloadHash));
        }
        else
        {
            HalfReloaded = false;
            IEnumerator fixAnimDuration = FixAnimDuration(duration, _reloadHash);
            while (fixAnimDuration.MoveNext()) // yield for reload animation
            {
                if (HalfReloaded)
                {
                    if (!canFullLoad())
                    {
                        if (_animSpeed < 0f)
                        {
                            _animSpeed = _animator.speed;
                            _animator.speed = 0f;
                        }                        
                    }
                    else if (_animSpeed > 0f)
                    {
                        _animator.speed = _animSpeed;
                        _animSpeed = -1f;
                        HalfReloaded = false;
                    }
                }

                yield return null;
            }
            HalfReloaded = false;
        }

        // Waits only while each extra state is current or next, in array order.
        if (_additionalReloadHashes != null)
        {
            foreach (int hash in _additionalReloadHashes)
            {
                while (IsInAnim(hash))
                {
                    yield return null;
                }
            }
        }

        if (WeaponChargeEffects != null)
        {
            WeaponChargeEffects.EndReload();
        }
	}

    public void FixChargeLoopDuration(float duration)
    {
        StartCoroutine(FixAnimDuration(duration, _chargeLoopHash));
    }

    /// <summary>
    /// Waits until the state is current or next, then one more frame. It reads that state's info,
    /// taking the next state's info during a transition, and sets speed = length / duration: a 1.2
    /// s clip with duration 0.6 gives speed 2. Speed returns to 1 when the state is left.
    /// </summary>
    IEnumerator FixAnimDuration(float duration, int animHash)
    {
        while (!IsInAnim(animHash))
        {
            yield return null;
        }
        yield return null;

        float startSpeed = _animator.speed;
        AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
        if (stateInfo.nameHash != animHash)
        {
            stateInfo = _animator.GetNextAnimatorStateInfo(0);
        }

        _animator.speed = stateInfo.length / duration;
        while (IsInAnim(animHash))
        {
            yield return null;
        }
        _animator.speed = 1f;
    }

    /// <summary>
    /// Checks layer 0 only, and counts a transition into the state as being in it.
    /// </summary>
    bool IsInAnim(int animHash)
    {
        bool inAnim = _animator.GetCurrentAnimatorStateInfo(0).nameHash == animHash;
        return inAnim || _animator.GetNextAnimatorStateInfo(0).nameHash == animHash;
    }

    public void StopAllAnims()
    {
        _animator.speed = 0f;
    }
    
    /// <summary>
    /// Also drops the saved paused speed and the half-reload flag, so a frozen Reload no longer
    /// waits to restore a stale speed.
    /// </summary>
    public void RestartAnims()
    {
        _animator.speed = 1f;
        _animSpeed = -1f;
        HalfReloaded = false;
    }

	public void SetColor(Color color)
	{
        // A fixed opaque gray replaces the requested color while this mutator is active.
        if (MutatorManager.Active(Mutator.Australian))
        {
            color = new Color(0.6666667f, 0.6666667f, 0.6666667f, 1.0f);
        }

        foreach (Renderer rend in coloredRenderers)
		{
			// rend.material gives each renderer its own material instance, so other objects
			// sharing the material keep their color.
			rend.material.color = color;
		}
	}

    public void PlayHitNoise()
    {
        if (hitSound != null)
        {
            AudioManager.PlayClip(hitSound, AudioManager.ClipType.Sfx, 1f, 1f);
        }
    }

    /// <summary>
    /// Shake settings that WeaponChargeEffects passes to the Player's weapon. Elapsed time is
    /// divided by duration, and onlyOnHit makes the last shake argument 0.
    /// </summary>
    [System.Serializable]
    public class WeaponShakeInfo
    {
        public bool onlyOnHit;
        public float delay = 0.05f;
        public float duration = 0.1f;
        public float translationSize = 0.1f;
        public float rumble = 0.5f;
        public float rotationSize = 2f;
        public float kick = 1f;
        public float cycles = 1f;
    }

	public WeaponShakeInfo ShakeInfo;
	/// <summary>
	/// -1 means no mirrored shell is toggled by HideShell or ShowShell.
	/// </summary>
	public int duplicateShells = -1;
	
	public AudioClip hitSound;
	
	/// <summary>
	/// Negative means no speed is saved; Reload stores the speed here while the Animator is frozen.
	/// </summary>
	private float _animSpeed = -1f;
	
	private int _chargeStartHash;
	private int _chargeLoopHash;
	private int _reloadHash;
	private float _length;
	private bool _isReloading;
    public bool lethalDuringCharge = true;
    private int _animationRepeats = 0;
	
	private ChargeMovement _chargeMovement;
	private WallhackerScope _wallhackerScope;
	private PlayerCameraHook _playerCameraHook;
    private ShellRelease _shellRelease;
	
    private ParticleSystem[] _juggerParticles;

	private int _putAwayHash;
	private int _bringUpHash;
	
	private int _clearRenderersEnabled = 0;

	private static Material _clearZOff;
	private static Material _clearZDefault;
	private List<Renderer> _clearRenderers = new List<Renderer>();

    private MeshRenderer _muzzleRenderer;
    private Animation _muzzleAnim;
    private float _flashLength;
    private float _originalYRotation;

    public GameObject[] internalColliders;
    public float fovPositionScale = 1f;

    public bool isMLG;
    private bool _breakChargeLoop;

    /// <summary>
    /// On the first call, one prefab instance is created under each anchor with identity local
    /// transform. Later calls reuse them. With no prefab it returns without doing anything. The
    /// layer is copied on every call, so the particles follow the weapon's current layer.
    /// </summary>
    public void SetJuggernaut(bool isJuggernaut)
    {
        if (_juggerParticles == null)
        {
            if (juggernautParticlePrefab == null)
            {
                return;
            }

            _juggerParticles = new ParticleSystem[juggernautParticleSpace.Length];
            for (int i=0; i<_juggerParticles.Length;++i)
            {
                Transform part = ((GameObject)Instantiate(juggernautParticlePrefab)).transform;
                part.parent = juggernautParticleSpace[i].transform;
                part.localPosition = Vector3.zero;
                part.localScale = Vector3.one;
                part.localRotation = Quaternion.identity;

                _juggerParticles[i] = part.GetComponent<ParticleSystem>();
            }
        }

        foreach (ParticleSystem system in _juggerParticles)
        {
            system.gameObject.layer = this.gameObject.layer;
            system.enableEmission = isJuggernaut;
        }
    }

    public System.Collections.IEnumerator PutAway()
    {
        // Without switch triggers, or with disablePutAway set, the coroutine ends at once.
        if(hasWeaponSwitchTriggers && !disablePutAway)
        {
            if (_wallhackerScope != null)
            {
                _wallhackerScope.EndCharge();
            }
            _animator.SetTrigger("PutAway");
            while (!IsInAnim(_putAwayHash))
            {
                yield return null;
            }
            while (IsInAnim(_putAwayHash))
            {
                yield return null;
            }
        }
    }

    public System.Collections.IEnumerator BringUp()
    {
        if (MutatorManager.Active(Mutator.ReverseShooting))
        {
            // A yaw under 180 that isn't 0 becomes 0; otherwise it becomes yaw - 180. So 270 gives
            // 90, 90 gives 0, and 0 gives -180.
            float reversedYRotation = ((_originalYRotation < 180f) && (_originalYRotation != 0f)) ? 0f : (_originalYRotation - 180f);
            print(" weapon rotation " + _originalYRotation + " " + reversedYRotation);
            transform.localRotation = Quaternion.Euler(transform.rotation.x, reversedYRotation, transform.rotation.z);
        }

        if (hasWeaponSwitchTriggers)
        {
            // The trigger is skipped if BringUp is already current or next, so a repeat call
            // doesn't queue a second one.
            if (!IsInAnim(_bringUpHash))
            {
                _animator.SetTrigger("BringUp");
            }

            while (!IsInAnim(_bringUpHash))
            {
                yield return null;
            }
            while (IsInAnim(_bringUpHash))
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Listeners run after the recursive layer change; WeaponChargeEffects puts its line and trail
    /// back on layer 0. The internal colliders are then set to layer 23.
    /// </summary>
    public void UpdateWeaponLayer(int visualNumber)
    {
        GameObjectUtils.SetChildLayerRecursive(transform, visualNumber);

        if(OnChangeVisualLayer != null)
        {
            OnChangeVisualLayer();
        }

        if (internalColliders.Length > 0)
        {
            for (int i=0; i<internalColliders.Length; ++i)
            {
                internalColliders[i].layer = 23;
            }
        }
    }
}
