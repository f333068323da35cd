// The scene registry: each scene by build index and name, as a method that creates what the scene file would hold,
// and the prefabs and resources that the scenes and Resources.Load hand out.
using UnityEngine;

public static class Scenes
{
	/// <summary>Without the main menu, as the game's convention build leaves it out: the later scenes move up an index.</summary>
	public static void Register(bool mainMenu = true)
	{
		Engine.ClearScenes();
		LobbyPrefabs.Register();
		MatchPrefabs.Register();
		Engine.RegisterScene("Splash", MenuScenes.Splash);
		if (mainMenu) Engine.RegisterScene("MainMenu", MenuScenes.MainMenu);
		Engine.RegisterScene("Lobby", LobbyScene.Build);
		Engine.RegisterScene("LoadingScreen", MenuScenes.Loading);
		Engine.RegisterScene("CompletelyBlankScene", () => { });
		foreach (string map in LobbyPrefabs.MapScenes)
		{
			Engine.RegisterScene(map, () => MapScene.Build(map));
		}
	}
}
