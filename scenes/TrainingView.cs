// Training (target practice): the lobby's menu in training, the end screen's training panel (time, medals, best time,
// time for the next medal) and a map's training objects: where the player stands for a run (TargetModePlayerSpawn)
// and the routes the target dummies walk (AIWaypointSet with its AIWaypoint children).
using UnityEngine;

public static class TrainingView
{
	/// <summary>
	/// In training the lobby's menu is map, mission and play (game and bot settings are hidden, and the play button
	/// sits under the mission button): Down from the mission button goes to play, and Up from play comes back.
	/// </summary>
	public static void Lobby(GameObject ui, LobbyController lobby)
	{
		if (!LobbyController.trainingMode) return;
		lobby.selectGameMode.GetComponent<UIKeyNavigation>().onDown = lobby.startGame.gameObject;
		lobby.startGame.GetComponent<UIKeyNavigation>().onUp = lobby.selectGameMode.gameObject;
	}

	/// <summary>
	/// The end screen's training panel (hidden until a training run ends): the run's time, the medal held before and the
	/// one this run earned, "new best", the personal best, the time for the next medal and "next mission unlocked".
	/// </summary>
	public static void EndScreen(EndGameScreen end)
	{
		GameObject panel = View.Obj("Training", end.gameObject);
		end.trainingUI = panel;
		end.trainingTime = View.Label(panel, "Time", "");
		end.trainingMedalInitial = View.Sprite(panel, "Medal");
		end.trainingMedalNew = View.Sprite(panel, "NewMedal");
		View.Fade(end.trainingMedalNew.gameObject, 0f, 1f, 0.5f);
		View.Scale(end.trainingMedalNew.gameObject, 0.5f).from = new Vector3(2f, 2f, 1f);
		end.trainingTimeNewBest = View.Label(panel, "NewBest", "Training_GameOver_NewBest").gameObject;
		View.Fade(end.trainingTimeNewBest, 0f, 1f, 0.5f);
		View.Move(end.trainingTimeNewBest, 0.5f);
		end.trainingPreviousTime = View.Label(panel, "PreviousTime", "");
		end.trainingBest = View.Label(panel, "Best", "");
		end.trainingNext = View.Label(panel, "Next", "");
		View.Fade(end.trainingNext.gameObject, 0f, 1f);
		end.trainingNextUnlocked = View.Label(panel, "NextUnlocked", "Training_GameOver_NextMissionUnlocked");
		View.Fade(end.trainingNextUnlocked.gameObject, 0f, 1f);
		end.medalUnlockClip = View.Clip("MedalUnlock");
	}

	/// <summary>
	/// The map's training objects under one "Training" object, active only when the game is in training (no other mode
	/// reads them; the routes register themselves when they wake). The player stands at the south end (clear of the
	/// Museum's vent) looking north; six routes cross the arena's south half in front of them, each dummy walking from
	/// one side to the other and back (clear of the Museum's elevator and balcony). The basic mission takes every second
	/// route from the last, the advanced and endless missions all six; the last route is the farthest, so the dummies
	/// of the basic mission come nearer one by one and never walk behind the bodies of the ones before. The layout is for
	/// a floor at height 0, 32 wide; the whole is then moved to origin and scaled (a map of another shape fits it in).
	/// </summary>
	public static void Map(GameObject ui, Vector3 origin, Vector3 scale)
	{
		GameObject training = View.Obj("Training");
		training.SetActive(LobbyController.trainingMode);
		if (LobbyController.trainingMode || PlatformUtils.ConventionSettings) PauseRestart(ui.GetComponentInChildren<PauseScreen>(true));

		GameObject spawn = View.Obj("TargetModePlayerSpawn", training);
		spawn.transform.position = new Vector3(0f, 1.05f, -13f);
		spawn.transform.rotation = Quaternion.identity;
		spawn.Add<TargetModePlayerSpawn>();

		float[] lanes = { -10f, -8.5f, -7f, -5.5f, -4f, -2.5f };
		for (int i = 0; i < lanes.Length; i++)
		{
			// Alternate sides, so consecutive dummies come from opposite walls.
			float side = i % 2 == 0 ? -1f : 1f;
			GameObject set = View.Obj("Route" + (i + 1), training);
			set.Add<AIWaypointSet>().pingPong = true;
			Waypoint(set, "Start", new Vector3(9f * side, 1.05f, lanes[i]));
			Waypoint(set, "End", new Vector3(-9f * side, 1.05f, lanes[i]));
		}
		training.transform.position = origin;
		training.transform.localScale = scale;
	}

	/// <summary>In training (and convention settings) the pause menu shows its restart button, under resume and over the controls.</summary>
	private static void PauseRestart(PauseScreen pause)
	{
		UIKeyNavigation resume = pause.resumeButton.GetComponent<UIKeyNavigation>();
		UIKeyNavigation restart = pause.restartButton.GetComponent<UIKeyNavigation>();
		UIKeyNavigation controls = pause.controlsButton.GetComponent<UIKeyNavigation>();
		restart.constraint = UIKeyNavigation.Constraint.Explicit;
		resume.onDown = restart.gameObject;
		restart.onUp = resume.gameObject;
		restart.onDown = controls.gameObject;
		controls.onUp = restart.gameObject;
	}

	private static void Waypoint(GameObject set, string name, Vector3 position)
	{
		GameObject go = View.Obj(name, set);
		go.transform.position = position;
		go.Add<AIWaypoint>();
	}
}
