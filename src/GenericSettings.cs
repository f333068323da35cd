/*
 * Holds one set of game settings per subclass as a static table of setting index to value, and
 * keeps that table in step across the network. Local edits go through SetProperty, which applies
 * them at once when offline, or stages them for SetPropertiesLive to push as Photon room
 * properties or as a generic properties update. Incoming data arrives through
 * OnRoomPropertiesChanged or RecievePropertiesUpdate, and ConfirmSetting applies it one setting at
 * a time by firing the per-index callbacks and the subclass's Changed. Init must run before any
 * setting is written, because it sizes the callback arrays and registers the key prefix with
 * NetworkManager.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using ExitGames.Client.Photon;

//Generic Settings with two purposes: A class with all of the properties for
//network transmission, as well as a static instance with Get functions so
//classes can check settings
public abstract class GenericSettings<T> : MonoBehaviour, IGenericSettings where T:GenericSettings<T>
{
    /// <summary>
    /// Raised after settings are applied or pushed live. When offline, SetProperty does not raise
    /// it while staging is on.
    /// </summary>
    public event Action OnPropertiesChanged;

    //Property is used so it ensure there is an instance of GameSetting in the lobby
    private static T _instance;

    /// <summary>
    /// Reading Instance runs EnsureInstance, so the read can add the component to the lobby object.
    /// Outside the lobby it returns null after logging an error.
    /// </summary>
    public static T Instance
    {
        get
        {
            EnsureInstance();
            return _instance;
        }
        private set { _instance = value; }
    }

    /// <summary>
    /// Static fields of a generic class exist once per closed type. Each settings subclass
    /// therefore has its own table, staged changes, prefix and size, shared by every instance of
    /// that subclass.
    /// </summary>
    public static readonly Dictionary<int, object> CurrentSettings = new Dictionary<int, object>();
    /// <summary>
    /// Pending outgoing changes. This Hashtable is keyed by prefixed strings for Photon room
    /// properties, and the dictionary below is keyed by raw index for the generic transport.
    /// SetProperty fills both and SetPropertiesLive drains them.
    /// </summary>
    private static ExitGames.Client.Photon.Hashtable _photonStagedChanges = new ExitGames.Client.Photon.Hashtable();
    private static Dictionary<int, object> _genericStagedChanges = new Dictionary<int, object>();
    //If staging changes, don't try and send property update pings
    private static bool _stagingChanges;
    /// <summary>
    /// Prefix character that marks this subclass's keys among room properties. Init overwrites the
    /// default.
    /// </summary>
    private static char _firstValue = 'c';
    public static byte FirstValue { get { return (byte)_firstValue; } }
    private static int _size;
    private float _lastUpdateTime;

    public Action<object>[] onChange;
    public Action<int>[] onChangeInt;

    //Root Unity functions
    protected void Awake()
    {
        // The last component to wake becomes the singleton. OnDestroy removes the handlers added
        // here and also unregisters from NetworkManager.
        Instance = (T)this;
        NetworkManager.OnGenericPlayerConnected += OnGenericPlayerConnected;
        NetworkManager.OnPlayerRequestsRoomProperties += UpdatePlayer;
        NetworkManager.OnReset += OnReset;
    }

    protected void OnDestroy()
    {
        NetworkManager.OnGenericPlayerConnected -= OnGenericPlayerConnected;
        NetworkManager.OnPlayerRequestsRoomProperties -= UpdatePlayer;
        NetworkManager.OnReset -= OnReset;
        NetworkManager.ClearGenericSettings(this);
    }

    public static void ClearAllSettings()
    {
        CurrentSettings.Clear();
    }

    public static bool EnsureInstance()
    {
        // Falls back first to any existing component in the scene, then to adding one to the lobby
        // controller's object. Returns false only when neither exists.
        if (_instance == null)
            _instance = FindObjectOfType<T>();
        if (_instance == null)
        {
            if (LobbyController.Instance == null)
            {
                Debug.LogError("Couldn't find GameSetting, not in lobby?");
                return false;
            }
            _instance = LobbyController.Instance.gameObject.AddComponent<T>();
        }
        return true;
    }

    /// <summary>
    /// Must run before SetProperty or any incoming update. Size bounds every valid setting index,
    /// and both callback arrays hold one slot per index.
    /// </summary>
    protected void Init(int size, char firstValue)
    {
        _size = size;
        _firstValue = firstValue;
        onChangeInt = new Action<int>[_size];
        onChange = new Action<object>[_size];
        NetworkManager.RegisterGenericSettings((byte)_firstValue, this);
    }

    /// <summary>
    /// In a room the value is stored locally and staged, and the callbacks and Changed do not run
    /// here; they run only when incoming data is applied through ConfirmSetting. Offline they run
    /// at once, so setting must be below the size given to Init.
    /// </summary>
    public void SetProperty(int setting, object property)
    {
        if (CurrentSettings.ContainsKey(setting))
        {
            CurrentSettings[setting] = property;
        }
        else
        {
            CurrentSettings.Add(setting, property);
        }

        //Only send updates to the network when in a room, and not staging changes
        if (NetworkManager.InRoom)
        {
            if (_photonStagedChanges == null)
                _photonStagedChanges = new ExitGames.Client.Photon.Hashtable();
            // The key is the prefix followed by the character whose code is setting plus 48.
            // OnRoomPropertiesChanged subtracts 48 from the second character to get the index
            // back.
            _photonStagedChanges[string.Format("{0}{1}", _firstValue, (char)(setting + 48))] = property;
            _genericStagedChanges[setting] = property;

            // While StageChanges is in effect nothing is scheduled here, and EndStaging pushes the
            // whole batch at once.
            if (!_stagingChanges)
                NetworkHandler.SetPropertiesLiveNextFrame();
        }
        else
        {
            //Subscribable actions triggered by changes
            if (onChange[setting] != null)
                onChange[setting](property);
            if (onChangeInt[setting] != null && property is int)
                onChangeInt[setting]((int)property);

            Changed(setting, property);
            if (!_stagingChanges && OnPropertiesChanged != null)
                OnPropertiesChanged();
        }
    }
    /// <summary>
    /// Updates only the local table, with no staging, callbacks or events.
    /// </summary>
    public void SetPropertyWithoutPropagating(int setting, object property)
    {
        if (CurrentSettings.ContainsKey(setting))
        {
            CurrentSettings[setting] = property;
        }
        else
        {
            CurrentSettings.Add(setting, property);
        }
    }

    private void OnGenericPlayerConnected(GenericNetworkPlayer genericNetworkPlayer)
    {
        // Only the authority on the non-Photon transport sends the full table to a newly connected
        // player. Under Photon, joiners read room properties instead.
        if (!NetworkManager.UsePhoton && NetworkManager.IsAuthority)
            UpdatePlayer(genericNetworkPlayer);
    }

    public static void UpdatePlayer(GenericNetworkPlayer genericNetworkPlayer)
    {
        // Sends the whole CurrentSettings table to the one player, not just the staged changes.
        NetworkManager.SendPropertiesUpdate(FirstValue, CurrentSettings, genericNetworkPlayer);
    }

    //Called when we start or end matches
    private void OnReset()
    {
        _lastUpdateTime = 0;
    }

    //Custom properties need to all be updated at once
    public void SetPropertiesLive()
    {
        // The Photon path hands the whole staged Hashtable to the room in one call. The generic
        // path sends the staged dictionary with no target player and then empties it.
        if (NetworkManager.UsePhoton)
        {
            if (PhotonNetwork.room != null)
                PhotonNetwork.room.SetCustomProperties(_photonStagedChanges);
        }
        else
        {
            NetworkManager.SendPropertiesUpdate(FirstValue, _genericStagedChanges, null);
            _genericStagedChanges.Clear();
        }

        // The Photon staging table is emptied on both paths, so a later call sends only newer
        // changes.
        _photonStagedChanges.Clear();
        if (Instance.OnPropertiesChanged != null)
            Instance.OnPropertiesChanged();
    }

    //For getting and setting settings from the lobby
    private static string ObjToString(object value)
    {
        if (value == null)
        {
            return "n_";
        }
        if (value is string)
        {
            return "s_\"" + ((string)value).Replace(",", "&#44;") + "\"";
        }
        if (value is int)
        {
            return "i_" + ((int)value).ToString(CultureInfo.InvariantCulture);
        }
        if (value is float)
        {
            return "f_" + ((float)value).ToString(CultureInfo.InvariantCulture);
        }
        if (value is bool)
        {
            return "b_" + value;
        }
        Debug.LogError("Tried to serialise unknown type " + value.GetType() + " (" + value + ")");
        return "u_";
    }

    private static object StringToObj(string value, int ind = 0)
    {
        // Reads the type letter at index 1+ind, then takes the text from 3+ind up to but not
        // including the last character. Malformed numbers or bools throw from the Parse calls.
        var substring = value.Substring(3 + ind, value.Length - (3 + ind + 1));
        switch (value[1 + ind])
        {
            case 's':
                return substring.Replace("&#44;", ",");
            case 'i':
                return int.Parse(substring);
            case 'f':
                return float.Parse(substring);
            case 'b':
                return bool.Parse(substring);
            case 'n':
                return null;
            default:
                Debug.LogWarning("Unknown term " + value);
                return null;
        }
    }
    //Called after Room Properties are received when room is joined
    public void OnRoomPropertiesChanged()
    {
        if (NetworkManager.UsePhoton)
        {
            var propertyKeys = PhotonNetwork.room.customProperties.Keys;
            //Check each property for matches in updated dictionary
            foreach (var property in propertyKeys)
            {
                var s = property as string;
                // Only string keys at least two characters long that start with this subclass's
                // prefix are considered; all other room properties are ignored.
                if (s != null && s.Length >= 2 && s[0] == _firstValue)
                {
                    var index = s[1] - 48;
                    // An index outside 0 to size-1 is logged and skipped rather than applied.
                    if (index < 0 || index >= _size)
                    {
                        Debug.LogError(string.Concat(new object[]
                        {
                            "Unknown custom property '", property, "' (Maps to Setting ", index, ")"
                        }));
                    }
                    else
                    {
                        var val = PhotonNetwork.room.customProperties[s];
                        ConfirmSetting(index, val);
                    }
                }
            }
        }

        //Check to see if update needs to be propagated (i.e. flags collected)
        if (OnPropertiesChanged != null)
            OnPropertiesChanged();
    }

    //Called upon recieving a properties list
    public void RecievePropertiesUpdate(Dictionary<int, object> genericStagedChanges)
    {
        Debug.LogFormat("Recieved properties update for {0} items", genericStagedChanges.Count);
        // Out-of-range keys are logged and skipped, and the rest are applied in dictionary order.
        // The event fires once after the loop.
        foreach (var pair in genericStagedChanges)
        {
            if (pair.Key < 0 || pair.Key >= _size)
            {
                Debug.LogError("Unknown setting index " + pair.Key);
                continue;
            }
            ConfirmSetting(pair.Key, pair.Value);
        }
        _lastUpdateTime = Time.time;

        //Check to see if update needs to be propagated (i.e. flags collected)
        if (OnPropertiesChanged != null)
            OnPropertiesChanged();
    }

    //Calls for changes on receiving network data
    private void ConfirmSetting(int setting, object value)
    {
        // The callbacks and Changed run before the value is stored. During them CurrentSettings
        // still holds the previous value, unless SetProperty already wrote the new one.
        if (onChange[setting] != null)
            onChange[setting](value);
        if (onChangeInt[setting] != null && value is int)
            onChangeInt[setting]((int)value);

        Changed(setting, value);
        CurrentSettings[setting] = value;
    }

    protected abstract void Changed(int setting, object value);

    protected abstract int EnumToInt(string s);
    protected abstract string EnumToString(int s);

    /// <summary>
    /// Begins a batch. SetProperty keeps staging but stops scheduling pushes, and when offline it
    /// stops raising OnPropertiesChanged.
    /// </summary>
    public static void StageChanges()
    {
        _stagingChanges = true;
    }
    /// <summary>
    /// Ends the batch and, in a room, pushes it through the cached _instance, which therefore must
    /// already exist. Offline, nothing is raised here.
    /// </summary>
    public static void EndStaging()
    {
        _stagingChanges = false;
        if (NetworkManager.InRoom)
            _instance.SetPropertiesLive();
    }
}
