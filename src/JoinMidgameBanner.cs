using UnityEngine;

/// <summary>
/// The "press to join" banner over a running online match, shown while this machine has local
/// players spectating (they joined the room mid-match) and the match has a free or bot-held slot
/// for them. It sits on a label of the game UI; Update re-reads the state and is called when the
/// match starts, when the player screens are laid out and around a mid-match join.
/// </summary>
public class JoinMidgameBanner : MonoBehaviour
{
	private static JoinMidgameBanner _instance;

	private UILabel _label;

	protected void Awake()
	{
		_instance = this;
		_label = GetComponent<UILabel>();
		if (_label == null)
		{
			_label = GetComponentInChildren<UILabel>();
		}
		Update();
	}

	/// <summary>Each frame, as the spectators and the players' slots change.</summary>
	protected void LateUpdate()
	{
		Update();
	}

	protected void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public static void Update()
	{
		if (_instance == null || _instance._label == null)
		{
			return;
		}
		UILabel label = _instance._label;
		bool show = ShouldShow();
		if (show)
		{
			label.text = JoinText();
		}
		label.alpha = show ? 1f : 0f;
	}

	private static bool ShouldShow()
	{
		GameSystem gameSystem = GameSystem.Instance;
		if (!NetworkManager.InRoom || gameSystem == null || LobbyController.SpectatorCharacters.Count == 0)
		{
			return false;
		}
		if (JoinMidgameTransition.Instance != null && JoinMidgameTransition.Instance.IsTransitioning)
		{
			return false;
		}
		if (gameSystem.state != GameSystem.GameState.MainGame && gameSystem.state != GameSystem.GameState.Paused && gameSystem.state != GameSystem.GameState.Scoreboard)
		{
			return false;
		}
		// The same test as GameSystem.HandleSpectators, which takes the join press.
		Player[] players = gameSystem.players;
		if (players == null)
		{
			return false;
		}
		for (int i = 0; i < LobbyController.lobbySize; i++)
		{
			if (players.Length <= i || players[i] == null || players[i].LobbyCharacter.isBot)
			{
				return true;
			}
		}
		return false;
	}

	private static string JoinText()
	{
		LobbyCharacter spectator = LobbyController.SpectatorCharacters[0];
		if (spectator.keyboardPlayer)
		{
			return string.Format(I2.Loc.ScriptLocalization.Menu_Lobby_PlayerSlot_JoinKeyboard, KeyboardProfile.JumpKeyString());
		}
		return I2.Loc.ScriptLocalization.Menu_Lobby_PlayerSlot_JoinController.Replace("(A)", ControllerEmoteButton.PlatformModifier() + "(A)");
	}
}
