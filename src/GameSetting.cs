/*
 * Holds the game's settings under the Setting enum through the GenericSettings base, turning each
 * change into typed callbacks and copying it onto the active game mode's info. Awake sizes the
 * store with Setting.Size before calling the base Awake. Start hooks mutator changes to
 * MutatorManager and routes every change into SetGamemodeSetting, for both the running GameSystem
 * mode and the lobby's mode. SetGamemodeSetting picks a field by the runtime type of the value,
 * and for a few settings asks the lobby to redraw through UpdateInfo.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class GameSetting : GenericSettings<GameSetting>
{
    // THIS ENUM MUST MATCH THE ORDER OF CUSTOMGAMEMODEGAMESETTING IN LOBBYOPTIONBUTTON
    // SO YOU CAN'T JUST SHUFFLE ORDERS OR DELETE VALUES
    public enum Setting
    {
        ScoreToWin = 0,
        CrazyHillTimer = 1,
        TimeLimit = 2,
        ScorePerKill = 3,
        RubberBanding = 4,
        WeaponSwapType = 5,
        WeaponMask = 6,
        SuicidePenalty = 7,
        FallPenalty = 8,
        LastManStandingScore = 9,
        Mutators = 10,
        BaseGameMode = 11,
        JuggernautWeaponMask = 12,
        WeaponCrateMask = 13,
        Name = 14,
        ShortDescription = 15,
        LivesPerRound = 16,
        PickupScore = 17,
        HillScore = 18,
        JuggernautWeaponSpeed = 19,
        JuggernautMoveSpeed = 20,
        BaseFuseDuration = 21,
        BaseArmTime = 22,
        BaseDisarmTime = 23,
        OneShotEnabled = 24,
        OneShotTimer = 25,
        UseTeams = 26,
        ShowCampers = 27,
        ShowWeaponTrails = 28,
        RespawnTime = 29,
        BaseScoreMultiplier = 30,
        RespawnTimerIncreaseOnDeath = 31,
        BaseDestroyScore = 32,
        CustomNameIsValid = 33,
        CustomDescription = 34,
        FriendlyFire = 35,
        PlayerSpeed = 36,
        PlayerJumpHeight = 37,
        PlayerGravity = 38,
        PlayerReloadSpeed = 39,
        PlayerWeaponSpeed = 40,
        /// <summary>
        /// Size is not a setting but the count, 41, that Awake passes to Init.
        /// </summary>
        Size = 41,
    }

    /// <summary>
    /// Hides the base member of the same name. Changed raises it with the enum key, and only when
    /// the value is an int.
    /// </summary>
    public new Action<Setting /*setting*/, int /*value*/> onChangeAnyInt;
    /// <summary>
    /// Raised for every change, whatever the type of the value.
    /// </summary>
    public Action<Setting, object> onChangeAny;

    private GameSystem _gameSystem;

    protected void Awake()
    {
        _gameSystem = GetComponent<GameSystem>();

        Init((int) Setting.Size, 'c');

        base.Awake();
    }

    protected void Start()
    {
        // Mutator changes go straight to MutatorManager.
        onChangeInt[(int)Setting.Mutators] += MutatorManager.UpdateMutatorsEnabled;
        
        // Each change is written into both the in-game mode and the lobby's mode, whichever of
        // them exist, so the two stay in step.
        onChangeAny += (setting, value) =>
        {
            if (GameSystem.gameMode != null)
                SetGamemodeSetting(GameSystem.gameMode.info, setting, value);

            if (LobbyController.Instance != null && LobbyController.Instance.GameMode != null)
                SetGamemodeSetting(LobbyController.Instance.GameMode.info, setting, value);
        };
    }

	// this is now a convenient wrapper method for your custom used only
	public static void SetProperty(Setting setting, object property)
	{
		// Returns silently when no instance can be ensured.
		if (!EnsureInstance()) return;

		Instance.SetProperty((int) setting, property);
	}

    /// <summary>
    /// Receives the base class's int key and value. onChangeAny fires first, then onChangeAnyInt
    /// for int values.
    /// </summary>
    protected override void Changed(int setting, object value)
    {
        var castEnum = (Setting) setting;
        
        if (onChangeAny != null) onChangeAny(castEnum, value);

        if (onChangeAnyInt != null && value is int) 
            onChangeAnyInt(castEnum, (int)value);
    }

    /// <summary>
    /// Maps a setting name to its number; Enum.Parse throws on a name that is not in Setting.
    /// </summary>
    protected override int EnumToInt(string s)
    {
        return (int) Enum.Parse(typeof(Setting), s);
    }

    protected override string EnumToString(int s)
    {
        return ((Setting) s).ToString();
    }

    /// <summary>
    /// Builds a new dictionary keyed by the enum, so later edits to it leave CurrentSettings
    /// untouched.
    /// </summary>
    public static Dictionary<Setting, object> CurrentGamemodeCopy()
    {
        var result = new Dictionary<Setting, object>();
        foreach (var setting in CurrentSettings)
        {
            result[(Setting) setting.Key] = setting.Value;
        }
        return result;
    }


    /// <summary>
    /// The runtime type of the value selects the switch, so a setting sent with a type not handled
    /// for it changes nothing; for example, ScoreToWin sent as a float is ignored. BaseFuseDuration
    /// is taken as either int or float, with a float rounded, so 3.6 becomes 4. Settings with no
    /// case, such as Mutators or ShortDescription, are not written here.
    /// </summary>
    public static void SetGamemodeSetting(GameMode.GameModeInfo gameMode, Setting setting, object value)
    {
        if (value is int)
        {
            int i = (int) value;
            switch (setting)
            {
                case Setting.ScoreToWin:
                    print("setting score to " + i);
                    gameMode.score.score = i;
                    // ScoreToWin, Name, CustomDescription and UseTeams also refresh the lobby
                    // through UpdateInfo, since they change what the lobby shows.
                    UpdateInfo(gameMode);
                    break;
                case Setting.CrazyHillTimer:
                    gameMode.crazyHillTicks = i;
                    break;
                case Setting.TimeLimit:
                    gameMode.timeLimit = i;
                    break;
                case Setting.ScorePerKill:
                    gameMode.killScore = i;
                    break;
                case Setting.RubberBanding:
                    gameMode.rubberBanding = i;
                    break;
                case Setting.WeaponSwapType:
                    // The int is cast straight to the WeaponSwapType enum.
                    gameMode.weaponSwapType = (GameMode.GameModeInfo.WeaponSwapType) i;
                    break;
                case Setting.WeaponMask:
                    gameMode.weaponMask = i;
                    break;
                case Setting.SuicidePenalty:
                    gameMode.suicideScore = i;
                    break;
                case Setting.FallPenalty:
                    gameMode.fallScore = i;
                    break;
                case Setting.LastManStandingScore:
                    gameMode.lastManStandingScore = i;
                    break;
                case Setting.JuggernautWeaponMask:
                    gameMode.juggernautWeaponMask = i;
                    break;
                case Setting.WeaponCrateMask:
                    gameMode.weaponCrateMask = i;
                    break;
                case Setting.BaseGameMode:
                    gameMode.baseGameMode = i;
                    break;
                case Setting.LivesPerRound:
                    gameMode.numLives = i;
                    break;
                case Setting.PickupScore:
                    gameMode.pinataScore = i;
                    break;
                case Setting.HillScore:
                    gameMode.hillScore = i;
                    break;
                case Setting.BaseFuseDuration:
                    gameMode.baseFuseDuration = i;
                    break;
                case Setting.BaseDestroyScore:
                    gameMode.baseDestroyScore = i;
                    break;
                case Setting.BaseScoreMultiplier:
                    gameMode.baseScoreMultiplier = i;
                    break;
            }
        }

        if (value is string)
        {
            string s = (string) value;
            switch (setting)
            {
                case Setting.Name:
                    gameMode.Name = s;
                    UpdateInfo(gameMode);
                    break;
                case Setting.CustomDescription:
                    gameMode.Description = s;
                    UpdateInfo(gameMode);
                    break;
            }
        }
        
        if (value is float)
        {
            float f = (float) value;
            switch (setting)
            {
                case Setting.JuggernautWeaponSpeed:
                    gameMode.juggernautProperties.weapon.SetWeaponSpeed(f);
                    break;
                case Setting.JuggernautMoveSpeed:
                    // The move speed is stored as a multiplier rather than an absolute value.
                    gameMode.juggernautProperties.player.moveSpeed.type = PlayerPropertyTypes.Multiply;
                    gameMode.juggernautProperties.player.moveSpeed.trueValue = f;
                    break;
				case Setting.BaseArmTime:
					gameMode.baseArmTime = f;
					break;
				case Setting.BaseDisarmTime:
					gameMode.baseDisarmTime = f;
					break;
				case Setting.OneShotTimer:
                    gameMode.oneShotTimer = f;
                    break;
                case Setting.RespawnTime:
                    gameMode.respawnTime = f;
                    break;
                case Setting.RespawnTimerIncreaseOnDeath:
                    gameMode.respawnTimeIncreaseOnDeath = f;
                    break;
                case Setting.BaseFuseDuration:
                    gameMode.baseFuseDuration = Mathf.RoundToInt(f);
                    break;
                case Setting.PlayerSpeed:
                    gameMode.playerMovementSpeed = f;
                    break;
                case Setting.PlayerJumpHeight:
                    gameMode.playerJumpHeight = f;
                    break;
                case Setting.PlayerGravity:
                    gameMode.playerGravity = f;
                    break;
                case Setting.PlayerReloadSpeed:
                    gameMode.playerReloadTime = f;
                    break;
            }
        }
		
        if (value is bool)
        {
            bool b = (bool) value;
            switch (setting)
            {
                case Setting.OneShotEnabled:
                    gameMode.oneShotReloading = b;
                    break;
                case Setting.UseTeams:
                    gameMode.useTeams = b;
                    UpdateInfo(gameMode);
                    break;
                case Setting.ShowCampers:
                    gameMode.showCampers = b;
                    break;
                case Setting.ShowWeaponTrails:
                    gameMode.showWeaponTrails = b;
                    break;
                case Setting.CustomNameIsValid:
                    gameMode.customNameIsValid = b;
                    break;
                case Setting.FriendlyFire:
                    gameMode.friendlyFire = b;
                    break;
            }
        }
    }

    /// <summary>
    /// Does nothing without a lobby. It refreshes the lobby only for a null info or for the info of
    /// the lobby's current mode, so edits to other infos leave the lobby as it is. Player colours
    /// are updated only when an info is given.
    /// </summary>
    private static void UpdateInfo(GameMode.GameModeInfo info = null)
    {
        if (LobbyController.Instance != null)
        {
            if (info == null || (LobbyController.Instance.GameMode != null && info == LobbyController.Instance.GameMode.info))
            {
                LobbyController.Instance.UpdateGameModeInfo();
                if (info != null)
                {
                    LobbyController.Instance.UpdatePlayerColors();
                }
				LobbyController.Instance.SlotsChanged();
            }
        }
    }


	/// <summary>
	/// Without a GameSystem on this object, the lobby's mode is used, falling back to
	/// GameSystem.gameMode. With a GameSystem, GameSystem.gameMode is used.
	/// </summary>
	private GameMode GameMode
	{
		get
		{
			return _gameSystem == null ? LobbyController.Instance.GameMode ?? GameSystem.gameMode : GameSystem.gameMode;
		}
	}

}
