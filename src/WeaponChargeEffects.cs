/*
 * Plays the visuals and sound of a weapon charge, driven by WeaponAnimator through StartCharge,
 * SetChargeAmount each frame, EndCharge and EndReload. StartCharge waits delay seconds, then
 * enables particles, line, trail and a looping charge sound. SetChargeAmount scales emission,
 * pitch and volume and pushes screen shake to the owning Player's weapon. EndCharge starts
 * cooldown particles and a sound fade, and after the fade the sprite sheet plays and, with
 * dontReload, the reload ends. ChargeAmount turns the dial in LateUpdate, while _chargeSoundCount
 * and _interruptCooldown let a new charge cut short fades left from the previous one.
 */
using UnityEngine;
using System.Collections;

public class WeaponChargeEffects : MonoBehaviour
{
    public ParticleSystem[] particleSystems;
    public ParticleSystem[] cooldownSystems;
    public LineRenderer lineRenderer;
    public SpriteSheet spriteSheet;
    public TrailRenderer trailEffect;
    /// <summary>
    /// Base emission rates captured on the first charge, so scaling always starts from the original
    /// rate and doesn't compound.
    /// </summary>
    private float[] _emitAmount;
	
	public AudioClip chargeSound;
	private AudioSource _chargeAudioSource;
    public float chargeVolume = 1f;
    public float chargePitchStart = 0.3f;
    public float chargePitchIncrement = 0.3f;
    /// <summary>
    /// Negative offset delays the volume ramp: with -0.6 the factor clamp01(elapsed * 1.2 - 0.6)
    /// stays 0 until 0.5 s and is full at about 1.33 s.
    /// </summary>
    public float chargeStartVolume = -0.6f;
    public float fadeOutTime = 1f;
    public bool pitchAudio = true;

    public float ChargeAmount { get; private set; }
	public Transform chargeDial;

	public WeaponAnimator.WeaponShakeInfo shakeInfo;
	private Vector2 _screenShakeDirection;
	private Player _player;
	private float _startTime;
	private float _trailDuration;
	
    public bool dontReload = false;
	public float delay = 0f;
    public bool endParticlesImmediate = false;

    private float _lastRotation;
    private bool _chargePending;
    private int _chargeSoundCount;
    private bool _interruptCooldown;

    protected void Awake()
    {
        foreach (ParticleSystem system in particleSystems)
        {
            system.enableEmission = false;
        }

        if (lineRenderer != null)
        {
            lineRenderer.enabled = false;
        }

        if (trailEffect != null)
        {
            trailEffect.enabled = false;
            _trailDuration = trailEffect.time;
        }

        // Needs a WeaponAnimator on the same object. After each layer change, the line and trail
        // are put back on layer 0.
        GetComponent<WeaponAnimator>().OnChangeVisualLayer += delegate()
        {
            if (lineRenderer != null)
            {
                lineRenderer.gameObject.layer = 0;
            }

            if (trailEffect != null)
            {
                trailEffect.gameObject.layer = 0;
            }
        };

        foreach (ParticleSystem system in cooldownSystems)
        {
            system.enableEmission = false;
        }
    }

    protected void Start()
    {
        GetComponent<Poolable>().OnEnabledDelayed += OnUnpool;
        // The Player sits two parents up. It is fetched again when the pool re-enables the object,
        // since the parent may have changed.
        _player = transform.parent.parent.GetComponent<Player>();
    }

    private void OnUnpool()
    {
        _player = transform.parent.parent.GetComponent<Player>();
    }

    public void StartCharge()
	{
		StartCoroutine(ChargeDelayed());
		_screenShakeDirection = Random.insideUnitCircle;
	}
	
	/// <summary>
	/// _chargePending holds back WindDownSound during the delay. _interruptCooldown stops any
	/// FadeTrailEffect still running from the last charge.
	/// </summary>
	private IEnumerator ChargeDelayed()
	{
        _chargePending = true;
        yield return new WaitForSeconds(delay);
        _interruptCooldown = true;
        _chargePending = false;
        if (_emitAmount == null)
        {
            _emitAmount = new float[particleSystems.Length];
            for (int i = 0; i < _emitAmount.Length; ++i)
            {
                _emitAmount[i] = particleSystems[i].emissionRate;
            }
        }

        foreach (ParticleSystem system in particleSystems)
		{
			system.enableEmission = true;
		}

		if (lineRenderer != null)
        {
			lineRenderer.enabled = true;
        }

        if (trailEffect != null)
        {
            trailEffect.enabled = true;
            trailEffect.time = 0f;
        }

        if (chargeSound != null)
        {
            // A source left from an earlier charge is stopped before it is replaced, so two loops
            // never play at once.
            if (_chargeAudioSource != null)
            {
                Debug.Log("Caught the double charge sound bug");
                _chargeAudioSource.loop = false;
                _chargeAudioSource.Stop();
                _chargeAudioSource = null;
            }
            // With dontReload or without pitchAudio the clip starts with the values 1 and 1;
            // otherwise with 0 and 0.6, which SetChargeAmount then ramps.
            _chargeAudioSource = AudioManager.PlayClip(chargeSound, AudioManager.ClipType.Sfx, (dontReload || !pitchAudio) ? 1 : 0, (dontReload || !pitchAudio) ? 1f : 0.6f);
            _chargeAudioSource.loop = true;
            // Marks a new sound so that an older WindDownSound leaves it playing.
            _chargeSoundCount++;
            _startTime = Time.time;
        }
        yield return null; // wait at least one frame before creating the trail from the barrel to muzzleOrigin

        if (trailEffect != null)
        {
            trailEffect.time = _trailDuration;
        }
    }
	    
	public void SetWarmupAmount(float progress)
	{
		// The progress argument is ignored; the dial stays at rest while warming up.
		ChargeAmount = 0f; // made it 0 so you dont see the dial twist forward in the beginning of your charge.
	}

	public void SetChargeAmount(float progress) {
        // t goes from 0.7 to 1.2 as progress goes from 0 to 1. At 0.5, t is 0.95, emission is 0.95
        // times the base, and the default pitch is 0.95 * 0.3 + 0.3 = 0.585.
        float t = 0.7f + (0.5f * progress);
        for (int i = 0; i < _emitAmount.Length; ++i)
        {
            particleSystems[i].emissionRate = _emitAmount[i] * t;
        }
        if (_chargeAudioSource != null)
        {
			// During near-zero time scale the volume eases toward 0 using unscaled time, so the
			// fade still moves while the game is paused.
			if (Time.timeScale < 0.1f)
			{				
				_chargeAudioSource.volume = Mathf.Lerp (_chargeAudioSource.volume, 0f, Time.unscaledDeltaTime * 10f);
			}
			else if (pitchAudio)
			{
				_chargeAudioSource.pitch = t * chargePitchIncrement + chargePitchStart;
            	_chargeAudioSource.volume = AudioManager.SFXVolume * chargeVolume * Mathf.Clamp01((Time.time - _startTime) * 1.2f + chargeStartVolume);
			}
			else
			{
				_chargeAudioSource.volume = AudioManager.SFXVolume * chargeVolume;
			}
        }

        // Full progress gives a dial amount of 0.25. The shake direction drifts randomly and is
        // renormalized, and the last shake argument is 1 - ChargeAmount, or 0 when onlyOnHit is
        // set.
        ChargeAmount = progress / 4f;
        _screenShakeDirection += Random.insideUnitCircle * Time.deltaTime;
        _screenShakeDirection.Normalize();
        _player.Weapon.SetShakeProgress(shakeInfo, (Time.time - _startTime) / shakeInfo.duration, shakeInfo.rotationSize, _screenShakeDirection, shakeInfo.onlyOnHit ? 0f : Mathf.Clamp01(1f - ChargeAmount));
    }

    public void EndCharge()
    {
        // Returns early with no Player or weapon, so none of the end-of-charge effects run then.
        if (_player == null || _player.Weapon == null)
        {
            return;
        }
        _player.Weapon.SetShakeProgress(shakeInfo, 0f, shakeInfo.rotationSize, _screenShakeDirection, shakeInfo.onlyOnHit ? 0f : Mathf.Clamp01(1f - ChargeAmount));
        StartCoroutine(WindDownSound());
        foreach(ParticleSystem system in cooldownSystems)
        {
            system.enableEmission = true;
        }

        if (chargeDial != null)
        {
            StartCoroutine(ResetChargeDial());
        }

        if (endParticlesImmediate)
        {
            foreach (ParticleSystem system in particleSystems)
            {
                system.enableEmission = false;
            }

            if (lineRenderer != null)
            {
                lineRenderer.enabled = false;
            }

            if (trailEffect != null)
            {
                StartCoroutine(FadeTrailEffect());
            }
        }
    }
	
	protected void OnDisable()
	{
        // Clears all charge state, because coroutines that would have done it stop when the object
        // is disabled.
        _chargePending = false;
        ChargeAmount = 0f;
        if (_chargeAudioSource != null)
        {
            _chargeAudioSource.loop = false;
            _chargeAudioSource.Stop();
            _chargeAudioSource = null;
        }
        foreach (ParticleSystem system in particleSystems)
        {
            system.enableEmission = false;
        }
        foreach (ParticleSystem system in cooldownSystems)
        {
            system.enableEmission = false;
        }
        if (lineRenderer != null)
        {
            lineRenderer.enabled = false;
        }
        if (trailEffect != null)
        {
            trailEffect.enabled = false;
        }

        if (spriteSheet != null)
        {
            spriteSheet.Hide();
        }
	}

    protected void OnDestroy()
    {
        if (_chargeAudioSource != null)
        {
            _chargeAudioSource.loop = false; // probably unnecessary line
            _chargeAudioSource.Stop();
            _chargeAudioSource = null;
        }
    }

    protected void LateUpdate() {
        if (chargeDial != null)
        {
            // Target angle is -180 * ChargeAmount plus integer jitter from -15 to 14, clamped to
            // -180..0. At ChargeAmount 0.25 that is about -45. The easing rate divides by 1.1 -
            // ChargeAmount, so the dial follows faster as the charge grows.
            float rotation = Mathf.Lerp(_lastRotation, Mathf.Clamp((-180 + Random.Range(-15, 15)) * ChargeAmount, -180f, 0f), Time.deltaTime / 0.15f / (1.1f - ChargeAmount));
            chargeDial.localRotation = Quaternion.Euler(0, -90f, rotation);
            _lastRotation = rotation;
        }
    }
	
	private IEnumerator ResetChargeDial()
	{
		yield return new WaitForSeconds(0.2f);
		ChargeAmount = 0f;
    }

	/// <summary>
	/// Captures the sound count only after any pending delayed charge has started its sound. The
	/// fade takes 0.15 of fadeOutTime with dontReload, else all of it; with fadeOutTime 1 that is 1
	/// s. Volume drops to 0 while time scale is 0.05 or less.
	/// </summary>
	private IEnumerator WindDownSound()
	{
        while (_chargePending)
        {
            yield return null;
        }

        // A new charge's sound counts up _chargeSoundCount, so this fade leaves that sound alone.
        int chargeSound = _chargeSoundCount;
        if (_chargeAudioSource != null)
        {
            float volume = _chargeAudioSource.volume, t = 0f;

            while (t < (dontReload ? 0.15f : 1f))
            {
                _chargeAudioSource.volume = volume * (1f - t) * (Time.timeScale > 0.05f ? 1 : 0);

                yield return null;
                // OnDisable may null the source, and a new charge replace it (the pool may hand
                // back the same source), between frames.
                if (_chargeAudioSource == null || _chargeSoundCount != chargeSound)
                {
                    break;
                }
                t += Time.deltaTime / fadeOutTime;
            }

            if (_chargeAudioSource != null && _chargeSoundCount == chargeSound)
            {
                _chargeAudioSource.loop = false;
                _chargeAudioSource.Stop();
                _chargeAudioSource = null;
            }
        }

        if (spriteSheet != null)
        {
            spriteSheet.StartAnimation();
        }

        // Weapons that don't reload end their cooldown effects as soon as the sound has faded.
        if (dontReload)
        {
            EndReload();
        }
    }

    public void EndReload()
    {
        foreach (ParticleSystem system in cooldownSystems)
        {
            system.enableEmission = false;
        }
        if (spriteSheet != null)
        {
            spriteSheet.Hide();
        }
        foreach (ParticleSystem system in particleSystems)
        {
            system.enableEmission = false;
        }
        if (lineRenderer != null)
        {
            lineRenderer.enabled = false;
        }

        if (trailEffect != null)
        {
            StartCoroutine(FadeTrailEffect());
        }
    }

    /// <summary>
    /// Shrinks trail time from _trailDuration over 0.75 s and then disables the trail. A new charge
    /// sets _interruptCooldown, which ends this early and leaves the trail enabled.
    /// </summary>
    IEnumerator FadeTrailEffect()
    {
        _interruptCooldown = false;
        float t = 0f;
        while (t < 1f)
        {
            if (_interruptCooldown)
            {
                yield break;
            }
            trailEffect.time = _trailDuration - t;
            yield return null;
            t += Time.deltaTime / 0.75f;
        }
        trailEffect.enabled = false;
    }
}
