/*
 * Static helpers for platform concerns. They cover convention and attract-mode switching, the
 * primary controller, simulated DLC ownership read from addinfo.dat, byte-level file save and
 * load, logging, achievements and profile lookup. Convention mode is detected when the MainMenu
 * scene cannot be loaded, and ConventionSettings can override that check. DLC ids are read from
 * disk once and cached in _pseudoDLCList for the rest of the run. File helpers report results
 * through callbacks. Missing files go to onLoadFail, and successful saves call onComplete(true).
 * Achievement and profile calls return fixed results; the profile call stores its callback in
 * _onDelayedComplete.
 */
using Hedgehog;
using Hedgehog.Data;
using Hedgehog.Items.Templates;
using Hedgehog.Networking;
using Hedgehog.Shared;
using Hedgehog.UI;
using Hedgehog.Shared.Controllers;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using InControl;

public static class PlatformUtils
{
	// internal state
	public const int BetaID = 324480;
	public static bool ConventionAttractMode = false;
    /// <summary>
    /// Null means no override, so ConventionSettings falls back to the MainMenu check.
    /// </summary>
    private static bool? _conventionSettingsOverride = null;
	static bool _hasLoadedDLC = false;
	static HashSet<int> _pseudoDLCList;
	static readonly Dictionary<int, Profile> CachedProfiles = new Dictionary<int, Profile>();
	static InputDevice _pickingProfile;
	private static bool _usingSteam;
    private static InputDevice _primaryUserController;
    public static int PrimaryUserJoystickID = int.MaxValue;
    private static Action<InControl.InputDevice> _onDelayedComplete;
    public static bool ChoosingPrimaryUser = false;

	/// <summary>
	/// Uses the first profile's name when the list exists and is not empty, and a literal
	/// placeholder otherwise.
	/// </summary>
	public static string DefaultUserName { get { return Profile.profiles != null && Profile.profiles.Count > 0 ? Profile.profiles[0].name : "DefaultUserName"; } }

    public static bool ConventionSettings
    { 
        set { _conventionSettingsOverride = value; }
        get
        {
			// An explicit set value, true or false, wins over the scene check.
			return _conventionSettingsOverride ?? Application.CanStreamedLevelBeLoaded("MainMenu") == false;
        }
    }

    /// <summary>
    /// Unlike ConventionSettings, this ignores the override.
    /// </summary>
    public static bool ConventionMode { get { return Application.CanStreamedLevelBeLoaded("MainMenu") == false; } }

    /// <summary>
    /// Outside convention mode, attract mode is forced off and nothing is reloaded. Inside it, each
    /// call flips the flag, swaps the character set and reloads the current level.
    /// </summary>
    public static void ToggleAttractMode()
    {
        if (!ConventionMode)
        {
            ConventionAttractMode = false;
            return;
        }

        ConventionAttractMode = !ConventionAttractMode;

        // The real characters are snapshotted only once, on the first toggle, so toggling back
        // restores them. Array.Copy requires LobbyCharacter.characters to hold at least eight
        // entries.
        if (LobbyController.ConventionRealCharacters == null)
        {
            LobbyController.ConventionRealCharacters = new LobbyCharacter[8];
            Array.Copy(LobbyCharacter.characters, LobbyController.ConventionRealCharacters, 8);
        }

        LobbyCharacter.characters = ConventionAttractMode
                                        ? LobbyController.AttractBotCharacters.ToArray()
                                        : LobbyController.ConventionRealCharacters;
        
        Application.LoadLevel(Application.loadedLevel);
    }
    public static InputDevice PrimaryUserController { 
		get
        { 
            return _primaryUserController;
        }
        // The device is always stored. The joystick id is updated only for a non-null, non-Null
        // UnityInputDevice; otherwise the previous id, initially int.MaxValue, stays.
        set
        {
            _primaryUserController = value;
            if (_primaryUserController != InputDevice.Null && _primaryUserController != null)
            {
                var device = _primaryUserController as UnityInputDevice;
                if (device != null)
                {
                    PrimaryUserJoystickID = device.JoystickId;
                }
            }
        }
    }

    public static bool PrimaryUserControllerIsSet { get { return PrimaryUserController != InputDevice.Null && PrimaryUserController != null; } }

    /// <summary>
    /// On first call, builds the id set from addinfo.dat in the working directory. Every later call
    /// reads only the cached set, so edits to the file are not seen.
    /// </summary>
    public static bool IsDLCOwned(int dlcId)
    {
        if (!_hasLoadedDLC)
        {
            _pseudoDLCList = new HashSet<int>();

            // Find DLC simulator file (lines of dlc number)
            if (File.Exists("addinfo.dat"))
            {
                FileStream fStream = File.OpenRead("addinfo.dat");
                var sr = new StreamReader(fStream);
                while (!sr.EndOfStream)
                {
                    int pDlcAdd;
                    // Lines that are not integers are skipped. For example, lines "12", "abc" and
                    // "7" give {12, 7}.
                    if (int.TryParse(sr.ReadLine(), out pDlcAdd))
                    {
                        _pseudoDLCList.Add(pDlcAdd);
                    }
                }
                fStream.Close();
            }

            // Set even when the file is missing, which leaves an empty set, so every id reports
            // false.
            _hasLoadedDLC = true;
        }

        return _pseudoDLCList.Contains(dlcId);
    }

    public static void DeleteFileData(string fileName)
    {
	}

    /// <summary>
    /// Exactly one callback runs: onLoadFail (if given) for a missing file, otherwise onLoadSuccess
    /// with the file's bytes.
    /// </summary>
    public static void LoadFileData(string fileName, Action<byte[]> onLoadSuccess, Action onLoadFail = null)
    {
        if (!File.Exists(fileName))
        {
			if (onLoadFail != null)
			{
				onLoadFail();
			}
            return;
        }
        UnityEngine.Debug.Log("Loading non-steam file " + fileName);
        FileStream readStream = File.OpenRead(fileName);
        // The buffer is sized to the whole file and filled with a single Read call.
        byte[] bytes = new byte[readStream.Length];
        readStream.Read(bytes, 0, (int)readStream.Length);
        readStream.Close();
        onLoadSuccess(bytes);
    }

    /// <summary>
    /// All three log helpers forward to Debug.Log with no verbosity filtering.
    /// </summary>
    public static void LogVerbose(string msg)
    {
        UnityEngine.Debug.Log(msg);
    }

    public static void LogVeryVerbose(string msg)
    {
        UnityEngine.Debug.Log(msg);
    }

    public static void Log(string msg)
    {
        UnityEngine.Debug.Log(msg);
    }

    /// <summary>
    /// Creates the parent directory first when the path has one; File.Create replaces any existing
    /// file. onComplete is only ever given true, because errors from the file calls are not caught
    /// here.
    /// </summary>
    public static void SaveFileData(byte[] byteArray, string fileName, Action<bool> onComplete = null)
    {
        UnityEngine.Debug.Log("Saving non-steam file " + fileName);
        string directoryName = Path.GetDirectoryName(fileName);
        if (!string.IsNullOrEmpty(directoryName))
        {
            Directory.CreateDirectory(directoryName);
        }
        FileStream writeStream = File.Create(fileName);
        writeStream.Write(byteArray, 0, byteArray.Length);
        writeStream.Close();
        if (onComplete != null)
        {
            onComplete(true);
        }
    }

	/// <summary>
	/// Reports every achievement as unlocked.
	/// </summary>
	public static bool GetAchievement(AchievementManager.Achievement achievement)
	{
		return true;
	}

	/// <summary>
	/// A null lobbyChar passes the check. Bots, remote players and characters without a profile log
	/// a bail message and return early. In either case no further action follows.
	/// </summary>
	public static void SetAchevement(LobbyCharacter lobbyChar, AchievementManager.Achievement achievement)
	{
        UnityEngine.Debug.Log("Unlock achievement '" + achievement.ToString() + "'");

        // Bail if NOT local human
        if (lobbyChar != null)
        {
            if (lobbyChar.LocalHuman == false || lobbyChar.profile == null)
            {
                UnityEngine.Debug.Log("Bail out: Tried to unlock achievement for wrong type of user (bot/remote/no profile)");
                return;
            }
        }
    }

    /// <summary>
    /// Keeps the callback in _onDelayedComplete, leaves profile null and returns true in every
    /// case. The editor branch returns the same value early.
    /// </summary>
    public static bool GetProfile(InputDevice controller, out Profile profile, Action<InputDevice> onDelayedComplete, bool showSignIn = true, bool onlyAllowDistinct = true, bool allowGuest = true, bool forceSignIn = false, Action guestAction = null)
    {
        _onDelayedComplete = onDelayedComplete;
        profile = null;
        
        if (UnityEngine.Application.isEditor)
        {
            return true;
        }

		return true;
    }

    public static void OpenHelp()
    {
    }

    /// <summary>
    /// Passes the level name to NetworkHandler.Instance, which must already exist.
    /// </summary>
    public static void LoadLevel(string level)
    {
        NetworkHandler.Instance.LoadLevel(level);
    }
}
