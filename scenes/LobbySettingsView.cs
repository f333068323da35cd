// The lobby's game settings and lobby settings windows (to be written).
using UnityEngine;

public static class LobbySettingsView
{
	public static void Build(GameObject ui, LobbyController lobby)
	{
	}
}
