// The prefabs of a match (to be written).
using UnityEngine;

public static class MatchPrefabs
{
	public static void Register()
	{
	}
}
