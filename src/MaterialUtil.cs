/*
 * Returns the renderer's shared material, so edits affect every renderer using it.
 */
using UnityEngine;

public static class MaterialUtil
{
	public static Material GetCachedMaterial(this Renderer renderer)
	{
		return renderer.sharedMaterial;
	}
}
