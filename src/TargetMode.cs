/*
 * Runs a single-player timed training mode against target dummies and keeps medal and best times.
 * LobbySelected turns the lobby slots after the first into bot characters, up to botCount, and
 * resets the rest. Initialise gives every player the map's fixed training weapon, moves the first
 * player to the training spawn and subscribes OnPreGameOver. When the game ends, that handler
 * measures the elapsed time and compares it with the first lobby profile's best for this map,
 * storing any new record. GetBestMedalIndex turns a time into a medal level.
 */
using System;
using System.Linq;

using UnityEngine;

public class TargetMode : GameMode
{
    /// <summary>
    /// Number of lobby slots after slot 0 that become bots; the subclasses raise it to 3.
    /// </summary>
    protected int botCount;

    public TargetMode()
    {
        info.LoggingName = "TrainingMode";
        info.minPlayerCount = 1;
        info.killScore = 0;
        info.targetDummyUsePartialSet = true;

        info.score = new GameMode.GameModeInfo.Score(1, 1, 1, 1);
        info.suicideScore = 0;
        info.weaponSwapType = GameMode.GameModeInfo.WeaponSwapType.NoSwitching;

        botCount = 1;
    }

    /// <summary>
    /// OnPreGameOver sets all four of these for the results to read.
    /// </summary>
    public bool NewRecordSet { get; private set; }
    public float FinishTime { get; private set; }
    public float PersonalBestTime { get; private set; }
    public float PreviousBestRecord { get; private set; }

    public static int GetBestMedalIndex(float time)
    {
        var map = LobbyController.Instance != null ? LobbyController.Instance.SelectedMap : LobbyController.CurrentlyLoadedMap;
        // Being static, it reads the running GameSystem.gameMode rather than this instance. A
        // partial dummy set selects the basic timings; otherwise the advanced ones are used.
        var trainingModeInfo = GameSystem.gameMode.info.targetDummyUsePartialSet ? map.basicTrainingMode : map.advancedTrainingMode;
        return GetBestMedalIndex(time, trainingModeInfo);
    }

    public static int GetBestMedalIndex(float time, Map.TrainingModeInfo trainingModeInfo)
    {
        // A time under 0.01 counts as no time and is treated as the slowest possible.
        if (time < 0.01f)
        {
            time = float.MaxValue;
        }

        // Checked best first, returning 3 for gold, 2 for silver, 1 for bronze and 0 for none.
        // Example: gold 30, silver 45, bronze 60 and a time of 40 give 2.
        if (time <= trainingModeInfo.goldTime)
        {
            return 3;
        }
        if (time <= trainingModeInfo.silverTime)
        {
            return 2;
        }
        if (time <= trainingModeInfo.bronzeTime)
        {
            return 1;
        }
        return 0;
    }

    public override void LobbySelected(LobbyController controller, bool useTeams = false)
    {
        base.LobbySelected(controller, useTeams);

        // Bots fill slots 1 to botCount, and the Length - 1 bound keeps i + 1 inside the array.
        // Example: botCount 1 with four slots makes slot 1 a bot and resets slots 2 and 3.
        for (int i = 0; i < botCount && i < LobbyCharacter.characters.Length - 1; i++)
        {
            var target = LobbyCharacter.characters[i + 1] ?? (LobbyCharacter.characters[i + 1] = new LobbyCharacter());
            target.Reset();
            target.SetOnlinePlayer(0);
            target.SetReady(true);
            target.profile.name = "Jeff";
            target.isBot = true;
            target.profile.tempProfile = true;
            // Falls back from the given controller to the game system's prefab, then to the hook
            // manager's, to read the second free-for-all colour.
            if (controller == null && GameSystem.Instance != null)
            {
                controller = GameSystem.Instance.lobbyControllerPrefab;
            }

            if (controller == null)
            {
                controller = HookManager.Singleton.lobbyController;
            }

            target.color = controller.freeForAllPlayers.players[1].color;
        }

        // Every slot past the bots is reset and given a non-zero online player value, unlike the
        // bots' 0.
        for (int i = botCount; i < LobbyCharacter.characters.Length - 1; i++)
        {
            var target = LobbyCharacter.characters[i + 1] ?? (LobbyCharacter.characters[i + 1] = new LobbyCharacter());
            target.Reset();
            target.SetOnlinePlayer(1337);
        }
    }
    public override void InitPlayer(Player player, bool midRound = false)
    {
        base.InitPlayer(player, midRound);
    }

    public override void Initialise(Player[] players, GameSystem gameSys)
    {
        // reset spawn point tracking to prevent reiniting issues
        AIWaypointSet.ResetListing();
                
        gameSys.OnPreGameOver += OnPreGameOver;

        NewRecordSet = false;

        int fixedWeapon = 0;

        // TargetModeAdvanced and its subclasses read the advanced map settings. Every other
        // TargetMode type, including TargetModeEndless, reads the basic ones.
        if (this as TargetModeAdvanced != null)
        {
            fixedWeapon = (int)LobbyController.CurrentlyLoadedMap.advancedTrainingMode.fixedWeapon;
        }
        else
        {
            fixedWeapon = (int)LobbyController.CurrentlyLoadedMap.basicTrainingMode.fixedWeapon;
        }
        
        // Only the fixed weapon's bit is set; for example, weapon 2 gives mask 4.
        info.weaponMask = 1 << fixedWeapon;

        foreach (var player in players)
        {
            player.Weapon.SetWeapon(fixedWeapon, false);
        }

        var trainingModePlayerSpawn = UnityEngine.Object.FindObjectOfType<TargetModePlayerSpawn>();
        if (trainingModePlayerSpawn != null)
        {
            // Only players[0] is moved, and only when the scene has a TargetModePlayerSpawn.
            players[0].transform.position = trainingModePlayerSpawn.transform.position;
            players[0].transform.rotation = trainingModePlayerSpawn.transform.rotation;
        }

        base.Initialise(players, gameSys);
    }

    private void OnPreGameOver()
    {
        // Unsubscribes itself, so each Initialise produces one result.
        gameSystem.OnPreGameOver -= OnPreGameOver;

        float spedTime = Time.time - gameSystem.GameStartTime;
        FinishTime = spedTime;
        var profile = LobbyCharacter.characters[0].profile;

        // Finds the map by reference first. If that fails, it matches by scene name, and the last
        // matching entry wins.
        int currentlyLoadedMapIndex = Array.IndexOf(gameSystem.lobbyControllerPrefab.maps, LobbyController.CurrentlyLoadedMap);
        if (currentlyLoadedMapIndex == -1)
        {
            // We've loaded the scene from the editor
            for (int i = 0; i < gameSystem.lobbyControllerPrefab.maps.Length; i++)
            {
                var map = gameSystem.lobbyControllerPrefab.maps[i];
                if (map.sceneName == LobbyController.CurrentlyLoadedMap.sceneName)
                {
                    currentlyLoadedMapIndex = i;
                }
            }
        }

        PreviousBestRecord = (this as TargetModeAdvanced) != null ? profile.bestTrainingTimeAdvanced[currentlyLoadedMapIndex] : profile.bestTrainingTime[currentlyLoadedMapIndex];
        // A stored best of 0.001 or less means no record yet, so any finish beats it. Example: a
        // stored 0 and a finish of 42.5 give a new record and a PersonalBestTime of 42.5.
        if (PreviousBestRecord <= 0.001f)
        {
            PreviousBestRecord = float.MaxValue;
        }

        // Only a strictly faster time is written back into the first profile's array for this map.
        if (spedTime < PreviousBestRecord)
        {
            if (this as TargetModeAdvanced != null)
            {
                profile.bestTrainingTimeAdvanced[currentlyLoadedMapIndex] = spedTime;
            }
            else
            {
                profile.bestTrainingTime[currentlyLoadedMapIndex] = spedTime;
            }

            NewRecordSet = true;
        }
        else
        {
            NewRecordSet = false;
        }
        PersonalBestTime = Mathf.Min(PreviousBestRecord, spedTime);
    }
}
