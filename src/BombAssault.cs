/*
 * Sets up a bomb assault mode and decides where its players start and respawn. The constructor
 * fixes the score, respawn and bomb pickup settings, and clones them into a team copy. Initialise
 * starts the capture controller and the bases, keeps only as many bomb pickups as the player count
 * needs, and hooks pregame and end-of-game events. The pregame handler restores every player's
 * lives. Start spawns and respawns are both chosen by scoring each spawn point of the player's
 * team against bomb positions or other players.
 */
using System.Collections.Generic;
using UnityEngine;


public class BombAssault : GameMode
{
    public BombAssault()
    {
        info.LoggingName = "BombAssault";
        info.score = new GameMode.GameModeInfo.Score(4, 1, 15, 1);
        info.scoreType = GameMode.GameModeInfo.ScoreType.Points;
        info.announcementType = GameMode.GameModeInfo.AnnouncementType.BombAssault;
        info.baseDestroyScore = 1;
        info.respawnTimeIncreaseOnDeath = 1.0f;
        info.lastManStandingScore = 0;
        info.killScore = 0;
        info.pinataScore = 0;
        info.suicideScore = 0;
        info.showKillsSeparate = true;
        info.pickupCount = 3;
        info.pickupType = CaptureTheFunController.PickupType.Bomb;
        info.respawnTime = 3;

        //for teams of 2 or more
        info.teamInfo = info.Clone();
        // Cloned after the free-for-all settings above, so the team variant inherits all of them
        // and overrides only these three.
        info.teamInfo.useTeams = true;
        info.teamInfo.showCampers = true;
        info.teamInfo.pickupCount = 1;
    }

    public override void PartyModeSelect(int playerCount)
    {
        // For two or fewer players the win score drops to 2, and it is set before
        // base.PartyModeSelect runs.
        if (playerCount <= 2)
        {
            GameSetting.SetProperty(GameSetting.Setting.ScoreToWin, 2); // Set the win score for Assault parties
        }

        base.PartyModeSelect(playerCount);
    }

    public override void Initialise(Player[] players, GameSystem gameSys)
    {
        // Call base to fill in all the character references.
        base.Initialise(players, gameSys);

        CaptureTheFunController.Instance.OnStartGame(this);
        BaseManager.Activate();

        for (int i = 0; i < CaptureTheFunController.Instance.Pickup.Length; i++)
        {
            // Keeps pickup 0 and one pickup per two players. With 4 players, pickups 0 and 1 stay
            // and pickups 2 and up are disabled; with 1 player only pickup 0 stays.
            if (i >= players.Length / 2 && i > 0)
            {
                // Check if the pickup exists and disable it.
                CaptureTheFunController.Instance.DisablePickup(i);
            }
        }

        gameSys.OnEndGame += CleanUp;
        gameSys.OnPregame += GameSysOnPregame;
    }

    void GameSysOnPregame()
    {
        // Returns early if info is null, which leaves every player's lives as they were.
        if (info == null)
        {
            return;
        }

        foreach (Player p in gameSystem.players)
        {
            if (p != null)
            {
                p.livesRemaining = info.numLives;
            }
        }
    }

    void CleanUp()
    {
        // Unsubscribes itself after the first end-of-game event.
        gameSystem.OnEndGame -= CleanUp;
    }

    public override int[] GetStartSpawns()
    {
        {
            if (gameSystem == null)
            {
                gameSystem = GameSystem.Instance;
            }

            // One entry per ready lobby character. Each value is an index into that character's
            // team spawn list.
            var res = new int[LobbyCharacter.CharactersReady];
            var posArrays = new List<GameObject>[res.Length];
            var forbiddenSpawnPoints = new HashSet<Vector3>();

            {
                //Find spawn points for each player
                var left = 0;
                var lobbyCharacterIndex = 0;
                // left counts ready players while lobbyCharacterIndex walks every lobby slot, and
                // a not-ready slot undoes the left increment. Example: slots ready, not ready,
                // ready fill res[0] from slot 0 and res[1] from slot 2.
                for (; left < res.Length; ++left, ++lobbyCharacterIndex)
                {
                    var chara = LobbyCharacter.characters[lobbyCharacterIndex];
                    if (chara.Ready == false)
                    {
                        --left;
                        continue;
                    }
                    posArrays[left] = gameSystem.SpawnPoints(chara.team);
                    res[left] = 0;
                    var dist = float.MaxValue;
                    // With teams, the character's team picks the bomb; otherwise its place in the
                    // ready order does.
                    var bombPos = BaseManager.Bombs[info.useTeams ? chara.team : left].transform.position;
                    for (var k = 0; k < posArrays[left].Count; ++k)
                    {
                        var pos = posArrays[left][k].transform.position;
                        // Points already claimed by an earlier player are skipped, so each player
                        // gets the nearest free point to its bomb.
                        if (forbiddenSpawnPoints.Contains(pos))
                        {
                            continue;
                        }

                        var d = (pos - bombPos).sqrMagnitude;
                        if (d < dist)
                        {
                            dist = d;
                            res[left] = k;
                        }
                    }

                    // If every point was already claimed, res stays 0 and index 0 is reused.
                    forbiddenSpawnPoints.Add(posArrays[left][res[left]].transform.position);
                }
            }

            return res;
        }
    }

    public override GameObject GetSafestSpawnpoint(int team, Player player, bool useGoalPos = false)
    {
        var spawnPoints = gameSystem.SpawnPoints(team);

        if (gameSystem.players == null || gameSystem.players.Length == 0)
        {
            return spawnPoints[Random.Range(0, spawnPoints.Count)];
        }

        GameObject res = null;
        var currentMax = float.MinValue;
        foreach (var spawnPoint in spawnPoints)
        {
            float score;
            if (useGoalPos)
            {
                // A spawn closer to the player's current position scores higher.
                score = -(spawnPoint.transform.position - player.Position).sqrMagnitude;
            }
            else
            {
                score = float.MaxValue;
                foreach (var att in gameSystem.players)
                {
                    if (att == null) continue;
                    if (att != player)
                    {
                        // The score becomes the squared distance to the nearest other player, so
                        // the point farthest from everyone wins.
                        score = Mathf.Min(score, (att.Position - spawnPoint.transform.position).sqrMagnitude);
                    }
                }

                if (score < 0)
                {
                    score = -1000f; // underflow hack
                }
            }

            // Subtracts the squared distance from the player to the bomb at index playerNumber -
            // 1.
            score -= (player.Position - BaseManager.Bombs[player.playerNumber - 1].transform.position).sqrMagnitude;

            if (score > currentMax)
            {
                res = spawnPoint;
                currentMax = score;
            }
        }

        return res;
    }
}
