/*
 * Moves a thrown yoyo and steers it relative to the spot 0.2 units above its owner at the moment
 * SetOwner ran. SetOwner stores that spot and starts a timer that, after 1.5 seconds, gives the
 * projectile 2.3 seconds to live and makes it airborne. Each fixed step grows the yoyo's scale,
 * turns it toward its velocity and nudges its velocity relative to the stored spot. A looping
 * movement sound follows its speed, and its detached particles follow its position.
 */
using UnityEngine;
using System.Collections;

public class YoyoProjectile : MonoBehaviour {
    public AudioClipContainer movementNoise;
    public float acceleration = 5;

    private Player _player;
    private Vector3 _playerPos;
    private Vector3 _startScale;
    private AudioSource _movementSource;
    private Projectile _projectile;
    private Transform _particles;
    private Rigidbody _rigidbody;
    private float _shootTime = -1;

    public bool IsReturning {
        get {
            return _shootTime + 1.5f < Time.time;
        }
    }

    public int ReturnKills { get; set; }

    protected void Awake()
    {
        if (GameSystem.Instance == null) {
            // Without a running GameSystem the yoyo removes itself, so no other setup runs.
            Destroy(gameObject);
            return;
        }

        _startScale = transform.localScale;
        _projectile = GetComponent<Projectile>();
        _rigidbody = GetComponent<Rigidbody>();
        _particles = GetComponentInChildren<ParticleSystem>().transform;
        // Detached so the particles are not parented to the yoyo; OnDestroy removes them two
        // seconds after the yoyo goes.
        _particles.transform.parent = null;
    }

    public void SetOwner(Player player)
    {
        _player = player;
        _playerPos = _player.transform.position + Vector3.up * 0.2f;

        StartCoroutine(MainRoutine());
    }

    IEnumerator MainRoutine()
    {
        yield return new WaitForSeconds(1.5f);

        _projectile.timeToLive = 2.3f;
        _projectile.canSuicideImmediate = true;
        _projectile.MakeAirbourne();
    }

    protected void OnEnable()
    {
        _shootTime = Time.time;
        _movementSource = movementNoise.Play();
        _movementSource.loop = true;
    }

    protected void OnDestroy()
    {
        if (_particles != null)
            Destroy(_particles.gameObject, 2);
        if (_movementSource != null)
            _movementSource.Stop();
    }

    protected void OnDisable()
    {
        if (_movementSource != null)
            _movementSource.Stop();
    }

    protected void Update()
    {
        if (_movementSource != null) {
            if (Time.timeScale > 0.1f) {
                // Volume scales with speed: 0.2 at rest, full at 24 units/s; at 15 units/s the
                // factor is 0.7 * 2/π ≈ 0.45.
                _movementSource.volume = AudioManager.SFXVolume * movementNoise.volume * Mathf.Clamp01(_rigidbody.velocity.magnitude / 30.0f + 0.2f) * 2.0f / Mathf.PI;
            } else {
                // With time nearly stopped, the sound fades out using unscaled time.
                _movementSource.volume = Mathf.Lerp(_movementSource.volume, 0, Time.unscaledDeltaTime * 10.0f);
            }
            // Pitch rises from 1 to 1.5 at 80 units/s; at 40 units/s it is 1.25.
            _movementSource.pitch = 1 + Mathf.Clamp01(_rigidbody.velocity.magnitude / 80.0f) * 0.5f;
        }
    }

    protected void FixedUpdate()
    {
        if (_shootTime >= 0.0f) {
            // Scale doubles 0.1 seconds after enabling and stops at three times the start size at
            // 0.2 seconds.
            transform.localScale = _startScale * Mathf.Clamp((Time.time - _shootTime)*10.0f + 1.0f, 1, 3); 
        }

        if (_rigidbody.velocity.sqrMagnitude > 0.2f)
            transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.LookRotation(_rigidbody.velocity), Time.fixedDeltaTime*6);

        // No steering before an owner is set or while the projectile is inside a vent.
        if (_player == null || _projectile.inVentCount > 0)
            return;

        var dif = (_playerPos - transform.position).normalized;

        if ((_playerPos - transform.position).sqrMagnitude > 1.0f)
        {
            var dot = Vector3.Dot(_rigidbody.velocity, dif);

            var isReturning = Time.time < _shootTime + 1.5f;
            // In the first 1.5 seconds a yoyo moving away is pulled back toward the spot and one
            // moving toward it is slowed by 10% per step; afterwards it is pulled only while
            // already heading toward the spot.
            if ((dot < 0) == isReturning)
                _rigidbody.velocity += dif * Time.fixedDeltaTime * acceleration;
            else if (isReturning)
                _rigidbody.velocity *= 0.9f;
        }

        _particles.position = transform.position;
    }
}
