using UnityEngine;

public static class GameObjectUtils
{
    /// <summary>
    /// Applies a new layer recursively down the transform tree, excluding particles.
    /// </summary>
    public static void SetChildLayerRecursive(Transform t, int layer)
    {
        // Particle objects keep their own layer; their children are still visited.
        if (!t.GetComponent<ParticleSystem>())
            t.gameObject.layer = layer;

        foreach (Transform child in t)
            SetChildLayerRecursive(child, layer);
    }
}
