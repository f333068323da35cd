using System.Collections;
using UnityEngine;

/// <summary>
/// The lobby's bot window: the number of bots (-1 fills the empty slots) and their difficulty,
/// shown with the bot options list that room creation uses (ServerBotSettings, a child of this
/// window). Closing it writes both to the room settings and re-slots the bots.
/// </summary>
public class BotSettings : MonoBehaviour
{
	/// <summary>
	/// Bot counts run from 0 to MaxNumberOfBots - 1, beside -1 for "fill slots".
	/// </summary>
	public const int MaxNumberOfBots = 8;

	/// <summary>
	/// False when the list must be rebuilt, for example after a language change.
	/// </summary>
	public static bool initialised;

	private ServerBotSettings _optionsList;
	private TweenPosition _windowTween;
	private TweenAlpha _alphaTween;

	/// <summary>
	/// Bots are switched on for this lobby: the room's bot count is not 0.
	/// </summary>
	public static bool UseBots
	{
		get { return RoomSetting.GetProperty(RoomSetting.Setting.BotCount, 0) != 0; }
	}

	/// <summary>
	/// A bot holds a lobby slot.
	/// </summary>
	public static bool UsingAtLeastOneBot
	{
		get
		{
			if (LobbyCharacter.characters == null)
			{
				return false;
			}
			foreach (LobbyCharacter character in LobbyCharacter.characters)
			{
				if (character != null && character.isBot && !character.Closed)
				{
					return true;
				}
			}
			return false;
		}
	}

	protected void Awake()
	{
		_optionsList = GetComponentInChildren<ServerBotSettings>();
		_windowTween = GetComponent<TweenPosition>();
		_alphaTween = GetComponent<TweenAlpha>();
		initialised = false;
	}

	/// <summary>
	/// Hides itself after the lobby has found it (LobbyController.Awake), like the other lobby windows.
	/// </summary>
	protected void Start()
	{
		LobbyController.Instance.OnCloseBotSettings += Close;
		gameObject.SetActive(false);
	}

	protected void OnDestroy()
	{
		if (LobbyController.Instance != null)
		{
			LobbyController.Instance.OnCloseBotSettings -= Close;
		}
	}

	protected void Update()
	{
		if (InputManagerController.IsStartKeyDown() && LobbyController.Instance.CurrentSubMenu == LobbyController.SubMenu.BotSettings)
		{
			StartCoroutine(CloseNextFrame());
		}
	}

	/// <summary>
	/// One frame later, so the same press does not reach the lobby's root menu.
	/// </summary>
	private IEnumerator CloseNextFrame()
	{
		yield return null;
		if (gameObject.activeSelf)
		{
			Close();
		}
	}

	public void Activate()
	{
		gameObject.SetActive(true);

		if (!initialised)
		{
			_optionsList.InitButtons();
			initialised = true;
		}
		// The list shows the lobby's current bots rather than the ones saved for room creation.
		_optionsList.numberBots = RoomSetting.GetProperty(RoomSetting.Setting.BotCount, 0);
		_optionsList.difficulty = RoomSetting.GetProperty(RoomSetting.Setting.BotDifficulty, 0);
		_optionsList.RefreshAll();

		LobbyController.Instance.SetMainMenuEnabled(false);
		LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.BotSettings;

		if (_windowTween != null && _alphaTween != null)
		{
			_windowTween.ResetToBeginning();
			_alphaTween.ResetToBeginning();
			_windowTween.PlayForward();
			_alphaTween.PlayForward();
		}
		UIWidget widget = GetComponent<UIWidget>();
		BlackDefocus.In(widget != null ? widget.depth : 0, -1f, -1f, 0.6f);
		_optionsList.SelectFirst();

		if (TutorialManager.Instance != null)
		{
			TutorialManager.Instance.DismissTutorial(TutorialManager.Tutorial.BotSettings);
		}
	}

	/// <summary>
	/// Saves the count and difficulty to the room and fills or empties bot slots to match.
	/// </summary>
	private void Close()
	{
		if (!gameObject.activeSelf)
		{
			return;
		}
		RoomSetting.SetProperty(RoomSetting.Setting.BotCount, _optionsList.numberBots);
		RoomSetting.SetProperty(RoomSetting.Setting.BotDifficulty, _optionsList.difficulty);
		LobbyController.UpdateBotSlotting();
		AudioManager.ClickSound();

		LobbyController lobby = LobbyController.Instance;
		lobby.CurrentSubMenu = LobbyController.SubMenu.None;
		lobby.SetMainMenuEnabled(true);
		UICamera.selectedObject = lobby.botSettings.gameObject;
		LobbyOptionButton optionButton = lobby.botSettings.GetComponent<LobbyOptionButton>();
		if (optionButton != null)
		{
			optionButton.SelectUponClosingSubMenu();
		}
		BlackDefocus.Out();
		gameObject.SetActive(false);
	}
}
