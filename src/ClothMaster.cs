/*
 * Simulates a dangling chain of bones in FixedUpdate. The chain is the first-child line below this
 * transform. Each step pushes the root against the object's smoothed motion, passes velocity down
 * the chain and adds gravity. It then pulls each bone back to its rest distance from its parent
 * and turns it to match.
 */
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable ForCanBeConvertedToForeach

public class ClothMaster : MonoBehaviour
{
    private Vector3[] _velocities;
    private float[] _lengths;

    private Vector3 _lastFixedPos;
    private readonly List<Transform> _bones = new List<Transform>();
    private Quaternion[] _localRot;
    private Vector3 _lastMovement;
    private Vector3 _movement;
    public float maxBendFactor = 1;

    private void Start()
    {
        AddToChain(transform.GetChild(0));
        
        _velocities = new Vector3[_bones.Count];
        _lengths = new float[_bones.Count];
        _localRot = new Quaternion[_bones.Count];
        for (int i = 0; i < _lengths.Length; i++)
        {
            _lengths[i] = Vector3.Distance(_bones[i].position, _bones[i].parent.position);
            _localRot[i] = _bones[i].localRotation;
        }
        
        _lastFixedPos = transform.position;
    }

    void AddToChain(Transform child)
    {
        _bones.Add(child);
        if (child.childCount > 0)
        {
            AddToChain(child.GetChild(0));
        }
    }

    protected void Update() { }

    private void FixedUpdate()
    {
        var targetMovement = transform.position - _lastFixedPos;

        // Exponential smoothing with k = fixedDeltaTime * 25. At 0.02 seconds k is 0.5, so each
        // step moves a third of the way toward the newest displacement.
        _movement = (Time.fixedDeltaTime * 25 * targetMovement + _movement) / (1 + Time.fixedDeltaTime * 25);

        _lastFixedPos = transform.position;
        _velocities[0] += (-_movement + _lastMovement * 0.8f);
        _lastMovement = targetMovement;

        var gravityDir = SpinGravity.GetGravityDirection(transform.position);
        for (int i = 0; i < _velocities.Length; i++)
        {
            if (i > 0)
            {
                // Each bone takes 80% of the velocity of the bone above it, so a jolt at the root
                // travels down the chain.
                _velocities[i] += _velocities[i - 1] * 0.8f;
            }
            _velocities[i] += gravityDir * Time.fixedDeltaTime * 5;
            _bones[i].position += _velocities[i] * Time.fixedDeltaTime;
            var lp = _bones[i].localPosition;
            var xx = lp.x;
            lp.x = 0;
            maxBendFactor = 0.7f;
            if (xx > -_lengths[i] / maxBendFactor)
            {
                lp.x = -_lengths[i] / maxBendFactor;
                _bones[i].localPosition = lp;
            }
            // Projects the bone back onto its rest length from the parent, so the chain cannot
            // stretch.
            _bones[i].position = _bones[i].parent.position + (_bones[i].position - _bones[i].parent.position).normalized * _lengths[i];
            _bones[i].localRotation = _localRot[i];
            var z = _bones[i].position;
            var p = _bones[i].parent.position;
            var dy = Vector3.Dot(z - p, _bones[i].up);
            var dx = Vector3.Dot(z - p, _bones[i].forward);
            var dz = Vector3.Dot(z - p, _bones[i].right);
            // Starting from the rest rotation, yaw and roll come from the arcsine of the offset's
            // forward and up parts divided by the bone length.
            _bones[i].Rotate(0, Mathf.Asin(dx / _lengths[i]) / Mathf.PI * 180, 0, Space.Self);
            _bones[i].Rotate(0, 0, -Mathf.Asin(dy / _lengths[i]) / Mathf.PI * 180, Space.Self);
            _velocities[i].Normalize();
        }
    }
}
