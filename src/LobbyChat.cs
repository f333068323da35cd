/*
 * Runs the lobby text chat over a NetView and keeps a shared map of player IDs to names for join
 * and leave notices. Each client announces itself with the JoinedLobby RPC when it starts in a
 * room or joins one, and the authority replays the whole map to each new remote player. Submitted
 * text is tagged with the sender's colour and name, sent to the other clients and shown locally.
 * Convention mode switches the chat off entirely.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class LobbyChat : MonoBehaviour
{
    /// <summary>
    /// Static, so the map outlives this component. JoinedLobby adds entries and a disconnect
    /// removes them.
    /// </summary>
    public static readonly Dictionary<int, string> PlayerNames = new Dictionary<int, string>();

    private static LobbyChat _instance;
    /// <summary>
    /// True while the chat input holds the UI selection, and false when no chat exists.
    /// </summary>
    public static bool IsTyping { get { return _instance != null && UICamera.selectedObject == _instance.Input.gameObject; } }

    public UITextList textList;
    private UIPlaySound _playSound;
    public UIInput Input;
    public UILabel label, defaultLabel;

    private NetView _netView;
    private bool _atLeastOneLocalPlayerJoined;


    protected void Awake()
    {
        _netView = GetComponent<NetView>();
        _playSound = GetComponent<UIPlaySound>();
        _instance = this;

        NetworkManager.OnGenericPlayerConnected += OnGenericPlayerConnected;
        NetworkManager.OnGenericPlayerDisconnected += OnGenericPlayerDisconnected;
        NetworkManager.OnJoinedRoom += OnGenericJoinedRoom;

        if (ConventionModeOptions.DisableTextChat)
            gameObject.SetActive(false);
    }

    protected void Start()
    {
        // Covers a component that starts while already in a room; OnGenericJoinedRoom covers joins
        // that happen after it has started.
        if (NetworkManager.InRoom)
        {
            _netView.RPC("JoinedLobby", PhotonTargets.Others, NetworkManager.LocalID, PlatformUtils.DefaultUserName);
        }
    }

    bool isSteam;

    public void Update()
    {
        if (!IsTyping)
        {
            defaultLabel.enabled = true;
            // The hint shows the controller chat prompt only when isSteam is set, and the keyboard
            // chat key otherwise.
            var emote = ControllerEmoteButton.UsingController && isSteam ? ControllerEmoteButton.CurrentPlatformModifier() + "(LT)" : KeyboardProfile.Chat.ToString();
            if (ControllerEmoteButton.UsingController)
                label.symbolStyle = NGUIText.SymbolStyle.Normal;
            defaultLabel.text = string.Format(ScriptLocalization.Menu_Lobby_Online_ChatboxDefault, emote);
        }
        else
            defaultLabel.enabled = false;
    }

    protected void OnGenericJoinedRoom()
    {
        _netView.RPC("JoinedLobby", PhotonTargets.Others, NetworkManager.LocalID, PlatformUtils.DefaultUserName);
    }

    protected void OnGenericPlayerConnected(GenericNetworkPlayer newPlayer)
    {
        // Only the authority replays names, and never to itself.
        if (newPlayer.IsLocal || !NetworkManager.IsAuthority)
            return;
        //Send the new player updates on everyone
        foreach (var pair in PlayerNames)
        {
            // One JoinedLobby RPC per known player, sent to the new player only.
            _netView.RPC("JoinedLobby", newPlayer, pair.Key, pair.Value);
        }
    }

    protected void OnGenericPlayerDisconnected(GenericNetworkPlayer otherPlayer)
    {
        //Tell everyone that the player left
        if (NetworkManager.IsAuthority && PlayerNames.ContainsKey(otherPlayer.ID))
            _netView.RPC("ChatMessage", PhotonTargets.All, string.Format(ScriptLocalization.Menu_Lobby_Online_Chat_Left, PlayerNames[otherPlayer.ID]));
        PlayerNames.Remove(otherPlayer.ID);
    }

    protected void OnDestroy()
    {
        _instance = null;
        NetworkManager.OnGenericPlayerConnected -= OnGenericPlayerConnected;
        NetworkManager.OnGenericPlayerDisconnected -= OnGenericPlayerDisconnected;
        NetworkManager.OnJoinedRoom -= OnGenericJoinedRoom;
    }

    public void OnChange()
    {

    }

    [RPC]
    protected void JoinedLobby(int id, string playerName)
    {
        // A repeat of the same ID and name is ignored, so the authority's replay doesn't duplicate
        // notices already shown. A new name for a known ID posts a fresh notice.
        if (!PlayerNames.ContainsKey(id) || PlayerNames[id] != playerName)
        {
            ChatMessage(string.Format(ScriptLocalization.Menu_Lobby_Online_Chat_Joined, playerName));
            PlayerNames[id] = playerName;
        }
    }

    public void OnSubmit()
    {
        if (textList != null)
        {
            var text = NGUIText.StripSymbols(Input.value);
            if (!string.IsNullOrEmpty(text))
            {

                var col = Color.white;
                var name = PlatformUtils.DefaultUserName;
                // The first local character supplies the colour, and its name too if it is ready.
                // With no local character the message is white and carries the platform user name.
                // The flag is reset on each pass, so in the end it reflects only that first local
                // character.
                foreach (var character in LobbyCharacter.characters)
                {
                    _atLeastOneLocalPlayerJoined = false;
                    if (character.Local)
                    {
                        col = character.color;
                        if (character.Ready)
                        {
                            _atLeastOneLocalPlayerJoined = true;
                            name = character.Name;
                        }
                        break;
                    }
                    
                }
                // NGUI colour markup: a white sender gives [FFFFFF]Name[-]: text.
                text = "[" + ColToHex(col) + "]" + name + "[-]: " + text;

                if (NetworkManager.InRoom)
                {
                    // Sent to the other clients only and shown locally below, so the sender sees
                    // it once.
                    _netView.RPC("ChatMessage", PhotonTargets.Others, text);
                }
                ChatMessage(text);

                Input.value = string.Empty;

                //If this change was typing someone's name, then back out
                foreach (var character in LobbyCharacter.characters)
                {
                    // If a local keyboard player is choosing a profile, the chat input is
                    // deselected after sending.
                    if (character.Local && character.keyboardPlayer && character.localState == LobbyCharacter.LocalState.ProfileSelect)
                        Input.isSelected = false;
                }
            } 
            else
            {
                Input.isSelected = false;
            }
        }

        bool foundKeyboardPlayer = false;
        foreach (var cha in LobbyCharacter.characters)
        {
            if (cha.keyboardPlayer && cha.Local)
            {
                foundKeyboardPlayer = true;
            }
        }

        // With no local keyboard player, focus moves to the map button on the next frame.
        if (!foundKeyboardPlayer)
            StartCoroutine(DeselectNextFrame());
    }

    public IEnumerator DeselectNextFrame()
    {
        yield return null;
        UICamera.selectedObject = LobbyController.Instance.selectMap.gameObject;
        // The extra selection step runs only when the sender's first local character was ready.
        if (_atLeastOneLocalPlayerJoined)
        {
            LobbyController.Instance.selectMap.GetComponent<LobbyOptionButton>().SelectUponClosingSubMenu();
        }
    }

    [RPC]
    private void ChatMessage(string text)
    {
        // Convention mode drops incoming messages as well as hiding the chat.
        if (ConventionModeOptions.DisableTextChat)
            return;
        textList.Add(text);
        _playSound.Play();
    }

    public static string ColToHex(Color col)
    {
        // Converting Color to Color32 turns each channel into a byte, written as two hex digits,
        // so (1, 0, 0) gives FF0000.
        Color32 col32 = col;
        string r = string.Empty;
        r += col32.r.ToString("X2");
        r += col32.g.ToString("X2");
        r += col32.b.ToString("X2");
        return r;
    }
}
