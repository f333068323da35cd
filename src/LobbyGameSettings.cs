/*
 * Builds and runs the lobby's game-settings panel on top of OptionsList. InitMenu fills the root
 * list from the current game mode's info with steppers, checkboxes and buttons; each editable
 * value lives in a closure local, and a write-back for it is appended to the _onConfirm multicast
 * delegate. Buttons open stacked submenus for player movement, mutators, party-mode modes and
 * advanced settings. StackSubmenu snapshots _onConfirm so CloseGameSettings can drop a cancelled
 * submenu's handlers, while ConfirmSettings invokes them. Every GameSetting.SetProperty call here
 * sits inside an _onConfirm handler, and lobby mode, map or language changes set _invalidateMode
 * so OnEnable rebuilds the list.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Globalization;
using System.Collections.Generic;
using I2.Loc;

/// <summary>
/// Awake stores the component in _instance, so one instance per scene is assumed by the static
/// entry points.
/// </summary>
public class LobbyGameSettings : OptionsList
{
	private LobbyController	_lobbyController;
	
	/// <summary>
	/// RefreshForTranslation and the static CloseMenu do nothing while this is null.
	/// </summary>
	private static LobbyGameSettings		_instance;
	
	private int				_numPlayers = 4;
	
	/// <summary>
	/// True from Activate until CleanUpMenu, and switched by ShowMenu; it gates Update's key
	/// handling, ConfirmSettings and the lobby-restoring part of CleanUpMenu.
	/// </summary>
	private bool			_active;
	/// <summary>
	/// Set by lobby mode/map events and RefreshForTranslation, and consumed by OnEnable, which
	/// clears it and rebuilds the list.
	/// </summary>
	private bool			_invalidateMode;
	
	private PageScrollView	_pageView;
	
	public UIKeyNavigation confirmKeyNav;
	
	
	private TweenPosition	_windowTween;
	private TweenAlpha		_alphaTween;
	
	public TweenAlpha		customDefocus;
	
	private int				_weaponsAvailable;
	private GameMode.GameModeInfo.WeaponSwapType _weaponSwapType;
	
	/// <summary>
	/// Handlers run in the order they were added, so on a root confirm the root rows' write-backs
	/// run before those added by confirmed submenus.
	/// </summary>
	private event Action	_onConfirm;
	/// <summary>
	/// Snapshot taken by StackSubmenu and put back by CloseGameSettings when a submenu is
	/// cancelled.
	/// </summary>
	private Action			_onConfirmBeforeSubmenu;
	private bool			_partyConfirmSetBeforeSubmenu;
	
	public UILabel 			titleLabel;
	
	/// <summary>
	/// Bit n set means the Mutator whose integer value is n is on; loaded from MutatorManager when
	/// the submenu opens and reloaded from it on cancel.
	/// </summary>
	private int				_mutatorMask;
	
	public GameObject		mutatorsAllOffButton;
	
	private SaveGamemodePopup	_savePopup;
	public GameObject			customModeControls;
	public UIWidget deleteModeButton;
	
	public UISprite saveButtonSprite;
	public UILabel saveButtonLabel;
	public UILabel deleteButtonLabel;
	
	public UIWidget saveModeButton;
	
	public GameObject weaponSwitchButton;
	public GameObject mapSwitchButton;
	public GameObject juggernautButton;
	
	/// <summary>
	/// Bit i stands for LobbyController.GameModes[i], matching the loop index used in
	/// PartyModeGameModes.
	/// </summary>
	private int				_partyModeMask;
	public GameObject		partyModeControls;
	/// <summary>
	/// Keeps the party-mode write-back from being appended a second time when the party submenu is
	/// reopened after a confirm.
	/// </summary>
	private bool			_partyConfirmSet;

	GameObject _playerSettingsButton;

	public GameObject resetButton;

	/// <summary>
	/// Needs a LobbyController in the scene; the mode and map events only mark the list stale, and
	/// the rebuild waits for OnEnable.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		_instance = this;
		_lobbyController = FindObjectOfType(typeof(LobbyController)) as LobbyController;
		
		_savePopup = FindObjectOfType(typeof(SaveGamemodePopup)) as SaveGamemodePopup;
		
		// The panel root is the parent object; its tweens drive the open animation in Activate,
		// and showing or hiding is done through its active state.
		_windowTween = transform.parent.gameObject.GetComponent<TweenPosition>();
		_alphaTween = transform.parent.gameObject.GetComponent<TweenAlpha>();
		
		_lobbyController.OnUpdateGameMode += (GameMode.GameModeInfo m) =>
		{
			_invalidateMode = true;
		};
		_lobbyController.OnUpdateMap += (Map m) =>
		{
			_invalidateMode = true;
		};
		
		_pageView = transform.parent.GetComponentInChildren<PageScrollView>();
		_scrollView = GetComponentInChildren<UIScrollView>();
	}
	
	/// <summary>
	/// Marks the list stale so translated labels are rebuilt on the next enable, then re-lays out
	/// the save and delete buttons for the current language.
	/// </summary>
	public static void RefreshForTranslation()
	{
		if(_instance != null)
		{
			_instance._invalidateMode = true;
		
			// This local is true when the current language is not English; then the save sprite is
			// hidden and the offsets 54, -174, -290 and -185 are used, otherwise 18, -148, -264
			// and -159.
			bool isEnglish = !LocalizationManager.IsEnglish;
		
			_instance.saveButtonLabel.topAnchor.absolute = isEnglish?54:18;
			_instance.saveButtonSprite.enabled = !isEnglish;
			
			_instance.saveModeButton.leftAnchor.absolute = isEnglish?-174:-148;
			
			_instance.deleteModeButton.leftAnchor.absolute = isEnglish?-290:-264;
			_instance.deleteModeButton.rightAnchor.absolute = isEnglish?-185:-159;

			// Languages whose name contains Chinese or Korean get a one-line save label; all
			// others get a maxLineCount of 0.
			if(LocalizationManager.CurrentLanguage.Contains("Chinese")  || LocalizationManager.CurrentLanguage.Contains("Korean"))
			{
				_instance.saveButtonLabel.maxLineCount = 1;
			}
			else
			{	
				_instance.saveButtonLabel.maxLineCount = 0;
			}
		}
	}

	/// <summary>
	/// ConfirmSettings calls this after a submenu's handlers have run, so the root button shows the
	/// crates text only while the mode's swap type is WeaponCrates.
	/// </summary>
	public void UpdateWeaponSwitchButtonLabel()
	{
		string text = ScriptLocalization.Menu_Lobby_WeaponSwitch_Button;
		if (_lobbyController.GameMode.info.weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.WeaponCrates)
			text = ScriptLocalization.Menu_Lobby_WeaponSwitch_CratesButton;

		if (weaponSwitchButton != null)
		{
			weaponSwitchButton.GetComponent<OptionListButton>().description.text = text;
		}
	}
	
	private void InitMenu()
	{
		// Handlers accumulate across confirmed submenus (a cancelled one's are dropped again) and are
		// cleared when the menu is rebuilt here.
		_onConfirm = null;
		// Reset together with _onConfirm so the party submenu adds its write-back again after a
		// rebuild.
		_partyConfirmSet = false;
		
		GameMode gamemode = LobbyController.Instance.GameMode;
		customModeControls.SetActive(true);
		mutatorsAllOffButton.SetActive(false);
		partyModeControls.SetActive(false);
		resetButton.gameObject.SetActive (false);

		// A partyMode of 0 takes the single-mode path with score, time and advanced rows; any set
		// bit takes the party path below.
		if (gamemode != null && LobbyController.partyMode == 0)
		{
			GameMode.GameModeInfo info = gamemode.info;
			
			GameMode.GameModeInfo.Score score = info.score;
			// CoinBattle modes get no score-to-win row.
			if (!(gamemode is CoinBattle))
			{
				// A new Score is built from the mode's values so stepping changes this copy, not
				// info.score, until confirm writes it.
				GameMode.GameModeInfo.Score scoreToWin = new GameMode.GameModeInfo.Score(score.score, score.min, score.max, score.increment);
				_onConfirm += () =>
				{
					GameSetting.SetProperty(GameSetting.Setting.ScoreToWin, scoreToWin.score);
				};
				AddSetting(ScriptLocalization.Menu_GameSettings_ScoreToWin, scoreToWin.Increment, () =>
				{
					// Zero or negative scores display as None.
					return scoreToWin.score <= 0 ? ScriptLocalization.Menu_GameSettings_None : scoreToWin.score.ToString(CultureInfo.InvariantCulture);
				});
			}
			
			int timeLimit = info.timeLimit;
			_onConfirm += () =>
			{
				GameSetting.SetProperty(GameSetting.Setting.TimeLimit, timeLimit);
			};
			AddSetting(ScriptLocalization.Menu_GameSettings_TimeLimit, (int i) =>
			{
				// The step grows with the value: 15 s below 300, 30 s from 300, 60 s from 600; at
				// 600 one step down gives 540, and the next step down is 30, giving 510.
				timeLimit = timeLimit + (i*(timeLimit>=600?60:timeLimit>=300?30:15));
				timeLimit = Mathf.Max(0, timeLimit);
			}, () =>
			{
				// Seconds are shown through TimeSpan, so 540 displays as 00:09:00 and 0 as None.
				return timeLimit == 0 ? ScriptLocalization.Menu_GameSettings_None : new TimeSpan(0, 0, timeLimit).ToString();
			});

			if (_lobbyController.GameMode.info.weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.WeaponCrates)
			{
				weaponSwitchButton = AddButton(ScriptLocalization.Menu_Lobby_WeaponSwitch_CratesButton, _lobbyController.OpenStandardWeaponSwitch).gameObject;
			}
			else
			{
				weaponSwitchButton = AddButton(ScriptLocalization.Menu_Lobby_WeaponSwitch_Button, _lobbyController.OpenStandardWeaponSwitch).gameObject;
			}

			if(_lobbyController.GameMode is Juggernaut)
			{
				juggernautButton = AddButton(ScriptLocalization.Menu_Lobby_WeaponSwitch_JuggernautButton, _lobbyController.OpenJuggernautWeaponSwitch).gameObject;
			}
			
			if(LobbyController.shuffleMaps != 0)
				mapSwitchButton = AddButton(ScriptLocalization.Menu_Lobby_MapSwitch_Button, LobbyController.Instance.OpenMapSwitch).gameObject;

			
			if(_lobbyController.GameMode.info.useTeams)
			{
				// The callback is empty because the toggle's own value is read when the write-back
				// runs at confirm.
				UIToggle checkbox = AddCheckbox(ScriptLocalization.Menu_Setting_FriendlyFire, (bool on) =>
				{
				}, _lobbyController.GameMode.info.friendlyFire).GetComponent<UIToggle>();
				
				_onConfirm += delegate 
				{
					GameSetting.SetProperty(GameSetting.Setting.FriendlyFire, checkbox.value);
				};
			}
			
			// The tutorial manager gets these buttons so its tutorials can point at them.
			TutorialManager.Instance.mutatorsButton = AddButton(ScriptLocalization.Menu_Lobby_Mutators_Button, Mutators).gameObject;
			AddButton(ScriptLocalization.Menu_Lobby_AdvancedSettings_Button, AdvancedSettings);
			
			saveModeButton.gameObject.SetActive(true);
		}
		else
		{
			if(LobbyController.shuffleMaps != 0)
			{
				mapSwitchButton = AddButton(ScriptLocalization.Menu_Lobby_MapSwitch_Button, LobbyController.Instance.OpenMapSwitch).gameObject;
			}

			AddButton(ScriptLocalization.Menu_GameSetting_PartyModeModes_Button, PartyModeGameModes);

			TutorialManager.Instance.mutatorsButton = AddButton(ScriptLocalization.Menu_Lobby_Mutators_Button, Mutators).gameObject;
			saveModeButton.gameObject.SetActive(false);
		}

		// Added on both paths, and kept in a field so ResetPlayerMovementSettings can reselect it.
		_playerSettingsButton = AddButton(ScriptLocalization.Settings_PlayerMovement, PlayerMovementSettings).gameObject;
		TutorialManager.Instance.playerSettingsButton = _playerSettingsButton;

		RefreshMenu();
	}
	
	/// <summary>
	/// The first branch needs the root list (not stacked) in a non-party mode; the later branches
	/// are told apart by which control group a submenu turned on.
	/// </summary>
	private void Update()
	{
		if (_active && !IsMenuStacked && LobbyController.Instance.GameMode != null && LobbyController.partyMode == 0)
		{
			//Save game mode
			if(InputManagerController.IsYKeyDown())
			{
				SaveCustomGameMode();
			}
			
			// X deletes only while the delete button is visible, which Activate and ShowMenu tie
			// to the mode having a custom index of 0 or more.
			if(deleteModeButton.gameObject.activeSelf)
			{
				if(InputManagerController.IsXKeyDown())
				{
					DeleteGameMode();
				}
			}

			// Labels shift to offset 50 while a controller is in use and to 10 otherwise.
			if(ControllerEmoteButton.UsingController)
			{
				saveButtonLabel.leftAnchor.absolute = 50;
				deleteButtonLabel.leftAnchor.absolute = 50;
			}
			else
			{
				saveButtonLabel.leftAnchor.absolute = 10;
				deleteButtonLabel.leftAnchor.absolute = 10;
			}
		}
		else if(_active && mutatorsAllOffButton.activeSelf)
		{
			if(InputManagerController.IsXKeyDown())
			{
				TurnOffAllMutators();
			}
		}
		else if(_active && partyModeControls.activeSelf)
		{
			if(InputManagerController.IsXKeyDown())
			{
				TurnOffAllModes();
			}
			else if(InputManagerController.IsYKeyDown())
			{
				TurnOnAllModes();
			}
		} 
		else if (_active && resetButton.activeSelf)
		{
			if(InputManagerController.IsXKeyDown())
			{
				ResetPlayerMovementSettings();
			}
		}
	}
	
	/// <summary>
	/// Must run after rows are added or removed so paging and the scrollbar match the current list.
	/// </summary>
	private void RefreshMenu()
	{
		_pageView.Init();
		_pageView.ToggleScrollBarIfNeeded(_scrollView);
	}

	/// <summary>
	/// Writes 1 (100%) straight into the mode info, then cancels the open submenu, which drops its
	/// pending handlers, and reopens it so the new steppers read the reset values.
	/// </summary>
	public void ResetPlayerMovementSettings()
	{
		GameMode.GameModeInfo info = LobbyController.Instance.GameMode.info;

		info.playerMovementSpeed = 1f;
		info.playerJumpHeight = 1f;
		info.playerGravity = 1f;

		CloseGameSettings();
		PlayerMovementSettings();
		SetStackedMenuEntryButton(_playerSettingsButton);
	}
	
	// Stacks a submenu; its cancel puts back the confirm handlers held before it.
	private void StackSubmenu()
	{
		// Must run before the submenu appends handlers; delegates are immutable, so later +=
		// builds new instances and the snapshot stays as it was.
		_onConfirmBeforeSubmenu = _onConfirm;
		_partyConfirmSetBeforeSubmenu = _partyConfirmSet;
		StackMenu();
	}

	/// <summary>
	/// Each value is copied from the mode info into a local that the stepper edits and the
	/// write-back sends on confirm; steps are 5%, with speed 10%–200%, jump 50%–200% and gravity
	/// 10%–500%.
	/// </summary>
	private void PlayerMovementSettings()
	{
		TutorialManager.Instance.DismissTutorial(TutorialManager.Tutorial.PlayerSettings);

		StackSubmenu();
		
		titleLabel.text = ScriptLocalization.Settings_PlayerMovement_Title;
		customModeControls.SetActive(false);
		mutatorsAllOffButton.SetActive(false);

		resetButton.gameObject.SetActive (true);
		
		GameMode.GameModeInfo info = LobbyController.Instance.GameMode.info;
		
		float moveSpeed = info.playerMovementSpeed;
		float jumpHeight = info.playerJumpHeight;
		float gravity = info.playerGravity;
		
		_onConfirm += () =>
		{
			GameSetting.SetProperty(GameSetting.Setting.PlayerSpeed, moveSpeed);
		};
		_onConfirm += () =>
		{
			GameSetting.SetProperty(GameSetting.Setting.PlayerJumpHeight, jumpHeight);
		};
		_onConfirm += () =>
		{
			GameSetting.SetProperty(GameSetting.Setting.PlayerGravity, gravity);
		};
		
		AddSetting(ScriptLocalization.Menu_Setting_PlayerSpeed, delegate(int i) 
		{
			// For example 1.0 stepped up once gives 1.05, shown as 105%.
			moveSpeed = Mathf.Clamp(moveSpeed + (0.05f * i), 0.1f, 2.0f);
		}, delegate 
		{
			return Mathf.RoundToInt(100 * moveSpeed) + "%";
		});
		
		AddSetting(ScriptLocalization.Menu_Setting_PlayerJumpSpeed, delegate(int i) 
		{
			jumpHeight = Mathf.Clamp(jumpHeight + (0.05f * i), 0.5f, 2.0f);
		}, delegate 
		{
			return Mathf.RoundToInt(100 * jumpHeight) + "%";
		});
		
		AddSetting(ScriptLocalization.Menu_Setting_PlayerGravity, delegate(int i) 
		{
			gravity = Mathf.Clamp(gravity + (0.05f * i), 0.1f, 5f);
		}, delegate 
		{
			return Mathf.RoundToInt(100 * gravity) + "%";
		});
		
		_pageView.Init();
		_pageView.ToggleScrollBarIfNeeded(_scrollView);

		SelectFirst();
	}
	
	/// <summary>
	/// One checkbox per mutator value from the first enum member up to integer 20, skipping those
	/// in disabledMutators; each starts from its bit in the live mask.
	/// </summary>
	private void Mutators()
	{
		TutorialManager.Instance.DismissTutorial(TutorialManager.Tutorial.Mutators);

		int maxPlayerLevel = LobbyCharacter.GetHighestPlayerLevel();

		resetButton.gameObject.SetActive (false);
		customModeControls.SetActive(false);
		mutatorsAllOffButton.SetActive(true);
		titleLabel.text = ScriptLocalization.Menu_GameSettings_TitleMutators;

		StackSubmenu();

		_mutatorMask = MutatorManager.MutatorsEnabled;

		var widgets = new List<MutatorWidget>();
		
		for (Mutator i = Mutator.Kirby; (int)i < 21; i += 1)
		{
			// The for variable is shared across iterations, so each toggle captures this
			// per-iteration copy to act on its own mutator.
			Mutator mutator = i;
			if (MutatorManager.disabledMutators.Contains(i))
				continue;

			int mutatorLevel = MutatorManager.mutatorUnlockLevels[i];
			bool hasUnlocked = true;
			GameObject child = AddCheckbox((hasUnlocked ? string.Empty : "(PADLOCK) ") + LocalizationManager.GetTermTranslation("Menu_Mutator_" + i) + (hasUnlocked ? string.Empty : string.Format(" ({0})", string.Format(ScriptLocalization.Menu_Lobby_ProfileMenu_RagdollUnlockWarning, mutatorLevel))), (bool on) => 
			{
				if (hasUnlocked)
					ToggleMutator(mutator, on);
			}, (_mutatorMask & (1<<(int)i)) != 0, !hasUnlocked).gameObject;

			widgets.Add(new MutatorWidget(child, mutatorLevel));
		}
		
		// Rows are ordered by unlock level and stacked 75 units apart downward; the sorted
		// transforms go to the page view so paging follows this order rather than creation order.
		widgets.Sort((x, y) => x.unlockLevel.CompareTo(y.unlockLevel));

		var pos = Vector3.zero;
		var pageItems = new List<Transform>();
		foreach (var widget in widgets)
		{
			widget.widget.transform.localPosition = pos;
			pos -= 75f * Vector3.up;
			pageItems.Add(widget.widget.transform);
		}

		// Reads the field at confirm time, so single toggles and TurnOffAllMutators both count.
		_onConfirm += () =>
		{
			GameSetting.SetProperty(GameSetting.Setting.Mutators, _mutatorMask);
		};

		_pageView.Init(modifiedList: pageItems);
		_pageView.ToggleScrollBarIfNeeded(_scrollView);

		SelectFirst();
	}

	/// <summary>
	/// Pairs a mutator row with its unlock level so the rows can be sorted.
	/// </summary>
	public class MutatorWidget
	{
		public GameObject widget;
		public int unlockLevel;
		public MutatorWidget(GameObject wig, int level)
		{
			widget = wig;
			unlockLevel = level;
		}
	}

	/// <summary>
	/// For example mutator 3 on sets bit 8 (1&lt;&lt;3) and off clears only that bit.
	/// </summary>
	public void ToggleMutator(Mutator mutator, bool on)
	{
		if (on)
		{
			_mutatorMask = _mutatorMask | 1<<(int)mutator;
		}
		else
		{
			_mutatorMask = _mutatorMask & ~(1<<(int)mutator);
		}
	}

	/// <summary>
	/// Clears the mask and unticks every row in the current list.
	/// </summary>
	public void TurnOffAllMutators()
	{
		_mutatorMask = 0;
		foreach (var widget in _slots)
		{
			widget.GetComponent<UIToggle>().value = false;
		}
	}

	private void PartyModeGameModes()
	{
		titleLabel.text = ScriptLocalization.Menu_GameSetting_PartyModeModes_Title;
		partyModeControls.SetActive(true);

		// Stack
		StackSubmenu();

		// Config for party mode toggles
		_partyModeMask = LobbyController.partyMode;

		// Mode Checkboxes
		for (int i = 0; i < LobbyController.GameModes.Length; i++)
		{
			// Local index
			int ind = i;
			// The condition reads mode == null || (current uses teams && candidate lacks teams &&
			// has no team variant); skipped modes still use their own index i as the bit, so bits
			// keep matching GameModes.
			var mode = LobbyController.GameModes[i].info;

			// Validate mode info
			if (mode == null || _lobbyController.GameMode.info.useTeams && !mode.useTeams && mode.teamInfo == null) 
				continue;

			// Modify team infos
			if(_lobbyController.GameMode.info.useTeams && !mode.useTeams) 
				mode = mode.teamInfo;

			// Create checkbox
			string gamemodeName = mode.Name;
			AddCheckbox(gamemodeName, (bool n) =>
			{ 
				// Toggle mode
				_partyModeMask = n ? _partyModeMask |  (1 << ind) // On
						           : _partyModeMask & ~(1 << ind); // Off
			}, (_partyModeMask & (1<<ind)) != 0);
		}

		// Confirm button
		if (!_partyConfirmSet)
		{
			// The write-back reads _partyModeMask when it runs and passes whether the current mode
			// uses teams.
			_onConfirm += delegate 
			{
				LobbyController.Instance.SetPartyMode(_partyModeMask, _lobbyController.GameMode.info.useTeams);
			};
			_partyConfirmSet = true;
		}

		// Refresh
		RefreshMenu();
		SelectFirst();
	}

	public void TurnOffAllModes()
	{
		_partyModeMask = 0;
		foreach (var widget in _slots)
		{
			widget.GetComponent<UIToggle>().value = false;
		}
	}

	/// <summary>
	/// Ticks every row; with -1 every index counts as on.
	/// </summary>
	public void TurnOnAllModes()
	{
		_partyModeMask = -1; // all bits
		foreach (var widget in _slots)
		{
			widget.GetComponent<UIToggle>().value = true;
		}
	}

	/// <summary>
	/// Formats seconds as mm:ss, e.g. 75 gives 01:15 and 100 gives 01:40.
	/// </summary>
	private string TimeString(float time)
	{
		return string.Format("{0:00}:{1:00}", (int)(time / 60f), (int)(time % 60f));
	}
	
	private void AdvancedSettings()
	{
		customModeControls.SetActive(false);
		titleLabel.text = ScriptLocalization.Menu_GameSettings_TitleAdvanced;
		
		StackSubmenu();
		
		GameMode gameMode = LobbyController.Instance.GameMode;
		GameMode.GameModeInfo info = gameMode.info;
		
		GameSettingProperty(ScriptLocalization.Menu_Setting_SuicidePenalty, GameSetting.Setting.SuicidePenalty, info.suicideScore);
		GameSettingProperty(ScriptLocalization.Menu_Setting_FallPenalty, GameSetting.Setting.FallPenalty, info.fallScore);
		
		// MurderMystery and OneShot get no swap-type row; the value is held in the field so the
		// one-shot checkbox below can change it and refresh this row.
		if (!(gameMode is MurderMystery || gameMode is OneShot))
		{
			weaponSwapType = info.weaponSwapType;
			_onConfirm += () =>
			{
				GameSetting.SetProperty(GameSetting.Setting.WeaponSwapType, (int)weaponSwapType);
			};
			weaponSwapTypeSetting = AddSetting(ScriptLocalization.Menu_Setting_WeaponSwapType, (int i) =>
			{
				// A step skips NoSwitching; going below 0 wraps to WeaponCrates and above 3 to
				// SwitchAtSpawn, and when the one-shot checkbox exists the step unticks it.
				weaponSwapType += i;
				if (weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.NoSwitching)
					weaponSwapType += i;
				if((int)weaponSwapType < 0)
				{
					weaponSwapType = GameMode.GameModeInfo.WeaponSwapType.WeaponCrates;
				}
				if ((int)weaponSwapType > 3)
				{
					weaponSwapType = GameMode.GameModeInfo.WeaponSwapType.SwitchAtSpawn;
				}
				if (useOneshotSetting != null && weaponSwapType != GameMode.GameModeInfo.WeaponSwapType.NoSwitching)
				{
					useOneshot = false;
					useOneshotSetting.SetValue(useOneshot);
				}
			}, () =>
			{
				// The label's localisation key is built from the enum member's name.
				return ScriptLocalization.Get("Menu_Setting_WeaponSwapType_" + weaponSwapType);
			});
		}
		
		// Both toggles have empty callbacks; their current values are read by the write-backs at
		// confirm.
		UIToggle showWeaponTrails = AddCheckbox(ScriptLocalization.Menu_Setting_ShowWeaponTrails, (bool on) =>
		{
		}, _lobbyController.GameMode.info.showWeaponTrails).GetComponent<UIToggle>();
		
		_onConfirm += delegate 
		{
			GameSetting.SetProperty(GameSetting.Setting.ShowWeaponTrails, showWeaponTrails.value);
		};
		
		UIToggle checkbox = AddCheckbox(ScriptLocalization.Menu_Setting_ShowCampers, (bool on) =>
		{
		}, _lobbyController.GameMode.info.showCampers).GetComponent<UIToggle>();
		
		_onConfirm += delegate 
		{
			GameSetting.SetProperty(GameSetting.Setting.ShowCampers, checkbox.value);
		};
		
		
				// Elimination doesn't respect the respawn time option
		if (!(gameMode is Elimination))
		{
			// Respawn time steps by 1 s within 0–100 and shows as mm:ss; Elimination modes skip it
			// along with the per-death increment (0–30 s).
			float respawnTimer = gameMode.info.respawnTime;
			AddSetting(ScriptLocalization.Menu_Setting_RespawnTimer, (int i) =>
			{
				respawnTimer = Mathf.Clamp( respawnTimer + i, 0f, 100f );
			}, () =>
			{
				return TimeString(respawnTimer);
			});
			
			_onConfirm += () =>
			{
				GameSetting.SetProperty(GameSetting.Setting.RespawnTime, respawnTimer);
			};

			GameSettingPropertyTime(ScriptLocalization.Menu_Setting_BombAssault_RespawnTimeIncrement, GameSetting.Setting.RespawnTimerIncreaseOnDeath, info.respawnTimeIncreaseOnDeath, 1f, 0f, 30f);
		}
		
		if (!(gameMode is OneShot))
		{
			// useOneshot is a field shared with the swap-type row; when on, the write-back also
			// sets WeaponMask to 1 before enabling one-shot.
			useOneshot = info.oneShotReloading;
			float oneshotTimer = info.oneShotTimer;
			
			_onConfirm += () =>
			{
				if (useOneshot)
					GameSetting.SetProperty(GameSetting.Setting.WeaponMask, 1);
				GameSetting.SetProperty(GameSetting.Setting.OneShotEnabled, useOneshot);
			};
			_onConfirm += () =>
			{
				GameSetting.SetProperty(GameSetting.Setting.OneShotTimer, oneshotTimer);
			};
			
			useOneshotSetting = AddCheckbox(ScriptLocalization.Menu_Setting_UseOneshot, (bool b) =>
			{
				useOneshot = b;
			}, useOneshot);
			OptionListSetting oneshotTimerSetting = AddSetting(ScriptLocalization.Menu_Setting_OneshotReloadTimer, (int i) =>
			{
				// The timer steps only while one-shot is on, within 1–60 s, and shows Off
				// otherwise.
				if (useOneshot)
					oneshotTimer = Mathf.Clamp(i+oneshotTimer, 1f, 60f);
			}, () =>
			{
				return useOneshot?TimeString(oneshotTimer):ScriptLocalization.Menu_GameSettings_Off;
			});
			// Ticking one-shot sets the swap type to NoSwitching and unticking sets SwitchAtSpawn,
			// then both dependent rows redraw their text.
			useOneshotSetting.myIncrement += (bool b) => 
			{
				weaponSwapType = b ? GameMode.GameModeInfo.WeaponSwapType.NoSwitching : GameMode.GameModeInfo.WeaponSwapType.SwitchAtSpawn;
				if (weaponSwapTypeSetting != null)
					weaponSwapTypeSetting.RefreshText();
				oneshotTimerSetting.RefreshText();
		};
		}
		
		// A negative tick count leaves the mode without these rows; 0 means the hill timer is off,
		// so the stepper starts from the default mode's value and the write-back sends 0 while the
		// checkbox is unticked.
		if (info.crazyHillTicks >= 0)
		{
			int crazyHillTicks = info.crazyHillTicks;
			bool useCrazyHill = info.crazyHillTicks > 0;
			if (!useCrazyHill)
			{
				crazyHillTicks = gameMode.DefaultModeInfo.crazyHillTicks;
			}
			
			_onConfirm += () =>
			{
				GameSetting.SetProperty(GameSetting.Setting.CrazyHillTimer, useCrazyHill ? crazyHillTicks : 0);
			};
			
			OptionListSetting crazyHillTimer = AddSetting(ScriptLocalization.Menu_GameSettings_CrazyHillTimer, (int i) =>
			{
				crazyHillTicks = crazyHillTicks == 0 ? 0 : Mathf.Clamp(crazyHillTicks + i, 1, 100);
			}, () =>
			{
				return useCrazyHill ? TimeString(crazyHillTicks) : ScriptLocalization.Menu_GameSettings_HillTimerDontMove;
			});
			
			AddCheckbox(ScriptLocalization.Menu_Setting_CrazyHillTimer, (bool b) =>
			{
				useCrazyHill = b;
				crazyHillTimer.RefreshText();
			}, useCrazyHill);

			
			GameSettingProperty(ScriptLocalization.Menu_Setting_HillPoints, GameSetting.Setting.HillScore, info.hillScore);
		}
		
		if (gameMode is Elimination || gameMode is BombAssault)
		{
			GameSettingProperty(ScriptLocalization.Menu_Setting_LastOneStanding, GameSetting.Setting.LastManStandingScore, info.lastManStandingScore);
		}
		
		if (gameMode is Elimination)
		{
			// Lives per round cannot go below 1.
			GameSettingProperty(ScriptLocalization.Menu_Setting_LivesPerRound, GameSetting.Setting.LivesPerRound, info.numLives, 1);
		}

		if (gameMode is BombAssault)
		{
			GameSettingProperty(ScriptLocalization.Menu_Setting_BombAssault_BaseDestroyScore, GameSetting.Setting.BaseDestroyScore, info.baseDestroyScore);
			GameSettingPropertyTime(ScriptLocalization.Menu_Setting_BaseFuseTime, GameSetting.Setting.BaseFuseDuration, info.baseFuseDuration, 1f, 1f, 45f);
			GameSettingPropertyTime(ScriptLocalization.Menu_Setting_BaseArmTime, GameSetting.Setting.BaseArmTime, info.baseArmTime, 1f, 1f, 30f);
			GameSettingPropertyTime(ScriptLocalization.Menu_Setting_BaseDisarmTime, GameSetting.Setting.BaseDisarmTime, info.baseDisarmTime, 1f, 1f, 30f);
		}
		
		if (!(gameMode is MurderMystery))
		{
			GameSettingProperty(ScriptLocalization.Menu_Setting_PointsPerKill, GameSetting.Setting.ScorePerKill, info.killScore);
		}
		
		if (gameMode.info.pickupCount > 0)
		{
			if (gameMode is CaptureTheFun)
			{
				GameSettingProperty(ScriptLocalization.Menu_Setting_PickupPoints, GameSetting.Setting.PickupScore, info.pinataScore);
			}
		}

		if (gameMode is Juggernaut)
		{
			// The weapon stepper edits 10/reloadTime by whole steps and inverts back: 1.0 gives
			// 10, one step up gives 11 and 10/11 ≈ 0.909, shown as 100/0.909 ≈ 110%; the clamp to
			// 0.1–10 bounds the display to 10%–1000%.
			float weaponSpeed = (PlayerProperty<float>)info.juggernautProperties.weapon.reloadTime;
			float moveSpeed   = (PlayerProperty<float>)info.juggernautProperties.player.moveSpeed;

			_onConfirm += () =>
			{
				GameSetting.SetProperty(GameSetting.Setting.JuggernautWeaponSpeed, weaponSpeed);
			};
			_onConfirm += () =>
			{
				GameSetting.SetProperty(GameSetting.Setting.JuggernautMoveSpeed, moveSpeed);
			};

			AddSetting(ScriptLocalization.Menu_Setting_JuggernautWeaponSpeed, delegate(int i) 
			{
				weaponSpeed = (Mathf.Clamp(10f / Mathf.Round(10f / weaponSpeed + i), 0.1f, 10f));


			}, delegate 
			{
				return (Mathf.RoundToInt(100f / weaponSpeed) + "%");
			});
			
			AddSetting(ScriptLocalization.Menu_Setting_JuggernautMoveSpeed, delegate(int i) 
			{
				// Move speed steps by 5% within 0%–1000%.
				moveSpeed = (Mathf.Clamp(moveSpeed + (0.05f * i), 0.0f, 10f));
				
				
			}, delegate 
			{
				return (Mathf.RoundToInt(100 * moveSpeed) + "%");
			});
			
		}

		if(gameMode is OneShot)
		{
			// OneShot modes get their reload timer through the time helper with its default step
			// and bounds.
			GameSettingPropertyTime(ScriptLocalization.Menu_Setting_OneshotReloadTimer, GameSetting.Setting.OneShotTimer, info.oneShotTimer);
		}
		
		RefreshMenu();
		SelectFirst();
	}
	
	/// <summary>
	/// Shared pattern for simple rows: one captured local is edited by the stepper and sent by the
	/// write-back; the default bounds span the whole int range.
	/// </summary>
	private void GameSettingProperty(string label, GameSetting.Setting property, int initial, int min = int.MinValue, int max = int.MaxValue)
	{
		int value = initial;
		
		_onConfirm += () =>
		{
			GameSetting.SetProperty(property, value);
		};
		
		AddSetting(label, delegate(int i) 
		{
			value = Mathf.Clamp(i + value, min, max);
		}, () => 
		{
			return value.ToString(CultureInfo.InvariantCulture);
		});
	}
	
	/// <summary>
	/// Float form of the same pattern, stepping by increment per press.
	/// </summary>
	private void GameSettingPropertyF(string label, GameSetting.Setting property, float initial, float increment = 1, float min = Single.MinValue, float max = Single.MaxValue)
	{
		float value = initial;

		_onConfirm += () =>
		{
			GameSetting.SetProperty(property, value);
		};
		
		AddSetting(label, delegate(int i) 
		{
			value = Mathf.Clamp(i * increment + value, min, max);
		}, () => 
		{
			return value.ToString(CultureInfo.InvariantCulture);
		});
	}

	/// <summary>
	/// Same as the float form but shown as mm:ss through TimeString.
	/// </summary>
	private void GameSettingPropertyTime(string label, GameSetting.Setting property, float initial, float increment = 1, float min = Single.MinValue, float max = Single.MaxValue)
	{
		float value = initial;

		_onConfirm += () =>
		{
			GameSetting.SetProperty(property, value);
		};
		
		AddSetting(label, delegate(int i) 
		{
			value = Mathf.Clamp(i * increment + value, min, max);
		}, () =>
		{
			return TimeString(value);
		});
	}

	/// <summary>
	/// Checkbox form: the callback updates the captured local that the write-back sends.
	/// </summary>
	private void GameSettingPropertyCheckbox(string label, GameSetting.Setting property, bool initial)
	{
		bool value = initial;
		
		_onConfirm += () =>
		{
			GameSetting.SetProperty(property, value);
		};
		
		AddCheckbox(label, delegate(bool b) 
		{
			value = b;
		}, value);
	}
	
	/// <summary>
	/// Fields rather than locals so the swap-type row and the one-shot rows built in
	/// AdvancedSettings can reach each other.
	/// </summary>
	private OptionListSetting weaponSwapTypeSetting;
	private CheckboxSetting useOneshotSetting;
	private bool useOneshot;
	private GameMode.GameModeInfo.WeaponSwapType weaponSwapType;

	/// <summary>
	/// Links the last row down to the confirm control and back up; the list container must hold at
	/// least one child.
	/// </summary>
	private void SetKeyNavForLastButtons()
	{
		var lastButton = delegateListContainer.transform.GetChild(delegateListContainer.transform.childCount - 1).gameObject;
		lastButton.GetComponent<UIKeyNavigation>().onDown = confirmKeyNav.gameObject;
		
		confirmKeyNav.onUp = lastButton;
	}
	
	/// <summary>
	/// Hides the panel root at start and applies the current language's layout, which also marks
	/// the list for rebuild.
	/// </summary>
	protected void Start()
	{
		transform.parent.gameObject.SetActive(false);
		RefreshForTranslation();
	}
	
	/// <summary>
	/// Rebuilds only when marked stale; the flag is cleared first so one enable causes one rebuild.
	/// </summary>
	protected void OnEnable()
	{
		if(_invalidateMode)
		{
			_invalidateMode = false;
			ClearAll();
			InitMenu();
		}
	}
	/// <summary>
	/// Does nothing while the lobby suppresses menu closing; otherwise cancels as the controller.
	/// </summary>
	public static void CloseMenu()
	{
		if (_instance != null)
			_instance.CloseMenu(null);
	}
	
	private void CloseMenu(GameMode.GameModeInfo info)
	{
		if (!_lobbyController.SuppressCloseMenus)
		{
			CloseGameSettings(true);
		}
	}

	public static void ConfirmSettingsStatic()
	{
		_instance.ConfirmSettings(true);
	}

	public void ConfirmSettingsFromButton()
	{

		ConfirmSettings(false);
	}

	/// <summary>
	/// Inside a submenu, the party check refuses to confirm with no mode on, then handlers run, the
	/// submenu unstacks and the root title and controls return; the handlers stay in _onConfirm and
	/// run again on the root confirm. At the root, handlers run and the panel closes.
	/// </summary>
	public void ConfirmSettings(bool usedController = false)
	{
		if (!_active)
			return;

		if (IsMenuStacked)
		{
			if (partyModeControls.activeSelf)
			{
				// make sure at least one game mode is on
				if (LobbyController.Instance.NumberOfGameModesEnabled(_partyModeMask) < 1)
					return;
			}

			if (_onConfirm != null)
				_onConfirm ();
			titleLabel.text = ScriptLocalization.Menu_GameSettings_Title;
			UnstackMenu(usedController);
			RefreshMenu();

			customModeControls.SetActive(true);
			mutatorsAllOffButton.SetActive(false);
			partyModeControls.SetActive(false);
			resetButton.SetActive (false);

			UpdateWeaponSwitchButtonLabel();
			return;
		}
		
		
		if (_onConfirm != null)
			_onConfirm ();
		CleanUpMenu();
		AudioManager.ClickSound();
	}
	
	public void CloseGameSettingsFromButton()
	{
		CloseGameSettings(false);
	}

	/// <summary>
	/// Inside a submenu, the snapshot and both masks are restored from their live sources before
	/// unstacking; at the root the panel closes without running any handler.
	/// </summary>
	public void CloseGameSettings(bool usedController = false)
	{
		if (IsMenuStacked)
		{
			_onConfirm = _onConfirmBeforeSubmenu;
			_partyConfirmSet = _partyConfirmSetBeforeSubmenu;
			_mutatorMask = MutatorManager.MutatorsEnabled;
			_partyModeMask = LobbyController.partyMode;
			titleLabel.text = ScriptLocalization.Menu_GameSettings_Title;
			UnstackMenu(usedController);
			RefreshMenu();
			
			customModeControls.SetActive(true);
			mutatorsAllOffButton.SetActive(false);
			partyModeControls.SetActive(false);
			resetButton.SetActive (false);
			return;
		}
		
		RefreshAll();
		CleanUpMenu();
	}

	/// <summary>
	/// Lobby menu state and selection are restored only if the panel was active; it is always
	/// marked inactive and hidden.
	/// </summary>
	private void CleanUpMenu()
	{
		print("cleanup");
		if (_active)
		{
			_lobbyController.SetMainMenuEnabled(true);
			UICamera.selectedObject = _lobbyController.gameSettings.gameObject;
			LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.None;
			_lobbyController.gameSettings.GetComponent<LobbyOptionButton>().SelectUponClosingSubMenu();
			TutorialManager.Instance.HideTutorial();
		}
		_active = false;
		BlackDefocus.Out();
		transform.parent.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// The list is cleared before InitMenu because rows are appended; the tweens restart from their
	/// start, and the delete button shows only for custom modes (index 0 or more).
	/// </summary>
	public void Activate()
	{
		if(PlatformUtils.ConventionSettings)
		{
			ConfirmPrompt.ShowInfo("Gamemode settings is disabled in convention builds. Sorry! :(", LobbyController.Instance.gameSettings.gameObject);
			return;
		}
		_active = true;
		transform.parent.gameObject.SetActive(true);
		_lobbyController.SetMainMenuEnabled(false);
		ClearAll();
		InitMenu();
		SelectFirst();
		RefreshAll();
		_lobbyController.CurrentSubMenu = LobbyController.SubMenu.GameSettings;
		_windowTween.ResetToBeginning();
		_alphaTween.ResetToBeginning();
		_windowTween.PlayForward();
		_alphaTween.PlayForward();
		
		deleteModeButton.gameObject.SetActive(LobbyController.Instance.GameMode.info.customModeIndex >= 0);

		TutorialManager.Instance.ShowTutorialsInGameSettings();
		
		BlackDefocus.In(transform.parent.GetComponent<UIWidget>().depth);
	}
	
	/// <summary>
	/// -1 stands for all weapons: under SwitchAtSpawn the index restarts from -1, so +1 gives
	/// weapon 0; past the last index it wraps to -1 and below -1 to the last index.
	/// </summary>
	private void IncrementWeaponsAvailable(int i)
	{
		if (_weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.SwitchAtSpawn)
		{
			_weaponsAvailable = -1;
		}
		_weaponsAvailable += i;
		if (_weaponsAvailable >= Weapon.WeaponPrefabProperties.Length)
			_weaponsAvailable = -1;
		if (_weaponsAvailable < -1) 
			_weaponsAvailable = Weapon.WeaponPrefabProperties.Length - 1;
		
		// In OneShot, -1 jumps to the last index and weapons with a negative clip size or the
		// HobbyHorse name are stepped past in the same direction.
		while (LobbyController.Instance.GameMode is OneShot)
		{
			if (_weaponsAvailable < 0)
			{
				_weaponsAvailable = Weapon.WeaponPrefabProperties.Length - 1;
			}else{
				if(_weaponsAvailable >= Weapon.WeaponPrefabProperties.Length)
				{
					_weaponsAvailable = 0;
				}
				
				PlayerProperties.Weapon weapon = Weapon.WeaponPrefabProperties[_weaponsAvailable].weaponProperties.weapon;
				
				if ((PlayerProperty<int>)weapon.clipSize < 0 || (string)Weapon.WeaponPrefabProperties[_weaponsAvailable].weaponProperties.weapon.guiName == "HobbyHorse")
				{
					_weaponsAvailable += i;
					continue;
				}else{
					break;
				}
			}
			
			
		}
		
		// A final -1 becomes index 0 with SwitchAtSpawn; any real index means NoSwitching.
		if(_weaponsAvailable == -1)
		{
			_weaponsAvailable = 0;
			_weaponSwapType = GameMode.GameModeInfo.WeaponSwapType.SwitchAtSpawn;
		}else{
			_weaponSwapType = GameMode.GameModeInfo.WeaponSwapType.NoSwitching;
		}
	}
	
	/// <summary>
	/// Shows the all-weapons text under SwitchAtSpawn, otherwise the selected weapon's translated
	/// name.
	/// </summary>
	private string WeaponsAvailableText()
	{
		if (_weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.SwitchAtSpawn)
		{
			return I2.Loc.ScriptLocalization.Menu_GameSettings_AllWeapons;
		}else{
			return string.Format(I2.Loc.ScriptLocalization.Menu_GameSettings_OneWeapon, I2.Loc.LocalizationManager.GetTermTranslation("Weapon_" + (string)Weapon.WeaponPrefabProperties[_weaponsAvailable].weaponProperties.weapon.guiName));
		}
	}
	
	/// <summary>
	/// With hide true the whole panel shows or hides; with false it stays visible but its rows and
	/// confirm navigation are disabled, as used around the delete prompt.
	/// </summary>
	public void ShowMenu(bool on, bool hide = true)
	{
		if (hide)
			transform.parent.gameObject.SetActive(on);
		else
		{
			EnableSlots(on);
			confirmKeyNav.enabled = on;
		}

		_active = on;
		customDefocus.gameObject.SetActive(!on);
		if (on)
		{
			RefreshAll();
			_lobbyController.CurrentSubMenu = LobbyController.SubMenu.GameSettings;
			BlackDefocus.SetDepth(transform.parent.GetComponent<UIWidget>().depth);
		}
		else
		{
			customDefocus.ResetToBeginning();
			customDefocus.PlayForward();
		}
		deleteModeButton.gameObject.SetActive(LobbyController.Instance.GameMode.info.customModeIndex >= 0);
	}
	
	/// <summary>
	/// Runs the pending handlers first so GameSetting holds the current edits before the save popup
	/// opens.
	/// </summary>
	public void SaveCustomGameMode()
	{
		if (_onConfirm != null)
			_onConfirm();

		_savePopup.Activate();
	}
	
	public void DeleteGameMode()
	{
		ConfirmPrompt.ShowPrompt(I2.Loc.ScriptLocalization.Menu_CustomGameMode_DeleteModePrompt, ConfirmedDelete, CancelledDelete);
		// Disables the list without hiding it while the prompt is up.
		ShowMenu(false, false);
	}
	
	private void CancelledDelete()
	{
		ShowMenu(true, false);
		SelectFirst();
		StartCoroutine(SetSubmenuStateNextFrame());
	}
	
	private IEnumerator SetSubmenuStateNextFrame()
	{
		yield return null;
		_lobbyController.CurrentSubMenu = LobbyController.SubMenu.GameSettings;
	}
	
	private void ConfirmedDelete()
	{
		StartCoroutine(ConfirmedDeleteDelayed());
	}
	
	/// <summary>
	/// After the delete, the index is clamped to the remaining custom modes and offset past the
	/// built-in ones: deleting index 2 of 3 gives min(2, 1) = 1; deleting the last one gives -1,
	/// which selects the last built-in mode.
	/// </summary>
	private IEnumerator ConfirmedDeleteDelayed()
	{
		ShowMenu(true, false);
		int gamemodeIndex = LobbyController.Instance.GameMode.info.customModeIndex;
		CustomGamemodes.DeleteCurrentGamemode(gamemodeIndex);
		yield return null;
		gamemodeIndex = Mathf.Min(gamemodeIndex, CustomGamemodes.Gamemodes.Count-1);
		LobbyController.Instance.GameModeWasDeleted();
		LobbyController.Instance.SelectGameMode(gamemodeIndex + LobbyController.GameModes.Length, false);
		LobbyController.Instance.RefreshCustomGameModeName();
		_lobbyController.CurrentSubMenu = LobbyController.SubMenu.None;
		GameModeList.invalidateGamemodes = true;
		CloseGameSettings();
	}
}
