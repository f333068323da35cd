/*
 * Keeps the player's custom game modes as a shared list of setting dictionaries and persists the
 * whole list to one binary file. LoadCustomGamemodes hands PlatformUtils.LoadFileData two
 * callbacks: the private byte loader and AddDefaultGamemodes. The byte loader splits the file into
 * length-prefixed entries, and LoadGamemodeFromBytes and BytesToObject decode each entry.
 * SaveGamemodeToBytes and SaveObjToBytes write the same layout back. InfoFromMode turns a
 * dictionary into a GameModeInfo built on a lobby base mode, and ApplyGamemode pushes a dictionary
 * into the live settings. SaveGamemode, DeleteCurrentGamemode and AddDefaultGamemodes each rewrite
 * the whole file after changing the list.
 */
using System.Collections.Generic;
using System;
using I2.Loc;
using UnityEngine;
using System.Linq;
using Steamworks;

public static class CustomGamemodes{
    private const string GamemodesFileName = "profiles/customGamemodes.dat";

    //Gamemode dictionary

    public static readonly List<Dictionary<GameSetting.Setting, object>> Gamemodes = new List<Dictionary<GameSetting.Setting, object>>();

    //Gamemode stuff

    public static GameMode.GameModeInfo InfoFromMode(int gamemode){
        return InfoFromMode(Gamemodes[gamemode]);
    }

    /// <summary>
    /// The result starts from a blank info unless the mode names a built-in base mode, in which
    /// case it starts from a clone of that mode's info, so the base mode's values stay unchanged
    /// when the stored settings are written over the copy.
    /// </summary>
    public static GameMode.GameModeInfo InfoFromMode(Dictionary<GameSetting.Setting, object> gamemode){
        GameMode.GameModeInfo info = new GameMode.GameModeInfo();
        if (gamemode.ContainsKey(GameSetting.Setting.BaseGameMode) && (int)gamemode[GameSetting.Setting.BaseGameMode] >= 0)
        {
            info = LobbyController.GameModes[(int)gamemode[GameSetting.Setting.BaseGameMode]].info.Clone();
        }
        // When the description is missing or empty, this writes the generated text into the
        // dictionary itself, so the stored mode gains a CustomDescription of the custom-tab label
        // plus the base mode name.
        if (!gamemode.ContainsKey(GameSetting.Setting.CustomDescription) || string.IsNullOrEmpty((string)gamemode[GameSetting.Setting.CustomDescription]))
        {
            gamemode[GameSetting.Setting.CustomDescription] = ScriptLocalization.Menu_Lobby_GamemodeSelect_CustomTab + " " + info.BaseModeName;
        }
        foreach (var kv in gamemode)
        {
            GameSetting.SetGamemodeSetting(info, kv.Key, kv.Value);
        }
        // IndexOf finds the dictionary by reference, so a dictionary that is not in Gamemodes
        // yields -1.
        info.customModeIndex = Gamemodes.IndexOf(gamemode);
        return info;
    }

    //Save and load

    public static void LoadCustomGamemodes(){
        Debug.Log("Loading custom gamemodes");
        
        PlatformUtils.LoadFileData(GamemodesFileName, LoadCustomGamemodes, AddDefaultGamemodes);
    }

    /// <summary>
    /// Builds the stock mode on built-in mode index 5, with 5 lives per round, 1 point to win, 1
    /// point for the last player standing, and no kill points or suicide penalty. The team variant
    /// is a copy of those entries with UseTeams set to true and its own name. Setting
    /// AddedDefaultCustomModes keeps the loader from adding these two again after the player
    /// deletes every custom mode.
    /// </summary>
    public static void AddDefaultGamemodes()
    {
        // In convention mode no defaults are added and nothing is saved.
        if (PlatformUtils.ConventionMode)
            return;
        var stockMode = new Dictionary<GameSetting.Setting, object>();
        stockMode[GameSetting.Setting.Name] = ScriptLocalization.Gamemode_Stock_Name;
        stockMode[GameSetting.Setting.CustomDescription] = ScriptLocalization.Gamemode_Stock_DescriptionUnFormated;
        stockMode[GameSetting.Setting.BaseGameMode] = 5;
        stockMode[GameSetting.Setting.LivesPerRound] = 5; // lives per round
        stockMode[GameSetting.Setting.ScoreToWin] = 1; // max score
        stockMode[GameSetting.Setting.LastManStandingScore] = 1; // point for last man standing
        stockMode[GameSetting.Setting.ScorePerKill] = 0;
        stockMode[GameSetting.Setting.SuicidePenalty] = 0;
        stockMode[GameSetting.Setting.CustomNameIsValid] = true;
        Gamemodes.Add(stockMode);
        // The copy constructor copies every stock entry, so the team mode differs only in the keys
        // set below.
        var teamStockMode = new Dictionary<GameSetting.Setting, object>(stockMode);
        teamStockMode[GameSetting.Setting.UseTeams] = true;
        teamStockMode[GameSetting.Setting.Name] = ScriptLocalization.Gamemode_TeamStock_Name;
        teamStockMode[GameSetting.Setting.CustomDescription] = ScriptLocalization.Gamemode_Stock_DescriptionUnFormated;
        teamStockMode[GameSetting.Setting.CustomNameIsValid] = true;
        Gamemodes.Add(teamStockMode);
        CustomPlayerPrefs.SetInt(CustomPlayerPrefs.Setting.AddedDefaultCustomModes, 1);
        SaveCustomGamemodes();
    }
    
    /// <summary>
    /// Expects the layout written by SaveCustomGamemodes: a 'v' byte, a version byte, then for each
    /// mode a 16-bit signed length followed by that many bytes of encoded mode.
    /// </summary>
    private static void LoadCustomGamemodes(byte[] data)
    {
        Gamemodes.Clear();
        // A file shorter than 2 bytes leaves the list empty and returns before the default check
        // at the end, so no defaults are added. A 2-byte header-only file does reach that check.
        if (data.Length < 2)
            return;
            
        //DEBUG
        string debugStr = "";
        foreach (var b in data)
        {
            if (b > 32 && b <= 126)
            {
                debugStr += (char)b + " ";
            }
            else
            {
                debugStr += b + " ";
            }
        }
        Debug.Log("LOADED1: " + debugStr);
        debugStr = string.Empty;
        int i = 0;
        foreach (var b in data)
        {
            debugStr += b + " ";
            if (++i % 8 == 0)
            {
                debugStr += " ";
            }
        }
        Debug.Log("LOADED2: " + debugStr);
        //END DEBUG

        int index = 0;
        // The first byte ('v') is skipped without being checked, and the version byte is read but
        // not used further.
        index++;
        byte version = data[index++];
        // At least 5 bytes must remain after index to start another entry. For example, in a
        // 12-byte file at index 2 the loop runs (2 + 4 < 12), but at index 8 it stops.
        while (index + 4 < data.Length)
        {
            try
            {
                Debug.Log("Loading custom gamemode: " + index + " / " + data.Length);
				short size = BitConverter.ToInt16(data, index);
                // A negative length ends loading entirely rather than skipping the entry, because
                // the next entry's start would be unknown.
                if (size < 0) {
                    Debug.LogError("Negative size of " + size);
                    break;
                }
				index += 2;
                Dictionary<GameSetting.Setting, object> mode = LoadGamemodeFromBytes(data, index, size);
                // Advancing by the stored size, not by what LoadGamemodeFromBytes consumed, keeps
                // the next entry aligned even when a mode stops decoding early.
                index += size;
                // Modes without a non-negative BaseGameMode are logged and dropped, so they are
                // also gone after the next save.
                if (mode.ContainsKey(GameSetting.Setting.BaseGameMode) && (int)mode[GameSetting.Setting.BaseGameMode] >= 0)
                { 
                    Gamemodes.Add(mode);
                    object temo;
                    if (!mode.TryGetValue(GameSetting.Setting.Name, out temo)) {
                        temo = "UNKNOWN";
                    }
                    Debug.Log("Loaded gamemode " + temo);
                }
                else
                {
                    object temo;
                    if (!mode.TryGetValue(GameSetting.Setting.Name, out temo)) {
                        temo = "UNKNOWN";
                    }
                    Debug.Log("Didn't load gamemode " + temo);                
                }
            }
            catch (IndexOutOfRangeException e)
            {
                Debug.LogException(e);
            }
        }

        Debug.Log("Done loading gamemodes");

        // Defaults are added only when nothing was loaded and they have never been added before.
        if (Gamemodes.Count == 0 && CustomPlayerPrefs.GetInt(CustomPlayerPrefs.Setting.AddedDefaultCustomModes,0) == 0)
        {
            AddDefaultGamemodes();
        }
    }

    /// <summary>
    /// Every length prefix is a 16-bit signed count, and each value goes through BitConverter in
    /// the platform's byte order, which LoadCustomGamemodes reads back the same way.
    /// </summary>
    public static void SaveCustomGamemodes(){
        Debug.Log("Saving custom gamemodes");

        List<byte> data = new List<byte>();
        byte version = 1;
        data.Add((byte)'v');
        data.Add(version);
        foreach (var gamemode in Gamemodes)
        {
            List<byte> bytes = SaveGamemodeToBytes(gamemode);
            data.AddRange(BitConverter.GetBytes((short)bytes.Count));
            data.AddRange(bytes);
            object name;
            if (!gamemode.TryGetValue(GameSetting.Setting.Name, out name)) {
                name = "UNKNOWN";
            }
            Debug.Log("Saved gamemode " + name);
        }

        //DEBUG
        string debugStr = "";
        foreach (var b in data)
        {
            if (b > 32 && b <= 126)
            {
                debugStr += b;
            }
            else
            {
                debugStr += b + " ";
            }
        }
        Debug.Log("SAVING: " + debugStr);
        debugStr = string.Empty;
        foreach (var b in data)
        {
            debugStr += b + " ";
        }
        Debug.Log("SAVING: " + debugStr);
        //END DEBUG

        PlatformUtils.SaveFileData(data.ToArray(), GamemodesFileName, (success) => { Debug.Log("Save custom gamemodes success = " + success); });
    }

    /// <summary>
    /// Snapshots the live settings, names them, and then either overwrites the mode that is
    /// currently selected or appends a new one and selects it. The file is rewritten either way.
    /// </summary>
    public static void SaveGamemode(string modeName, string modeDescription, bool overrideExisting){
        Dictionary<GameSetting.Setting, object> currentGamemode = GameSetting.CurrentGamemodeCopy(); 

        // A negative base mode means the live settings are not tied to a built-in mode, so the
        // lobby's current built-in mode is recorded by its position in LobbyController.GameModes.
        if ((int)currentGamemode[GameSetting.Setting.BaseGameMode] < 0)
        {
            currentGamemode[GameSetting.Setting.BaseGameMode] = Array.IndexOf(LobbyController.GameModes,LobbyController.Instance.GameMode);
        }

        currentGamemode[GameSetting.Setting.Name] = modeName;
        currentGamemode[GameSetting.Setting.CustomDescription] = modeDescription;

        // Overwriting happens only when the current mode came from this list (customModeIndex of 0
        // or more); otherwise even an overwrite request appends.
        if (overrideExisting && LobbyController.Instance.GameMode.info.customModeIndex >= 0)
        {
            Gamemodes[LobbyController.Instance.GameMode.info.customModeIndex] = currentGamemode;
            LobbyController.Instance.RefreshCustomGameModeName();
        }
        else
        {
            Gamemodes.Add(currentGamemode);
            // The selector lists built-in modes first, so custom index k is selector index k +
            // GameModes.Length. For example, with 6 built-ins and 2 existing customs, the new mode
            // at index 2 is selected as 8.
            LobbyController.Instance.SelectGameMode(Gamemodes.Count - 1 + LobbyController.GameModes.Length, false);
            LobbyController.Instance.RefreshCustomGameModeName();
        }

        SaveCustomGamemodes();

        // Flags the mode list to rebuild, since names or entries have changed.
        GameModeList.invalidateGamemodes = true;
    }

    //Gamemode save and load

    public static Dictionary<GameSetting.Setting,object> LoadGamemodeFromBytes(byte[] data, int start, int size){
        Dictionary<GameSetting.Setting, object> gamemode = new Dictionary<GameSetting.Setting, object>();
        int index = start;
        if (data[index] != (byte)'v') {
            Debug.Log("Found unexpected symbol '" + data[index] + "'");
        }
        index++;
        byte version = data[index];
        index++;
        
        // UseTeams is preset to false so that entries without a stored UseTeams come out as
        // non-team; a stored value overwrites it.
        gamemode[GameSetting.Setting.UseTeams] = false; // must explicitly set non-team gamemode, since old team modes due to inadvertently had UseTeams = false; new version will have UseTeams==true

        try
        {
            // A pair needs at least 3 bytes (2 for the key and 1 for the tag), so the loop runs
            // only while more than 2 bytes of the entry remain.
            while (index < data.Length && index + 2 < start + size)
            {
                GameSetting.Setting setting = (GameSetting.Setting)BitConverter.ToInt16(data, index);
                index += 2;
                object result;
                bool success = BytesToObject(data, out result, ref index);
                if (!success)
                {
                    Debug.LogError("Tried to load unknown type for property " + setting);
                    break;
                }
                gamemode[setting] = result;
            }
        }
        catch (ArgumentOutOfRangeException e)
        {
            Debug.LogError(e);
        }
        catch (IndexOutOfRangeException e)
        {
            Debug.LogError(e);
        }

        return gamemode;
    }

    /// <summary>
    /// Reads a one-byte type tag at index and then its payload, advancing index past both. Tag 1 is
    /// null, 2 is a 4-byte int, 3 is a 16-bit byte count followed by that many UTF-16 bytes, 4 is a
    /// 4-byte float, 5 is a 1-byte bool, and 255 is a value of an unknown type with no payload,
    /// which gives null. Any other tag returns false with index only past the tag byte.
    /// </summary>
    public static bool BytesToObject(byte[] data, out object result, ref int index)
    {
        byte identifier = data[index];
        index++;
        bool success = true;
        result = null;
        switch (identifier)
        {
            case 1:
                result = null;
                break;
            case 2:
                result = BitConverter.ToInt32(data, index);
                index += 4;
                break;
            case 3:
                short length = BitConverter.ToInt16(data, index);
                index += 2;
                result = System.Text.Encoding.Unicode.GetString(data, index, length);
                index += length;
                break;
            case 4:
                result = BitConverter.ToSingle(data, index);
                index += 4;
                break;
            case 5:
                result = BitConverter.ToBoolean(data, index);
                index += 1;
                break;
            case 255:
                break;
            default:
                Debug.LogError("Tried to load unknown type " + identifier);
                success = false;
                break;
        }

        return success;
    }

    public static List<byte> SaveGamemodeToBytes(Dictionary<GameSetting.Setting, object> currentGamemode){
        List<byte> data = new List<byte>();

        //Current version
        byte version = 1;
        data.Add((byte)'v');
        data.Add(version);
        
        foreach (var kvPair in currentGamemode)
        {
            data.AddRange(BitConverter.GetBytes((short)kvPair.Key));
            CustomGamemodes.SaveObjToBytes(data, kvPair.Value);
        }

        return data;
    }

    /// <summary>
    /// Mirrors BytesToObject. The checks match exact boxed types, so a long or a double falls
    /// through to tag 255 and loads back as null.
    /// </summary>
    public static void SaveObjToBytes(List<byte> data, object obj){
        if (obj == null)
        {
            data.Add(1);
            return;
        }

        if (obj is int)
        {
            data.Add(2);
            data.AddRange(BitConverter.GetBytes((int)obj));
            return;
        }

        if (obj is string)
        {
            data.Add(3);
            // The prefix counts bytes, not characters. For example, "Stock" in UTF-16 is 10 bytes,
            // so the bytes written are 3, then 10 as a 16-bit value, then the 10 string bytes.
            data.AddRange(BitConverter.GetBytes((short)System.Text.Encoding.Unicode.GetByteCount((string)obj)));
            data.AddRange(System.Text.Encoding.Unicode.GetBytes((string)obj));
            return;
        }

        if (obj is float)
        {
            data.Add(4);
            data.AddRange(BitConverter.GetBytes((float)obj));
            return;
        }

        if (obj is bool)
        {
            data.Add(5);
            data.AddRange(BitConverter.GetBytes((bool)obj));
            return;
        }

        //Unknown, but do not set to null
        Debug.LogWarning("Saving unknown gamesetting type");
        data.Add(255);
    }

    //Gamemode functions

    public static void ApplyGamemode(int index)
    {
        Dictionary<GameSetting.Setting, object> gamemode = Gamemodes[index];
        ApplyGamemode(gamemode);
    }

    /// <summary>
    /// Sets every stored setting between StageChanges and EndStaging, so the writes go through as
    /// one staged batch; settings absent from the dictionary keep their current values.
    /// </summary>
    public static void ApplyGamemode(Dictionary<GameSetting.Setting, object> gamemode)
    {
        GenericSettings<GameSetting>.StageChanges();

        foreach (var kv in gamemode)
        {
            GameSetting.SetProperty(kv.Key, kv.Value);
        }


        GenericSettings<GameSetting>.EndStaging();
    }

    /// <summary>
    /// Modes after the removed one shift down by one index, and the file is rewritten straight
    /// away.
    /// </summary>
    public static void DeleteCurrentGamemode(int customModeIndex){
        Gamemodes.RemoveAt(customModeIndex);
        SaveCustomGamemodes();
    }
}
