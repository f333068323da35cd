using UnityEngine;

/// <summary>
/// Root of the menus' 3D background, placed in the MainMenu and Lobby scenes. The first one is kept
/// across scene loads, so the background runs on unbroken between the menu scenes (the copy each
/// later menu scene brings is dropped); it is destroyed when the lobby leaves for a match.
/// </summary>
public class LobbyBackgroundController : MonoBehaviour
{
	private static LobbyBackgroundController _instance;

	protected void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		// Only root objects survive a load.
		transform.parent = null;
		DontDestroyOnLoad(gameObject);
	}

	protected void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public void DestroyMenuBackground()
	{
		if (_instance == this)
		{
			_instance = null;
		}
		Destroy(gameObject);
	}
}
