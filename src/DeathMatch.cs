/*
 * Deathmatch mode: kills decide the score, a team variant copies the settings with its own Score
 * values, convention settings remove molotovs from the weapon mask, and party games with more than
 * 4 players set ScoreToWin to 10.
 */
using UnityEngine;

public class DeathMatch : GameMode
{
    public DeathMatch() : base()
    {
        this.info.LoggingName = "Deathmatch";
        this.info.score = new GameMode.GameModeInfo.Score(5, 1, 50, 1);
        this.info.scoreType = GameMode.GameModeInfo.ScoreType.Kills;
        this.info.announcementType = GameMode.GameModeInfo.AnnouncementType.Deathmatch;

        this.info.teamInfo = this.info.Clone();
        this.info.teamInfo.score = new GameMode.GameModeInfo.Score(10, 1, 75, 1);
        this.info.teamInfo.useTeams = true;
    }

    public override void LobbySelected(LobbyController controller, bool useTeams = false)
    {
        if(PlatformUtils.ConventionSettings)
        {
            this.info.weaponMask = this.info.weaponMask & (~Weapon.WeaponFlags.Molotovs);
        }

        base.LobbySelected(controller, useTeams);
    }

    public override void PartyModeSelect(int playerCount)
    {
        if (playerCount > 4)
        {
            GameSetting.SetProperty(GameSetting.Setting.ScoreToWin, 10);
        }

        base.PartyModeSelect(playerCount);
    }
}
