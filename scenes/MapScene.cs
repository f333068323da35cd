// The map scenes ("Museum", "Garden", "Spin"): one arena (a floor, walls, spawn points, the overview "Main Camera"),
// the match's GameSystem with its settings, and the match UI (per-player HUDs, start countdown, scoreboard, pause, the
// game-over prompt and the end screen), the objects of the game modes (MapModes) and the map props (MapProps). The
// maps differ where the scripts read them: the Museum's hills, balcony and ledge with the elevator, the moving
// platform and the vent, the Garden's terrace with its jump pad, open edge and pond; the Spin is a wheel instead of a
// walled floor, with gravity turned around it (MapSpin).
using UnityEngine;

public static class MapScene
{
	public static void Build(string name)
	{
		Common.Persistent();

		// The overview camera, by its name: before the match and at game over.
		GameObject mainCamera = View.Obj("Main Camera", null, typeof(Camera));
		mainCamera.transform.position = new Vector3(0f, 22f, -22f);
		mainCamera.transform.rotation = Quaternion.Euler(45f, 0f, 0f);

		// GameSystem first: the UI's Awakes and Starts read GameSystem.Instance; the scoreboard comes after it.
		GameObject game = View.Obj("Game");
		GameSystem system = game.Add<GameSystem>();
		system.playerPrefab = MatchPrefabs.Player;
		system.lobbyControllerPrefab = LobbyPrefabs.Controller;
		game.Add<GameSetting>();
		game.Add<RoomSetting>();
		game.Add<PhotonView>();
		game.Add<NetworkView>();
		game.Add<NetView>();
		// The players' chat messages, shown on their screens.
		game.Add<GameChatManager>();
		// The match begin and end events; the grenade that Martyrdom drops where a player dies.
		game.Add<GameSystemAnalytics>();
		system.matyrdomGrenade = Resources.Load<GameObject>("Grenade");
		// The Australian mutator's textures, put on the map's materials and the sky (blank placeholders).
		system.australiaTexture = new Texture2D(1, 1) { name = "Australia" };
		system.australiaColTexture = new Texture2D(1, 1) { name = "AustraliaCol" };

		Hill centreHill = null;
		Vector3 trainingOrigin = Vector3.zero, trainingScale = Vector3.one;
		if (name == MapSpin.Name)
		{
			MapSpin.Build();
			trainingOrigin = MapSpin.TrainingOrigin;
			trainingScale = MapSpin.TrainingScale;
		}
		else
		{
			Arena();
			centreHill = MapModes.Build(name);
			MapProps.Build(name);
		}
		AchievementManager achievements = View.Obj<AchievementManager>("AchievementManager");
		achievements.museumCenterHill = centreHill;

		GameObject ui = View.UIRoot();
		Common.Fader(ui);
		Common.Defocus(ui);
		Common.Prompt(ui);
		HUD(ui);
		StartInfo(ui);
		GameOver(ui);
		EndScreen(ui);
		Scoreboard(ui);
		Pause(ui);
		ProfileView.Controls(ui);
		OptionsView.Build(ui);
		View.Obj<ChatSlotList>("ChatSlotList", ui);
		GameObject cover = View.Obj("JoinMidgameTransition", ui);
		cover.Add<UISprite>().alpha = 0f;
		cover.Add<JoinMidgameTransition>();
		View.Label(ui, "JoinMidgameBanner", "").Add<JoinMidgameBanner>();
		TrainingView.Map(ui, trainingOrigin, trainingScale);
	}

	/// <summary>
	/// A walled square floor (top at y = 0) with a spawn point for each of the eight player slots around the middle,
	/// facing it, and three more for each of the two teams on the west and east sides.
	/// </summary>
	private static void Arena()
	{
		Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(32f, 1f, 32f));
		Box("WallNorth", new Vector3(0f, 2f, 16.5f), new Vector3(34f, 4f, 1f));
		Box("WallSouth", new Vector3(0f, 2f, -16.5f), new Vector3(34f, 4f, 1f));
		Box("WallEast", new Vector3(16.5f, 2f, 0f), new Vector3(1f, 4f, 32f));
		Box("WallWest", new Vector3(-16.5f, 2f, 0f), new Vector3(1f, 4f, 32f));
		for (int i = 0; i < MapModes.Spawns.Length; i++)
		{
			Spawn("SpawnPoint" + (i + 1), MapModes.Spawns[i], SpawnPoint.SpawnType.Neutral);
		}
		for (int i = 0; i < 3; i++)
		{
			Spawn("TeamASpawn" + (i + 1), new Vector3(-14.5f, 0f, 5f * (i - 1)), SpawnPoint.SpawnType.TeamA);
			Spawn("TeamBSpawn" + (i + 1), new Vector3(14.5f, 0f, 5f * (1 - i)), SpawnPoint.SpawnType.TeamB);
		}
	}

	/// <summary>A spawn point on the ground at (x, z), 1.05 up, looking at the middle.</summary>
	private static void Spawn(string name, Vector3 ground, SpawnPoint.SpawnType team)
	{
		Vector3 toCentre = -ground;
		toCentre.y = 0f;
		Spawn(name, ground, Vector3.up, toCentre, team);
	}

	/// <summary>A spawn point 1.05 over the ground along its up, looking the way given.</summary>
	public static void Spawn(string name, Vector3 ground, Vector3 up, Vector3 facing, SpawnPoint.SpawnType team)
	{
		GameObject spawn = View.Obj(name);
		spawn.tag = "SpawnPoint";
		spawn.transform.position = ground + up * 1.05f;
		spawn.transform.rotation = Quaternion.LookRotation(facing, up);
		spawn.Add<MeshRenderer>().sharedMaterial = View.Material();
		spawn.Add<SpawnPoint>().team = team;
	}

	/// <summary>A solid block of the map (walls, floors, ledges).</summary>
	public static GameObject Box(string name, Vector3 centre, Vector3 size)
	{
		GameObject go = View.Obj(name);
		go.transform.position = centre;
		go.Add<BoxCollider>().size = size;
		go.Add<MeshRenderer>().sharedMaterial = View.Material();
		return go;
	}

	/// <summary>The players' screens (made at the start from the prefab), the centre timer and the screen dividers.</summary>
	private static void HUD(GameObject ui)
	{
		GameObject gameUI = View.Obj("GameUI", ui);
		gameUI.Add<UIPanel>();
		gameUI.Add<GameUIManager>().playerGameScreenPrefab = MatchPrefabs.PlayerGameScreen;

		View.Obj("KillFeed", ui, typeof(UILabel), typeof(DeathMessenger));

		GameObject timer = View.Obj("OneShotTimer", ui);
		timer.Add<UIWidget>().height = 60;
		OneShotTimer oneShot = timer.Add<OneShotTimer>();
		oneShot.backgroundSprite = View.Sprite(timer, "Background");
		oneShot.medalSprite = View.Sprite(timer, "Medal");
		View.Label(timer, "Time", "");

		GameObject dividers = View.Obj("ScreenDividers", ui);
		ScreenDividers d = dividers.Add<ScreenDividers>();
		d.blackBackgroundCamera = View.Obj("BlackBackgroundCamera", dividers).Add<Camera>();
		d.topDivider = View.Sprite(dividers, "Top").gameObject;
		d.bottomDivider = View.Sprite(dividers, "Bottom").gameObject;
		d.centerDivider = View.Sprite(dividers, "Center").gameObject;
		d.p78CenterDivider = View.Sprite(dividers, "Center78").gameObject;
	}

	/// <summary>The mode's name and description over the countdown before the match.</summary>
	private static void StartInfo(GameObject ui)
	{
		GameObject go = View.Obj("StartGameInfo", ui);
		go.Add<UIWidget>();
		StartGameInfo info = go.Add<StartGameInfo>();
		info.background = View.Sprite(go, "Background");
		GameObject title = View.Obj("Title", go);
		info.gameModeName = View.Label(title, "ModeName", "");
		info.gameModeDescription = View.Label(go, "ModeDescription", "");
		GameObject count = View.Obj("Count", go);
		info.counterDescription = View.Label(count, "CounterDescription", "");
		info.counter = View.Label(count, "Counter", "");
		// Convention settings count down here instead (StartGameInfo.Awake shows it).
		info.conventionCountdown = View.Obj("ConventionCountdown", go);
		info.conventionCounter = View.Label(info.conventionCountdown, "Counter", "");
		info.conventionCountdown.SetActive(false);
	}

	/// <summary>"NAME wins!" over the winner's view, for the 4.5 s before the end screen.</summary>
	private static void GameOver(GameObject ui)
	{
		GameObject go = View.Obj("GameOverPrompt", ui);
		go.Add<UIWidget>();
		GameOverPrompt prompt = go.Add<GameOverPrompt>();
		prompt.tweenAlpha = View.Fade(go, 0f, 1f, 0.5f);
		prompt.tweenScale = View.Scale(go, 0.5f);
		prompt.winnerLabel = View.Label(go, "Winner", "");
		prompt.gameOverSound = View.Clip("GameOver", 3f);
	}

	/// <summary>The ranking, each human's XP gained, and the way on (restart, next round, back to the lobby).</summary>
	private static void EndScreen(GameObject ui)
	{
		GameObject go = View.Obj("EndGameScreen", ui);
		EndGameScreen end = go.Add<EndGameScreen>();
		end.mainWidget = go.Add<UIWidget>();
		end.playerPrefab = MatchPrefabs.Player.GetComponent<Player>();
		end.winnerLabel = View.Label(go, "Winner", "");
		end.infoLabel = View.Label(go, "Info", "");
		// Shown only for team games (EndGameScreen.ShowEndGame turns them on).
		end.teamScoresLabel = View.Label(go, "TeamScoresTitle", "Menu_Game_TeamScores");
		end.teamScoresLabel.enabled = false;
		end.teamScoresContainer = View.Obj<UIWidget>("TeamScores", go);
		end.teamScoresContainer.gameObject.SetActive(false);
		end.teamScorePrefab = MatchPrefabs.TeamScore;

		GameObject scores = View.Obj("Scores", go);
		end.scoresWidget = scores.Add<UIWidget>();
		ColumnHeaders(scores, out end.scoreLabel);
		end.levelProgressionContainer = View.Obj("LevelHeader", scores);
		View.Label(end.levelProgressionContainer, "Label", "Menu_Game_Scoreboard_Level");
		end.scoreList = ScoreList(scores, MatchPrefabs.EndScoreSlot);

		end.viewPlayerButton = View.Label(go, "ViewPlayer", "Menu_Game_ViewPlayer").gameObject;
		UIButton restart = View.Button(go, "Restart", "Menu_Game_GameOver_Restart", View.Call(end, "Restart"));
		Emote(restart.GetComponentInChildren<UILabel>(), "(X)", "F");
		end.restartButton = restart.gameObject;
		UIButton nextRound = View.Button(go, "NextRound", "Menu_Game_GameOver_NextRound", View.Call(end, "NextRound"));
		View.Fade(nextRound.gameObject, 0f, 1f);
		end.nextRoundButton = nextRound.gameObject;
		end.nextRoundLabel = nextRound.GetComponentInChildren<UILabel>();
		Emote(end.nextRoundLabel, "(Y)", "");
		// The lobby button's label is the end screen's to set.
		UIButton lobby = View.Button(go, "Lobby", "", View.Call(end, "Lobby"));
		end.lobbyButtonLabel = lobby.GetComponentInChildren<UILabel>();
		end.lobbyButtonLabel.text = "Lobby";
		Emote(end.lobbyButtonLabel, "(B)", "ESC");
		View.Row(restart, nextRound, lobby);

		GameObject unlock = View.Obj("Unlock", go);
		unlock.Add<UIWidget>().alpha = 0f;
		end.ragdollUnlockTweenAlpha = View.Fade(unlock, 0f, 1f);
		end.ragdollUnlockTweenScale = View.Scale(unlock);
		end.ragdollUnlockLabelPrimary = View.Label(unlock, "Primary", "");
		end.ragdollUnlockLabelSecondary = View.Label(unlock, "Secondary", "");

		TrainingView.EndScreen(end);
	}

	/// <summary>A label whose button glyph is swapped for the keyboard key when the keyboard is in use.</summary>
	private static void Emote(UILabel label, string controllerEmote, string keyboardEmote)
	{
		ControllerEmoteButton emote = label.Add<ControllerEmoteButton>();
		emote.label = label;
		emote.controllerEmote = controllerEmote;
		emote.keyboardEmote = keyboardEmote;
	}

	/// <summary>The column titles over the score rows; the score column shows only where kills are counted apart.</summary>
	private static void ColumnHeaders(GameObject parent, out UILabel scoreLabel)
	{
		GameObject header = View.Obj("Header", parent);
		View.Label(header, "Player", "Menu_Game_Scoreboard_Player");
		scoreLabel = View.Label(header, "Score", "Menu_Game_Scoreboard_Score");
		View.Label(header, "Kills", "Menu_Game_Scoreboard_Kills");
		View.Label(header, "Deaths", "Menu_Game_Scoreboard_Deaths");
		View.Label(header, "Wins", "Menu_Game_Scoreboard_Wins");
	}

	private static ObjectList ScoreList(GameObject parent, GameObject slotPrefab)
	{
		GameObject go = View.Obj("List", parent);
		go.Add<UIWidget>();
		ObjectList list = go.Add<ObjectList>();
		list.type = ObjectList.ListType.Generic;
		list.slotPrefab = slotPrefab;
		list.incOffset = 55f;
		return list;
	}

	/// <summary>The scoreboard that Tab opens over a running match.</summary>
	private static void Scoreboard(GameObject ui)
	{
		GameObject go = View.Obj("ScoreboardScreen", ui);
		ScoreboardScreen board = go.Add<ScoreboardScreen>();
		board.mainWidget = go.Add<UIWidget>();
		board.mainWidget.depth = 20;
		board.titleLabel = View.Label(go, "Title", "");
		board.gameInfoLabel = View.Label(go, "GameInfo", "");
		board.teamScoresLabel = View.Label(go, "TeamScoresTitle", "Menu_Game_TeamScores");
		board.teamScoresContainer = View.Obj<UIWidget>("TeamScores", go);
		board.teamScorePrefab = MatchPrefabs.TeamScore;
		ColumnHeaders(go, out board.scoreLabel);
		board.scoreList = ScoreList(go, MatchPrefabs.ScoreSlot);
		board.viewPlayerLabel = View.Label(go, "ViewPlayer", "Menu_Game_ViewPlayer");
	}

	/// <summary>The pause menu: resume, controls, options, back to the lobby, restart (training) and quit.</summary>
	private static PauseScreen Pause(GameObject ui)
	{
		GameObject go = View.Obj("PauseScreen", ui);
		PauseScreen pause = go.Add<PauseScreen>();
		pause.widget = go.Add<UIWidget>();
		pause.widget.depth = 10;
		View.Move(go);
		View.Fade(go, 0f, 1f);
		pause.pausedTitleSprite = View.Sprite(go, "TitleBar");
		View.Label(pause.pausedTitleSprite.gameObject, "Title", "Menu_Game_Paused_Title");
		pause.pausedPlayerLabel = View.Label(pause.pausedTitleSprite.gameObject, "Player", "");
		pause.resumeButton = View.Button(go, "Resume", "Menu_Game_Paused_Resume", View.Call(pause, "UnPause"));
		UIButton controls = View.Button(go, "Controls", "Menu_Game_Paused_Controls", View.Call(pause, "Controls"));
		pause.controlsButton = controls.GetComponent<UIWidget>();
		UIButton options = View.Button(go, "Options", "Menu_Game_Paused_Options", View.Call(pause, "AudioOptions"));
		UIButton lobby = View.Button(go, "Lobby", "", View.Call(pause, "ToLobby"));
		pause.quitLabel = lobby.GetComponentInChildren<UILabel>();
		UIButton restart = View.Button(go, "Restart", "Menu_Game_Paused_Restart", View.Call(pause, "RestartLevel"));
		pause.restartButton = restart.gameObject;
		restart.gameObject.SetActive(false);
		UIButton quit = View.Button(go, "Quit", "Menu_Game_Paused_QuitGame", View.Call(pause, "Quit"));
		pause.exitGameButton = quit.gameObject;
		pause.buttons = new[] { controls, options, lobby, restart, quit };
		pause.buttonNavs = new UIKeyNavigation[pause.buttons.Length];
		for (int i = 0; i < pause.buttons.Length; i++) pause.buttonNavs[i] = pause.buttons[i].GetComponent<UIKeyNavigation>();
		View.Column(pause.resumeButton, controls, options, lobby, quit);
		return pause;
	}
}
