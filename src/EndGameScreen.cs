/*
 * Drives the post-match results panel. When the game system raises its end-game event, ShowEndGame
 * builds a sorted scoreboard, optional team badges, a winner or tie line and the restart,
 * next-round and lobby buttons. It then hands off to a staged training-results sequence or a
 * matchmaking countdown when those modes apply. While the panel is active, Update keeps button
 * visibility, the convention auto-restart timer and controller prompt labels current every frame.
 * AddUnlock queues unlock popups for ragdolls, weapon skins and mutators, and a coroutine shows
 * them one at a time. Network authority changes and disconnects feed back into the button state
 * and the slot selection.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InControl;
using I2.Loc;

public class EndGameScreen : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; OnNetworkAuthorityChanged checks it for null before acting.
	/// </summary>
	public static EndGameScreen Instance { get; private set; }

	public ObjectList scoreList;
	public UILabel scoreLabel;
	public UILabel winnerLabel;
	public UILabel infoLabel;
	public GameObject viewPlayerButton;

	public UILabel teamScoresLabel;
	public UIWidget teamScoresContainer;
	public GameObject teamScorePrefab;

	public GameObject restartButton;
	public GameObject nextRoundButton;
	public UILabel nextRoundLabel;
	public UILabel lobbyButtonLabel;
	public GameObject levelProgressionContainer;
	public UIWidget mainWidget, scoresWidget;

	/// <summary>
	/// Holds the enumerator last created by AddUnlock; ForceCloseRagdollUnlock passes it to
	/// StopCoroutine.
	/// </summary>
	private IEnumerator unlockCoroutine;
	/// <summary>
	/// Read only as data: its ragdoll list, PlayerDLC packages and Weapon entries drive GetUnlock
	/// and the popup text.
	/// </summary>
	public Player playerPrefab;

	protected void Awake()
	{
		Instance = this;
		// Paired with the removal in OnDestroy so the static event does not keep calling a
		// destroyed screen.
		NetworkManager.OnNetworkAuthorityChanged += OnNetworkAuthorityChanged;
	}

	protected void OnDestroy()
	{
		NetworkManager.OnNetworkAuthorityChanged -= OnNetworkAuthorityChanged;
	}

	protected void OnNetworkAuthorityChanged(GenericNetworkPlayer newAuthority)
	{
		if (Instance == null)
			return;

		// Buttons are re-evaluated only once the new authority is online, since restart and
		// next-round visibility depend on who holds authority.
		if (NetworkManager.IsAuthorityOnline)
		{
			UpdateRestartAndNextRoundButtons();
		}
	}

	/// <summary>
	/// Marks every score slot belonging to the given player id as left; slots reporting -1 have no
	/// player and are skipped.
	/// </summary>
	public void RemoveDisconnected(int disconnectedId)
	{
		Debug.Log("Player disconnected: " + disconnectedId);
		foreach (GameObject slot in scoreList.slots)
		{
			int id = slot.GetComponent<ScoreSlot>().GetPlayerID();
			if (id != -1 && disconnectedId == id)
				slot.GetComponent<ScoreSlot>().SetPlayerLeft();
		}

		// The 0.1 second delay re-runs HighlightFirst after the slot is flagged, so selection
		// moves to the first slot whose player has not left.
		NetworkHandler.Instance.RunDelayed(HighlightFirst, 0.1f);
	}

	/// <summary>
	/// Pending popups: AddUnlock fills the queue and UnlockRagdolls drains it in order, so several
	/// unlocks from one match show one after another.
	/// </summary>
	private Queue<UnlockInfo> ragdollUnlockQueue = new Queue<UnlockInfo>();
	/// <summary>
	/// True while the drain loop runs, so AddUnlock starts a coroutine only when none is active.
	/// </summary>
	private bool _unlockingRagdolls;
	public TweenScale ragdollUnlockTweenScale;
	public TweenAlpha ragdollUnlockTweenAlpha;
	public UILabel ragdollUnlockLabelPrimary;
	public UILabel ragdollUnlockLabelSecondary;

	/// <summary>
	/// Data for one unlock popup. ragdollIndex -1 means no ragdoll, and the popup shows only the
	/// first kind present, in the order ragdoll, weapon skin, mutators, player settings.
	/// </summary>
	public struct UnlockInfo
	{
		public string playerName;
		public RagdollInfo ragdoll;
		public int ragdollIndex;
		public bool weaponUnlocked;
		public PlayerDLC.DLC.WeaponReplacement weaponReplacement;
		public bool playerSettings;
		public List<Mutator> unlockedMutators;
	}

	/// <summary>
	/// Builds the unlock record for a level from the first ragdoll whose UnlockLevel equals it and
	/// from the DLC weapon skins; unlockedMutators and playerSettings keep their defaults here.
	/// </summary>
	UnlockInfo GetUnlock(int level)
	{
		UnlockInfo info = new UnlockInfo();

		info.ragdollIndex = -1;
		for (int i = 0; i < playerPrefab.ragdolls.Length; i++)
		{
			RagdollInfo rag = playerPrefab.ragdolls[i];
			// The break keeps the lowest-index ragdoll when two share the same unlock level.
			if (rag.UnlockLevel == level)
			{
				info.ragdoll = rag;
				info.ragdollIndex = i;
				break;
			}
		}

		PlayerDLC dlc = playerPrefab.GetComponent<PlayerDLC>();
		info.weaponUnlocked = false;
		foreach (PlayerDLC.DLC pack in dlc.dlcPackages)
		{
			// Each pack must carry exactly one weapon replacement. At the first pack that does
			// not, the error is logged and the remaining packs are not examined, keeping any skin
			// already found.
			if (pack.weaponReplacements.Length != 1)
			{
				Debug.LogError("Error: More than one weapon replacement on " + pack.name);
				break;
			}
			// Packs the player does not own are skipped, except those with id -1, which are always
			// considered.
			if (!pack.Owned && pack.id != -1)
				continue;

			// With no break here, if several packs unlock at the same level, the last one in the
			// list wins.
			if (level == pack.UnlockLevel)
			{
				info.weaponReplacement = pack.weaponReplacements[0];
				info.weaponUnlocked = true;
			}
		}

		return info;
	}

	/// <summary>
	/// Records an unlock for a character reaching a level and queues its popup; levels with nothing
	/// to unlock are ignored.
	/// </summary>
	public void AddUnlock(LobbyCharacter lobbyChar, int level)
	{
		UnlockInfo unlockInfo = GetUnlock(level);
		if (unlockInfo.ragdollIndex != -1 || unlockInfo.weaponUnlocked || (unlockInfo.unlockedMutators != null && unlockInfo.unlockedMutators.Count > 0))
		{
			unlockInfo.playerName = lobbyChar.Name;
			// Only one tutorial hint is set per unlock, chosen in the same priority as the popup:
			// ragdoll, then skin, then mutators.
			if (unlockInfo.ragdollIndex != -1)
				lobbyChar.tutorialText = "Tutorial_NewRagdoll";
			else if (unlockInfo.weaponUnlocked)
				lobbyChar.tutorialText = "Tutorial_NewSkin";
			else if (unlockInfo.unlockedMutators != null && unlockInfo.unlockedMutators.Count > 0)
				TutorialManager.PrepareTutorial(TutorialManager.Tutorial.Mutators);
			// Enqueued before the running check, so an active drain loop picks this entry up on
			// its next pass instead of a second coroutine starting.
			ragdollUnlockQueue.Enqueue(unlockInfo);
			unlockCoroutine = UnlockRagdolls();
			if(!_unlockingRagdolls)
				StartCoroutine(unlockCoroutine);
		}
	}

	/// <summary>
	/// Hides the popup at once by rewinding both tweens and stops the stored coroutine. The queue
	/// is not cleared, so waiting entries show the next time AddUnlock starts the loop.
	/// </summary>
	public void ForceCloseRagdollUnlock()
	{
		_unlockingRagdolls = false;

		ragdollUnlockTweenScale.ResetToBeginning();
		ragdollUnlockTweenAlpha.ResetToBeginning();
		if (unlockCoroutine != null)
			StopCoroutine(unlockCoroutine);
	}

	/// <summary>
	/// Shows queued unlocks one at a time. For each entry it fills the labels, rewinds the tweens,
	/// waits one frame, plays them forward and holds for popupWaitTime. Once the queue is empty,
	/// the alpha tween plays backward to fade the popup out.
	/// </summary>
	private IEnumerator UnlockRagdolls()
	{
		while (ragdollUnlockQueue.Count > 0)
		{
			_unlockingRagdolls = true;
			UnlockInfo info = ragdollUnlockQueue.Dequeue();
			// The primary line starts with the player-name message, and each branch below appends
			// what was unlocked.
			ragdollUnlockLabelPrimary.text = string.Format(ScriptLocalization.Level_UnlockedMessage, info.playerName);
			// Base display time per popup; mutator popups add 1.5 seconds, so they stay 4.5
			// seconds.
			float popupWaitTime = 3f;
			string secondaryText = string.Empty;
			if (info.ragdollIndex != -1)
			{
				ragdollUnlockLabelPrimary.text += " " + ScriptLocalization.Menu_Lobby_ProfileMenu_Ragdoll;
				secondaryText = I2.Loc.LocalizationManager.GetTermTranslation("Ragdoll_" + info.ragdoll.displayName);
			}
			else if (info.weaponUnlocked)
			{
				// The skin's display name comes from the weapon prefab at the replacement's index
				// in the player prefab's Weapon list.
				ragdollUnlockLabelPrimary.text += string.Format(" {0}", string.Format(ScriptLocalization.Menu_Lobby_ProfileMenu_WeaponSkin,
					playerPrefab.GetComponent<Weapon>().weapons[info.weaponReplacement.index].GetComponent<WeaponProperties>().WeaponName));
				if(!string.IsNullOrEmpty(secondaryText))
					secondaryText += ", ";
				secondaryText += I2.Loc.LocalizationManager.GetTermTranslation(info.weaponReplacement.skinName);
			}
			else if (info.unlockedMutators != null && info.unlockedMutators.Count > 0)
			{
				ragdollUnlockLabelPrimary.text += " " + (info.unlockedMutators.Count > 1 ? ScriptLocalization.Level_MutatorPlural : ScriptLocalization.Level_Mutator);
				string mutatorList = string.Empty;
				// Becomes true after the first mutator is written, so newlines go only between
				// entries: three mutators yield two line breaks.
				bool first = false;
				foreach (Mutator mutator in info.unlockedMutators)
				{
					if (!first)
						first = true;
					else
						mutatorList += "\n";
					mutatorList += string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Menu_Mutator_" + mutator));
				}
				secondaryText = mutatorList;
				popupWaitTime += 1.5f;
			}
			else if (info.playerSettings)
			{
				// Player-settings popups clear the primary line and show only the tutorial text.
				ragdollUnlockLabelPrimary.text = string.Empty;
				secondaryText = ScriptLocalization.Tutorial_PlayerSettings;
			}
			ragdollUnlockLabelSecondary.text = secondaryText;
			ragdollUnlockTweenScale.ResetToBeginning();
			ragdollUnlockTweenAlpha.ResetToBeginning();
			// Rewound above and played forward on the next frame, so each queued popup animates in
			// from the tweens' starting values.
			yield return null;
			ragdollUnlockTweenScale.PlayForward();
			ragdollUnlockTweenAlpha.PlayForward();
			yield return new WaitForSeconds(popupWaitTime);
		}

		// Reached only once the queue is empty; the fade-out runs and the flag clears, so the next
		// AddUnlock starts a fresh loop.
		ragdollUnlockTweenAlpha.PlayReverse();
		_unlockingRagdolls = false;
	}

	public GameObject trainingUI;
	public UILabel trainingTime;
	public GameObject trainingTimeNewBest;
	public UILabel trainingBest, trainingNext, trainingNextUnlocked;
	public UISprite trainingMedalInitial, trainingMedalNew;
	public UILabel trainingPreviousTime;
	public AudioClip medalUnlockClip;

	/// <summary>
	/// Holds the running MatchmakingCountdown so it can be stopped when a new one starts or the
	/// player returns to the lobby.
	/// </summary>
	private IEnumerator nextRoundCoroutine;
	/// <summary>
	/// While true, ShowEndGame reserves slots for ready characters not yet in the match and skips
	/// tie adjustments; ShowEndGame clears it at the end.
	/// </summary>
	public static bool PlayersJoiningAtEndGame;
	/// <summary>
	/// -1 means off. ShowEndGame sets it to 10 seconds, or 3 in attract mode, when convention
	/// settings are on.
	/// </summary>
	private float _autoRestartCountdown = -1;

	/// <summary>
	/// Called every frame
	/// </summary>
	protected void Update()
	{
		// The view-player button appears only with a controller, in an online room, outside
		// training.
		viewPlayerButton.SetActive(ControllerEmoteButton.UsingController && !LobbyController.trainingMode && NetworkManager.InRoom);
		// Visibility is recomputed every frame to follow changes in authority, player count and
		// party or shuffle settings; matchmaking and training set their own buttons.
		if (!NetworkManager.IsMatchmaking && !LobbyController.trainingMode)
		{
			bool enoughPlayersToContinue = GameSystem.EnoughPlayersForNextRound();
			restartButton.gameObject.SetActive(NetworkManager.IsAuthority && enoughPlayersToContinue);
			nextRoundButton.gameObject.SetActive((LobbyController.partyMode != LobbyController.PartyMode.Off || LobbyController.shuffleMaps != LobbyController.ShuffleMaps.Off)
				&& enoughPlayersToContinue && NetworkManager.IsAuthority);
		}
		// Counts down in real time with the label showing truncated whole seconds. NextRound fires
		// once the value reaches 1, so a 10 second countdown shows 10 down to 1 and advances after
		// about 9 seconds.
		if (PlatformUtils.ConventionSettings && _autoRestartCountdown != -1)
		{
			infoLabel.text = string.Format("Next round in {0}", (int)_autoRestartCountdown);
			_autoRestartCountdown -= Time.deltaTime;
			if (_autoRestartCountdown <= 1)
				NextRound();
		}
		UpdateEmotes();
	}

	/// <summary>
	/// Refreshes button captions with the platform modifier prefix and strips controller glyphs
	/// when no controller is in use; nothing changes while a Steam Controller is the active device.
	/// </summary>
	private void UpdateEmotes()
	{
		if (InputManager.ActiveDevice is SteamControllerInputDevice)
		{
		}
		else
		{
			if (!NetworkManager.IsMatchmaking)
				lobbyButtonLabel.text = ControllerEmoteButton.PlatformModifier() + (NetworkManager.IsAuthority ? ScriptLocalization.Menu_Game_GameOver_Lobby : ScriptLocalization.Menu_Game_GameOver_OnlineMenu);

			if (!ControllerEmoteButton.UsingController && lobbyButtonLabel.gameObject.activeSelf)
			{
				lobbyButtonLabel.GetComponent<ControllerEmoteButton>().ForceRemoveControllerEmote();
			}

			if (LobbyController.trainingMode)
			{
				if (restartButton.activeSelf)
					restartButton.GetComponentInChildren<UILabel>().text = ControllerEmoteButton.PlatformModifier() + ScriptLocalization.Training_Menu_Retry;
				// The (Y) prefix is added only when a controller is in use.
				nextRoundLabel.text = (ControllerEmoteButton.UsingController ? ControllerEmoteButton.PlatformModifier() + "(Y) " : string.Empty) + ScriptLocalization.Training_Menu_NextMission;

			}
			if (!ControllerEmoteButton.UsingController)
			{
				if (nextRoundButton.activeSelf)
					nextRoundLabel.GetComponent<ControllerEmoteButton>().ForceRemoveControllerEmote();

				if (restartButton.activeSelf)
					restartButton.GetComponentInChildren<ControllerEmoteButton>().ForceRemoveControllerEmote();
			}
		}
	}

	/// <summary>
	/// Hooks ShowEndGame to the end-game event and hides the panel whenever a start countdown
	/// begins, so the screen stays hidden until a match ends.
	/// </summary>
	protected void Start()
	{
		GameSystem.Instance.OnEndGame += ShowEndGame;
		GameSystem.Instance.OnStartGameCountdown += i =>
		{
		    // Start countdown, hide end-game screen
		    gameObject.SetActive(false);
		};

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Closes any unlock popup before resetting the level for a replay.
	/// </summary>
	public void Restart()
	{
		ForceCloseRagdollUnlock();
		ForceCloseRagdollUnlock();
		GameSystem.Instance.ResetLevel();
	}

	/// <summary>
	/// Same as Restart, but passes true to ResetLevel.
	/// </summary>
	public void NextRound()
	{
		ForceCloseRagdollUnlock();
		GameSystem.Instance.ResetLevel(true);
	}

	/// <summary>
	/// Stops the matchmaking countdown before loading the lobby, so it cannot start another round
	/// afterwards.
	/// </summary>
	private void ReturnToLobby()
	{
		if(nextRoundCoroutine != null)
			StopCoroutine(nextRoundCoroutine);
		GameSystem.LoadLobby();
	}

	/// <summary>
	/// Picks the confirmation text by network state: leaving matchmaking, a guest leaving the room,
	/// or returning to the lobby otherwise. Slot buttons stay disabled while the prompt is open;
	/// HighlightFirst, given as the prompt's second callback, turns them back on.
	/// </summary>
	public void Lobby()
	{
		string prompt;
		if (NetworkManager.IsMatchmaking)
		{
			prompt = ScriptLocalization.Menu_Lobby_OnlineMenu_LeaveMatchmaking;
		}
		else if (NetworkManager.InRoom)
		{
			if (!NetworkManager.IsAuthority)
			{
				prompt = ScriptLocalization.Menu_Main_ExitToOnlineLobby;
			}
			else
			{
				prompt = ScriptLocalization.Menu_Lobby_ReturnToLobby;
			}
		}
		else
			prompt = ScriptLocalization.Menu_Lobby_ReturnToLobby;

		ConfirmPrompt.ShowPrompt(prompt, ReturnToLobby, HighlightFirst);
		EnableButtons(false);
	}

	#region End-game scoreboard
	/// <summary>
	/// Returns the lobby colour of the first non-null player on the team, or red if no player is on
	/// it.
	/// </summary>
	public static Color GetTeamColor(int teamID)
	{
		foreach (Player player in GameSystem.Instance.players)
		{
			if (player == null) continue;
			if (player.team == teamID)
				return player.LobbyCharacter.teamColor;
		}

		return Color.red;
	}

	/// <summary>
	/// Empties the score list before a full ShowEndGame rebuild.
	/// </summary>
	public void RefreshScoreboardOnJoin()
	{
		Debug.Log("Refresh scoreboard");
		if (scoreList != null)
			scoreList.ClearSlots();
		ShowEndGame();
	}

	/// <summary>
	/// Totals team scores, sorts players, sizes and fills the score slots, and settles the winner
	/// or tie text. It then lays out team badges and the panel size per mode, and sets buttons, the
	/// convention countdown, training results and selection.
	/// </summary>
	public void ShowEndGame()
	{
		gameObject.SetActive(true);
		trainingUI.SetActive(false);
		ForceCloseRagdollUnlock();
		ChatSlotList.Instance.Disable();

		// Without level progression and outside training, the progression panel is hidden and the
		// panel narrowed to 736.
		if (!ConventionModeOptions.UseLevelProgression && !LobbyController.trainingMode)
		{
			levelProgressionContainer.SetActive(false);
			scoresWidget.rightAnchor.absolute = -24;
			mainWidget.width = 736;
		}

		// Team ids are used directly as indexes into these arrays, which cover teams 0 to 7.
		int numberOfTeams = 8;
		int teamsBitField = 0;
		int[] teamScores = new int[numberOfTeams];
		Color[] teamColors = new Color[numberOfTeams];
		List<TeamScore> activeTeams = new List<TeamScore>();
		foreach (Player player in GameSystem.Instance.players)
		{
			if (player == null)
				continue;
			
			teamScores[player.team] += player.score;
			teamColors[player.team] = player.LobbyCharacter.teamColor;
			// One bit per team with at least one player, with the 0x1F mask keeping the shift
			// under 32. Players on teams 0 and 2 give 0b101, so only those two teams get badges
			// below.
			teamsBitField |= 1 << (player.team & 0x1F);
		}

		// Set up team scores

		if (GameSystem.gameMode.info.useTeams)
		{
			// Clear out old scores
			foreach (Transform child in teamScoresContainer.transform)
				Destroy(child.gameObject);
			// Teams with no players are skipped by testing their bit.
			for (int i = 0; i < numberOfTeams; i++)
			{
				if ((teamsBitField & (1 << i)) == 0)
					continue;
				TeamScore score;
				score.teamID = i;
				score.color = GetTeamColor(i);
				score.score = teamScores[i];
				activeTeams.Add(score);
			}
		}

		//Sort players 
		List<Player> plist = new List<Player>(GameSystem.Instance.players);
		
		// Null entries are removed in place; decrementing i re-checks the entry that shifted into
		// the removed position.
		for (int i=0; i<plist.Count; i++)
		{
			if (plist[i]==null)
				plist.RemoveAt(i--);
		}

		// Players who joined at end game go last. In team modes, players on different teams sort
		// by team total, highest first, then by lower team id. Otherwise, and within one team, the
		// higher score goes first, then fewer deaths: of two players on 5, the one with 1 death
		// lists before the one with 3.
		plist.Sort(delegate (Player player, Player otherPlayer)
			{
				//if joining at endgame, put on bottom of list
				int order = 0;
			    if (player.LobbyCharacter != null && player.LobbyCharacter.joinedAtEndGame)
			        ++order;
			    if (otherPlayer.LobbyCharacter != null && otherPlayer.LobbyCharacter.joinedAtEndGame)
			        --order;
			    if (order != 0) return order;

			    if (GameSystem.gameMode.info.useTeams && player.team != otherPlayer.team)
				{
					// Base order on team scores
					order = -(teamScores[player.team].CompareTo(teamScores[otherPlayer.team]));
					if (order != 0) return order;
					// Break ties with team indexes
					return player.team.CompareTo(otherPlayer.team);
				}
				else
				{
					// Base order on scores
					order = -(player.score.CompareTo(otherPlayer.score));
					if (order != 0) return order;
					// Break ties with number of deaths
					return player.deaths.CompareTo(otherPlayer.deaths);
				}
			});
            
        // When players are joining, slots cover at least every ready lobby player. With 5 ready
        // and 3 in the match, 5 slots are made, and the last two are filled from the lobby near
        // the end of this method.
        int numOfPlayersToShow = PlayersJoiningAtEndGame ?  Mathf.Max(LobbyController.PlayersReady,plist.Count) : plist.Count;
        
        // Slots are rebuilt when their count differs from the player count, and always in
        // training, which shows a single slot.
        if (scoreList.slots == null || scoreList.slots.Length != plist.Count || LobbyController.trainingMode)
		{
			// Reinitalise score list
			scoreList.ClearSlots();
			scoreList.Init(LobbyController.trainingMode ? 1 : numOfPlayersToShow);
			Debug.Log("Init slots: "+numOfPlayersToShow);
		}
        
        scoreLabel.enabled = GameSystem.gameMode.info.showKillsSeparate;
		string winningPlayerLabel = ScriptLocalization.Menu_Game_GameOver_PlayerWins;
		string winningTeamLabel = ScriptLocalization.Menu_Game_GameOver_TeamWins;

		// Tie handling runs only on a normal end of match, not when the board is rebuilt for
		// joining players.
		if (!PlayersJoiningAtEndGame)
		{
			if (!GameSystem.gameMode.info.useTeams)
			{
				// The winner is the first player, if there is no winner then it's a tie
				Player winner = GameSystem.Instance.Winner;
				foreach (Player player in plist)
				{
					// Any other player matching the winner's non-negative score makes it a tie:
					// the winner's recorded win is taken back, floored at zero, and the label
					// switches to the tie text.
					if (player != null && winner != null && player != winner && player.score == winner.score && player.score >= 0)
					{
						GameSystem.Instance.Winner.LobbyCharacter.wins = Mathf.Max(0,GameSystem.Instance.Winner.LobbyCharacter.wins - 1);
						winningPlayerLabel = ScriptLocalization.Menu_Game_GameOver_GameTied;
						break;
					}
				}
			}
			else
			{
				// If there are multiple teams with high score, it's a tie
				int winningTeam = GameSystem.Instance.WinningTeam;
				for (int i = 0; i < teamScores.Length; i++)
				{
					// A second team with the same non-negative total is also a tie, and each
					// player on the winning team loses one win, floored at zero.
					if (i != winningTeam && teamScores[i] == teamScores[winningTeam] && teamScores[i] >= 0)
					{
						for (int playerIndex = 0; playerIndex < plist.Count; playerIndex++)
						{
							if (plist[playerIndex].team == winningTeam)
								plist[playerIndex].LobbyCharacter.wins = Mathf.Max(0,plist[playerIndex].LobbyCharacter.wins-1);
						}
						winningTeamLabel = ScriptLocalization.Menu_Game_GameOver_GameTied;
						break;
					}
				}
			}
		}

		// The winner line is shown only when a winner exists; the team or player format is filled
		// with WinnerName.
		if (GameSystem.Instance.Winner != null)
			winnerLabel.text = string.Format(GameSystem.gameMode.info.useTeams ? winningTeamLabel : winningPlayerLabel, GameSystem.Instance.WinnerName);
		else
			winnerLabel.text = string.Empty;

		// Set scores in list
		for (int i = 0; i < plist.Count; i++)
		    if (i < scoreList.slots.Length)
		        scoreList.slots[i].GetComponent<ScoreSlot>().SetPlayer(plist[i]);
		    else
		        Debug.Log("End-game screen error: Score list index out of range!");

		// Team score display, unique to team games
		if (GameSystem.gameMode.info.useTeams)
		{
			// Panel heights differ per mode: 900 with team badges, 675 for training and 828
			// otherwise.
			mainWidget.height = 900;
			teamScoresContainer.gameObject.SetActive(true);
			teamScoresLabel.enabled = true;

			// Sort teams by score
			activeTeams.Sort(delegate (TeamScore team, TeamScore otherTeam)
			{
				// Negating both scores sorts teams from highest to lowest total.
				return (-team.score).CompareTo((-otherTeam.score));
			});

			int position = 0;
			for (int i = 0; i < activeTeams.Count; i++)
			{
				GameObject newTeamScore = Instantiate(teamScorePrefab);
				newTeamScore.transform.parent = teamScoresContainer.transform;
				newTeamScore.transform.localPosition = new Vector3(position, 0f, 0f);
				newTeamScore.transform.localScale = new Vector3(1f, 1f, 1f);
				newTeamScore.GetComponentInChildren<UILabel>().text = string.Format("{0}", activeTeams[i].score);
				newTeamScore.GetComponent<UISprite>().color = activeTeams[i].color;

				// Each badge sits 70 units to the right of the previous one.
				position += 70;
			}

			// Centres the badge row: 3 teams on a 736 wide panel give 368 - 105 = 263.
			teamScoresContainer.leftAnchor.absolute = mainWidget.width / 2 - (activeTeams.Count * 70 / 2);
		}
		else if (LobbyController.trainingMode)
		{
			mainWidget.height = 675;
			scoresWidget.bottomAnchor.absolute = 400;
			scoresWidget.topAnchor.absolute = 470;
		}
		else
		{
			teamScoresContainer.gameObject.SetActive(false);
			mainWidget.height = 828;
			teamScoresLabel.enabled = false;
		}

		if (ConventionModeOptions.UseLevelProgression)
		{
			// Profiles are saved here only when level progression is on.
			Profile.SaveProfiles();
		}
				
		infoLabel.enabled = false;

		if (NetworkManager.InRoom)
		{
			HashSet<int> readyPlayerIDs = new HashSet<int>();		

			if (!NetworkManager.IsAuthority)
			{
				infoLabel.enabled = true;
			}
		}
			
		UpdateRestartAndNextRoundButtons();

		// Convention builds hide the lobby button, show the info label and arm Update's
		// auto-restart countdown: 3 seconds in attract mode, otherwise 10.
		if (PlatformUtils.ConventionSettings)
		{
			lobbyButtonLabel.transform.parent.gameObject.SetActive(false);
			infoLabel.enabled = true;
			_autoRestartCountdown = PlatformUtils.ConventionAttractMode ? 3 : 10;
		}

		if (LobbyController.trainingMode)
		{
			// Training results are staged over roughly a second, so they run as a coroutine.
			StartCoroutine(TrainingModeOverride());
		}

		if (NetworkManager.InRoom)
			HighlightFirst();

		// WonByDefault is consumed here: its suffix is appended once and the flag reset for the
		// next match.
		if (GameSystem.Instance.WonByDefault)
			winnerLabel.text += " " + ScriptLocalization.Game_GameOver_PlayersLeftDefaultWin;
		GameSystem.Instance.WonByDefault = false;

        // Joining characters fill slots starting right after the last match player.
        int newLeftmostSlot = plist.Count;

        if (PlayersJoiningAtEndGame)
        {
            foreach (LobbyCharacter lobbyChar in LobbyCharacter.characters)
            {
                if (lobbyChar.Ready)
                {
                    bool inGame = false;
                    foreach(Player player in plist)
                        if (player.LobbyCharacter == lobbyChar) { inGame = true;  break;}
                    // Ready characters already represented by a player are skipped, and characters
                    // beyond the slot count are not shown.
                    if (!inGame && newLeftmostSlot < scoreList.slots.Length)
                    {
                        scoreList.slots[newLeftmostSlot++].GetComponent<ScoreSlot>().SetLobbyCharacter(lobbyChar);
                    }
                }
            }
            // Every slot past the match players re-checks its use, including those just given a
            // lobby character.
            for (int i = plist.Count; i < scoreList.slots.Length; i++)
            {
                scoreList.slots[i].GetComponent<ScoreSlot>().CheckInUse();
            }
        }
        
        // The joining flag is one-shot, and each ShowEndGame call clears it.
        PlayersJoiningAtEndGame = false;
    }
    
    /// <summary>
    /// In matchmaking, restart and next-round are hidden, the info label is resized and a fresh
    /// MatchmakingCountdown runs. Otherwise restart needs authority and enough players, and next
    /// round also needs party mode or map shuffle on.
    /// </summary>
    private void UpdateRestartAndNextRoundButtons()
	{
		infoLabel.enabled = NetworkManager.InRoom && !NetworkManager.IsAuthority;

		if (NetworkManager.IsMatchmaking)
		{
			restartButton.SetActive(false);
			nextRoundButton.SetActive(false);
			lobbyButtonLabel.text = ControllerEmoteButton.PlatformModifier() + ScriptLocalization.Menu_Game_GameOver_LeaveGame;
			infoLabel.topAnchor.absolute = 79;
			infoLabel.bottomAnchor.absolute = 19;
			infoLabel.fontSize = 22;
			// Each call restarts the countdown, stopping any earlier one; ReturnToLobby stops it.
			if (nextRoundCoroutine != null)
				StopCoroutine(nextRoundCoroutine);
			nextRoundCoroutine = MatchmakingCountdown();
			StartCoroutine(nextRoundCoroutine);
		}
		else
		{
			lobbyButtonLabel.text = ControllerEmoteButton.PlatformModifier() + (NetworkManager.IsAuthority ? ScriptLocalization.Menu_Game_GameOver_Lobby : ScriptLocalization.Menu_Game_GameOver_OnlineMenu);
			if (!ControllerEmoteButton.UsingController)
			{
				lobbyButtonLabel.GetComponent<ControllerEmoteButton>().ForceRemoveControllerEmote();
			}

            bool enoughPlayersToContinue = GameSystem.EnoughPlayersForNextRound();
			restartButton.gameObject.SetActive(NetworkManager.IsAuthority && enoughPlayersToContinue);
			if (restartButton.activeSelf)
				restartButton.GetComponent<UIButton>().isEnabled = enoughPlayersToContinue;
			nextRoundButton.gameObject.SetActive((LobbyController.partyMode != LobbyController.PartyMode.Off || LobbyController.shuffleMaps != LobbyController.ShuffleMaps.Off)
				&& enoughPlayersToContinue && NetworkManager.IsAuthority);
		}
	}

	/// <summary>
	/// Enables slot buttons and gives UI focus to the first slot whose player is still present,
	/// sending it a hover so it shows highlighted; does nothing offline or with no slots.
	/// </summary>
	public void HighlightFirst()
	{
		if (scoreList.slots.Length == 0 || !NetworkManager.InRoom)
			return;

		EnableButtons(true);

		// Select the first slot whose player is still present
		foreach (GameObject slot in scoreList.slots)
		{
			if (slot == null)
				continue;
			ScoreSlot scoreSlot = slot.GetComponent<ScoreSlot>();
			if (scoreSlot == null || scoreSlot.playerLeft)
				continue;

			UICamera.selectedObject = slot;
			UICamera.Notify(UICamera.selectedObject, "OnHover", true);
			return;
		}
	}

	public void EnableButtons(bool on)
	{
		foreach(GameObject slot in scoreList.slots)
		{
			if (slot != null)
				slot.GetComponent<ScoreSlot>().EnableButton(on);
		}
	}

	/// <summary>
	/// Counts down ten seconds, clicking on the last two ticks. Each second it switches between the
	/// normal and not-enough-players text by whether the players array holds at least two entries.
	/// Afterwards it waits frame by frame until this client holds authority, then starts the next
	/// round, or resets the online session with the AFK code if a local human has idled over 45
	/// seconds.
	/// </summary>
	private IEnumerator MatchmakingCountdown()
	{
		infoLabel.enabled = true;
		bool enoughPlayersToContinue = GameSystem.Instance.players.Length >= 2;
		string mainText = enoughPlayersToContinue ? ScriptLocalization.Menu_Game_GameOver_NextRoundCountdown : ScriptLocalization.Menu_Game_GameOver_NextRoundCountdown_NotEnough;
		for (int i = 10; i > 0; i--)
		{
			infoLabel.text = string.Format(mainText, i);
			if (i < 3)
				AudioManager.ClickSound();

			yield return new WaitForSeconds(1f);
			enoughPlayersToContinue = GameSystem.Instance.players.Length >= 2;
			mainText = enoughPlayersToContinue ? ScriptLocalization.Menu_Game_GameOver_NextRoundCountdown : ScriptLocalization.Menu_Game_GameOver_NextRoundCountdown_NotEnough;
		}

		infoLabel.text = string.Format(mainText, 0);
		while (true)
		{
			enoughPlayersToContinue = true;

			if (NetworkManager.IsAuthority)
			{
				// Kick authority off the game if they're AFK
				float timeAfk = 0f;
				// The longest idle time across all local human characters decides the kick.
				foreach (LobbyCharacter lobbyChar in LobbyCharacter.characters)
				{
					if (lobbyChar.LocalHuman)
					{
						if (lobbyChar.timeAfk > timeAfk)
						{
							timeAfk = lobbyChar.timeAfk;
						}
					}
				}

				if (timeAfk > 45f)
				{
					NetworkHandler.ResetOnline(ScreencheatErrorCode.AfkKicker);
					yield break;
				}

				NextRound();
				break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// Hides the new-best, next-time and next-mission elements and shows the training panel. It
	/// then reveals, with short pauses between steps, the run and best times with medals, any
	/// new-medal animation, the time for the next medal, the bronze unlock notice and finally the
	/// next-mission button.
	/// </summary>
	private IEnumerator TrainingModeOverride()
	{
		// make tutorial text visible
		nextRoundButton.SetActive(true);
		nextRoundLabel.text = (ControllerEmoteButton.UsingController ? ControllerEmoteButton.PlatformModifier() + "(Y) " : string.Empty) + ScriptLocalization.Training_Menu_NextMission;
		restartButton.GetComponentInChildren<UILabel>().text = ControllerEmoteButton.PlatformModifier() + ScriptLocalization.Training_Menu_Retry;

		// Make the new-best image and times invisible
		trainingMedalNew.enabled = false;
		trainingNext.enabled = false;
		trainingPreviousTime.enabled = false;
		trainingTimeNewBest.gameObject.SetActive(false);
		nextRoundButton.gameObject.SetActive(false);
		trainingNextUnlocked.alpha = 0f;
		trainingNext.alpha = 0f;

		TweenAlpha nextRoundTween = nextRoundButton.GetComponent<TweenAlpha>();
		nextRoundTween.ResetToBeginning();

		if (!ControllerEmoteButton.UsingController)
		{
			if (nextRoundButton.activeSelf)
				nextRoundLabel.GetComponent<ControllerEmoteButton>().ForceRemoveControllerEmote();
			restartButton.GetComponentInChildren<ControllerEmoteButton>().ForceRemoveControllerEmote();
		}

		trainingUI.SetActive(true);
		yield return null;

		// Set the new time
		winnerLabel.text = ScriptLocalization.Training_GameOver_MissionComplete;

		TargetMode mode = (TargetMode)GameSystem.gameMode;
		Map selectedMap = LobbyController.Instance != null ? LobbyController.Instance.SelectedMap : LobbyController.CurrentlyLoadedMap;
        // The partial target set uses the map's basic training times, otherwise the advanced ones.
        Map.TrainingModeInfo info = GameSystem.gameMode.info.targetDummyUsePartialSet ? selectedMap.basicTrainingMode : selectedMap.advancedTrainingMode;
        trainingTime.text = string.Format(ScriptLocalization.Training_GameOver_Time, mode.FinishTime);

		trainingBest.text = string.Format(ScriptLocalization.Training_Menu_SelectMission_PersonalBest, mode.PersonalBestTime);
		trainingMedalInitial.spriteName = GetMedalUnlocked(mode.PreviousBestRecord, info);
		trainingMedalNew.spriteName = GetMedalUnlocked(mode.FinishTime, info);

		yield return new WaitForSeconds(0.5f);
		// True when the medal for this run differs from the one for the previous best.
		bool sameMedal = trainingMedalInitial.spriteName != trainingMedalNew.spriteName;

		// Play the new-best set time things
		if (mode.NewRecordSet)
		{
			trainingTimeNewBest.gameObject.SetActive(true);
			TweenAlpha newBestAlpha = trainingTimeNewBest.GetComponent<TweenAlpha>();
			TweenPosition newBestPos = trainingTimeNewBest.GetComponent<TweenPosition>();
			newBestAlpha.ResetToBeginning();
			newBestPos.ResetToBeginning();
			newBestAlpha.PlayForward();
			newBestPos.PlayForward();

			// The new medal animates only on a new record that earns a different medal while the
			// old one was not gold; a MedalNone result plays the sound without the pop-in.
			if (trainingMedalInitial.spriteName != "MedalGold" && sameMedal)
			{
				trainingMedalNew.enabled = true;
				TweenAlpha alpha = trainingMedalNew.GetComponent<TweenAlpha>();
				TweenScale scale = trainingMedalNew.GetComponent<TweenScale>();
				if (trainingMedalNew.spriteName != "MedalNone")
				{
					alpha.ResetToBeginning();
					scale.ResetToBeginning();
					alpha.PlayForward();
					scale.PlayForward();
				}
				AudioManager.PlayClip(medalUnlockClip, AudioManager.ClipType.Sfx, 1f, 1f);
			}
		}
		else
		{
			trainingMedalNew.enabled = false;
		}

		// A return of zero means gold is already held, which hides the hint.
		float timeForNext = GetTimeForNextMedal(mode.PersonalBestTime, info);
		trainingNext.enabled = timeForNext > 0;
		trainingNext.text = string.Format(ScriptLocalization.Training_GameOver_TimeForNext, timeForNext);

		yield return new WaitForSeconds(0.25f);
		if (trainingNext.enabled)
		{
			foreach (UITweener tweener in trainingNext.GetComponents<UITweener>())
			{
				tweener.ResetToBeginning();
				tweener.PlayForward();
			}
		}

		yield return new WaitForSeconds(0.25f);
		// Shown only when this run reached bronze and the previous best had not.
		trainingNextUnlocked.enabled = mode.FinishTime <= info.bronzeTime && mode.PreviousBestRecord > info.bronzeTime;
		if (trainingNextUnlocked.enabled)
		{
			foreach (UITweener tweener in trainingNextUnlocked.GetComponents<UITweener>())
			{
				tweener.ResetToBeginning();
				tweener.PlayForward();
			}
		}

		yield return new WaitForSeconds(0.25f);

		// NEXT MISSION
		nextRoundButton.gameObject.SetActive(TargetMode.GetBestMedalIndex(mode.PersonalBestTime) > 0);
		if (nextRoundButton.activeSelf)
			nextRoundTween.PlayForward();
	}

	/// <summary>
	/// Maps a time to the best medal it meets, with times under 0.1 counting as no time at all.
	/// With gold 30, silver 45 and bronze 60, a time of 40 gives MedalSilver and 0 gives MedalNone.
	/// </summary>
	private string GetMedalUnlocked(float time, Map.TrainingModeInfo info)
	{
		if (time < 0.1f)
			time = float.MaxValue;
		if (time <= info.goldTime)
			return "MedalGold";
		if (time <= info.silverTime)
			return "MedalSilver";
		if (time <= info.bronzeTime)
			return "MedalBronze";
		return "MedalNone";
	}

	/// <summary>
	/// Returns the threshold to beat for the next medal up, using the same tiers. With gold 30,
	/// silver 45 and bronze 60, a best of 40 returns 30, 70 or 0 return 60, and 25 returns 0.
	/// </summary>
	private float GetTimeForNextMedal(float time, Map.TrainingModeInfo info)
	{
		if (time < 0.1f)
			time = float.MaxValue;
		if (time <= info.goldTime)
			return 0;
		if (time <= info.silverTime)
			return info.goldTime;
		if (time <= info.bronzeTime)
			return info.silverTime;
		return info.bronzeTime;
	}
	#endregion

	/// <summary>
	/// Team total and colour, used to sort and draw the team badges.
	/// </summary>
	public struct TeamScore
	{
		public int teamID;
		public Color color;
		public int score;
	}

	/// <summary>
	/// Hides the confirmation and restores slot buttons and selection through HighlightFirst.
	/// </summary>
	public void CloseConfirmPrompt()
	{
		ConfirmPrompt.HidePrompt();
		HighlightFirst();
	}
}
