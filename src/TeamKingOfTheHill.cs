/*
 * Configures KingOfTheHill for team play with a three-player minimum.
 */
using UnityEngine;

public class TeamKingOfTheHill : KingOfTheHill {
    public TeamKingOfTheHill() {
        this.info.LoggingName = "Team King of the Hill";
        this.info.useTeams = true;
        this.info.minPlayerCount = 3;
    }
}
