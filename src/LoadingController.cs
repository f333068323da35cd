using System.Collections;
using UnityEngine;

/// <summary>
/// The loading screen scene's controller. LobbyController.LoadLevel names the map scene here and
/// then loads this scene; once the loading screen has been shown for a frame it loads the map.
/// </summary>
public class LoadingController : MonoBehaviour
{
	public static string selectedMapName;

	protected IEnumerator Start()
	{
		// One frame with the loading screen up before the map's load holds the game.
		yield return null;

		if (string.IsNullOrEmpty(selectedMapName) || !Application.CanStreamedLevelBeLoaded(selectedMapName))
		{
			Debug.LogError("LoadingController: no map scene to load (" + selectedMapName + ")");
			yield break;
		}
		Debug.Log("Loading map " + selectedMapName);
		Application.LoadLevel(selectedMapName);
	}
}
