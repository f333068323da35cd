/*
 * Carries murder mystery goals and clue visibility between clients as RPCs that refer to players
 * by their index in GameSystem.Instance.players. The static senders use the NetView and instance
 * captured in Awake. Receivers check the indices, rebuild the data and raise events that
 * MurderMystery subscribes to. Start sets up a resend of each local player's goal one second after
 * game start and sends every goal to a player who joins late.
 */
using System;
using System.Collections;
using UnityEngine;

public class MurderMysteryController : MonoBehaviour {
    private static NetView _netView;

	public static MurderMysteryController instance;

    public event Action<Player, MurderMystery.MurderGoal> OnRemotePlayerGoalChange;
    public event Action<Player, bool> OnPlayerShowClue;

    public static void PlayerGoalChanged(Player player, MurderMystery.MurderGoal goal) {
        if (NetworkManager.InRoom && _netView != null) {
            // Sent only while in a room; a target missing from the players array is sent as -1,
            // which receivers reject.
            _netView.RPC("RemotePlayerGoalChange", PhotonTargets.Others, Array.IndexOf(GameSystem.Instance.players, player),
                Array.IndexOf(GameSystem.Instance.players, goal.targetPlayer), goal.targetWeapon, goal.targetArea, goal.goalPoints);
        }
    }
    public static void PlayerShowClue(Player player, bool show, bool showLocal = false) {
        if (NetworkManager.InRoom && _netView != null) {
            _netView.RPC("PlayerShowClue", PhotonTargets.Others, Array.IndexOf(GameSystem.Instance.players, player), show);
        }
        // The local event fires only when showLocal is set, because the RPC reaches only the other
        // clients.
        if (showLocal && instance != null && instance.OnPlayerShowClue != null) {
            instance.OnPlayerShowClue(player, show);
        }
    }

    protected void Awake() {
        _netView = GetComponent<NetView>();
		instance = this;
    }

    protected void Start() {
        GameSystem.Instance.OnStartGamePlayer += p=>StartCoroutine(ResendGoal(p));
        GameSystem.Instance.OnPlayerJoinedDelayed += OnPlayerJoinedDelayed;
    }

    private void OnPlayerJoinedDelayed(GenericNetworkPlayer joiner) {
        MurderMystery mm = GameSystem.gameMode as MurderMystery;
        if (mm != null) {
            for (int i = 0; i < GameSystem.Instance.players.Length; i++) {
                Player player = GameSystem.Instance.players[i];
                if (player != null) {
                    // Sends every player's goal to the joiner alone, so that client's goal table
                    // is filled.
                    MurderMystery.MurderGoal goal = mm.goals[player];
                    _netView.RPC("RemotePlayerGoalChange", joiner, i, Array.IndexOf(GameSystem.Instance.players, goal.targetPlayer), goal.targetWeapon, goal.targetArea, goal.goalPoints);
                }
            }
        }
    }

    private IEnumerator ResendGoal(Player player) {
        if (!(GameSystem.gameMode is MurderMystery)) {
            yield break;
        }
        // Waits a second and then resends only a local player's goal, and only in MurderMystery.
        yield return new WaitForSeconds(1);
        if (player != null && player.IsLocal) {
            PlayerGoalChanged(player, ((MurderMystery)GameSystem.gameMode).goals[player]);
        }
    }

    private static bool IsPlayerIndex(int index) {
        Player[] players = GameSystem.Instance.players;
        return players != null && index >= 0 && index < players.Length;
    }

    [RPC]
    protected void RemotePlayerGoalChange(int player, int targetPlayer, int targetWeapon, int targetArea, int goalPoints) {
        // Any index outside the array, including -1, drops the message.
        if (!IsPlayerIndex(player) || !IsPlayerIndex(targetPlayer)) {
            return;
        }
        MurderMystery.MurderGoal goal = new MurderMystery.MurderGoal {
            targetPlayer = GameSystem.Instance.players[targetPlayer],
            targetWeapon = targetWeapon,
            targetArea = targetArea,
            goalPoints = goalPoints
        };
        if (OnRemotePlayerGoalChange != null) {
            OnRemotePlayerGoalChange(GameSystem.Instance.players[player], goal);
        }
    }

    [RPC]
    protected void PlayerShowClue(int player, bool show) {
        if (!IsPlayerIndex(player)) {
            return;
        }
        if (OnPlayerShowClue != null) {
            OnPlayerShowClue(GameSystem.Instance.players[player], show);
        }
    }
}
