/*
 * Runs a king-of-the-hill mode, where players earn points for standing on the active hill, and
 * sets the spawn rules around it. Initialise finds the scene's HillManager and activates the first
 * hill. Update then counts one-second ticks, on an offline game or the online authority only. On
 * those ticks it moves the hill after a set number of ticks and gives the hill score to one
 * eligible player. GetStartSpawns and GetSafestSpawnpoint score spawn points by their distance
 * from other players and from the hill.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// King of the hill mode!
/// </summary>
public class KingOfTheHill : GameMode
{
    public KingOfTheHill()
    {
        info.LoggingName = "King Of The Hill";
        info.score = new GameMode.GameModeInfo.Score(40, 5, 60 * 5, 5);
        info.showKillsSeparate = true;
        info.scoreType = GameMode.GameModeInfo.ScoreType.Seconds;
        info.announcementType = GameMode.GameModeInfo.AnnouncementType.KingOfTheHill;
        info.killScore = 0;
        info.crazyHillTicks = 20;
        info.suicideScore = 0;

        // The team variant clones every setting above and only switches teams on.
        info.teamInfo = info.Clone();
        info.teamInfo.useTeams = true;
    }

    /// <summary>
    /// Seconds accumulated since the last scoring tick.
    /// </summary>
    private float _ticker;
    /// <summary>
    /// Round-robin position among the players currently eligible to score on the hill.
    /// </summary>
    private int _lastScorer = 0;

    /// <summary>
    /// Ticks left before the hill moves; it is reset to info.crazyHillTicks.
    /// </summary>
    private int _ticksToJump;

    private HillManager _hillManager;
    public override void Initialise(Player[] players, GameSystem gameSys)
    {
        // Call base to fill in all the character references.
        base.Initialise(players, gameSys);

        // Needs a HillManager in the scene, since Update and both spawn methods read _hillManager.
        _hillManager = UnityEngine.Object.FindObjectOfType<HillManager>();
        _hillManager.ActivateFirstHill();

        _ticksToJump = info.crazyHillTicks;
    }

    public override void PartyModeSelect(int playerCount)
    {
        // Parties of five or more play to 30, and this is set before the base call.
        if (playerCount > 4)
        {
            GameSetting.SetProperty(GameSetting.Setting.ScoreToWin, 30); // Set the win score to 30 for Koth parties
        }

        base.PartyModeSelect(playerCount);
    }

    public override void Update()
    {
        // The timer runs on every machine, but only an offline game or the online authority moves
        // the hill and awards points.
        _ticker += Time.deltaTime;
        if (NetworkManager.InRoom == false || NetworkManager.IsAuthorityOnline)
        {
            if (_ticker > 1)
            {
                // Reset to 0 rather than reduced by 1, so any fraction past a second is dropped
                // and ticks come at least a second apart.
                _ticker = 0;
                {
                    // Hill jumping is on only when crazyHillTicks is positive and the manager has
                    // several hills. With 20, the hill moves every 20th tick and every player is
                    // told.
                    if (info.crazyHillTicks > 0 && _hillManager.MultiHills)
                    {
                        if (--_ticksToJump <= 0)
                        {
                            _hillManager.NewHill();
                            _ticksToJump = info.crazyHillTicks;

                            foreach (Player p in gameSystem.players)
                            {
                                if (p == null) continue;
                                p.ShowMessage(Player.MessageType.HillMoved);
                            }
                        }
                    }

                    var h = _hillManager.Hill;
                    if (h != null)
                    {
                        h.UpdateColor();

                        // len ends as the number of living players at or above the hill's height.
                        // Dead players are passed to h.Remove, and i is stepped back so the same
                        // index is checked again.
                        var len = h.players.Count;
                        // Don't reward the kinging if the player is dead
                        for (int i = 0; i < h.players.Count; ++i)
                        {
                            var p = h.players[i];
                            if (p.Alive == false)
                            {
                                h.Remove(p);
                                h.UpdateColor();
                                --i;
                                --len;
                                continue;
                            }
                            // A player below the hill's origin stays in the list but is not
                            // counted.
                            if (p.transform.position.y < h.transform.position.y)
                            {
                                --len;
                            }
                        }

                        if (len > 0)
                        {
                            // Advances the turn before scoring. With 3 eligible players and
                            // _lastScorer starting at 0, it goes 1, 2, 0 on successive ticks.
                            _lastScorer = (_lastScorer + 1) % len;
                        }

                        var count = 0;
                        foreach (var p in h.players)
                        {
                            if (p.transform.position.y < h.transform.position.y)
                            {
                                continue;
                            }
                            // A contested hill scores nobody. Otherwise a lone eligible player
                            // scores every tick. With several, count numbers the eligible players
                            // in list order and only the one matching _lastScorer gets
                            // info.hillScore, so the points go round in turn.
                            if (h.Contested == false)
                            {
                                if (len != 1)
                                {
                                    if (count++ != _lastScorer)
                                    {
                                        continue;
                                    }
                                }
                                p.ScoreUp(info.hillScore, false);
                            }
                        }
                    }
                }
            }
        }

        // Runs every frame, whether or not a tick happened.
        base.Update();
    }

    public override int[] GetStartSpawns()
    {
        // Can run before Initialise has set _hillManager, so the manager is looked up here too.
        if (_hillManager == null)
        {
            _hillManager = UnityEngine.Object.FindObjectOfType<HillManager>();
        }

        // Start spawns are measured against the first hill.
        var hillPos = _hillManager.GetFirstHill().transform.position;
        if (gameSystem == null)
        {
            gameSystem = GameSystem.Instance;
        }

        // One entry per ready lobby character, holding an index into that character's team spawn
        // list.
        var res = new int[LobbyCharacter.CharactersReady];
        var posArrays = new List<GameObject>[res.Length];


        {
            //Find spawn points for each player
            var a = 0;
            var b = 0;
            // a counts ready players while b walks every lobby slot, and a not-ready slot undoes
            // the a increment. Each ready player first gets a random spawn, so the next pass has
            // positions to compare against.
            for (; a < res.Length; ++a, ++b)
            {
                var chara = LobbyCharacter.characters[b];
                if (chara.Ready == false)
                {
                    --a;
                    continue;
                }
                posArrays[a] = gameSystem.SpawnPoints(chara.team);
                res[a] = Random.Range(0, posArrays[a].Count);
            }
        }


        {
            //Find the best spawns for the players
            //Maximise the distance between players
            //Try to spread from left and right of home
            var a = 0;
            var b = 0;
            // One greedy pass: each player takes the spawn that maximises its smallest distance to
            // the other players' current picks and to the hill. Earlier players' picks are already
            // improved, while later ones are still random.
            for (; a < res.Length; ++a, ++b)
            {
                var chara = LobbyCharacter.characters[b];
                if (chara.Ready == false)
                {
                    --a;
                    continue;
                }
                // r starts at 0, so if every candidate gives distance 0 the random pick from the
                // first pass is kept.
                var r = 0f;
                for (var i = 0; i < posArrays[a].Count; ++i)
                {
                    var dist = float.MaxValue;
                    for (var k = 0; k < posArrays.Length; ++k)
                    {
                        if (a == k)
                        {
                            continue;
                        }

                        var thisDist = Vector3.Distance(posArrays[a][i].transform.position,
                            posArrays[k][res[k]].transform.position);
                        if (thisDist < dist)
                        {
                            dist = thisDist;
                        }
                    }
                    dist = Mathf.Min(dist, Vector3.Distance(posArrays[a][i].transform.position, hillPos));
                    if (dist > r)
                    {
                        r = dist;
                        res[a] = i;
                    }
                }
            }
        }
        return res;
    }

    public override GameObject GetSafestSpawnpoint(int team, Player player, bool useGoalPos = false)
    {
        var spawnPoints = gameSystem.SpawnPoints(team);

        if (gameSystem.players == null || gameSystem.players.Length == 0)
        {
            return spawnPoints[Random.Range(0, spawnPoints.Count)];
        }

        // With no active hill, the base class chooses the spawn.
        if (_hillManager.Hill == null)
        {
            return base.GetSafestSpawnpoint(team, player, useGoalPos);
        }

        GameObject result = null;
        var currentMax = float.MinValue;
        foreach (var spawnPoint in spawnPoints)
        {
            if (spawnPoint == null)
            {
                continue;
            }

            float score;
            if (useGoalPos)
            {
                // Goal mode subtracts both squared distances, so it prefers points close to both
                // the player's position and the hill.
                score = -(spawnPoint.transform.position - player.Position).sqrMagnitude - (_hillManager.Hill.transform.position - spawnPoint.transform.position).sqrMagnitude;
            }
            else
            {
                // Otherwise the score is the squared distance to whichever is nearest, the hill or
                // another player, so the point farthest from all of them wins. Example: the hill
                // at 100 and the nearest other player at 36 give a score of 36.
                score = _hillManager.Hill == null ? 0 : (_hillManager.Hill.transform.position - spawnPoint.transform.position).sqrMagnitude;
                foreach (var att in gameSystem.players)
                {
                    if (att == player || att == null)
                    {
                        continue;
                    }

                    score = Mathf.Min(score, (att.Position - spawnPoint.transform.position).sqrMagnitude);
                }
            }

            if (score > currentMax)
            {
                result = spawnPoint;
                currentMax = score;
            }
        }

        return result;
    }
}
