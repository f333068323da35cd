/*
 * Sends a player's chat text to the other room members by RPC, as that player's index in
 * GameSystem's players array, and also applies it locally; each receiver maps the index back to a
 * Player and raises onMessage.
 */
using System;
using UnityEngine;

public class GameChatManager : MonoBehaviour
{
    private NetView _netView;
    public Action<Player, string> onMessage;

    protected void Awake()
    {
        _netView = GetComponent<NetView>();
    }

    public void SubmitMessage(Player player, string text)
    {
        var index = Array.IndexOf(GameSystem.Instance.players, player);

        if (NetworkManager.InRoom)
        {
            _netView.RPC("ChatMessage", PhotonTargets.Others, index, text);
        }

        ChatMessage(index, text);
    }

    [RPC]
    private void ChatMessage(int index, string text)
    {
        print("Recieved message \"" + text + "\" for player " + index);

        var players = GameSystem.Instance.players;
        // A player missing from the array gives index -1 and is dropped here.
        if (players == null || index < 0 || index >= players.Length)
            return;

        if (onMessage != null)
            onMessage(players[index], text);
    }
}
