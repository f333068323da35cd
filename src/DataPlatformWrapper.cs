/*
 * Turns the current scene state into numeric map and game-mode IDs, and offers static send methods
 * for achievements, objectives, sessions, rounds and presence, all of which have empty bodies.
 * MapID prefers the loaded map's index in the lobby prefab's map list and falls back to fixed
 * codes for the online, training, main-menu and other cases. GameModeID offsets training modes by
 * ten. PlayerSession caches one Guid per user id in PlayerSessions, and the LobbyCharacter
 * overload takes its key from UserId.
 */
using System;
using Hedgehog.Shared.Telemetry;
using Hedgehog.UI.UI;
using System.Collections.Generic;
using UnityEngine;
using InControl;

public class DataPlatformWrapper
{
	static readonly HashSet<string> CharactersInSession = new HashSet<string>();
	static bool _inSession;
	static bool _pausedSession;
	/// <summary>
	/// Filled only by PlayerSession(string), one entry per user id. Entries are never removed in
	/// this class.
	/// </summary>
	static readonly Dictionary<string, Guid> PlayerSessions = new Dictionary<string, Guid>();
	static Guid _roundId;
	static readonly HashSet<string> CharactersInMultiplayerRound = new HashSet<string>();
	static bool _inMultiplayerRound;
    static float _roundStartTime;

    /// <summary>
    /// Ignores the character and returns the same empty string on every call. As a result, every
    /// LobbyCharacter resolves to one shared PlayerSessions entry.
    /// </summary>
    static string UserId(LobbyCharacter character)
	{
	    return String.Empty;
	}

	/// <summary>
	/// The first lookup for a uid stores new Guid() under that key. Later lookups return that
	/// stored value, so repeated calls for one uid give equal results.
	/// </summary>
	static Guid PlayerSession(string uid)
	{
		if (!PlayerSessions.ContainsKey(uid))								
		{
		    PlayerSessions[uid] = new Guid();
		}

		return PlayerSessions[uid];
	}

    static Guid PlayerSession(LobbyCharacter character)
    {
        return PlayerSession(UserId(character));
    }

    /// <summary>
    /// The map branch runs only when GameSystem.Instance and its gameObject both exist. Otherwise
    /// the checks run in a fixed order, so a player in a network room gets 13 even if
    /// useMultiplayer or trainingMode is also set.
    /// </summary>
    public static int MapID
    {
		get
		{
			if (GameSystem.Instance != null && GameSystem.Instance.gameObject != null)
            {
	            // First looks up the loaded map by reference in the prefab's maps array.
	            var index = Array.IndexOf(GameSystem.Instance.lobbyControllerPrefab.maps, LobbyController.CurrentlyLoadedMap);
                // If no reference matches, fall back to the first map with an equal Name. If
                // neither search finds it, -1 is returned.
                if (index == -1)
                {
                    for (var i = 0; i < GameSystem.Instance.lobbyControllerPrefab.maps.Length; i++)
                    {
                        var map = GameSystem.Instance.lobbyControllerPrefab.maps[i];
                        if (map.Name == LobbyController.CurrentlyLoadedMap.Name)
                        {
                            return i;
                        }
                    }
                }
                return index;
            }

            if (NetworkManager.InRoom)
            {
                return 13; // "Online"
            }
            if (OnlineMenu.useMultiplayer)
            {
                return 12; // "Online"
            }
            if (LobbyController.trainingMode)
            {
                return 11; // "TrainingMode"
            }

			if (Application.loadedLevelName == "MainMenu")
			{
				return 14; // MainMenu
			}

			return 15; // "Other"
        }
    }

    public static int GameModeID
    {
        get
        {
            // Training and normal modes are indexed in separate arrays. LobbyController.Instance's
            // mode is used when it exists, and GameSystem.gameMode otherwise.
            var gameModes = LobbyController.trainingMode ? LobbyController.TrainingGameModes : LobbyController.GameModes;
            var gameMode = LobbyController.Instance != null ? LobbyController.Instance.GameMode : GameSystem.gameMode;

            // For example, a mode at index 2 gives 2 normally and 12 in training. A mode that is
            // not found gives -1 normally and 9 in training.
            return Array.IndexOf(gameModes, gameMode) + (LobbyController.trainingMode ? 10 : 0);
        }
    }

	/// <summary>
	/// Like every Send... method in this class, this has an empty body and returns without using
	/// its arguments.
	/// </summary>
	public static void SendAchievementAirTime(LobbyCharacter character, float duration)
	{
	}

	public static void SendAchievementAreaKills(LobbyCharacter character, int killCount)
	{
	}

    public static void SendAchievementCandleFlankKills(LobbyCharacter character, int kills)
    {
    }

    public static void SendAchievementChefMultikill(LobbyCharacter character, int kills)
    {
    }

    public static void SendAchievementFastRoundWin(LobbyCharacter character, float roundDuration)
    {
    }

    public static void SendAchievementGrenadeBombardment(LobbyCharacter character, int grenadesFired)
    {
    }

    public static void SendAchievementLevelUnique(LobbyCharacter character, int amount)
    {
    }

    public static void SendAchievementLocalGame(LobbyCharacter character)
    {
    }

    public static void SendAchievementMultikillClip(LobbyCharacter character, int weaponID, int kills)
    {
    }

    public static void SendAchievementMuseumKillProgress(LobbyCharacter character, int museumCenterKills)
    {
    }

    public static void SendAchievementObjectiveDenied(LobbyCharacter character)
    {
    }

    public static void SendAchievementPartyRounds(LobbyCharacter character, int roundsInARow)
    {
    }

    public static void SendAchievementPerfectRound(LobbyCharacter character, int weaponsUsed)
    {
    }

    public static void SendAchievementVentKill(LobbyCharacter character, int streak)
    {
    }

    public static void SendAchievementWallhacker(LobbyCharacter character)
    {
    }

    public static void SendAchievementWeaponVariety(LobbyCharacter character, int weaponsUsed)
    {
    }

    public static void SendCampingTime(LobbyCharacter character, int duration)
    {
    }

    public static void SendLevelUp(LobbyCharacter character, int playerLevel)
    {
    }

    public static void SendMultiKill(LobbyCharacter character, int killCount, int playerWeaponID, bool includesSelf, bool beyondTheGrave)
    {
    }

    public static void SendGameProgress(LobbyCharacter lobbyCharacter, float progress)
    {
    }

    public static void SendObjectiveStart(LobbyCharacter character, int difficultyLevelId)
    {
    }

	public static void SendObjectiveEnd(LobbyCharacter character, int difficultyLevelId, int exitStatusId, float hobbyHorseChargeAmount)
	{
	}
    
    public static void SendTrainingModeEnd(LobbyCharacter character, int difficultyLevelId, int exitStatusId, int bronzeMissions, int silverMissions, int goldMissions, float hobbyHorseChargeAmount)
    {
    }

    /// <summary>
    /// This and the session, round and presence methods below also have empty bodies, so their call
    /// order has no effect here.
    /// </summary>
    public static void StartNextSession()
    {
    }

	public static void PauseSession()
	{
	}

	public static void ResumeSession()
	{
	}

	public static void EndSession(int exitStatusId)
	{
	}

	public static void StartNextMultiplayerRound()
	{
	}

	public static void EndMultiplayerRound(int exitStatusId)
	{
	}

	public static void SendUpdatePresence(string mapStr, string gameModeStr)
	{
	}
}
