/*
 * Extension helpers that cap a Vector3's length and lift a Vector2 into 3D planes.
 */
using UnityEngine;

public static class VectorExtensions
{
	public static Vector3 ClampMagnitude(this Vector3 vec, float maxLength)
	{
		// Vectors shorter than maxLength pass through unchanged; (3,4,0) with a max of 2 becomes
		// (1.2,1.6,0).
		if (vec.sqrMagnitude < maxLength * maxLength)
		{
			return vec;
		}
		return vec / vec.magnitude * maxLength;
	}

	public static Vector3 XZ(this Vector2 vec, float y = 0f)
	{
		return new Vector3(vec.x, y, vec.y);
	}

	public static Vector3 YZ(this Vector2 vec, float x = 0f)
	{
		return new Vector3(x, vec.x, vec.y);
	}
}
