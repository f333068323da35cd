using UnityEngine;

/// <summary>
/// An entry of the lobby's game mode list. The selected one is remembered, so that closing the
/// list can unselect it.
/// </summary>
public class LobbyGameModeButton : MonoBehaviour
{
	public static LobbyGameModeButton previouslySelectedButton;

	public void OnSelect(bool selected)
	{
		if (selected)
		{
			if (previouslySelectedButton != null && previouslySelectedButton != this)
			{
				previouslySelectedButton.OnSelect(false);
			}
			previouslySelectedButton = this;
		}
		else if (previouslySelectedButton == this)
		{
			previouslySelectedButton = null;
		}
	}
}
