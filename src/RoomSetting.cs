/*
 * Stores room settings keyed by the Setting enum. Settings that have a Photon key in PhotonValues
 * are read and written as Photon room properties when NetworkManager accepts the call. Settings
 * without a key, and calls the room does not accept, use the local GenericSettings store. The
 * getters cast the stored object to the requested type.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomSetting : GenericSettings<RoomSetting>
{
    /// <summary>
    /// Only these settings map to Photon keys. MaxPlayers, LanIpAddressAndPort, BotDifficulty,
    /// Matchmaking and MatchmakingSlotsFree have no key and always stay local.
    /// </summary>
    public static readonly Dictionary<Setting, string> PhotonValues = new Dictionary<Setting, string>
    {
        {Setting.Gamemode,              PhotonPropertyStrings.GameMode},                //g
        {Setting.FriendsOnly,           PhotonPropertyStrings.FriendsOnly},             //f
        {Setting.Started,               PhotonPropertyStrings.Started},                 //s
        {Setting.PlayersInLobby,        PhotonPropertyStrings.PlayersNotSpectating},    //p
        {Setting.HumanPlayersInLobby,   PhotonPropertyStrings.HumanPlayersNotSpectating},//hp
        {Setting.Map,                   PhotonPropertyStrings.Map},                     //m
        {Setting.Password,              PhotonPropertyStrings.Password},                //pw
        {Setting.RandomModeMask,        PhotonPropertyStrings.RandomModeMask},          //pm
        {Setting.RandomMapMask,         PhotonPropertyStrings.RandomMapMask},           //rm
        {Setting.BotCount,              PhotonPropertyStrings.BotCount},                //bc
        {Setting.TeamMode,              PhotonPropertyStrings.TeamMode}                 //t
    };

    public enum MatchmakingStates
    {
        None,
        InMatchmaking
    }

    // Setting.Started holds 0 in the lobby, 1 while loading, 2 in the match and 3 at game over.
    public enum StartedState { EndGameTelegraphing = 3 }

    public enum Setting
    {
        Gamemode,
        FriendsOnly,
        Started,
        PlayersInLobby,
        HumanPlayersInLobby,
        Password,
        RandomModeMask,
        RandomMapMask,
        MaxPlayers,
        Map,
        LanIpAddressAndPort,
        BotCount,
        BotDifficulty,
        Matchmaking,
        MatchmakingSlotsFree,
        TeamMode,
        Size
    }

    protected void Awake()
    {
        Init(16, 'a');
        base.Awake();
    }

    public static void SetProperty(Setting setting, object property)
    {
        // The Photon path is tried first. If it is refused, the value goes to the local store, and
        // it is dropped when no instance can be ensured.
        if (PhotonValues.ContainsKey(setting) && NetworkManager.TrySetRoomProperty(PhotonValues[setting], property))
            return;

        if (!EnsureInstance())
            return;

        if (setting == Setting.Started)
            Debug.Log("Set RoomSetting 'Started' to " + property);

        Instance.SetProperty((int)setting, property);
    }

    public static T GetProperty<T>(Setting setting, T defaultValue = default(T))
    {
        object returnValue;
        // Looks in the Photon room first, then the local store, then returns the default. The cast
        // throws InvalidCastException if the stored value's type is not T, for example a boxed int
        // read as long.
        if (PhotonValues.ContainsKey(setting) && NetworkManager.TryGetRoomProperty(PhotonValues[setting], out returnValue))
            return (T)returnValue;
        if (CurrentSettings.TryGetValue((int)setting, out returnValue))
            return (T)returnValue;
        return defaultValue;
    }

    public static bool TryGetProperty<T>(Setting setting, out T value)
    {
        object returnValue;
        // Uses the same lookup order as GetProperty but reports whether a value was found, leaving
        // default(T) when none was.
        if (PhotonValues.ContainsKey(setting) && NetworkManager.TryGetRoomProperty(PhotonValues[setting], out returnValue))
        {
            value = (T)returnValue;
            return true;
        }
        else if (CurrentSettings.TryGetValue((int)setting, out returnValue))
        {
            value = (T)returnValue;
            return true;
        }
        value = default(T);
        return false;
    }

    /// <summary>
    /// Setting changes cause no reaction here.
    /// </summary>
    protected override void Changed(int setting, object value)
    {
    }

    protected override int EnumToInt(string s)
    {
        // Converts by member name, so names and numbers match only while the enum members keep
        // their names.
        return (int)System.Enum.Parse(typeof(Setting), s);
    }

    protected override string EnumToString(int s)
    {
        return ((Setting) s).ToString();
    }
}
