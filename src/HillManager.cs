using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hyper Sport's equivalent of CTF's FlagManager.
/// Only the first hill is registered on start, because that's the only one that's active.
/// The hill manager sends out the first active hill once the level has loaded.
/// NewHill is called by the hill gameobject once it has been captured.
/// </summary>
[RequireComponent(typeof(NetView))]
public class HillManager : MonoBehaviour
{
    private int _hillIndex;
    /// <summary>
    /// Static and shared; Awake clears it, so hills registered before this manager's Awake are
    /// dropped.
    /// </summary>
    private static readonly List<Hill> Hills = new List<Hill>();
    private NetView _netView;
    private int _firstHill;

    public Hill Hill { get; private set; }

    public static void Register(Hill hill)
    {
        // Re-sorted after every add so an index sent over the network names the same hill on every
        // peer. Key is x + 100y + 400z, e.g. (1,0,0) gives 1, (0,0,1) gives 400.
        Hills.Add(hill);

        // Because scene objects are deserialised in random order, we need a deterministic way to sort Hills.
        // So we can use hill coords for deterministic but quite random sorting
        Hills.Sort((hill1, hill2) =>
        {
            return decimal.Compare((decimal)(hill1.transform.position.x + hill1.transform.position.y * 100 + hill1.transform.position.z * 400), (decimal)(hill2.transform.position.x + hill2.transform.position.y * 100 + hill2.transform.position.z * 400));
        });
    }

    public static HillManager Instance { get; private set; }

    public event Action<Player> OnHillCaptured;
    public event Action OnHillContested;

    public event Action<Hill> OnHillActivate;
    public event Action OnHillNeutralised;
    public event Action<Color> OnHillChangeColor;

    public bool MultiHills
    {
        get { return Hills.Count > 1; }
    }

    protected void Awake()
    {
        Instance = this;
        _netView = GetComponent<NetView>();
        // Clear the hills in case we're reloading the level
        Hills.Clear();
    }

    protected void Start()
    {
        GameSystem.Instance.OnPregame += ResetGame;
        GameSystem.Instance.OnPlayerJoinedDelayed += OnPlayerJoinedDelayed;
    }

    private void ResetGame()
    {
        // Clean up old stuff.
        if (Hill != null)
        {
            Hill.Deactivate();
            Hill = null;
        }
    }

    private void OnPlayerJoinedDelayed(GenericNetworkPlayer joiner)
    {
        // Only a valid, active hill is sent, and only to the joiner.
        if (_hillIndex >= 0 && _hillIndex < Hills.Count && Hills[_hillIndex].Active)
        {
            _netView.RPC("SetHill", joiner, _hillIndex);
        }
    }


    public void NewHill()
    {
        print("Hills: " + Hills.Count);
        if (Hills.Count == 0)
            return;

        var index = GetRandomHill();
        if (index == -1)
            return;
        _hillIndex = index;

        // Offline applies directly; in a room only the authority broadcasts, and PhotonTargets.All
        // runs SetHill on itself too.
        if (!NetworkManager.InRoom)
        {
            SetHill(_hillIndex);
        }
        else if (NetworkManager.IsAuthority)
        {
            _netView.RPC("SetHill", PhotonTargets.All, _hillIndex);
        }
    }

    private int GetRandomHill()
    {
        int result;
        if (Hill != null)
        {
            // With one hill already active there is nowhere to move; callers treat -1 as no
            // change.
            if (Hills.Count == 1)
                return -1;
            // Picks among Count-1 slots and skips the current index so a hill never repeats: with
            // 4 hills and index 2, Range(0,3) gives 0, 1 or 2, and 2 becomes 3.
            var rand = UnityEngine.Random.Range(0, Hills.Count - 1);
            if (rand >= _hillIndex)
                rand++;
            result = rand;
        }
        else
        {
            result = UnityEngine.Random.Range(0, Hills.Count);
        }
        return result;
    }

    [RPC]
    protected void SetHill(int hillIndex)
    {
        _hillIndex = hillIndex;
        // Deactivating first keeps at most one hill active through this manager.
        if (Hill != null)
        {
            Hill.Deactivate();
        }

        Hill = Hills[_hillIndex];
        Hill.Activate(GameSystem.gameMode.info.useTeams);
        if (OnHillActivate != null)
            OnHillActivate(Hill);
    }

    public static void HillCaptured(Player newOwner)
    {
        // These static relays require Instance to be set.
        if (Instance.OnHillCaptured != null)
            Instance.OnHillCaptured(newOwner);
    }

    public static void HillContested()
    {
        if (Instance.OnHillContested != null)
            Instance.OnHillContested();
    }

    public static void HillNeutralised()
    {
        if (Instance.OnHillNeutralised != null)
            Instance.OnHillNeutralised();
    }

    public static void HillChangeColor(Color col)
    {
        if (Instance.OnHillChangeColor != null)
            Instance.OnHillChangeColor(col);
    }

    public static Vector3 RandomHillPosition()
    {
        // Any registered hill, active or not.
        return Hills[UnityEngine.Random.Range(0, Hills.Count)].transform.position;
    }

    public Hill GetFirstHill()
    {
        // Stored for ActivateFirstHill, which must run after this.
        _firstHill = GetRandomHill();

        return Hills[_firstHill];
    }

    public void ActivateFirstHill()
    {
        if (!NetworkManager.InRoom)
        {
            SetHill(_firstHill);
        }
        else if (NetworkManager.IsAuthorityOnline)
        {
            _netView.RPC("SetHill", PhotonTargets.All, _firstHill);
        }
    }
}
