// The prefabs of a match, as the inspector would hold them: the player ("Player", also loaded by Resources.Load) with
// its ten weapons (WeaponPrefabs) and its ragdolls (unlocked by level), the per-player HUD (PlayerGameScreen) with its
// message label and weapon switch panel, and the score rows of the scoreboard and of the end screen (the latter with
// its level-progress part).
using UnityEngine;

public static class MatchPrefabs
{
	/// <summary>The player: GameSystem.playerPrefab, EndGameScreen.playerPrefab and Resources "Player".</summary>
	public static GameObject Player { get; private set; }

	/// <summary>The split-screen HUD of one player (GameUIManager.playerGameScreenPrefab).</summary>
	public static GameObject PlayerGameScreen { get; private set; }

	/// <summary>A row of the mid-match scoreboard.</summary>
	public static GameObject ScoreSlot { get; private set; }

	/// <summary>A row of the end screen: the scoreboard row with the level progress (XP) beside it.</summary>
	public static GameObject EndScoreSlot { get; private set; }

	/// <summary>A team's score badge (team modes).</summary>
	public static GameObject TeamScore { get; private set; }

	public static void Register()
	{
		RagdollInfo[] ragdolls = Ragdolls();
		GameObject[] weapons = WeaponPrefabs.Build();
		Player = Engine.Asset(() => BuildPlayer(weapons, ragdolls));
		Engine.RegisterResource("Player", Player);
		GameObject message = Engine.Asset(MessageLabel);
		PlayerGameScreen = Engine.Asset(() => BuildPlayerGameScreen(message));
		ScoreSlot = Engine.Asset(() => BuildScoreSlot(false));
		EndScoreSlot = Engine.Asset(() => BuildScoreSlot(true));
		TeamScore = Engine.Asset(() =>
		{
			UISprite badge = View.Obj<UISprite>("TeamScore");
			View.Label(badge.gameObject, "Score", "").text = "0";
			return badge.gameObject;
		});
	}

	/// <summary>
	/// The player: body (capsule about its centre, 1.05 above the ground at a spawn point), head with the camera, and the
	/// parts the scripts look up on it. Layer 8 keeps its own capsule out of the weapons' line-of-sight rays.
	/// </summary>
	private static GameObject BuildPlayer(GameObject[] weapons, RagdollInfo[] ragdolls)
	{
		GameObject go = View.Obj("Player");
		go.layer = 8;
		Player player = go.Add<Player>();
		player.ragdolls = ragdolls;
		Rigidbody body = go.Add<Rigidbody>();
		body.useGravity = false;
		CapsuleCollider capsule = go.Add<CapsuleCollider>();
		capsule.center = Vector3.zero;
		capsule.height = 2f;
		capsule.radius = 0.4f;
		PhotonView photonView = go.Add<PhotonView>();
		go.Add<NetworkView>();
		go.Add<NetView>();
		Weapon weapon = go.Add<Weapon>();
		weapon.weapons = weapons;
		go.Add<PlayerDLC>().dlcPackages = WeaponPrefabs.Skins();
		go.Add<PlayerInteractManager>();
		go.Add<Moveable>();
		go.Add<PlayerInput>();
		photonView.observed = go.Add<NetworkedPlayer>();
		photonView.synchronization = ViewSynchronization.UnreliableOnChange;

		GameObject head = View.Obj("Head", go);
		head.layer = 8;
		head.transform.localPosition = new Vector3(0f, 0.6f, 0f);
		weapon.lookTransform = head.transform;
		GameObject cam = View.Obj("Camera", head, typeof(Camera), typeof(PlayerCameraHook));
		cam.GetComponent<Camera>().enabled = false;
		return go;
	}

	/// <summary>
	/// The player's ragdolls (profile's choice), each unlocked at its level: the default from the start, the others
	/// as a profile levels up (the end screen shows each as it unlocks). None is a paid one (dlcId -1).
	/// </summary>
	private static RagdollInfo[] Ragdolls()
	{
		string[] names = { "Default", "Skeleton", "Robot", "Knight" };
		int[] levels = { 1, 2, 4, 6 };
		RagdollInfo[] ragdolls = new RagdollInfo[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			string name = names[i];
			GameObject model = Engine.Asset(() => Ragdoll(name));
			ragdolls[i] = new RagdollInfo { displayName = name, ragdoll = model, unlockLevel = levels[i], consoleUnlockLevel = levels[i], dlcId = -1 };
		}
		return ragdolls;
	}

	/// <summary>The body a dead player leaves: a hip that falls and settles, with the spine bones the script names.</summary>
	private static GameObject Ragdoll(string name)
	{
		GameObject go = View.Obj(name + "Ragdoll");
		Ragdoll ragdoll = go.Add<Ragdoll>();
		GameObject hip = View.Obj("Hip", go);
		// Layer 8, as the player's: the bots' and weapons' line-of-sight rays pass through it.
		hip.layer = 8;
		Rigidbody hipBody = hip.Add<Rigidbody>();
		hipBody.drag = 3f;
		hip.Add<SphereCollider>().radius = 0.3f;
		GameObject spine1 = View.Obj("Spine1", hip);
		GameObject spine2 = View.Obj("Spine2", spine1);
		View.Obj("Spine3", spine2);
		GameObject model = View.Obj("Body", hip);
		model.Add<MeshRenderer>().sharedMaterial = View.Material();
		ragdoll.jointExtents = new[] { hip.transform };
		return go;
	}

	/// <summary>A kill message line on a player's screen; it fades out when it leaves.</summary>
	private static GameObject MessageLabel()
	{
		UILabel label = View.Obj<UILabel>("Message");
		View.Fade(label.gameObject, 1f, 0f, 0.25f);
		View.Sprite(label.gameObject, "Background");
		return label.gameObject;
	}

	/// <summary>One player's quarter of the screen: score, name, crosshair, respawn countdown, prompts, messages and chat.</summary>
	private static GameObject BuildPlayerGameScreen(GameObject messagePrefab)
	{
		GameObject go = View.Obj("PlayerGameScreen", null, typeof(UIWidget));
		PlayerGameScreen screen = go.Add<PlayerGameScreen>();

		screen.crosshairSprite = View.Sprite(go, "Crosshair");
		screen.crosshairFillSprite = View.Sprite(go, "CrosshairFill");
		screen.scoreBackground = View.Sprite(go, "ScoreBackground");
		screen.scoreBackground.width = 98;
		screen.scoreBackground.height = 60;
		screen.scoreCounter = View.Label(screen.scoreBackground.gameObject, "Score", "");
		screen.scoreCounter.text = "0";
		GameObject popup = View.Obj("ScorePopup", go, typeof(UIWidget));
		View.Scale(popup);
		View.Fade(popup, 1f, 0f, 2f);
		View.Move(popup, 1f);
		View.Label(popup, "Label", "");
		screen.scorePopup = popup;

		screen.playerNameLabelBG = View.Sprite(go, "NameBackground");
		screen.playerNameLabel = View.Label(go, "Name", "");
		screen.kickVotesLabel = View.Label(go, "KickVotes", "");
		screen.micSprite = View.Sprite(go, "Mic");

		screen.borderTop = View.Sprite(go, "BorderTop");
		screen.borderBottom = View.Sprite(go, "BorderBottom");
		screen.borderLeft = View.Sprite(go, "BorderLeft");
		screen.borderRight = View.Sprite(go, "BorderRight");

		screen.invertAimPopup = Popup(go, "InvertAimPopup");
		screen.eliminatedPopup = Popup(go, "EliminatedPopup");
		screen.eliminatedPopup.gameObject.SetActive(false);

		GameObject interact = View.Obj("Interact", go, typeof(UIWidget));
		screen.interactLabel = View.Label(interact, "Label", "");
		screen.interactProgressBar = View.Sprite(interact, "Progress");
		GameObject tooltip = View.Obj("Tooltip", go, typeof(UIWidget));
		screen.tooltipLabel = View.Label(tooltip, "Label", "");
		screen.tooltipAlpha = View.Fade(tooltip, 1f, 0f, 0.6f);

		screen.respawnTimerLabel = View.Label(go, "RespawnTimer", "");
		screen.respawnTimerSecondaryLabel = View.Label(go, "RespawnTimerSecondary", "");
		screen.respawnTimerSecondaryAlpha = View.Fade(screen.respawnTimerSecondaryLabel.gameObject, 1f, 0f, 2f);
		screen.respawnTimerSecondaryLabel.alpha = 0f;

		screen.controllerDisconnectedPrompt = View.Sprite(go, "ControllerDisconnected");
		screen.controllerDisconnectedPrompt.alpha = 0f;
		View.Fade(screen.controllerDisconnectedPrompt.gameObject, 0f, 1f);
		screen.controllerDisconnectedPrompt.gameObject.SetActive(false);

		GameObject messages = View.Obj("Messages", go, typeof(UIWidget));
		messages.Add<PlayerMessageDisplay>().messagePrefab = messagePrefab;

		GameObject clues = View.Obj("ClueCard", go, typeof(UIWidget));
		screen.mmClueCardContainer = View.Move(clues);
		clues.Add<MurderMysteryClues>();
		View.Label(clues, "Label", "");

		WeaponPrefabs.SwitchPanel(go);

		// The chat bubble: the keyboard player's T (or Return) opens it to type in, Return sends; a message shows in its
		// sender's bubble for a while. The box is beside the bubble so that it can be selected while the bubble is hidden.
		QuadrantChatManager chat = go.Add<QuadrantChatManager>();
		chat.chatSprite = View.Sprite(go, "ChatBubble").gameObject;
		chat.enterSprite = View.Sprite(chat.chatSprite, "Enter");
		View.Obj<UIInput>("ChatInput", go).label = View.Label(chat.chatSprite, "Text", "");
		return go;
	}

	/// <summary>A notice on a player's screen: shown at once when played from the beginning, then fading out.</summary>
	private static QuadrantNotification Popup(GameObject parent, string name)
	{
		GameObject go = View.Obj(name, parent);
		go.Add<UISprite>().alpha = 0f;
		QuadrantNotification n = go.Add<QuadrantNotification>();
		n.alpha = View.Fade(go, 1f, 0f, 0.5f);
		n.scale = View.Scale(go);
		n.label = View.Label(go, "Label", "");
		n.sprite = View.Sprite(go, "Background");
		return n;
	}

	/// <summary>A scoreboard row: name, score, kills (the score where kills are not counted apart), deaths, wins.</summary>
	private static GameObject BuildScoreSlot(bool withLevel)
	{
		GameObject go = View.Obj(withLevel ? "EndScoreSlot" : "ScoreSlot", null, typeof(UIWidget), typeof(UIKeyNavigation), typeof(BoxCollider));
		go.GetComponent<UIWidget>().height = 50;
		ScoreSlot slot = go.Add<ScoreSlot>();
		slot.slotBG = View.Sprite(go, "Background");
		slot.playerName = View.Label(go, "Name", "");
		slot.score = View.Label(go, "Score", "");
		slot.kills = View.Label(go, "Kills", "");
		slot.deaths = View.Label(go, "Deaths", "");
		slot.wins = View.Label(go, "Wins", "");
		slot.latencySprite = View.Sprite(go, "Latency");
		slot.micSprite = View.Sprite(go, "Mic");
		slot.highlightFrame = View.Sprite(go, "Highlight");
		slot.highlightFrame.enabled = false;
		if (withLevel) slot.levelSlot = BuildLevelSlot(go);
		return go;
	}

	/// <summary>The level badge and XP bar of a human's end-screen row.</summary>
	private static LevelSlot BuildLevelSlot(GameObject parent)
	{
		GameObject go = View.Obj("Level", parent, typeof(UIWidget));
		LevelSlot level = go.Add<LevelSlot>();
		level.levelBGSprite = View.Sprite(go, "LevelBackground");
		level.levelBGRotation = level.levelBGSprite.Add<TweenRotation>();
		level.levelBGRotation.enabled = false;
		level.levelLabel = View.Label(go, "Level", "");
		level.levelLabelScale = View.Scale(level.levelLabel.gameObject, 0.25f);
		level.levelLabelScale.to = new Vector3(1.5f, 1.5f, 1f);
		level.progressBar = View.Sprite(go, "Progress");
		level.toNextLabel = View.Label(go, "ToNext", "");
		level.expLabel = View.Label(go, "Exp", "");
		level.expLabelAlpha = View.Fade(level.expLabel.gameObject, 0f, 1f);
		level.levelUpLabel = View.Label(go, "LevelUp", "Menu_Game_GameOver_LevelUp");
		level.levelUpLabelAlpha = View.Fade(level.levelUpLabel.gameObject, 0f, 1f, 0.25f);
		level.levelUpLabelPosition = View.Move(level.levelUpLabel.gameObject, 0.5f);
		level.levelUpSound = View.Clip("LevelUp");
		return level;
	}
}
