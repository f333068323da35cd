// Training: the lobby's training missions and a map's target practice (to be written).
using UnityEngine;

public static class TrainingView
{
	public static void Lobby(GameObject ui, LobbyController lobby)
	{
	}

	public static void Map(string name, GameObject ui)
	{
	}
}
