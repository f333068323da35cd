/*
 * Draws a sight line for a charging weapon while charging lasts. StartCharge turns the line on and
 * EndCharge turns it off. With moveToCenter set, the scope also slides to sightingPosition and
 * back to the weapon's start position. The object is pooled, so on reuse it looks up its owning
 * player again and forces the line back onto layer 0. Visual-layer changes from the weapon
 * animator would otherwise move the line to another layer.
 */
using UnityEngine;
using System.Collections;

public class WallhackerScope : MonoBehaviour {

    public bool      moveToCenter        = false;
    public bool      showPlayersOnScope  = false;
    public Vector3   sightingPosition    = new Vector3(0,-0.11f, 0.09f);

    public ParticleSystem scopeSystem;

    private bool         _active;
    private Player       _player;
    private LineRenderer _lineRenderer;
    private WeaponAnimator      _weaponAnimator;

    public Transform sightOrigin;
    public float     lineRange = 250f;

    private int _appearPosID;

    protected void Awake() {
        _lineRenderer   = GetComponent<LineRenderer>();
        _weaponAnimator = GetComponent<WeaponAnimator>();

        // Keeps the line on layer 0 whenever the animator changes the visual layer.
        _weaponAnimator.OnChangeVisualLayer += () => {
            _lineRenderer.gameObject.layer = 0;
        };

        _appearPosID = Shader.PropertyToID("_AppearPos");
    }
	
    public void Start () {
        // The owner sits two levels up; OnUnpool repeats this lookup because a pooled object may
        // have a new parent.
        _player       = transform.parent.parent.GetComponent<Player>();
        GetComponent<Poolable>().OnEnabledDelayed += OnUnpool;
    }

    private void OnUnpool() {
        _player = transform.parent.parent.GetComponent<Player>();
        _lineRenderer.gameObject.layer = 0;
        StartCoroutine(ReallyResetLayer());
    }

    /// <summary>
    /// Repeats the layer reset for three frames after unpooling, after the immediate reset in
    /// OnUnpool.
    /// </summary>
    private IEnumerator ReallyResetLayer() {
        for (int i = 0; i < 3; ++i) {
            yield return null;
            _lineRenderer.gameObject.layer = 0;
        }
    }

	protected void LateUpdate () {
        // _active is true only between StartCharge and EndCharge, and OnEnable clears it.
        if (_active && _lineRenderer != null) {
            _lineRenderer.SetPosition(0, sightOrigin.position);
            // The end point is measured from the camera, not the scope: with lineRange 250 it lies
            // 250 units along the camera's forward axis.
            _lineRenderer.SetPosition(1, _player.Camera.transform.position + _player.Camera.transform.forward * lineRange);

            Vector3 pos = sightOrigin.position;
            // The w component carries the current time beside the origin position.
            _lineRenderer.material.SetVector(_appearPosID, new Vector4(pos.x, pos.y, pos.z, Time.time));
        }
	}

	protected void OnEnable() {
        _active = false;

        if (_player != null && moveToCenter) {
            transform.localPosition = _player.Weapon.StartPosition;
        }

        if (_lineRenderer != null)
            _lineRenderer.enabled = false;
	}

    public void EndCharge() {
        _active = false;

        if (moveToCenter) {
            transform.localPositionTo(0.2f, _player.Weapon.StartPosition);
        }

        if ( _lineRenderer != null)
            _lineRenderer.enabled = false;
    }

    public void StartCharge() {
        _active = true;

        if (moveToCenter)
            transform.localPositionTo(0.2f, sightingPosition);

        if (_lineRenderer != null) {
            // Looks up the player here in case StartCharge runs before Start has set it.
            if (_player == null) _player = transform.parent.parent.GetComponent<Player>();
            _lineRenderer.enabled = true;
            // The line first starts at the muzzle; LateUpdate then moves its start to sightOrigin
            // each frame.
            _lineRenderer.SetPosition(0, _weaponAnimator.muzzleOrigin.position);
            _lineRenderer.SetPosition(1, _player.Camera.transform.position + _player.Camera.transform.forward * lineRange);
        }
    }
}
