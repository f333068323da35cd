/*
 * Draws a fading smoke trail behind the object by feeding a LineRenderer with points that drift
 * upward and sway sideways. Shoot starts one trail coroutine while the renderer is disabled; a
 * later Shoot only sets _shootAgain, which resets that coroutine's fade timer. The coroutine
 * appends the current position as a new vertex and trims the oldest vertex as it ages past
 * fadeTime. OnEnable, Start and RegisterAnimator keep the object on layer 0 when the game mode
 * shows weapon trails.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WeaponSmokeTrail : MonoBehaviour {
    private const float PointDistance = 0.1f;

    public float fadeTime =  2;

    private bool _shootAgain;
    private LineRenderer _lineRenderer;
    private int _appearPosID;

    protected void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        // Cached property ID, so each step sets the shader vector without a string lookup.
        _appearPosID = Shader.PropertyToID("_AppearPos");
    }

    public void RegisterAnimator(WeaponAnimator animator)
    {
        // When the animator changes visual layers, this puts the trail back on layer 0, but only
        // if trails are shown.
        animator.OnChangeVisualLayer += () => {
            if (GameSystem.gameMode.info.showWeaponTrails)
                gameObject.layer = 0;
        };
    }

    protected void Start()
    {
        StartCoroutine(ResetNextFrame());
    }

    public void Shoot()
    {
        // A disabled renderer means no trail routine is running; otherwise the running one
        // restarts its fade instead of a second one starting.
        if (_lineRenderer != null && !_lineRenderer.enabled) {
            StartCoroutine(ShootLineRoutine());
        } else {
            _shootAgain = true;
        }
    }

    private IEnumerator ShootLineRoutine()
    {
        _lineRenderer.enabled = true;
        _shootAgain = false;

        var trans = transform;
        var points = new List<Vector3> { trans.position, trans.position };
        var times = new List<float> {Time.time, Time.time};

        _lineRenderer.SetVertexCount(2);

        // Both ends start at the emitter; t grows by one fixed step per loop, so the trail lives
        // fadeTime seconds after the last shot.
        for (float t = 0; t < fadeTime; t += Time.fixedDeltaTime)
        {
            for (int index = 0; index < points.Count; ++index) {
                var pos = points[index];
                points[index] += new Vector3(Mathf.Sin(pos.y * Time.time / 20.0f) * 0.7f, 1.0f, Mathf.Sin(pos.y * Time.time * 2.345f / 15.0f + 78.4563f)*0.7f) * Time.deltaTime;
            }

            // The newest vertex follows the emitter, and a new one is added once it lies over
            // PointDistance (0.1) from the previous one.
            var dif = points[points.Count - 1] - points[points.Count - 2];
            if (dif.sqrMagnitude > PointDistance * PointDistance)
            {
                points.Add(trans.position);
                times.Add(Time.time);
                _lineRenderer.SetVertexCount(points.Count);
            }
            else
            {
                points[points.Count - 1] = trans.position;
                times[times.Count - 1] = Time.time;
            }

            // Slides the tail toward the next point so its time matches now minus fadeTime; e.g.
            // times 1 and 2, now 3.5, fadeTime 2 gives newT 1.5, halfway along.
            if (times.Count > 2 && times[0] < Time.time - fadeTime)
            {
                var newT = Time.time - fadeTime;
                points[0] = points[0] + (points[1] - points[0]) * (newT - times[0]) / (times[1] - times[0]);
                // Once the tail is within 0.1 units of the next point, that point becomes the tail
                // and takes newT as its time.
                if ((points[0] - points[1]).sqrMagnitude < 0.01f)
                {
                    points.RemoveAt(0);
                    times.RemoveAt(0);
                    times[0] = newT;
                    _lineRenderer.SetVertexCount(points.Count);
                }
            }

            for (int index = 0; index < points.Count; ++index) {
                _lineRenderer.SetPosition(index, points[index]);
            }

            // Alpha goes from 0 at the tail to 1 - t/fadeTime at the head; with fadeTime 2 and t 1
            // the head is at 0.5.
            _lineRenderer.SetColors(new Color(1, 1, 1, 0), new Color(1, 1, 1, 1 - t / fadeTime));

            var pos2 = trans.position;
            // Hands the shader the emitter position in xyz and the current time in w.
            _lineRenderer.material.SetVector(_appearPosID, new Vector4(pos2.x, pos2.y, pos2.z, Time.time));

            yield return new WaitForFixedUpdate();

            // Checked after the yield so a Shoot made during the wait keeps the trail at full
            // strength.
            if (_shootAgain)
            {
                t = 0;
                _shootAgain = false;
            }
        }

        _lineRenderer.SetVertexCount(0);
        _lineRenderer.enabled = false;
    }

    protected void OnEnable()
    {
        if (_lineRenderer != null)
            _lineRenderer.enabled = false;
        StartCoroutine(ResetNextFrame());
    }

    IEnumerator ResetNextFrame()
    {
        // Stops early only when a game mode exists and hides trails; otherwise waits one frame
        // before moving to layer 0.
        if (GameSystem.gameMode != null && !GameSystem.gameMode.info.showWeaponTrails)
            yield break;
        yield return null;
        gameObject.layer = 0;
    }
}
