/*
 * Drives a ragdoll from the moment it is launched until it becomes a static, cleaned-up prop.
 * Activate pushes every rigidbody away from a force origin and starts RunAppear. RunAppear
 * animates the shader's _AppearPos from the nearest bone, detaches some limbs, and moves the
 * material into a shared pool. After a delay it strips physics, bakes the skinned mesh and
 * registers the ragdoll. A static list of registered ragdolls is trimmed against soft and hard
 * limits and destroyed one per frame. Several mutators change the physics, and FixedUpdate
 * destroys the ragdoll or its limbs once they drift too far.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class Ragdoll : MonoBehaviour {
    public CharacterJoint[] breakableJoints;
    public Transform[] jointExtents;
    public float forceMultiplyer = 1f;
    public bool kinematicVisualRag;

    /// <summary>
    /// The last world-space appear position, kept only so OnDrawGizmos can show it.
    /// </summary>
    private Vector4 _checkVal;
    private Rigidbody _rigid;
    private Rigidbody _rigidHip;
    private float _hipDist;
    private Rigidbody[] _rigids;
    private Rigidbody[] _allRigids;
    private float[] _heights;
    private Quaternion _hipRot;
    /// <summary>
    /// True while ClearAllRagdolls is running. It blocks further limit checks and a second clearing
    /// pass.
    /// </summary>
    private static bool _clearing = false;

    private float bigboy;
    private Mesh _mesh;
    private Material _cachedMaterial;
    private Material _material;
    private Renderer _renderer;
    private Color _color;
    private ParticleSystem[] _particleSystems;

    private static readonly List<Ragdoll> Ragdolls = new List<Ragdoll>();
    public static int hardRagdollLimit = 100;
    public static int softRagdollLimit = 75;
    /// <summary>
    /// Materials shared by finished ragdolls, keyed by the original material's hash XOR the applied
    /// color's hash, so ragdolls with the same look reuse one material.
    /// </summary>
    private static readonly Dictionary<int, Material> CachedMaterialPool = new Dictionary<int, Material>();

    public static void ClearCachedMaterials() {
        CachedMaterialPool.Clear();
    }

    protected void Awake() {
        // PlankDolls removes every joint and keeps only the first rigidbody, made kinematic, so
        // the ragdoll moves as one rigid piece. RunAppear makes that body non-kinematic again.
        if (MutatorManager.Active(Mutator.PlankDolls)) {
            var joints = GetComponentsInChildren<CharacterJoint>();
            foreach (var joint in joints) {
                Destroy(joint);
            }
            bool first = true;
            foreach (var rigid in GetComponentsInChildren<Rigidbody>()) {
                if (first) {
                    first = false;
                    rigid.isKinematic = true;
                } else {
                    Destroy(rigid);
                }
            }
        }

        _renderer = GetComponentInChildren<SkinnedMeshRenderer>() ?? GetComponentInChildren<Renderer>();
        _particleSystems = GetComponentsInChildren<ParticleSystem>();
        // Both are kept: the shared material gives the pool key, and the per-renderer instance is
        // animated and later either pooled or swapped for a pooled one.
        _cachedMaterial = _renderer.sharedMaterial;
        _material = _renderer.material;
    }

    protected void FixedUpdate() {
        if (!MutatorManager.Active(Mutator.PlankDolls)) {
            // 250000 is 500 squared, so the ragdoll is removed once its first extent is more than
            // 500 units from the world origin.
            if (kinematicVisualRag && jointExtents[0].position.sqrMagnitude > 250000) {
                Destroy(gameObject);
            } else if (jointExtents != null && breakableJoints.Length == 0 && ExtentsCheck()) {
                Destroy(gameObject);
            } else if (breakableJoints.Length > 0) {
                BreakableExtentsCheck();
            }
        } else {
            if (jointExtents[0].position.sqrMagnitude > 250000) {
                Destroy(gameObject);
            }
        }
    }

    protected void BreakableExtentsCheck() {
        for (int i = 0; i < breakableJoints.Length; i++) {
            if (jointExtents[i] != null) {
                // 4000000 is 2000 squared. A limb past 2000 units is destroyed, and its slots are
                // nulled so later checks and DetatchLimbs skip it. _allRigids is refreshed so the
                // Geddan and gravity code see the current bodies.
                if (jointExtents[i].position.sqrMagnitude > 4000000) {
                    _allRigids = GetComponentsInChildren<Rigidbody>();
                    Destroy(jointExtents[i].gameObject);
                    jointExtents[i] = null;
                    breakableJoints[i] = null;
                }
            }
        }
    }

    /// <summary>
    /// Returns if the bounds of the ragdoll exceed certain dimensions.
    /// </summary>
    protected bool ExtentsCheck() {
        // Also true when any extent is more than about 3.9 units (the square root of 15) from the
        // first one, which happens when the body has stretched apart.
        if (jointExtents[0] != null) {
            if (jointExtents[0].position.sqrMagnitude > 250000) {
                return true;
            }

            for (int i = 0; i < jointExtents.Length; i++) {
                if ((jointExtents[i].position - jointExtents[0].position).sqrMagnitude > 15) {
                    return true;
                }
            }
        }

        return false;
    }

    public void Activate(Vector3 forceOrigin, Vector3 playerSpeed) {
        var rigidbodies = GetComponentsInChildren<Rigidbody>();
        foreach (var rigidbody in rigidbodies) {
            rigidbody.AddForce(playerSpeed, ForceMode.VelocityChange);
			
			// The push away from the origin is 8 times forceMultiplyer, or 24 times it with
			// MassiveForce. It is applied as a velocity change on top of the shooter's speed, so
			// mass does not matter.
			float forceToApply = 8 * forceMultiplyer;
	        if (MutatorManager.Active(Mutator.MassiveForce)) {
		        forceToApply *= 3f;
	        }

            rigidbody.AddForce((rigidbody.position - forceOrigin).normalized * forceToApply, ForceMode.VelocityChange);
        }

        StartCoroutine(RunAppear(forceOrigin));
    }

    /// <summary>
    /// Detatch limbs from the main body based on proximity from the force origin (typically explosion origin).
    /// </summary>
    private void DetatchLimbs(Vector3 forceOrigin) {
        List<KeyValuePair<CharacterJoint, float>> characterJointDists = new List<KeyValuePair<CharacterJoint, float>>();
        for (int i = 0; i < breakableJoints.Length; i++) {
            if (breakableJoints[i] != null) {
                // A random 0 to 0.2 added to each distance shuffles joints at nearly equal range.
                characterJointDists.Add(new KeyValuePair<CharacterJoint, float>(breakableJoints[i], (breakableJoints[i].transform.position-forceOrigin).magnitude + Random.value*0.2f));
            }
        }

        characterJointDists.Sort((a, b) => a.Value.CompareTo(b.Value));

        // Random.Range with ints excludes its upper bound, and the loop below runs through
        // destroyCount inclusive. With 6 joints this gives 0..3 and destroys the 1 to 4 nearest
        // joints; with none, the loop breaks at once.
        int destroyCount = Random.Range(0, Mathf.Min(characterJointDists.Count, 4));

        for (int i = 0; i <= destroyCount; i++) {
            if (i >= characterJointDists.Count) {
                break;
            }
            var rigid = characterJointDists[i].Key.GetComponent<Rigidbody>();
            // The freed limb is sped up by half again as it separates.
            rigid.velocity *= 1.5f;
            Destroy(characterJointDists[i].Key);
        }
    }

    protected void OnDrawGizmos() {
        Gizmos.DrawWireSphere(_checkVal, 0.1f);
    }

    private IEnumerator RunAppear(Vector3 forceOrigin) {
        Collider[] colliders = GetComponentsInChildren<Collider>();
        Collider closestCol = colliders[0];
        float closestDistanceSq = float.MaxValue;
        // The impact point is stored as a Vector4 so it can carry w = 1 and take the translation
        // part of the bone matrices below.
        Vector4 closestImpact = forceOrigin;

        foreach (var col in colliders) {
            Vector3 closestPointOnBounds = col.ClosestPointOnBounds(forceOrigin);
            var diff = closestPointOnBounds - forceOrigin;
            float magSq = diff.sqrMagnitude;
            if (magSq < closestDistanceSq) {
                closestDistanceSq = magSq;
                closestCol = col;
                closestImpact = closestPointOnBounds;
            }
        }

        Transform bone = closestCol.transform;
        closestImpact.w = 1f;
        // The impact is kept in the closest bone's local space, so the appear effect follows that
        // bone while the body tumbles.
        closestImpact = bone.worldToLocalMatrix*closestImpact;

        int appearPosID = Shader.PropertyToID("_AppearPos");

        _allRigids = GetComponentsInChildren<Rigidbody>();

        if (MutatorManager.Active(Mutator.PlankDolls) || (MutatorManager.Active(Mutator.Ragdolls) && kinematicVisualRag)) {
            _allRigids[0].isKinematic = false;
        }

        if (SpinGravity.UseCustomGravity()) {
            StartCoroutine(CustomGravity(_allRigids));
        }
		
        // The w of -100 is written before the first visible frame.
        _material.SetVector(appearPosID, new Vector4(0, 0, 0, -100f));

        if (MutatorManager.Active(Mutator.Geddan)) {
            yield return StartCoroutine(GeddanWait(0.1f));
        } else {
            yield return new WaitForSeconds(0.1f);
        }

        if (breakableJoints != null && breakableJoints.Length > 0 && !MutatorManager.Active(Mutator.PlankDolls)) {
            // Limbs are detached 0.1 seconds after launch, using the impact point's current world
            // position.
            DetatchLimbs(bone.localToWorldMatrix*closestImpact);
        }

        float t = 0;
        while (t < 3) {
            Vector4 appearPos = bone.localToWorldMatrix * closestImpact;
            _checkVal = bone.localToWorldMatrix * closestImpact;
            // For three seconds the impact is re-projected to world space each frame, while w
            // grows at 5.5 per second, ending near 16.5.
            appearPos.w = t * 5.5f;
            
            _material.SetVector(appearPosID, appearPos);

            if (MutatorManager.Active(Mutator.Geddan)) {
                GeddanFrame();
            }

            yield return null;
            t += Time.deltaTime;
        }
		
        foreach (var system in _particleSystems) {
            Destroy(system);
        }

        // Because the key includes _color, SetColor must run before this point for ragdolls of
        // different colors to get separate pooled materials.
        int colorHash = _color.GetHashCode();
        int materialHash = _cachedMaterial.GetHashCode();
        int hash = materialHash ^ colorHash;
        if (CachedMaterialPool.ContainsKey(hash)) {
            _renderer.sharedMaterial = _material = CachedMaterialPool[hash];
        } else {
            // The first material for a key gets w = 1e13 before it is stored and shared. Later
            // ragdolls with the same key simply adopt it, and their own instance is no longer used
            // by the renderer.
            _material.SetVector(appearPosID, new Vector4(0, 0, 0, 1e13f));
            _renderer.sharedMaterial = CachedMaterialPool[hash] = _material;
        }

        if (MutatorManager.Active(Mutator.Geddan)) {
            // With Geddan, the 12-second rest is spent jittering and is followed by another 3
            // seconds.
            yield return StartCoroutine(GeddanWait(12));
			yield return new WaitForSeconds(3);
        } else {
            yield return new WaitForSeconds(12);
        }

        var joints = GetComponentsInChildren<CharacterJoint>();
        foreach (var joint in joints) {
            Destroy(joint);
        }
        for (int i = 0; i < _allRigids.Length; i++) {
            Destroy(_allRigids[i]);
        }

        // Two frames pass after the joints and rigidbodies are destroyed before the mesh is baked.
        yield return null;
        yield return null;

        Debug.Log("Baking ragdoll "+gameObject.name);
        if (!kinematicVisualRag) {
            var skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            if (skinnedMeshRenderer != null) {
                var meshFilter = skinnedMeshRenderer.gameObject.AddComponent<MeshFilter>();
                var meshRenderer = skinnedMeshRenderer.gameObject.AddComponent<MeshRenderer>();

                var scale = transform.localScale;
                // The transform is baked at unit scale, then its scale is restored, so the
                // MeshRenderer applies that scale only once.
                transform.localScale = Vector3.one;
                // Reading meshFilter.mesh creates an instance that this component owns, which is
                // why OnDestroy destroys _mesh.
                _mesh = meshFilter.mesh;
                skinnedMeshRenderer.BakeMesh(_mesh);
                transform.localScale = scale;

                meshRenderer.sharedMaterial = _material;

                Destroy(skinnedMeshRenderer);
            }
        }

        for (int i = 0; i < colliders.Length; i++) {
            if (colliders[i] != null) {
                // Once baked, all surviving colliders move to layer 24.
                colliders[i].gameObject.layer = 24;
            }
        }

        RegisterRagdoll();
    }

    protected void OnDestroy() {
        if (_mesh != null) {
            Destroy(_mesh);
        }
    }

    private void RegisterRagdoll() {
        Ragdolls.Add(this);
        // A new ragdoll is checked against the hard limit; StartOfRound checks the soft limit
        // instead.
        int prev = hardRagdollLimit;
        ClampRagdollCount(prev);
    }

    public static void StartOfRound() {
        _clearing = false; // Stop clearing after rounds end
        int prev = softRagdollLimit;
        ClampRagdollCount(prev, true);
    }

    private static void ClampRagdollCount(int ragdollLimit, bool clearAnyway = false) {
        if (_clearing) {
            return;
        }

        // Null entries are pruned only when the list is over a limit other than -1 and clearing is
        // enabled, or when clearAnyway is set. Only then, if the list is still over the limit, is
        // every ragdoll cleared.
        if (ragdollLimit != -1 && Ragdolls.Count > ragdollLimit && GraphicsOptions.UseRagdollClearing || clearAnyway) {
            for (int i = Ragdolls.Count - 1; i >= 0; i--) {
                var ragdoll = Ragdolls[i];
                if (ragdoll == null) {
                    Ragdolls.RemoveAt(i);
                }
            }

            if (GraphicsOptions.UseRagdollClearing && ragdollLimit != -1 && Ragdolls.Count > ragdollLimit) {
                GameSystem.Instance.StartCoroutine(ClearAllRagdolls());
            }
        }
    }

    /// <summary>
    /// Go through counter-intuitively to try and avoid a framerate drop.
    /// </summary>
    private static IEnumerator ClearAllRagdolls() {
        if (_clearing) {
            yield break;
        }

        Debug.Log("Begin clearing ragdolls");
        _clearing = true;
        // One ragdoll is destroyed per frame, and the list is emptied only after the last one.
        for (int i = 0; i < Ragdolls.Count; i++) {
            var ragdoll = Ragdolls[i];
            if (ragdoll == null) {
                continue;
            }
            Destroy(ragdoll.gameObject);
            yield return null;
        }

        Ragdolls.Clear();
        Debug.Log("Finished clearing ragdolls: clear everything else");
        NetworkHandler.Collect();
        Debug.Log("Done clearing everything else");
        _clearing = false;
    }

    private IEnumerator CustomGravity(Rigidbody[] allRigids) {
        bool someNotNull = true;
        for (int i = 0; i < _allRigids.Length; i++) {
            _allRigids[i].useGravity = false;
        }

        // The first rigidbody's gravity direction is the fallback. For each body, a direction
        // found at its own position replaces it and carries over to later bodies.
        Vector3 gravity = SpinGravity.GetGravityDirection(allRigids[0].transform.position);
        // Runs every fixed step until all rigidbodies have been destroyed, which RunAppear does
        // after its final wait.
        while (someNotNull) {
            someNotNull = false;
            foreach (var rigid in allRigids) {
                if (rigid == null) {
                    continue;
                }
                someNotNull = true;
                Vector3 newGrav;
                if (SpinGravity.GetGravityDirection(rigid.transform.position, out newGrav)) {
                    gravity = newGrav;
                }
                rigid.velocity += gravity*Time.fixedDeltaTime*-SpinGravity.GravitySpeed;
            }
            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator GeddanWait(float duration) {
        float t = 0;
        while (t < duration) {
            GeddanFrame();
            // A pause chance of deltaTime per frame gives about one 0.3 to 0.5 second freeze per
            // second. The 0.1-second wait is too short to pause.
            if (Random.value < Time.deltaTime && duration > 0.5f) {
                yield return new WaitForSeconds(Random.Range(0.3f, 0.5f));
            }
            yield return null;
            t += Time.deltaTime;
        }
    }

    private void GeddanFrame() {
        for (int i = 0; i < _allRigids.Length; i++) {
            if (_allRigids[i] != null) {
                // Each frame, every body is pushed along a random direction plus a slight upward
                // component and its own right axis.
                _allRigids[i].AddForce((Random.onUnitSphere + Vector3.up*0.1f + _allRigids[i].transform.right)*100f*Time.deltaTime, ForceMode.VelocityChange);
            }
        }
    }

    public void SnapToPos(Vector3 position, Quaternion rot, float force) {
        // The target is moved 0.1 up and 0.2 back in the rotation's frame, with a further 0.9 up
        // for GiantRagdolls or 0.3 up for BabyMode.
        position += rot*Vector3.up*0.1f;
        position += rot*(Vector3.forward*-0.2f);
        if (MutatorManager.Active(Mutator.GiantRagdolls)) {
            position += rot*Vector3.up*0.9f;
        } else if (MutatorManager.Active(Mutator.BabyMode)) {
            position += rot*Vector3.up*0.3f;
        }

        // The first call caches the root rigidbody, the spine bodies that are pushed upward, and
        // the root's starting local rotation. Snake ragdolls use their own bone paths.
        if (_rigid == null) {
            _rigid = GetComponentInChildren<Rigidbody>();
            if (gameObject.name.Contains("SnakeRagdoll")) {
                _rigids = new Rigidbody[]{
                    transform.FindChild("ik_Root/ik_Snake1").GetComponent<Rigidbody>(),
                    transform.FindChild("ik_Root/ik_Snake1/ik_Snake2").GetComponent<Rigidbody>()
                };
            } else {
                _rigids = new Rigidbody[]{
                    transform.FindChild("Hip/Spine1").GetComponent<Rigidbody>(),
                    transform.FindChild("Hip/Spine1/Spine2").GetComponent<Rigidbody>(),
                    transform.FindChild("Hip/Spine1/Spine2/Spine3").GetComponent<Rigidbody>()
                };
            }
            _hipRot = _rigid.transform.localRotation;
        }


        var v = position - _rigid.transform.position;
        _rigid.transform.position = position;
        _rigid.transform.rotation = rot*_hipRot;
        foreach (var r in _rigids) {
            if (r != null) {
                r.AddForce(0, 100, 0);
            }
        }
        // The hip velocity is the distance it just jumped times force. For example, a 0.5-unit
        // snap with force 10 gives a velocity of 5 along that jump.
        _rigid.velocity = v*force;
    }

    public void SetColor(Color color) {
        _color = color;
        _material.color = color;
    }
}
