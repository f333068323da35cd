// The map scenes (to be written).
using UnityEngine;

public static class MapScene
{
	public static void Build(string name)
	{
	}
}
