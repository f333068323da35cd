/*
 * Holds a game mode's settings in GameModeInfo and applies its rules to the players each frame.
 * Initialise and InitPlayers reset per-player state and the one-shot and time-limit deadlines, and
 * the authority also picks juggernauts. Update runs the checks in order: it quits when no players
 * remain, refills one-shot ammo, checks score, time and leaver wins for teams or free-for-all, and
 * ends the round when one player or team is left. EndRound either declares the final winner once
 * the round limit is reached or has GameSystem restart the round, which calls InitPlayers again.
 * LobbySelected clones the chosen settings, and on the authority it publishes them to GameSetting.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;


public abstract class GameMode {
    protected GameSystem gameSystem;
    /// <summary>
    /// Holds the mutable settings for one mode. teamInfo is the variant that LobbySelected clones
    /// when teams are chosen.
    /// </summary>
    public class GameModeInfo {
        public GameModeInfo teamInfo;
        /// <summary>
        /// Gets a "Team" prefix when useTeams is set, and falls back to the localized Name when no
        /// logging name has been assigned.
        /// </summary>
        public string LoggingName {
            get { return (useTeams ? "Team" : string.Empty) + (string.IsNullOrEmpty(_loggingName) ? Name : _loggingName); }
            set { _loggingName = value; }
        }
        public string Name {
            // A set override wins. Otherwise the lookup key is "Gamemode_" + optional "Team" +
            // logging name + "_Name", so a team mode logged as "X" looks up "Gamemode_TeamX_Name".
            get { return _overrideName ?? LocalizationManager.GetTermTranslation("Gamemode_" + (useTeams ? "Team" : string.Empty) + _loggingName + "_Name"); }
            set { _overrideName = value; }
        }
        public string BaseModeName {
            // Builds the same key as Name but ignores any override.
            get { return LocalizationManager.GetTermTranslation("Gamemode_" + (useTeams ? "Team" : string.Empty) + _loggingName + "_Name"); }
        }
        public string ShortDescription {
            // Has no Team prefix, so the team and non-team variants share one description.
            get { return LocalizationManager.GetTermTranslation("Gamemode_" + _loggingName + "_ShortDescription"); }
        }
        public string Description {
            get { return _overrideDescription ?? LocalizationManager.GetTermTranslation("Gamemode_" + _loggingName + "_Description"); }
            set { _overrideDescription = value; }
        }

        /// <summary>
        /// Holds the score needed to win, kept within min and max and changed in steps of
        /// increment.
        /// </summary>
        public class Score {
            public int score;
            public int defaultScore;
            public int min;
            public int max;
            public int increment;

            public Score(int dflt, int min = 1, int max = 10, int increment = 1) {
                score = defaultScore = dflt;
                this.min = min;
                this.max = max;
                this.increment = increment;
            }

            /// <summary>
            /// Stepping down below min gives 0 instead of min, so with min 1 a score of 1 lowered
            /// by one step becomes 0. Stepping up from 0 with min 3 jumps straight to 3. Results
            /// above max are capped at max.
            /// </summary>
            public void Increment(int i) {
                score += i * increment;
                if (score < min)
                    score = (i < 0) ? 0 : min;
                if (score > max)
                    score = max;
            }
        }

        /// <summary>
        /// Update skips score-based wins when this target is 0.
        /// </summary>
        public Score score = new Score(5, 1, 10, 1);
        public int minPlayerCount = 2;
        public int maxPlayerCount = 8;
        /// <summary>
        /// Update enforces the deadline only when this is above 0.
        /// </summary>
        public int timeLimit = 0;

        public int killScore = 1;
        public int fallScore = 0;
        public int teamkillScore = 0;
        public bool oneShotReloading = false;

        public enum ScoreType {
            Kills,
            Seconds,
            Points
        }
        public ScoreType scoreType = ScoreType.Kills;

        public enum AnnouncementType {
            None,
            Deathmatch,
            KingOfTheHill,
            OneShot,
            MurderMystery,
            CaptureTheFun,
            Elimination,
            Stockpile,
            GoldRush,
            Juggernaut,
            BombAssault,
        }
        public AnnouncementType announcementType = AnnouncementType.None;

        public enum WeaponSwapType {
            SwitchAtSpawn,
            AtRoundStart = SwitchAtSpawn,
            NoSwitching,
            FreeSwitching,
            WeaponCrates,
        }
        public WeaponSwapType weaponSwapType = WeaponSwapType.SwitchAtSpawn;

        public int juggernautCount = 0;
        public bool useTeams = false;
        public bool useObjectiveSpawns = false;
        public bool showCampers = true;
        public Texture previewImage = null;
        public bool showKillsSeparate = false;
        public int rubberBanding = 0;

        public int pickupCount = 0;
        public CaptureTheFunController.PickupType pickupType = CaptureTheFunController.PickupType.Time;
        public int pickupWorth = 1;
        public bool autoPickup;

        public int suicideScore = -1;
        public int ammoReseve = -1;
        /// <summary>
        /// All bits are set.
        /// </summary>
        public int weaponMask = unchecked((int)~0);
        public int juggernautWeaponMask = 1;
        public int weaponCrateMask = 101;
        public int crazyHillTicks = -1;
        /// <summary>
        /// Copied into each player's livesRemaining. Any nonzero value, including -1, makes Update
        /// count the player as still in the round.
        /// </summary>
        public int numLives = -1;
        /// <summary>
        /// EndRound declares a final winner only when this is above 0.
        /// </summary>
        public int roundLimit = -1;
        public bool showWeaponTrails = true;
        public float respawnTime = 3f;
        public float respawnTimeIncreaseOnDeath = 0;
        public float oneShotTimer = 15f;

        private string _loggingName;

        public PlayerProperties juggernautProperties = new PlayerProperties(PlayerProperties.Layer.GameMode);
        public bool juggernautExclusive = true;

        public float pickupsDropped = 1;

        public int customModeIndex = -1;

        private string _overrideName;
        private string _overrideDescription;

        public int lastManStandingScore = 1;
        public int pinataScore = 1;

        public bool testMode;
        public int felonyPenalty;
        public int captureMoneyPenalty;

        public int sheepWorth;
        public float sheepSwoopInterval;
        public float sheepFieldOfView;
        public bool colorfulSheep;

        public int baseGameMode = -1;
        public int baseDestroyScore = 1;
        public int baseScoreMultiplier = 1;
        public int hillScore = 1;
        public bool targetDummyEndlessMode;
        public bool targetDummyUsePartialSet;

        public int baseFuseDuration = 10;
        public float baseArmTime = 1.5f;
        public float baseDisarmTime = 3f;

        public bool customNameIsValid;

        public float playerMovementSpeed = 1;
        public float playerJumpHeight = 1;
        public float playerGravity = 1;
        public float playerReloadTime = 1;
        public bool friendlyFire = true;

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so reference fields such as
        /// juggernautProperties and teamInfo stay shared. The Score object is rebuilt from its
        /// default, so the clone's target goes back to defaultScore instead of the current score.
        /// </summary>
        public GameModeInfo Clone() {
            var gm = (GameModeInfo)MemberwiseClone();
            gm.score = new Score(score.defaultScore, score.min, score.max, score.increment);
            return gm;
        }
    }
    public GameModeInfo info = new GameModeInfo();

    /// <summary>
    /// Captured the first time LobbySelected runs and used as the template for every later
    /// selection.
    /// </summary>
    public GameModeInfo DefaultModeInfo { get; private set; }

    /// <summary>
    /// Stored as an absolute Time.time value, not as a duration.
    /// </summary>
    private float _gameEndTime;
    protected GameMode() {
    }

    /// <summary>
    /// Copies the mode shallowly but gives the copy its own info, so changing the clone's settings
    /// leaves this instance unchanged.
    /// </summary>
    public GameMode Clone() {
        var mode = (GameMode)MemberwiseClone();
        mode.info = info.Clone();
        return mode;
    }

    /// <summary>
    /// Must run before Update, because Update reads gameSystem.players.
    /// </summary>
    public virtual void Initialise(Player[] players, GameSystem gameSys) {
        gameSystem = gameSys;
        InitPlayers(players);
    }

    protected void InitPlayers(Player[] players) {
        foreach (var p in players)
            InitPlayer(p);

        // Both deadlines restart from now. With timeLimit 180 at Time.time 20 the game ends at
        // 200. A timeLimit of 0 makes the end time now, but Update then ignores it.
        _oneShotTimeout = Time.time + info.oneShotTimer;
        _gameEndTime = Time.time + info.timeLimit;
        Debug.Log("game end time is " + _gameEndTime);

        // Only the authority assigns juggernauts.
        if (NetworkManager.IsAuthority)
            InitJuggernauts(players);
    }

    public void InitJuggernauts(Player[] players) {
        // Each juggernaut slot tries up to 20 random picks and skips empty player slots. If all 20
        // picks hit empty slots, that slot gets no juggernaut.
        for (int i = 0, ii = info.juggernautCount; i < ii; ++i) {
            for (int j = 0; j < 20; ++j) {
		        var p = players[UnityEngine.Random.Range(0, players.Length)];
                if (p == null)
                    continue;
		        gameSystem.SetJuggernaut(p, info.juggernautExclusive);
                p.ShowMessage(Player.MessageType.Juggernaut);
                break;
            }
	    }
	}

    public virtual void InitPlayer(Player player, bool midRound = false) {
        player.livesRemaining = info.numLives;
        // Reserve ammo comes from the player's weapon properties. One-shot mode then clears it, so
        // Update's refill becomes the only source of spare rounds.
        player.Weapon.spareRounds = (int)player.PlayerProperties.weapon.ammoReserve;
        player.RespawnTime = -1f;
        if ( info.oneShotReloading ) {
            player.Weapon.spareRounds = 0;
        }
        player.ClearRoundJuggernaut();
        // A bot gets a waypoint follower in training mode and a path follower when it is local.
        // Otherwise its input is turned off, since the bot is driven elsewhere.
        if (player.LobbyCharacter.isBot) {
            Debug.Log("Player is bot");
            if (LobbyController.trainingMode) {
                player.gameObject.AddComponent<AIWaypointFollower>();
                player.spawnProtectionTime = 0;
            } else if (player.IsLocal) {
                player.gameObject.AddComponent<AIPathFollower>();
            } else {
                player.PlayerInput.enabled = false;
            }
        }

        // A player joining mid-round in a mode with lives (not -1), or in any BombAssault mode,
        // gets zero lives and waits for the next round.
        if (midRound && (player.livesRemaining >= 0 || this is BombAssault)) {
            player.livesRemaining = 0;
            player.JoinNextRound = true;
            player.ActivateRespawnCamera();
            player.ShowEliminatedPopup();
        }
    }

    public virtual void PartyModeSelect(int playerCount) {}

    /// <summary>
    /// Stays far in the future until InitPlayers sets a real deadline.
    /// </summary>
    private float _oneShotTimeout = float.MaxValue;

    public virtual void Update() {
        // The loop checks for a non-null slot, because the array can be non-empty while every
        // player has left.
        bool has_players = false;
        foreach (var player in gameSystem.players) {
            if (player != null)
                has_players = true;
        }
        if (gameSystem.players.Length == 0 || !has_players) {
            GameSystem.Instance.EmergencyQuitToLobby();
            return;
        }

        if (info.oneShotReloading) {
            // allUntilNeedReload stays true only when every non-juggernaut player needs a reload.
            // anyNeedReload is set when such a player's weapon also needs one.
            bool allUntilNeedReload = true;
            bool anyNeedReload = false;
            bool reloaded = false;
            foreach (var player in gameSystem.players) {
                if (player == null || player.IsJuggernaut)
                    continue;
                if (!player.NeedsReload)
                    allUntilNeedReload = false;
                else if (player.Weapon.NeedsReload)
                    anyNeedReload = true;
                if (player.Weapon.IsReloading && player.Weapon.spareRounds > 0)
                    reloaded = true;
            }

            // && binds before ||. The timer restarts when someone needs a reload while the
            // deadline is parked more than 1000 s ahead, or whenever any player is reloading with
            // spare rounds.
            if (anyNeedReload && _oneShotTimeout > Time.time + 1000 || reloaded)
                _oneShotTimeout = Time.time + info.oneShotTimer;

            if (allUntilNeedReload || Time.time > _oneShotTimeout) {
                foreach (var player in gameSystem.players) {
                    if (player == null)
                        continue;
                    // Each player gets exactly enough spare rounds to fill the clip: a clip of 6
                    // with 2 loaded gets 4. The reload starts only for clips larger than 1 that
                    // aren't full, or when the weapon's suicide-prevention flag is set.
                    player.Weapon.spareRounds = player.Weapon.ClipSize - player.Weapon.ShotsLoaded;
                    if ( (player.Weapon.ClipSize > 1 && player.Weapon.ClipSize > player.Weapon.ShotsLoaded) || player.Weapon.oneShotSuicidePreventReload ) {
                        player.Weapon.StartReload();
                    }
                }
                _oneShotTimeout = Time.time + info.oneShotTimer;
            }
        }
        if (info.useTeams) {
            // Supports team indices 0 to 7. remainingTeams keeps one bit for each team that still
            // has a player.
            var teamScores = new int[8];
            int remainingTeams = 0;
            foreach (var player in gameSystem.players) {
                if (player == null)
                    continue;
                teamScores[player.team] += player.score;
                remainingTeams |= 1 << player.team;
            }

            int highScore = int.MinValue;
            int highTeam = 0;
            for (int i = 0; i < teamScores.Length; ++i) {
                // Every team at or above a positive target gets a TeamWon call in index order
                // within the same frame.
                if (teamScores[i] >= info.score.score && info.score.score > 0)
                    gameSystem.TeamWon(i);
                // When only one team has players left, it wins by leavers once every player has
                // received info, or 3 s after game start if info is still missing.
                if (remainingTeams == 1 << i) {
                    bool waitingForInfo = false;
                    foreach (var player in gameSystem.players) {
                        if (player == null)
                            continue;
                        if (!player.HasRecievedInfo)
                            waitingForInfo = true;
                    }
                    if ( !waitingForInfo || Time.time - gameSystem.GameStartTime > 3f)
                        gameSystem.TeamWonFromLeavers(i);
                }

                // The strict > gives ties to the lower team index.
                if (teamScores[i] > highScore) {
                    highScore = teamScores[i];
                    highTeam = i;
                }
            }
            // When time runs out, or the room has reached the end-game telegraph state, the
            // top-scoring team wins.
            if ((info.timeLimit > 0 && Time.time > _gameEndTime) || (NetworkManager.InRoom && RoomSetting.GetProperty<int>(RoomSetting.Setting.Started) == (int)RoomSetting.StartedState.EndGameTelegraphing))
                gameSystem.TeamWon(highTeam);
        } else {
            int highScore = int.MinValue;
            int highPlayer = 0;
            for (int i = 0; i < gameSystem.players.Length; ++i) {
                var player = gameSystem.players[i];
                if (player == null)
                    continue;
                // The first player in slot order at or above a positive target wins, and the scan
                // stops there.
                if (player.score >= info.score.score && info.score.score > 0) {
                    gameSystem.PlayerWon(i);
                    break;
                }
                if (player.score > highScore) {
                    highScore = player.score;
                    highPlayer = i;
                }
            }
            if ((info.timeLimit > 0 && Time.time > _gameEndTime) || (NetworkManager.InRoom && RoomSetting.GetProperty<int>(RoomSetting.Setting.Started) == (int)RoomSetting.StartedState.EndGameTelegraphing))
                gameSystem.PlayerWon(highPlayer);
            // Length counts slots, including empty ones. A single slot wins by leavers, and fewer
            // slots than minPlayerCount hands the win to the top scorer.
            if (gameSystem.players.Length == 1)
                gameSystem.PlayerWonFromLeavers(0);
            else if (gameSystem.players.Length < info.minPlayerCount)
                gameSystem.PlayerWonFromLeavers(highPlayer);
        }

        int aliveCount = 0;
        int aliveTeams = 0;
        foreach (var p in gameSystem.players) {
            if (p == null)
                continue;
            // A player counts as alive when alive now or when lives remain nonzero. The team is
            // masked to 31 so the shift stays inside an int.
            if (p.Alive || p.livesRemaining != 0) {
                aliveCount++;
                aliveTeams |= 1 << (p.team & 31);
            }
        }
        bool oneLeft = aliveCount < 2 && gameSystem.players.Length > 1;
        // In team modes, one round-ender means exactly one team bit is set, or none at all.
        if (info.useTeams) {
            oneLeft = false;
            for (int i = 0; i < 8; ++i) {
                if (aliveTeams == (1 << i))
                    oneLeft = true;
            }
            if (aliveTeams == 0)
                oneLeft = true;
        }
        oneLeft = oneLeft && gameSystem.players.Length > 1;
        // Only the authority acts, and only while there is no winner. Among those still in, the
        // most recent killer gets the last-man-standing bonus. Every player's lives are reset to
        // numLives.
        if (oneLeft && GameSystem.Instance.Winner == null && NetworkManager.IsAuthority) {
            Player highestKiller = null;
            foreach (var player in gameSystem.players) {
                if (player == null)
                    continue;
                if (player.Alive || player.livesRemaining != 0) {
                    if (highestKiller == null || player.LastKillTime > highestKiller.LastKillTime)
                        highestKiller = player;
                }
                player.livesRemaining = info.numLives;
            }

            if (highestKiller != null)
                highestKiller.ScoreUp(info.lastManStandingScore, true);
            // The round is not ended here if the bonus brings the survivor up to the target.
            if (highestKiller == null || highestKiller.score < info.score.score)
                this.EndRound(null);
        }
    }

    public void EndRound(System.Action onComplete) {
        // With roundLimit 3 and RoundNumber 2, 2 + 1 >= 3, so this round is the last one and the
        // top scorer or team wins. Strict > gives ties to the lowest index.
        if (info.roundLimit > 0 && gameSystem.RoundNumber + 1 >= info.roundLimit) {
            int high_player = 0, highscore = int.MinValue;
            if (info.useTeams) {
                var teamscores = new int[8];
                foreach( var ply in gameSystem.players ) {
                    if( ply == null)
                        continue;
                    teamscores[ply.team] += ply.score;
                }
                for( int i=0; i<teamscores.Length; ++i ) {
                    if( teamscores[i] > highscore ) {
                        highscore = teamscores[i];
                        high_player = i;
                    }
                }

            } else {
                for( int ply=0; ply < gameSystem.players.Length; ++ply ) {
                    Player p = gameSystem.players[ply];
                    if( p == null )  continue;

                    int score = p.score;
                    if( score > highscore ) {
                        highscore = score;
                        high_player = ply;
                    }
                }
            }
            if (info.useTeams)
                gameSystem.TeamWon(high_player);
            else
                gameSystem.PlayerWon(high_player);
        } else {
            // Update runs once more before GameSystem restarts the round, and onComplete is passed
            // through to RoundRestart.
            Update();
            gameSystem.RoundRestart(() => RoundRestart(onComplete));
        }
    }

    /// <summary>
    /// Clears juggernaut status and resets respawn cameras first. InitPlayers then reapplies lives,
    /// ammo and deadlines and picks new juggernauts, and onComplete runs last.
    /// </summary>
    void RoundRestart(System.Action onComplete) {
        foreach ( var ply in gameSystem.players ) {
            if (ply == null)
                continue;
            ply.ClearRoundJuggernaut();
            if (ply.RespawnCamera != null)
                ply.RespawnCamera.RoundRestart();
        }

        InitPlayers(gameSystem.players);
        if (onComplete != null)
            onComplete();
    }

    public virtual void Score(Player killer, Player victim) {
        // A null killer counts as a fall and uses fallScore, while killing yourself uses
        // suicideScore. Convention settings skip both penalties but still show the suicide
        // message.
        if (killer == victim || killer == null) {
            victim.ShowMessage(Player.MessageType.Suicide);
            if (!PlatformUtils.ConventionSettings) {
               victim.ScoreUp(killer == null ? info.fallScore : info.suicideScore, true);
            }
        } else if (!info.useTeams || killer.team != victim.team) {
            killer.ScoreUp(info.killScore, true);
        }
        else {
            killer.ShowMessage(Player.MessageType.FriendlyFire);
        }
    }


    /// <summary>
    /// Uses the same team test as Score for a kill between two different players.
    /// </summary>
    public virtual bool WasKillPositive(Player shooter, Player victim) {
        return !info.useTeams || shooter.team != victim.team;
    }


    public virtual void Respawn(Player player) {}

    public string GetLoggingName(Player shooter) {
        if (info.juggernautCount > 0) {
            // Adds a ":jug" or ":notJug" suffix so juggernaut modes log the shooter's role.
            return info.LoggingName + (shooter.IsJuggernaut ? ":jug" : ":notJug");
        }
        return info.LoggingName;
    }

    /// <summary>
    /// These four methods convert between the absolute deadlines and the seconds remaining from the
    /// current Time.time.
    /// </summary>
    public float GetOneshotTimeRemaining() {
        return _oneShotTimeout - Time.time;
    }

    public void SetOneshotTimeRemaining(float t) {
        _oneShotTimeout = t+Time.time;
    }

    public float GetGameEndTimeRemaining() {
        return _gameEndTime - Time.time;
    }

    public void SetGameEndTimeRemaining(float t) {
        _gameEndTime = t + Time.time;
    }

    public virtual void LobbySelected(LobbyController controller, bool useTeams = false) {
        // The first call keeps the current info as the default. Every later call clones from that
        // default, so edits to one selection don't carry into the next.
        if (DefaultModeInfo == null)
            DefaultModeInfo = info;
        info = (useTeams ? DefaultModeInfo.teamInfo : DefaultModeInfo).Clone();

        // The authority publishes every setting in one batch between StageChanges and EndStaging.
        // Name, ShortDescription and CustomDescription are cleared to null.
        if (NetworkManager.IsAuthority) {
            if (GenericSettings<GameSetting>.EnsureInstance()) {
                GenericSettings<GameSetting>.StageChanges();
                GameSetting.SetProperty(GameSetting.Setting.ScoreToWin, info.score.score);
                GameSetting.SetProperty(GameSetting.Setting.CrazyHillTimer, info.crazyHillTicks);
                GameSetting.SetProperty(GameSetting.Setting.TimeLimit, info.timeLimit);
                GameSetting.SetProperty(GameSetting.Setting.ScorePerKill, info.killScore);
                GameSetting.SetProperty(GameSetting.Setting.RubberBanding, info.rubberBanding);
                GameSetting.SetProperty(GameSetting.Setting.WeaponSwapType, (int)info.weaponSwapType);
                GameSetting.SetProperty(GameSetting.Setting.WeaponMask, info.weaponMask);
                GameSetting.SetProperty(GameSetting.Setting.SuicidePenalty, info.suicideScore);
                GameSetting.SetProperty(GameSetting.Setting.FallPenalty, info.fallScore);
                GameSetting.SetProperty(GameSetting.Setting.LastManStandingScore, info.lastManStandingScore);
                GameSetting.SetProperty(GameSetting.Setting.BaseGameMode, info.baseGameMode);
                GameSetting.SetProperty(GameSetting.Setting.JuggernautWeaponMask, info.juggernautWeaponMask);
                GameSetting.SetProperty(GameSetting.Setting.WeaponCrateMask, info.weaponCrateMask);
                GameSetting.SetProperty(GameSetting.Setting.Name, null);
                GameSetting.SetProperty(GameSetting.Setting.ShortDescription, null);
                GameSetting.SetProperty(GameSetting.Setting.LivesPerRound, info.numLives);
                GameSetting.SetProperty(GameSetting.Setting.PickupScore, info.pinataScore);
                GameSetting.SetProperty(GameSetting.Setting.HillScore, info.hillScore);
                GameSetting.SetProperty(GameSetting.Setting.BaseFuseDuration, info.baseFuseDuration);
                GameSetting.SetProperty(GameSetting.Setting.BaseArmTime, info.baseArmTime);
                GameSetting.SetProperty(GameSetting.Setting.BaseDisarmTime, info.baseDisarmTime);
                GameSetting.SetProperty(GameSetting.Setting.OneShotEnabled, info.oneShotReloading);
                GameSetting.SetProperty(GameSetting.Setting.OneShotTimer, info.oneShotTimer);
                GameSetting.SetProperty(GameSetting.Setting.JuggernautWeaponSpeed, info.juggernautProperties.weapon.reloadTime.trueValue);
                GameSetting.SetProperty(GameSetting.Setting.JuggernautMoveSpeed, info.juggernautProperties.player.moveSpeed.trueValue);
                GameSetting.SetProperty(GameSetting.Setting.UseTeams, info.useTeams);
                GameSetting.SetProperty(GameSetting.Setting.ShowCampers, info.showCampers);
                GameSetting.SetProperty(GameSetting.Setting.ShowWeaponTrails, info.showWeaponTrails);
                GameSetting.SetProperty(GameSetting.Setting.RespawnTime, info.respawnTime);
                GameSetting.SetProperty(GameSetting.Setting.BaseScoreMultiplier, info.baseScoreMultiplier);
                GameSetting.SetProperty(GameSetting.Setting.RespawnTimerIncreaseOnDeath, info.respawnTimeIncreaseOnDeath);
                GameSetting.SetProperty(GameSetting.Setting.BaseDestroyScore, info.baseDestroyScore);
                GameSetting.SetProperty(GameSetting.Setting.CustomNameIsValid, info.customNameIsValid);
                GameSetting.SetProperty(GameSetting.Setting.CustomDescription, null);
                GameSetting.SetProperty(GameSetting.Setting.FriendlyFire, info.friendlyFire);
                GameSetting.SetProperty(GameSetting.Setting.PlayerSpeed, info.playerMovementSpeed);
                GameSetting.SetProperty(GameSetting.Setting.PlayerGravity, info.playerGravity);
                GameSetting.SetProperty(GameSetting.Setting.PlayerJumpHeight, info.playerJumpHeight);
                GameSetting.SetProperty(GameSetting.Setting.PlayerReloadSpeed, info.playerReloadTime);
                GameSetting.SetProperty(GameSetting.Setting.Mutators, MutatorManager.MutatorsEnabled);
                GenericSettings<GameSetting>.EndStaging();
            }
        }
   	    if (controller != null) {
   	    	controller.UpdatePlayerColors();
	    }
    }

    /// <summary>
    /// Returns 0 until the leader passes 75% of the target, and 0 again once the target is reached.
    /// With target 10 and leader 8: (0.8 - 0.75) * 15 = 0.75, and (5 + 8 - 10) / 5 = 0.6, so the
    /// result is 0.6. A target of 0 returns 0 before dividing.
    /// </summary>
    public float Intensity() {
        if (gameSystem == null) {
            return 0;
        }
        int highscore = 0;
        foreach (var ply in gameSystem.players) {
            if (ply != null && ply.score > highscore) {
                highscore = ply.score;
            }
        }
        if (highscore >= info.score.score) {
            return 0;
        }
        return Mathf.Min(Mathf.Clamp01(((float) highscore / info.score.score - 0.75f) * 15), (5f + highscore - info.score.score) / 5f);
    }

    public virtual int[] GetStartSpawns() {
        if (gameSystem == null) {
            gameSystem = GameSystem.Instance;
        }
        
        // There is one entry per ready character. j walks every character, and i moves forward
        // only for ready ones, so best[i] lines up with the i-th ready character.
        int[] best = new int[LobbyCharacter.CharactersReady];
        List<GameObject>[] spawns = new List<GameObject>[best.Length];
        for (int i = 0, j = 0; i < best.Length; ++i, ++j) {
            var character = LobbyCharacter.characters[j];
            if (!character.Ready) {
                i--;
                continue;
            }
            spawns[i] = gameSystem.SpawnPoints(character.team);
            // The first pass gives each ready character a random spawn from its own team's list.
            best[i] = UnityEngine.Random.Range(0, spawns[i].Count);
        }
        // The second pass moves each character to the spawn farthest from the nearest other
        // character's current choice. It works greedily in order, so later characters see the
        // earlier characters' updated picks.
        for (int i = 0, j = 0; i < best.Length; ++i, ++j) {
            var character = LobbyCharacter.characters[j];
            if (!character.Ready) {
                i--;
                continue;
            }
            float bestDist = 0;
            for( int c=0; c < spawns[i].Count; ++c ) {
                float dist = float.MaxValue;
                for( int c2=0; c2 < best.Length; ++c2 ) {
                    if( i == c2 )
                        continue;
                    float d = Vector3.Distance( spawns[i][c].transform.position, spawns[c2][best[c2]].transform.position );
                    if( d < dist )
                        dist = d;
                }

                if( dist > bestDist ) {
                    bestDist = dist;
                    best[i] = c;
                }
            }
        }
        return best;
    }

    public virtual GameObject GetSafestSpawnpoint(int team, Player player, bool useGoalPos = false) {
        // With no players array, a random spawn is returned.
        List<GameObject> spawnPoints = gameSystem.SpawnPoints(team);
        if (gameSystem.players == null || gameSystem.players.Length == 0)
            return spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)];

        GameObject bestSpawn = null;
        float highest = float.MinValue;
        // Picks the spawn whose nearest other player is farthest away, measured by squared
        // distance. A spawn within 0.1 squared units of a player is forced to -100. With no other
        // players every score is MaxValue, and the first spawn wins.
        foreach( var spawn in spawnPoints ) {
            float lowest = float.MaxValue;

            foreach( var opponent in gameSystem.players ) {
                if (opponent != null && opponent != player)
                    lowest = Mathf.Min(lowest, (opponent.Position - spawn.transform.position).sqrMagnitude);
            }

            if(lowest < 0.1f)
                lowest = -100f;

            // In goal mode the score becomes distance to the nearest other player minus distance
            // from this player, which favours spawns close to the player.
            if( useGoalPos )
                lowest = Mathf.Sqrt(lowest) - (spawn.transform.position - player.Position).magnitude;

            if (lowest > highest ) {
                bestSpawn = spawn;
                highest = lowest;
            }
        }

        return bestSpawn;
    }
}
