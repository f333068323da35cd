/*
 * Emits particles that travel between random pairs of child nodes sorted by local Z, giving a
 * flickering arc along the chain.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

// ReSharper disable once CheckNamespace
// ReSharper disable once Unity.InefficientPropertyAccess
// ReSharper disable once Unity.PerformanceCriticalCodeInvocation

public class CrossbowLightningEffects : MonoBehaviour
{
    private ParticleSystem _particleSystem;
    public Transform[] nodes;

    protected void Awake()
    {
        _particleSystem = GetComponent<ParticleSystem>();
    }

    protected void Reset()
    {
        nodes = GetComponentsInChildren<Transform>();
        // ReSharper disable once HeapView.DelegateAllocation
        Array.Sort(nodes, (a, b) => a.localPosition.z < b.localPosition.z ? -1 : 1);
    }
    
    protected void Update()
    {
        // Passes in most frames; at 60 fps the chance is about 98%.
        if (Random.value > Time.deltaTime)
        {
            var n1 = Random.Range(0, nodes.Length - 2);
            var n2 = Random.Range(n1, nodes.Length - 1);

            // Always true, so n2 lands in n1+1 to Length-1. With 5 nodes, n1 is 0 to 2 and n2 is
            // n1+1 to 4.
            if (n2 >= n1) n2++;
            var pos = nodes[n1].localPosition;
            var end = nodes[n2].localPosition;

            // Velocity is the gap divided by the lifetime, so each particle reaches the end node
            // as it dies.
            _particleSystem.Emit(pos, (end - pos) / _particleSystem.startLifetime,
                _particleSystem.startSize, _particleSystem.startLifetime, _particleSystem.startColor);
        }
    }
}
