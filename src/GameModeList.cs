/*
 * Drives the lobby's game mode picker, a menu with Default, Team and Custom tabs whose slots are
 * filled from the lobby's built-in, training or custom game modes. RefreshGamemodes gathers mode
 * infos into _gameModes. InitialiseList then sizes the shared ObjectList and binds each slot's
 * hover, select and click handlers, and a click passes an index back to the lobby through
 * SelectGameMode. Activate opens the menu, refreshes the list when needed, plays the tweens and
 * picks a starting slot through SetInitial, which waits for the panel layout before moving the
 * selection. SelectTab and CycleTab change _tab and _viewTeams and rebuild the list, and
 * CloseGameModeList hands focus back to the lobby menu.
 */
using System.Collections;
using I2.Loc;
using UnityEngine;
using System.Collections.Generic;

public class GameModeList : MonoBehaviour
{
	/// <summary>
	/// The last GameModeList to run Awake; the static CloseMenu does nothing while this is null.
	/// </summary>
	public static GameModeList Instance;
	public UIPanel listPanel;
	public UILabel description;

	private LobbyController _lobbyController;
	private bool _active;

	/// <summary>
	/// Mode infos in the order RefreshGamemodes adds them: built-in or training modes first, then
	/// custom modes. InitialiseList's index arithmetic depends on this order.
	/// </summary>
	private readonly List<GameMode.GameModeInfo> _gameModes = new List<GameMode.GameModeInfo>();
	/// <summary>
	/// GameMode objects behind the non-party slots of the current tab, in slot order;
	/// CalculateInitialIndexOf searches it for the lobby's current mode.
	/// </summary>
	private List<GameMode> _gameModesInList = new List<GameMode>();
	private ObjectList _objectList;

	private TweenPosition _windowTween;
	private TweenAlpha _alphaTween;

	/// <summary>
	/// When set, InitialiseList rebuilds the slots even if their count is unchanged, and Activate
	/// refreshes the list; Activate clears it afterwards.
	/// </summary>
	public static bool invalidateGamemodes;

	public UIWidget listWidget, infoWidget;
	private GameModeTab _tab;
	public Color tabActiveColor, tabInactiveColor;

	private UIButton _selectedTabButton;
	private UISprite _selectedTabSprite;

	public UIButton defaultTabButton, teamTabButton, customTabButton;

	/// <summary>
	/// True only while the Team tab is shown. SelectTab sets it before refreshing, because slot
	/// counting and filtering both read it.
	/// </summary>
	private bool _viewTeams;

    /// <summary>
    /// Set while training slots are built, once the advanced mission is locked; UpdateInfo reads it
    /// to add the locked notice.
    /// </summary>
    private bool _trainingAdvancedLocked;
    // These labels store the user normalized and original string depending on language
    public UILabel customModePrimaryUserLabel, titleLabel;
	
	private enum GameModeTab
	{
		Default,
		Team,
		Custom
	}

	/// <summary>
	/// Caches components and registers this object as Instance; Start and Activate rely on these
	/// being set.
	/// </summary>
	protected void Awake()
	{
		_lobbyController = FindObjectOfType<LobbyController>();

		_objectList = GetComponentInChildren<ObjectList>();
		_windowTween = GetComponent<TweenPosition>();
		_alphaTween = GetComponent<TweenAlpha>();

		_active = false;
		_tab = GameModeTab.Default;

		Instance = this;
	}

	protected void Start()
	{
		if (OnlineMenu.useMultiplayer)
		{
			// Prevents the gamemode list events to spawn after the lobby menu is closed
			if (LobbyController.Instance.GameMode == null || NetworkManager.InRoom)
			{
				CloseMenu();
			}
		}

		// In training the tab buttons are hidden, and the list and info anchors are moved to fill
		// their space.
		if (LobbyController.trainingMode)
		{
			defaultTabButton.gameObject.SetActive(false);
			teamTabButton.gameObject.SetActive(false);
			customTabButton.gameObject.SetActive(false);

			listWidget.bottomAnchor.absolute = 365;
			infoWidget.topAnchor.absolute = 330;
		}

		// Opens on the tab that holds the lobby's current mode. A customModeIndex other than -1
		// means Custom; otherwise useTeams means Team.
		if (LobbyController.Instance.GameMode != null)
		{
			if (LobbyController.Instance.GameMode.info.customModeIndex != -1)
			{
				_tab = GameModeTab.Custom;
			}
			else if (LobbyController.Instance.GameMode.info.useTeams)
			{
				_tab = GameModeTab.Team;
			}
		}

		// Passing false skips SetInitial, so only the list is built here; Activate picks the
		// starting slot later.
		SelectTab(false);
	}

	/// <summary>
	/// LB and RB cycle tabs only while the menu is active, outside training, and while no confirm
	/// prompt is open.
	/// </summary>
	private void Update()
	{
		if (!_active) return;
		if (!LobbyController.trainingMode)
		{
			if (!ConfirmPrompt.IsActive)
			{
				if (InputManagerController.IsLBKeyDown())
				{
					CycleTab(-1);
				}
				else if (InputManagerController.IsRBKeyDown())
				{
					CycleTab(1);
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds _gameModes, preferring each mode's DefaultModeInfo over its info, and then rebuilds
	/// the slots. In training only training modes are listed; otherwise custom modes follow the
	/// built-ins.
	/// </summary>
	public void RefreshGamemodes()
	{
		_gameModes.Clear();
		if (LobbyController.trainingMode)
		{
			foreach (var mode in LobbyController.TrainingGameModes)
			_gameModes.Add(mode.DefaultModeInfo ?? mode.info);
		}
		else
		{
			foreach (var mode in LobbyController.GameModes)
				_gameModes.Add(mode.DefaultModeInfo ?? mode.info);

			foreach (var customMode in CustomGamemodes.Gamemodes)
			{
				_gameModes.Add(CustomGamemodes.InfoFromMode(customMode));
			}
		}

		InitialiseList();
	}

	/// <summary>
	/// Counts the slots for the current tab. Outside training the first slot holds the party mode,
	/// hence the starting 1. Example: three built-in modes, one of which uses teams, give 1 + 2 = 3
	/// slots on the Default tab.
	/// </summary>
	private int GetNumberOfModes()
	{
		if (_tab == GameModeTab.Custom)
			return CustomGamemodes.Gamemodes.Count;

		int count = LobbyController.trainingMode ? 0 : 1;

		foreach (var gameMode in _gameModes)
		{
			// Make sure original gamemodes and custom gamemode clones only display in the correct tab
			if ((!_viewTeams && (gameMode.useTeams || gameMode.customModeIndex != -1)) || (_viewTeams && (gameMode.teamInfo == null || gameMode.customModeIndex != -1)))
				continue;

			count += 1;
		}

		return count;
	}

	/// <summary>
	/// Fills each slot from _gameModes. index walks _gameModes while i walks the slots; an entry
	/// outside the tab advances index and retries the same slot through i--. Outside training and
	/// the Custom tab, slot 0 shows the party mode and consumes no index.
	/// </summary>
	private void InitialiseList()
	{
		int slotCount = GetNumberOfModes();

		if (_gameModesInList.Count != 0)
		{
			_gameModesInList.Clear();
		}

		// Slots are only rebuilt when the count changed, the list was invalidated or the first
		// slot is gone; a reused slot gets its listeners set afresh below.
		bool rebuilt = _objectList.slots == null || _objectList.slots.Length != slotCount || invalidateGamemodes || (slotCount > 0 && _objectList.slots[0] == null);
		if (rebuilt)
			_objectList.Init(slotCount, true);

		// The object is enabled while the slots are wired up, then returned to its previous active
		// state at the end.
		bool goWasActive = gameObject.activeSelf;

		gameObject.SetActive(true);

		var scrollView = GetComponent<UIScrollView>();

		GameObject first = null, last = null;
		int index = 0;

		// Custom infos sit after all built-in ones in _gameModes, so the Custom tab starts reading
		// at LobbyController.GameModes.Length.
		if (_tab == GameModeTab.Custom)
		{
			index = LobbyController.GameModes.Length;
		}

		var mapIndex = System.Array.IndexOf(_lobbyController.maps, _lobbyController.SelectedMap);

		// Training needs a profile on the first lobby character, because the advanced lock below
		// reads bestTrainingTime from it.
		Profile profile = LobbyCharacter.characters[0] != null && LobbyCharacter.characters[0].profile != null ? LobbyCharacter.characters[0].profile:null;

		// Reset on each build; once set during the loop it stays set for all later slots.
		_trainingAdvancedLocked = false;

		for (int i = 0; i < _objectList.slots.Length; ++i)
		{
			GameMode.GameModeInfo gameModeInfo;

			if (_tab != GameModeTab.Custom)
			{
				if (i > 0 || LobbyController.trainingMode)
				{
					gameModeInfo = _gameModes[index];

					if (_tab == GameModeTab.Custom && gameModeInfo.customModeIndex == -1)
					{
						index++;
						i--;
						continue;
					}

					// Skipping gamemodes not in the current tab
					if (_tab != GameModeTab.Custom && ((!_viewTeams && gameModeInfo.useTeams) || _viewTeams && (gameModeInfo.teamInfo == null || gameModeInfo.customModeIndex != -1)))
					{
						index++;
						i--;
						continue;
					}

					// Relies on _gameModes listing built-in modes in the same order as the lobby's
					// array, so that index points at the same mode in both.
					_gameModesInList.Add((LobbyController.trainingMode ? LobbyController.TrainingGameModes : LobbyController.GameModes)[index]);
				}
				else
				{
					gameModeInfo = _lobbyController.partyModeInfo;
				}

				// In the Team tab, a mode without teams is swapped for its team variant; this
				// includes the party slot.
				if (_viewTeams && !gameModeInfo.useTeams)
					gameModeInfo = gameModeInfo.teamInfo;
			}
			else
				gameModeInfo = _gameModes[index];

			var label = _objectList.slots[i].GetComponentInChildren<UILabel>();

			// Placing a padlock on custom gamemodes for non platform users
			// Because we are re-using the first slot, this means the weird stick figure guy should be padlocked
			bool shouldBeLocked = PlatformUtils.ConventionSettings && (i != 1 && gameModeInfo.customModeIndex == -1 || _viewTeams);
			if (!shouldBeLocked)
			{
				// To be safe in case of accidentaly resetting the label to normal language.
				 label.text = gameModeInfo.Name;
			}
			else
			{
				label.symbolStyle = NGUIText.SymbolStyle.Normal;
				// Setting normalized since we know its english
				label.text = "(PADLOCK) " + gameModeInfo.Name;
			}
	

			UIEventListener uiEvent = UIEventListener.Get(_objectList.slots[i]);
			// gameModeInfo is declared inside the loop, so each slot's lambdas keep their own
			// info.
			uiEvent.onHover = (go, state) => { UpdateInfo(state, gameModeInfo); };
			uiEvent.onSelect = (go, state) => { UpdateInfo(state, gameModeInfo); };
			// Clearing onClick first stops handlers from an earlier build piling up on a reused
			// slot.
			uiEvent.onClick = null;

			// The index handed to SelectGameMode, with -1 marking the party slot. It is taken
			// before index advances below; for example, slot 1 on the Default tab passes 0.
			int pass = i > 0 || _tab == GameModeTab.Custom || LobbyController.trainingMode ? index : -1;
			if (LobbyController.trainingMode)
			{
				var mode = (TargetMode) LobbyController.TrainingGameModes[pass];
				// bestTrainingTime holds the basic mission's best time on this map. The advanced
				// mission is locked when that time is above the basic bronze time or below 0.1, so
				// a time of 0 also locks it.
				float time = profile.bestTrainingTime[mapIndex];
				bool isAdvanced = mode is TargetModeAdvanced;
				if (isAdvanced)
				{
					if (time > LobbyController.Instance.SelectedMap.basicTrainingMode.bronzeTime || time < 0.1f)
					{
						_trainingAdvancedLocked = true;
						label.symbolStyle = NGUIText.SymbolStyle.Normal;
						label.text = "(PADLOCK) " + label.text;
					}
				}

				// A locked advanced slot gets no click handler, so it can be hovered but not
				// chosen.
				if (!_trainingAdvancedLocked || !isAdvanced)
				{
					uiEvent.onClick += go =>
					{
						_lobbyController.SelectGameMode(pass, _viewTeams);
						UICamera.selectedObject = _lobbyController.startGame.gameObject;
						_lobbyController.startGame.GetComponent<LobbyOptionButton>().SelectUponClosingSubMenu();
					};
				}
			}
			else if (!shouldBeLocked)
			{
				// Intentionally exploiting closure for readability; we don't need the GameMode.GameModeInfo
				uiEvent.onClick += go =>
				{
					MutatorManager.UpdateMutatorsEnabled(0);
					_lobbyController.SelectGameMode(pass, _viewTeams);
				};
			}

			// Second skip check to make sure indices remain correct
			if ((i > 0 || (i == 0 && _tab == GameModeTab.Custom || LobbyController.trainingMode)))
			{
				index++;
			}

			_objectList.slots[i].GetComponent<UIDragScrollView>().scrollView = scrollView;

			if (first == null)
			{
				first = _objectList.slots[i];
			}

			last = _objectList.slots[i];
		}

		// Wraps keyboard navigation: up from the first slot goes to the last, and down from the
		// last goes to the first.
		if (first != null) first.GetComponent<UIKeyNavigation>().onUp = last;
		if (last != null) last.GetComponent<UIKeyNavigation>().onDown = first;

		// Old children are killed only when the slots were rebuilt above.
		_objectList.gameObject.GetComponent<PageScrollView>().Init(killOldChildren: rebuilt);

		gameObject.SetActive(goWasActive);
	}

	/// <summary>
	/// Moves the bottom anchor off by one for a frame and then back, then refreshes, so the panel
	/// recomputes its size.
	/// </summary>
	private IEnumerator UpdatePanelWidget()
	{
		//Force update the panel
		listPanel.bottomAnchor.absolute = -1;
		yield return null;
		listPanel.bottomAnchor.absolute = 0;
		listPanel.Refresh();
	}

	/// <summary>
	/// Static entry point that does nothing when no instance exists.
	/// </summary>
	public static void CloseMenu()
	{
		if (Instance != null)
		{
			Instance.CloseMenu(null);
		}
	}

	/// <summary>
	/// The info argument is unused; closing is skipped while the lobby suppresses closing menus.
	/// </summary>
	public void CloseMenu(GameMode.GameModeInfo gameModeInfo)
	{
		if (!_lobbyController.SuppressCloseMenus)
		{
			CloseGameModeList();
		}
	}

	/// <summary>
	/// Restores the main menu and gives focus back to the select-game-mode button. This state is
	/// reset only when the menu is active, but the object is deactivated in every case.
	/// </summary>
	public void CloseGameModeList()
	{
		if (_active)
		{
			_active = false;
			_lobbyController.SetMainMenuEnabled(true);
			LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.None;

			UICamera.selectedObject = _lobbyController.selectGameMode.gameObject;
			_lobbyController.selectGameMode.GetComponent<LobbyOptionButton>().SelectUponClosingSubMenu();

			if (LobbyGameModeButton.previouslySelectedButton != null)
				LobbyGameModeButton.previouslySelectedButton.OnSelect(false);

			if (_lobbyController.CurrentSubMenu != LobbyController.SubMenu.GameSettings &&
				_lobbyController.CurrentSubMenu != LobbyController.SubMenu.WeaponSwitch &&
				_lobbyController.CurrentSubMenu != LobbyController.SubMenu.MapSwitch &&
			    _lobbyController.CurrentSubMenu != LobbyController.SubMenu.SaveGameMode)
			{
				// The defocus fades out only when the current submenu is none of the four listed.
				BlackDefocus.Out();
			}
		}

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Starts the selection as a coroutine, so the selection changes at least one frame later.
	/// </summary>
	public void SetInitial(int index)
	{
		StartCoroutine(SetInitialCoroutine(index));
	}

	public IEnumerator SetInitialCoroutine(int index)
	{
		// sequence this so the panel size is updated first
		yield return StartCoroutine(UpdatePanelWidget());
		yield return null; // let the pagescrollview do its job

		// joke gamemode is always selected in the middle of the team tab
		// so we need to check in that case and scroll correctly
		if (_tab == GameModeTab.Default || _tab == GameModeTab.Team)
		{
			// An index of -1 means party mode. Outside training, slots are offset by one because
			// slot 0 is the party slot: index 2 selects slot 3, and -1 or any out-of-range value
			// falls back to slot 0.
			UpdateInfo(true, index == -1 ? LobbyController.Instance.partyModeInfo : _gameModes[index]);

			// force the wacky ____ figure to be selected
			int modeIndex = index + (LobbyController.trainingMode ? 0 : 1);
			UICamera.selectedObject = _objectList.slots[modeIndex < 0 || modeIndex >= _objectList.slots.Length ? 0 : modeIndex];
		}
		else if (_objectList.slots.Length > 0)
			UICamera.selectedObject = _objectList.slots[index < 0 ? 0 : index];
	}

	/// <summary>
	/// Runs on hover and on select, and only entering (state true) changes the text. An empty
	/// Description falls back to ShortDescription.
	/// </summary>
	private void UpdateInfo(bool state, GameMode.GameModeInfo gameModeInfo)
	{
		if (state)
		{
			description.text = gameModeInfo.Description.Length == 0 ? gameModeInfo.ShortDescription : gameModeInfo.Description;
			if (LobbyController.trainingMode)
			{
				// Partial-set modes use the map's basic training info; all others use the advanced
				// info.
				Map.TrainingModeInfo trainingModeInfo = gameModeInfo.targetDummyUsePartialSet ? _lobbyController.SelectedMap.basicTrainingMode : _lobbyController.SelectedMap.advancedTrainingMode;

				// The locked notice applies only to the advanced, non-endless mission.
				if (!gameModeInfo.targetDummyEndlessMode && !gameModeInfo.targetDummyUsePartialSet && _trainingAdvancedLocked)
				{
					description.text += "\n\n" + ScriptLocalization.Training_Menu_SelectMission_MissionLocked;
				}
				else if (!gameModeInfo.targetDummyEndlessMode)
				{
					var mapIndex = System.Array.IndexOf(_lobbyController.maps, _lobbyController.SelectedMap);
					Profile profile = LobbyCharacter.characters[0].profile;
					// The personal best comes from the basic or the advanced array by the same
					// partial-set test. It is shown only when above 0, formatted to two decimals,
					// so 12.345 becomes "12.35".
					float time = gameModeInfo.targetDummyUsePartialSet ? profile.bestTrainingTime[mapIndex] : profile.bestTrainingTimeAdvanced[mapIndex];

					description.text += "\n\n" + string.Format(ScriptLocalization.Training_Menu_SelectMission_Using, LocalizationManager.GetTermTranslation("Weapon_" + trainingModeInfo.fixedWeapon));
					description.text += "\n\n" + string.Format(ScriptLocalization.Training_Menu_SelectMission_Gold, trainingModeInfo.goldTime.ToString());
					description.text += '\n' + string.Format(ScriptLocalization.Training_Menu_SelectMission_Silver, trainingModeInfo.silverTime.ToString());
					description.text += '\n' + string.Format(ScriptLocalization.Training_Menu_SelectMission_Bronze, trainingModeInfo.bronzeTime.ToString());

					if (time > 0)
					{
						description.text += "\n\n" + string.Format(ScriptLocalization.Training_Menu_SelectMission_PersonalBest, "" + $"{time:0.00}");
					}
				}
				else
				{
					// Endless mode replaces the description instead of appending to it.
					description.text = ScriptLocalization.Training_Menu_SelectMission_Endless;
					description.text += "\n\n" + ScriptLocalization.Training_Menu_SelectMission_FreeSwitching;
				}
			}
		}
	}

	/// <summary>
	/// Opens the menu. The list is refreshed when it is invalidated or empty, and always in
	/// training. _active is set before SelectFirst runs.
	/// </summary>
	public void Activate()
	{
		if (invalidateGamemodes || _gameModes == null || _gameModes.Count == 0 || LobbyController.trainingMode)
		{
			RefreshGamemodes();
			invalidateGamemodes = false;
		}

		if (LobbyController.trainingMode)
		{
			// The title is lowercased only for English.
			titleLabel.text = LocalizationManager.IsEnglish
				? ScriptLocalization.Training_Menu_SelectMission_Button.ToLower()
				: ScriptLocalization.Training_Menu_SelectMission_Button;
		}
		else titleLabel.text = ScriptLocalization.Menu_Lobby_GamemodeSelect_Title;

		gameObject.SetActive(true);

		_lobbyController.SetMainMenuEnabled(false);
		_active = true;
		SelectFirst();

		// Both tweens restart from the beginning on each open.
		_windowTween.ResetToBeginning();
		_alphaTween.ResetToBeginning();
		_windowTween.PlayForward();
		_alphaTween.PlayForward();

		_lobbyController.CurrentSubMenu = LobbyController.SubMenu.ModeSelect;

		BlackDefocus.In(GetComponent<UIWidget>().depth, duration: 0.6f);

		StartCoroutine(WatchForStupidity());
	}

	public void SelectFirst()
	{
		SetInitial(CalculateInitialIndexOf());
	}

	/// <summary>
	/// Returns the starting index. This is the custom mode's index when the lobby's mode is custom;
	/// otherwise it is the mode's position in _gameModesInList, where the last match wins and 0 is
	/// used if none matches. Any party mode overrides the result with -1.
	/// </summary>
	private int CalculateInitialIndexOf()
	{
		int index = 0;

		// Check when going back from moddable game modes etc.
		if (_lobbyController.GameMode != null && _lobbyController.GameMode.info.customModeIndex >= 0)
		{
			index = _lobbyController.GameMode.info.customModeIndex;
		}
		else
		{
			// get inverted index
			for (int i = 0; i < _gameModesInList.Count; ++i)
			{
				if (_gameModesInList[i] == _lobbyController.GameMode)
				{
					index = i;
				}
			}
		}

		if (LobbyController.partyMode != LobbyController.PartyMode.None)
		{
			index = -1;
		}

		return index;
	}

	/// <summary>
	/// Waits one frame, then rebuilds the slots and reselects if there are no slots or the first
	/// slot is missing.
	/// </summary>
	private IEnumerator WatchForStupidity()
	{
		// I just hope making a new list doesn't make everything derp out D: (4/12/20)
		yield return null; // ugh

		if (_objectList.slots == null
		    || _objectList.slots.Length == 0
		    || _objectList.slots[0] == null)
		{
			print("It broke for some reason, just make it again. Because reasons.");
			InitialiseList();
			SetInitial(CalculateInitialIndexOf());
		}
	}

	/// <summary>
	/// Wraps past either end: +1 from Custom gives Default, and -1 from Default gives Custom.
	/// </summary>
	private void CycleTab(int i)
	{
		_tab = (GameModeTab) ((int) _tab + i);
		if (_tab == GameModeTab.Custom + 1) _tab = GameModeTab.Default;
		else if (_tab == GameModeTab.Default - 1) _tab = GameModeTab.Custom;

		SelectTab();
	}

	/// <summary>
	/// Highlights the tab's button, sets _viewTeams and rebuilds the list. setInitial false skips
	/// moving the selection. So does the first visit to Custom, where the popup's close action
	/// selects slot 0 instead.
	/// </summary>
	private void SelectTab(bool setInitial = true)
	{
		UIButton btn = defaultTabButton;
		bool showingCustomModesPopup = false;
		switch (_tab)
		{
			case GameModeTab.Default:
				break;
			case GameModeTab.Team:
				btn = teamTabButton;
				break;
			case GameModeTab.Custom:
				btn = customTabButton;
				// Show popup the first time giving a notice on custom gamemodes and their placement

				if (CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.OpenedCustomModesTab) == 0)
				{
					ConfirmPrompt.ShowInfo(ScriptLocalization.Menu_GameModeList_NoCustomModes, null, -1);
					ConfirmPrompt.SetOnCloseAction(() => { SetInitial(0); });
					// Stored so that the popup appears only once.
					CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.OpenedCustomModesTab, 1); // Set to do not show again:)
					CustomPlayerPrefs.Save(null);
					showingCustomModesPopup = true;
				}

				break;
		}

		// The previously highlighted tab returns to the inactive colour before the new one is
		// coloured.
		if (_selectedTabButton != null)
		{
			_selectedTabButton.defaultColor = tabInactiveColor;
			_selectedTabSprite.color = tabInactiveColor;
		}

		btn.defaultColor = tabActiveColor;
		var sprite = btn.GetComponent<UISprite>();
		sprite.color = tabActiveColor;
		_selectedTabButton = btn;
		_selectedTabSprite = sprite;

		_viewTeams = _tab == GameModeTab.Team;

		RefreshGamemodes();
		
		if (setInitial && gameObject.activeSelf && !showingCustomModesPopup)
			SetInitial(0);
		
	}

	/// <summary>
	/// Each tab button handler does nothing when its tab is already open.
	/// </summary>
	public void SelectDefaultTabFromButton()
	{
		if (_tab == GameModeTab.Default) return;
		_tab = GameModeTab.Default;
		SelectTab();
	}

	public void SelectTeamTabFromButton()
	{
		if (_tab == GameModeTab.Team) return;
		_tab = GameModeTab.Team;
		SelectTab();
	}

	public void SelectCustomTabFromButton()
	{
		if (_tab == GameModeTab.Custom) return;
		_tab = GameModeTab.Custom;
		SelectTab();
	}
}
