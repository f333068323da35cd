/*
 * Defines game mode variants as GameMode subclasses. Their constructors fill this.info with
 * scoring, weapon, pickup and team settings, and their overrides adjust setup or how a kill is
 * credited. Modes with a team variant clone info and then change the clone, so only settings made
 * before Clone are shared. PartyModeSelect overrides change the score to win when there are more
 * than four players, then call the base.
 */
using UnityEngine;

public class SwitchFoot : GameMode {
    public SwitchFoot() {
        this.info.LoggingName = "SwitchFoot";
        this.info.score = new GameModeInfo.Score(5, 1, 50, 1);
        this.info.scoreType = GameModeInfo.ScoreType.Kills;
        this.info.announcementType = GameModeInfo.AnnouncementType.Deathmatch;
    }

    public override void Initialise(Player[] players, GameSystem gameSys) {
        // Unity's integer Random.Range excludes its maximum, so the shared offset runs from 1 to
        // players.Length - 2; with 4 players it is 1 or 2. It is assigned before base.Initialise
        // runs.
        int offset = UnityEngine.Random.Range(1, (players.Length - 1));
        foreach (Player player in players) {
            player.PlayerInput.FootOffset = offset;
        }

        base.Initialise(players, gameSys);
    }
}
    public class TestMatch : GameMode {
    public TestMatch() {
        this.info.LoggingName = "TestMatch";
        this.info.score = new GameModeInfo.Score(5, 1, 50, 1);
        this.info.scoreType = GameModeInfo.ScoreType.Kills;
        this.info.weaponSwapType = GameModeInfo.WeaponSwapType.WeaponCrates;
        this.info.announcementType = GameModeInfo.AnnouncementType.Deathmatch;
    }
}

public class CaptureTheFun : GameMode {
    public CaptureTheFun() {
        this.info.LoggingName = "CaptureTheFun";
        this.info.score = new GameModeInfo.Score(80, 5, 120, 5);
        this.info.scoreType = GameModeInfo.ScoreType.Seconds;
        this.info.announcementType = GameModeInfo.AnnouncementType.CaptureTheFun;

        this.info.killScore = 10;
        this.info.showKillsSeparate = true;
        this.info.pickupCount = 1;
        this.info.pickupType = CaptureTheFunController.PickupType.Fun;

        // Cloned after the settings above, so the team variant keeps killScore and the Fun pickup
        // and adds only its own two flags.
        this.info.teamInfo = this.info.Clone();
        this.info.teamInfo.useTeams = true;
        this.info.teamInfo.showCampers = true;
    }


    public override void PartyModeSelect(int playerCount) {
        if (playerCount > 4) {
            GameSetting.SetProperty(GameSetting.Setting.ScoreToWin, 60);
        }
        base.PartyModeSelect(playerCount);
    }

    public override void Score(Player killer, Player victim) {
        // Self-kills, environmental deaths and team kills fall back to the base scoring; every
        // other kill is handled here without calling the base.
        if (killer == victim || killer == null || (this.info.useTeams && killer.team == victim.team)) {
            base.Score(killer, victim);
            return;
        }
        // Such a kill scores killScore (10) only when the killer is in the controller's WithWeapon
        // list; any other kill adds nothing.
        foreach (Player fun in CaptureTheFunController.Instance.WithWeapon) {
            if (killer == fun) {
                killer.ScoreUp(this.info.killScore, true);
            }
        }

    }

    public override void Initialise(Player[] players, GameSystem gameSys) {
        base.Initialise(players, gameSys);
        // Started after base initialisation, with one Fun pickup.
        CaptureTheFunController.Instance.OnStartGame(1, CaptureTheFunController.PickupType.Fun);
    }
}

public class CoinBattle : GameMode {
    public CoinBattle() {
        this.info.LoggingName = "CoinBattle";
        this.info.score = new GameModeInfo.Score(0, 0, 0, 1);
        this.info.timeLimit = 60;
        this.info.scoreType = GameModeInfo.ScoreType.Points;
        this.info.announcementType = GameModeInfo.AnnouncementType.GoldRush;

        // Kills, suicides, falls and pinatas add no points here, and the team variant cloned below
        // shares all of these values.
        this.info.killScore = 0;
        this.info.suicideScore = 0;
        this.info.fallScore = 0;
        this.info.showKillsSeparate = true;
        this.info.pickupCount = 12;
        this.info.pickupType = CaptureTheFunController.PickupType.Money;
        this.info.pickupWorth = 10;
        this.info.pickupsDropped = 0.5f;
        this.info.pinataScore = 0;

        this.info.autoPickup = true;

        this.info.teamInfo = this.info.Clone();
        this.info.teamInfo.useTeams = true;
        
    }

    public override void Initialise(Player[] players, GameSystem gameSys) {
        base.Initialise(players, gameSys);
        CaptureTheFunController.Instance.OnStartGame(this);
    }
}

public class Juggernaut : GameMode {
    public Juggernaut() {
        this.info.LoggingName = "Juggernaut";
        this.info.score = new GameModeInfo.Score(8, 1, 50, 1);
        this.info.scoreType = GameModeInfo.ScoreType.Kills;
        this.info.announcementType = GameModeInfo.AnnouncementType.Juggernaut;

        this.info.juggernautCount = 1;
        this.info.minPlayerCount = 3;

        PlayerProperties p = this.info.juggernautProperties;
        p.weapon.SetWeaponSpeed(0.5F);
        p.player.moveSpeed.type = PlayerPropertyTypes.Multiply;
        p.player.moveSpeed.trueValue = 1.1F;
    }

    public override void Score(Player killer, Player victim) {
        // A self-kill or environmental death shows the suicide message and applies fallScore when
        // there is no killer, or suicideScore otherwise.
        if (killer == victim || killer == null) {
            victim.ShowMessage(Player.MessageType.Suicide, -1, false, string.Empty, string.Empty);
            victim.ScoreUp(killer == null ? this.info.fallScore : this.info.suicideScore, true);
        } else if (killer.IsJuggernaut != victim.IsJuggernaut) {
            killer.ScoreUp(this.info.killScore, true);
            killer.kills++;
        } else {
            killer.ShowMessage(Player.MessageType.FriendlyFire, -1, false, string.Empty, string.Empty);
        }

        // Killing the juggernaut passes the role to the killer. When the juggernaut dies by its
        // own hand or the environment, a new one is drawn only if the role is exclusive.
        if (victim.IsJuggernaut) {
            if (victim != killer && killer != null) {
                gameSystem.SetJuggernaut(killer, info.juggernautExclusive);
                killer.ShowMessage(Player.MessageType.Juggernaut, -1, false, string.Empty, string.Empty);
            } else if (info.juggernautExclusive) {
                // The integer Range picks among the first Length - 1 players, and if that pick is
                // the victim the last player takes its place, so each other player has an equal
                // chance. With 4 players and the victim at index 1, a draw of 1 becomes index 3.
                Player newJugg = gameSystem.players[Random.Range(0, gameSystem.players.Length - 1)];
                if (newJugg == victim) {
                    newJugg = gameSystem.players[gameSystem.players.Length - 1];
                }
                gameSystem.SetJuggernaut(newJugg, info.juggernautExclusive);
                newJugg.ShowMessage(Player.MessageType.Juggernaut, -1, false, string.Empty, string.Empty);
            }
        }
    }

    public override bool WasKillPositive(Player shooter, Player victim) {
        // A kill within the same role is never positive, whatever the base rule says.
        if (shooter.IsJuggernaut == victim.IsJuggernaut) {
            return false;
        }

        return base.WasKillPositive(shooter, victim);
    }
}

public class Infection : GameMode {
    public Infection() {
        this.info.LoggingName = "Infection";
        this.info.score = new GameModeInfo.Score(-1, 1, 10, 1);
        this.info.roundLimit = 3;
        this.info.scoreType = GameModeInfo.ScoreType.Kills;
        this.info.announcementType = GameModeInfo.AnnouncementType.Juggernaut;


        this.info.juggernautCount = 1;
        this.info.juggernautExclusive = false;
    }
     
    public override void Score(Player killer, Player victim) {
        // Suicides and falls only show a message and change no score.
        if (killer == victim || killer == null) {
            victim.ShowMessage(Player.MessageType.Suicide, -1, false, string.Empty, string.Empty);
        }
        else if (killer.IsJuggernaut == victim.IsJuggernaut) {
            killer.ShowMessage(Player.MessageType.FriendlyFire, -1, false, string.Empty, string.Empty);
        }
        else if (killer.IsJuggernaut) {
            killer.ScoreUp(this.info.killScore, true);
            killer.kills++;
            // The victim is made a juggernaut using the non-exclusive setting from the
            // constructor, and then the remaining survivors are counted.
            gameSystem.SetJuggernaut(victim, info.juggernautExclusive);
            victim.ShowMessage("YOU GOT INFECTED", false);
            CheckSurvivors();
        }else if (victim.IsJuggernaut) {
            killer.ScoreUp(info.killScore, true);
            killer.kills++; 
        }
    }

    /// <summary>
    /// Counts players who are not juggernauts. If none are left, the round ends with null passed;
    /// if exactly one is left, that player gets the last-survivor message and 2 points. It runs
    /// after each infection, so the bonus comes when the count drops to one.
    /// </summary>
    private void CheckSurvivors() {
        int survivors = 0;
        int survivorIndex = -1;
        for (int p = 0; p < gameSystem.players.Length; p++) {
            if (!gameSystem.players[p].IsJuggernaut) {
                survivorIndex = p;
                survivors++;
            }
        }

        if (survivors == 0) {
            EndRound(null);
        }

        if (survivors == 1) {
            Player survivor = gameSystem.players[survivorIndex];
            survivor.ShowMessage("LAST MAN STANDING", false);
            survivor.ScoreUp(2, true);
        }
    }
}

public class Elimination : GameMode {
    public Elimination() {
        this.info.LoggingName = "Elimination";
        this.info.score = new GameModeInfo.Score(3, 1, 30, 1);
        this.info.scoreType = GameModeInfo.ScoreType.Points;
        this.info.announcementType = GameModeInfo.AnnouncementType.Elimination;

        this.info.showKillsSeparate = true;
        this.info.killScore = 0;
        // One life each and no kill or suicide score; the clone below gives the team variant these
        // same values.
        this.info.numLives = 1;
        this.info.suicideScore = 0;
        this.info.teamInfo = this.info.Clone();
        this.info.teamInfo.useTeams = true;
    }

    public override void PartyModeSelect(int playerCount) {
        if (playerCount > 4) {
            GameSetting.SetProperty(GameSetting.Setting.ScoreToWin, 2);
        }
        base.PartyModeSelect(playerCount);
    }
}

public class OneShot : GameMode {
    public OneShot() {
        this.info.LoggingName = "One Shot";
        this.info.score = new GameModeInfo.Score(5, 1, 50, 1);
        this.info.scoreType = GameModeInfo.ScoreType.Kills;
        this.info.announcementType = GameModeInfo.AnnouncementType.OneShot;
        this.info.weaponSwapType = GameModeInfo.WeaponSwapType.NoSwitching;
        // A mask with only bit 0 set, the weapon at index 0, matching the index-to-bit mapping
        // used in PartyModeSelect.
        this.info.weaponMask = (1);
        this.info.ammoReseve = 0;
        this.info.oneShotReloading = true;

        this.info.teamInfo = this.info.Clone();
        this.info.teamInfo.useTeams = true;
        // Only the team variant gets these raised score values, set after the clone.
        this.info.teamInfo.score = new GameModeInfo.Score(10, 1, 50, 1);
    }

    public override void PartyModeSelect(int playerCount) {
        if (playerCount > 4) {
            GameSetting.SetProperty(GameSetting.Setting.ScoreToWin, 10);
        }
        base.PartyModeSelect(playerCount);

        // Only the authority, outside matchmaking, replaces the weapon mask with a randomly chosen
        // weapon.
        if (NetworkManager.IsAuthority && !NetworkManager.IsMatchmaking) {
            int randWep;
            while (true) {
                // Index 0 is drawn about 75% of the time and index 5 otherwise; a draw is retried
                // while its weapon has a negative clip size or is the HobbyHorse.
                randWep = Random.value > 0.25f ? 0 : 5;
                if (Weapon.WeaponPrefabProperties[randWep].weaponProperties.weapon.clipSize < 0 || Weapon.WeaponPrefabProperties[randWep].weaponProperties.weapon.guiName == "HobbyHorse") {
                    continue;
                }
                break;
            }
            if (!NetworkManager.IsMatchmaking) {
                // Stores the pick as a one-bit mask: index 0 gives 1, index 5 gives 32.
                GameSetting.SetProperty(GameSetting.Setting.WeaponMask,  1 << randWep);
            }
        }
    }
}

public class TeamDeathMatch : GameMode {
    public TeamDeathMatch() {
        this.info.LoggingName = "Team Deathmatch";
        this.info.score = new GameModeInfo.Score(10, 5, 25, 1);
        this.info.scoreType = GameModeInfo.ScoreType.Kills;
        this.info.announcementType = GameModeInfo.AnnouncementType.Deathmatch;
        // Teams are set on the base info itself, so there is no separate team variant.
        this.info.useTeams = true;
        this.info.minPlayerCount = 3;
    }
}
