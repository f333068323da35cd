// The "Lobby" scene (to be written).
using UnityEngine;

public static class LobbyScene
{
	public static void Build()
	{
	}
}
