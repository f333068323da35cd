using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class CrossbowBoltCleanup : MonoBehaviour
{
    // ReSharper disable once InconsistentNaming
    public int MaxCount = 50;
    /// <summary>
    /// Static, so the cap applies across all bolts; the oldest bolt is destroyed once the shared
    /// count exceeds MaxCount.
    /// </summary>
    public static Queue<GameObject> Queue = new Queue<GameObject>();

    protected void Awake()
    {
        Queue.Enqueue(gameObject);
        if (Queue.Count <= MaxCount) return;
        var go = Queue.Dequeue();
        // ReSharper disable once MergeConditionalExpression
        // ReSharper disable once Unity.NoNullPropagation
        // ReSharper disable once HeapView.BoxingAllocation
        if (go != null) Destroy(go);
    }
}
