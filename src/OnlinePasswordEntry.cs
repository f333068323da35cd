/*
 * Password dialog for joining a room. Activate stores the room name and the expected password,
 * shows the panel with its tweens, focuses the input field and turns off lobby-browser navigation.
 * SubmitPassword compares the typed value with the stored password: on a match it joins the room
 * through PhotonNetwork.JoinRoom, otherwise it shows a warning. Close re-enables the browser,
 * focuses its friends-only toggle and hides the panel.
 */
using UnityEngine;

public class OnlinePasswordEntry : MonoBehaviour
{
    public UIInput serverPassword;
    private TweenPosition _windowTween;
    private TweenAlpha _alphaTween;
    private string _roomToJoinName;
    private string _roomPassword;
    public WarningBubble warning;

    protected void Awake()
    {
        _windowTween = GetComponent<TweenPosition>();
        _alphaTween = GetComponent<TweenAlpha>();
    }

    protected void Start()
    {
        // Hidden in Start, after Awake has cached the tweens.
        gameObject.SetActive(false);
    }

    public void Activate(string roomName, string password)
    {
        gameObject.SetActive(true);
        UICamera.selectedObject = serverPassword.gameObject;
        LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.PasswordEntry;
        // Removing the handler before adding it means repeated Activate calls leave exactly one
        // Close subscription.
        LobbyController.Instance.OnClosePasswordEntry -= this.Close;
        LobbyController.Instance.OnClosePasswordEntry += this.Close;
        _windowTween.ResetToBeginning();
        _alphaTween.ResetToBeginning();
        _windowTween.PlayForward();
        _alphaTween.PlayForward();

        _roomToJoinName = roomName;
        _roomPassword = password;

        warning.ResetWarning();

        LobbyBrowser.Instance.EnableKeyNavs(false);
        BlackDefocus.In(GetComponent<UIWidget>().depth, -1f, -1f, 0.6f);
        // The browser is marked inactive while the dialog is open; Close sets it back after hiding
        // the panel.
        LobbyBrowser.Instance.active = false;
    }

    public void SubmitPassword()
    {
        // Exact string equality, so the comparison is case-sensitive and leading or trailing
        // spaces count.
        if (serverPassword.value == _roomPassword)
        {
            warning.ResetWarning();
            OnlineMenu.JoinRoomNotification();
            PhotonNetwork.JoinRoom(_roomToJoinName);
        }
        else
        {
            warning.ShowWarning(I2.Loc.ScriptLocalization.Menu_Lobby_Password_Error);
        }
    }

    public void Close()
    {
        print("CLOSE TO LOBBY BROWSER");
        LobbyBrowser.Instance.EnableKeyNavs(true);
        var lb = FindObjectOfType<LobbyBrowser>();
        UICamera.selectedObject = lb.friendsOnly.gameObject;
        LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.LobbyBrowser;
        lb.ToggleFriendsOnly();
        BlackDefocus.SetDepth(lb.GetComponent<UIWidget>().depth);
        
        gameObject.SetActive(false);
        LobbyBrowser.Instance.active = true;
    }
}
