/*
 * Runs a charged crossbow whose beam is a bending line from the weapon to the projectile. Charge
 * resets the beam. For the local player it also spawns the shot and starts LethalLine, which
 * hit-tests every segment each frame until the width drops to zero or the beam is interrupted.
 * LateUpdate tracks both ends, adds a bend point where geometry blocks the last segment, drops
 * bends once their neighbours see each other, and redraws the line and particles. Shoot flares the
 * width before ending the beam; Clear ends it at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

// ReSharper disable once CheckNamespace
public class CrossbowProjectileWeapon : ProjectileWeapon
{
	private LineRenderer _lineRenderer;
	private ParticleSystem _crossbowParticleSystem;
	private float _width;
	private Weapon _weapon;
    private float _startTime;
    private int _appearPosID;

    public bool interrupt;

    /// <summary>
    /// Beam polyline: index 0 is the weapon end and the last index is the projectile end.
    /// _beamPointsNormals stays parallel, because every insert and removal is made on both lists
    /// together.
    /// </summary>
    private readonly List<Vector3> _beamPoints = new List<Vector3> { Vector3.zero, Vector3.zero };
    private readonly List<Vector3> _beamPointsNormals = new List<Vector3> { Vector3.zero, Vector3.zero };

    protected void Start()
    {
	    // Default weapon from the grandparent; Charge replaces it with the charging player's
	    // weapon.
	    _weapon = transform.parent.parent.GetComponent<Weapon>();
    }
    
	public override void Charge(Player player, float chargeStartTime)
    {
	    // The model is pooled and moves from player to player: the beam is the charging player's.
	    _weapon = player.Weapon;
	    // The points are reset before the local check, so every player's copy starts as a straight
	    // beam at this position.
	    _beamPoints.Clear();
	    _beamPoints.Add(transform.position);
	    _beamPoints.Add(transform.position);
	    _beamPointsNormals.Clear();
	    _beamPointsNormals.Add(Vector3.up);
	    _beamPointsNormals.Add(Vector3.up);
        if (!player.IsLocal) return;
        ShootInternal(player, chargeStartTime);
        _lineRenderer = shot.GetComponent<LineRenderer>();
        _crossbowParticleSystem = shot.GetComponent<ParticleSystem>();

        // The beam is tinted half the player's colour and half white.
        var col = player.col / 2 + Color.white / 2;
        _lineRenderer.SetColors(col, col);

        _crossbowParticleSystem.startColor = player.col;
        
        _lineRenderer.SetWidth(0.4f, 0.4f);
        _width = 0.1f;
        StartCoroutine(LethalLine(proj));

        _appearPosID = Shader.PropertyToID("_AppearPos");
        _startTime = Time.time;
    }

    private IEnumerator LethalLine(Projectile project)
    {
        interrupt = false;
        while (_width > 0 && !interrupt)
        {
	        var totalMagnitude = 0f;
            for (int i = 0; i < _beamPoints.Count - 1; i++)
            {
	            var disp = _beamPoints[i + 1] - _beamPoints[i];
	            var magnitude = disp.magnitude;
	            // The sweep radius is _width / 30, so the charging width of 0.1 tests about 0.0033
	            // units, and the flare's larger width tests wider.
	            _weapon.PerformRaycasts(disp / magnitude,
			            _beamPoints[i], _width / 2 / 15, magnitude);
	            totalMagnitude += magnitude;
            }
            // A beam longer than 100 units in total is hidden and stops hit-testing.
            if (totalMagnitude > 100)
            {
	            _lineRenderer.enabled = false;
	            break;
            }
            yield return null;
        }
    }
    
    protected void LateUpdate()
    {
        if (_lineRenderer != null)
        {
	        // The start sits slightly below the line renderer's origin, along its local up axis.
	        _beamPoints[0] = _lineRenderer.transform.position - _lineRenderer.transform.up / 3.5f;
	        _beamPoints[_beamPoints.Count - 1] = projectileOrigin.position;

	        var distance = Vector3.Distance(_beamPoints[0], _beamPoints[_beamPoints.Count - 1]);
	        // The texture scale follows the straight end-to-end distance, not the bent length.
	        _lineRenderer.material.mainTextureScale = new Vector2(distance, 1);

	        RaycastHit endInfo;
	        if (CheckCollision(_beamPoints.Count - 2, _beamPoints.Count - 1, out endInfo))
	        {
		        // The bend is pushed 0.3 units off the hit surface. Its stored normal is the hit
		        // normal minus ten times the player's velocity, and the loop below tests it to
		        // decide when the bend unwraps.
		        _beamPoints.Insert(_beamPoints.Count - 1, endInfo.point + endInfo.normal * 0.3f);
		        _beamPointsNormals.Insert(_beamPointsNormals.Count - 1, endInfo.normal - _weapon.Player.Moveable.Velocity * 10);
	        }

	        for (var i = 2; i < _beamPoints.Count; i++)
	        {
		        // A bend at i-1 is removed only when its two neighbours have a clear line and it
		        // lies on or behind its stored normal as seen from point i. The i-- re-checks the
		        // point that slides into its place.
		        if (!CheckCollision(i - 2, i, out endInfo))
		        {
			        if (Vector3.Dot(_beamPoints[i - 1] - _beamPoints[i], _beamPointsNormals[i - 1]) <= 0)
			        {
				        Debug.Log("Breaking beam: " + Vector3.Dot(_beamPoints[i - 1] - _beamPoints[i], _beamPointsNormals[i - 1]));
				        _beamPoints.RemoveAt(i - 1);
				        _beamPointsNormals.RemoveAt(i - 1);
                        i--;
                    }
		        }
		    }

		    _lineRenderer.SetVertexCount(_beamPoints.Count);
	        for (var i = 0; i < _beamPoints.Count; i++)
		        _lineRenderer.SetPosition(i, _beamPoints[i]);

	        var renderPos = projectileOrigin.position;
	        _lineRenderer.material.SetVector(_appearPosID, new Vector4(renderPos.x, renderPos.y, renderPos.z, Time.time));

            if (_crossbowParticleSystem != null && _lineRenderer.enabled)
            {
	            var lastVector3 = _beamPoints[0];
	            var dist = 0f;

	            for (var i = 1; i < _beamPoints.Count; i++)
	            {
		            var newVector3 = _beamPoints[i];
		            var distance2 = Vector3.Distance(newVector3, lastVector3) * 6;

		            for (int j = 0; j < distance2; j++)
		            {
			            // Each segment gets distance*6 tries, and each try emits with chance
			            // deltaTime*25, about 0.42 at 60 fps.
			            if (Random.value < Time.deltaTime * 25)
			            {
				            _crossbowParticleSystem.Emit(new ParticleSystem.EmitParams
				            {
					            position = newVector3 + (lastVector3 - newVector3) * Random.value,
				            }, 1);
			            }
		            }
		            _crossbowParticleSystem.Emit(new ParticleSystem.EmitParams
		            {
			            position = newVector3 + (lastVector3 - newVector3) * Random.value,
		            }, 1);
		            // A burst near the segment start of max(1, deltaTime*600) particles, which is
		            // 10 at 60 fps.
		            _crossbowParticleSystem.Emit(new ParticleSystem.EmitParams
		            {
			            position = lastVector3 + Random.insideUnitSphere * 0.1f,
		            }, (int)Mathf.Max(1, Time.deltaTime * 600));
		            dist += distance2;

		            lastVector3 = newVector3;
	            }
            }
        }
    }
    
    private bool CheckCollision(int pointOne, int pointTwo, out RaycastHit hitInfo)
    {
	    // Casts from pointTwo back toward pointOne against layer mask 1 and stops 0.5 units short.
	    // Segments of 0.5 or less count as clear, and a surface right at pointOne is not reported.
	    var origin = _beamPoints[pointTwo];
	    var target = _beamPoints[pointOne];
	    float magnitude = (target - origin).magnitude;
	    hitInfo = default(RaycastHit);
	    return magnitude > 0.5f && 
	           Physics.Raycast(origin, (target - origin) / magnitude, 
		           out hitInfo, magnitude - 0.5f, 1);
    }

    public override void Clear()
	{
		if (_lineRenderer != null) _lineRenderer.enabled = false;
		if (proj != null)
		{
			// The projectile lingers two more seconds but stops being lethal now; interrupt ends
			// LethalLine at its next check.
			proj.timeToLive = 2;
			proj.EndLethal();
		}
        interrupt = true;
		CleanUp();
	}

	public override void Shoot(Player player, float chargeAmount = 1)
    {
        proj.timeToLive = 2;
        StartCoroutine(FlareProj());
        CleanUp();
    }

    /// <summary>
    /// Sets up the beam visuals when a projectile is assigned; colours are applied only when a
    /// player is given.
    /// </summary>
    public override void SetProjectile(Projectile p, Player player)
    {
	    base.SetProjectile(p, player);
        _lineRenderer = shot.GetComponent<LineRenderer>();

        _crossbowParticleSystem = shot.GetComponent<ParticleSystem>();

        if (player != null)
        {
            var col = player.col / 2 + Color.white / 2;
            if (_lineRenderer != null) _lineRenderer.SetColors(col, col);
            
            if (_crossbowParticleSystem != null) _crossbowParticleSystem.startColor = player.col;
        }

        // ReSharper disable once Unity.NoNullPropagation
        if (_lineRenderer != null) _lineRenderer.SetWidth(0.4f, 0.4f);
        else Debug.LogError("No line renderer on projectile " + p.gameObject.name);
        _width = 0.1f;
        _startTime = Time.time;
    }

    private IEnumerator FlareProj()
    {
        // Flare strength grows with charge time: a one-second hold gives 0.5.
        var flareAmt = (Time.time - _startTime) / 2;
        // Holds the projectile current at flare start, so EndLethal reaches it even if proj is
        // reassigned meanwhile.
        var projectile1 = proj;
        for (var t = 0f; t < 1; t += Time.deltaTime / 0.2f)
        {
            if (_lineRenderer == null) break;
            // The width is 0.4 at both ends of the 0.2-second flare and peaks where 1-(1-t)^2 is
            // 0.5, near t = 0.29. With flareAmt 0.5 the peak is 2.4.
            _width = 0.4f + Mathf.Sin((1 - ((1 - t) * (1 - t))) * Mathf.PI) * 4 * flareAmt;
            // A single use of this shouldn't be intensive and inlining it takes too long because it requires single
            // values
            _lineRenderer.SetWidth(_width, _width);
            yield return null;
        }
        // A negative width ends LethalLine's loop.
        _width = -1;
		projectile1.EndLethal();
        if (_lineRenderer != null) _lineRenderer.enabled = false;
    }
}
