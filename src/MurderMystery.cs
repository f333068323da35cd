/*
 * Runs a mode where each player hunts an assigned target player and earns more for killing that
 * target with an assigned weapon. NewGoal makes goals only for local players and sends them to
 * others through MurderMysteryController. SetGoal stores a goal per player and also takes goals
 * arriving from remote players. Score works out a kill's points but queues them with a goal reset,
 * and a coroutine on the controller applies both at the end of the frame. A target's death also
 * reroutes any local hunter, and the event subscriptions made in Initialise are removed in
 * EndGame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MurderMystery : GameMode {
    /// <summary>
    /// Current goal per player: local goals are made here and remote ones come from the network.
    /// Score, PlayerDied and WasKillPositive look goals up by key.
    /// </summary>
    public Dictionary<Player, MurderGoal> goals = new Dictionary<Player, MurderGoal>();
    private MurderMysteryController _controller;

    private WeaponCacheManager _weaponCacheManager;
    private WeaponCache _startCrate;

    public int[] scoreBreakdown = {-1, 1, 4, 10};

    public MurderMystery() {
        this.info.LoggingName = "Murder Mystery";
        this.info.score = new GameModeInfo.Score(8, 1, 40, 1);
        this.info.scoreType = GameModeInfo.ScoreType.Points;
        this.info.announcementType = GameModeInfo.AnnouncementType.MurderMystery;
        this.info.showKillsSeparate = true;
        this.info.weaponSwapType = GameModeInfo.WeaponSwapType.WeaponCrates;
        this.info.minPlayerCount = 3;
        this.info.teamInfo = this.info.Clone();
        this.info.teamInfo.useTeams = true;
    }

    public event Action<Player, MurderGoal> OnNewGoal;

    public override void Initialise(Player[] players, GameSystem gameSys) {
        // Found before base.Initialise; NewGoal also looks up the weapon cache manager lazily if
        // it is still missing.
        this._controller = UnityEngine.Object.FindObjectOfType<MurderMysteryController>();
        if (this._weaponCacheManager == null) {
            this._weaponCacheManager = UnityEngine.Object.FindObjectOfType<WeaponCacheManager>();
        }

        base.Initialise(players, gameSys);
        GameSystem.Instance.OnEndGame += EndGame;
        MurderMysteryController.instance.OnRemotePlayerGoalChange += SetGoal;
    }

    public override void InitPlayer(Player player, bool midRound = false) {
        if (player.IsLocal) {
            NewGoal(player);
        }
        player.OnDeath += PlayerDied;
        base.InitPlayer(player, midRound);
    }

    private void PlayerDied(Player victim) {
        foreach (Player player in GameSystem.Instance.players) {
            if (player == null) continue;
            // A local hunter whose target just died gets a new target other than the victim but
            // keeps its weapon. Hunters already queued for a reset by Score are left to
            // ScoreNextFrame.
            if (player.IsLocal && this.goals[player].targetPlayer == victim && !this._resetNextFrame.ContainsKey(player)) {
                NewGoal(player, victim, false);
            }
        }
    }

    /// <summary>
    /// Sort comparison by squared distance from the start crate: it returns -1 when the first spawn
    /// is closer and 1 otherwise, so it never reports equality.
    /// </summary>
    private int SpawnPointCompare(int spawnIndex, int otherSpawnIndex) {
        return (gameSystem.SpawnPoints(0)[spawnIndex].transform.position - this._startCrate.transform.position).sqrMagnitude <
               (gameSystem.SpawnPoints(0)[otherSpawnIndex].transform.position - this._startCrate.transform.position).sqrMagnitude ? -1 : 1;
    }

    private void EndGame() {
        GameSystem.Instance.OnEndGame -= EndGame;
        MurderMysteryController.instance.OnRemotePlayerGoalChange -= SetGoal;
        this._scoreNextFrame.Clear();
        this._resetNextFrame.Clear();
    }

    /// <summary>
    /// Holds the highest queued score per killer; the dictionary below holds the victim each killer
    /// needs a new goal after. ScoreNextFrame drains both, and EndGame clears them.
    /// </summary>
    private readonly Dictionary<Player, int> _scoreNextFrame = new Dictionary<Player, int>();

    private readonly Dictionary<Player, Player> _resetNextFrame = new Dictionary<Player, Player>();

    private void NewGoal(Player player, Player lastKill = null, bool changeWeapon = true) {
        MurderGoal goal = new MurderGoal();
        List<Player> playerChoice = new List<Player>();
        foreach (Player check in this.gameSystem.players) {
            // First choice: living opponents other than the player and the last victim. Teammates
            // are excluded only in team play.
            if (check == player || !check.Alive || check == lastKill) {
                continue;
            }
            if (!this.info.useTeams || check.team != player.team) {
                playerChoice.Add(check);
            }
        }

        // If no one qualifies, any non-teammate other than the player is allowed, even if dead or
        // just killed.
        if (playerChoice.Count == 0) {
            foreach (Player check in this.gameSystem.players) {
                if (check == player) {
                    continue;
                }
                if (!this.info.useTeams || check.team != player.team) {
                    playerChoice.Add(check);
                }
            }
        }

        if (playerChoice.Count == 0) {
            Debug.LogWarning("No valid player targets found in MurderMystery");
            return;
        }

        goal.targetPlayer = playerChoice[UnityEngine.Random.Range(0, playerChoice.Count)];

        if (this._weaponCacheManager == null) {
            _weaponCacheManager = UnityEngine.Object.FindObjectOfType<WeaponCacheManager>();
        }

        bool exists = this.goals.ContainsKey(player);
        // With changeWeapon, or on a first goal, a weapon is drawn from the cache manager. The
        // draw is given the start crate's weapon, or -1 when there is none, and repeats while it
        // equals the previous target weapon.
        if (changeWeapon || !exists) {
            do {
                goal.targetWeapon = this._weaponCacheManager.GetRandomWeapon(this._startCrate == null ? -1 : this._startCrate.weapon);
            } while (exists && goal.targetWeapon == this.goals[player].targetWeapon);
        } else {
            goal.targetWeapon = this.goals[player].targetWeapon;

        }

        int maxGoalPoints = 1;
        foreach (Player goalPlayer in gameSystem.players) {
            if (goalPlayer == null) continue;
            if (goalPlayer.score > maxGoalPoints) {
                maxGoalPoints = goalPlayer.score;
            }
        }

        // Worth 1 plus half the gap to the top score, rounded down, where the top counts as at
        // least 1. A leader at 9 and a player at 3 give 1 + 3 = 4, and the leader itself gets 1.
        goal.goalPoints = 1 + (maxGoalPoints - player.score)/2;

        // Sent to the other clients before it is stored locally.
        MurderMysteryController.PlayerGoalChanged(player, goal);
        SetGoal(player, goal);
    }

    public void SetGoal(Player player, MurderGoal murderGoal) {
        this.goals[player] = murderGoal;
        if (this.OnNewGoal != null) {
            this.OnNewGoal(player, murderGoal);
        }
    }

    public override void Respawn(Player player) {
        if (player.IsLocal) {
            NewGoal(player, null);
        }
        base.Respawn(player);
    }

    public override void Score(Player killer, Player victim) {
        // Any kill clears the start crate, so later goal weapons are drawn with -1.
        this._startCrate = null;
        if (killer != null && killer != victim) {
            // A team kill first gives the killer a fresh goal and teamkillScore; the checks below
            // then use that new goal.
            if (info.useTeams && killer.team == victim.team) {
                NewGoal(killer, null, true);
                killer.ScoreUp(this.info.teamkillScore, true);
            }
            MurderGoal goal = this.goals[killer];
            int score = goal.goalPoints;
            // A wrong target scores 0 and the right one earns goalPoints, plus 1 with the target
            // weapon; goalPoints of 4 with the target weapon give 5.
            if (goal.targetPlayer != victim) {
                killer.ShowMessage(Player.MessageType.WrongTarget, -1, false, string.Empty, string.Empty);
                score = 0;
            }
            if (goal.targetWeapon == killer.Weapon.WeaponIndex && score > 0) {
                score++;
            }
            int queuedScore;
            // Several kills by one killer in the same frame keep only the highest score.
            if (!this._scoreNextFrame.TryGetValue(killer, out queuedScore) || queuedScore < score) {
                this._scoreNextFrame[killer] = score;
            }
            killer.Weapon.ClearWeapon();
            this._resetNextFrame[killer] = victim;
            // Each kill starts its own coroutine; the first one to run drains the queues, so later
            // ones find them empty.
            this._controller.StartCoroutine(this.ScoreNextFrame());
        } else {
            // Falls apply fallScore and self-kills apply suicideScore, both at once rather than
            // queued.
            victim.ScoreUp(killer == null ? this.info.fallScore : this.info.suicideScore, true);
        }
    }

    public override bool WasKillPositive(Player shooter, Player victim) {
        // Only a kill of the shooter's assigned target can count as positive.
        MurderGoal goal = this.goals[shooter];
        if (goal.targetPlayer != victim) {
            return false;
        }
        return base.WasKillPositive(shooter, victim);
    }

    private IEnumerator ScoreNextFrame() {
        // Waiting lets every kill in the frame be queued before any score is applied.
        yield return new WaitForEndOfFrame();
        foreach (Player player in this._scoreNextFrame.Keys) {
            if (this._scoreNextFrame[player] != 0) {
                Debug.Log("DelayedScoreup" + this._scoreNextFrame[player]);
                player.ScoreUp(this._scoreNextFrame[player], true);
            }
        }
        this._scoreNextFrame.Clear();
        foreach (Player player in this._resetNextFrame.Keys) {
            if (this._resetNextFrame[player] != null) {
                Debug.Log("DelayedScoreup" + this._resetNextFrame[player]);
                // The killer's new goal excludes the victim and redraws the weapon.
                NewGoal(player, this._resetNextFrame[player]);
            }
        }
        this._resetNextFrame.Clear();
    }

    /// <summary>
    /// Goal for one player; goalPoints stays at 1 until NewGoal sets it.
    /// </summary>
    public class MurderGoal {
        public Player targetPlayer;
        public int targetWeapon;
        public int targetArea;
        public int goalPoints = 1;
    }
}
