using UnityEngine;

/// <summary>
/// Gamemode for the Bearpocalypse where all players are able to attack bear-players
/// </summary>
public class Bearpocalypse : GameMode
{
    public Bearpocalypse()
    {
        info.LoggingName = "Bearpocalypse";
        info.score = new GameMode.GameModeInfo.Score(5, 1, 30, 1);
        info.showKillsSeparate = true;
        info.scoreType = GameMode.GameModeInfo.ScoreType.Points;
        info.announcementType = GameMode.GameModeInfo.AnnouncementType.Deathmatch;
        info.weaponSwapType = GameMode.GameModeInfo.WeaponSwapType.NoSwitching;
    }

    public override void Initialise(Player[] players, GameSystem gameSys)
    {
        // Call base to fill in all the character references.
        base.Initialise(players, gameSys);
    }

    public override void InitPlayer(Player player, bool midRound = false)
    {
        // Mid-round joiners get no lives, because by then everyone is a bear and there is no
        // hunter role to respawn into.
        if (midRound) // Once the round starts, all players are the bear, so you can't respawn as the hunter
        {
            player.livesRemaining = 0;
        }

        base.InitPlayer(player, midRound);
    }

    public override void Score(Player killer, Player victim)
    {
        // A null killer means suicide; every other player gets a point. Kills are not scored here.
        if (killer == null) // If null, they committed suicide - all other players get points
        {
            foreach (Player p in GameSystem.Instance.players)
            {
                if (p == null) continue;
                if (p != victim) p.ScoreUp(1, true);
            }
        }
    }
}
