/*
 * Drives the LAN join window. Activate shows and animates it, preselects the IP field, fills in
 * the default port and turns Photon off. Pressing the start key while the window is active calls
 * JoinLobby, which connects through Unity's Network API. Closing goes through Deactivate, which
 * restores the online menu and sets NetworkManager.UsePhoton to the flag it is given.
 */
using UnityEngine;

public class LobbyJoinLAN : MonoBehaviour {
    public static LobbyJoinLAN Instance;
    private TweenPosition _windowTween;
    private TweenAlpha _alphaTween;

    public UIInput ipAddress;
    public UIInput port;

    protected void Awake() {
        _windowTween = GetComponent<TweenPosition>();
        _alphaTween = GetComponent<TweenAlpha>();
        Instance = this;
    }

    void Start() {
        if (LobbyController.Instance != null) {
            // The close event is subscribed only when a LobbyController instance exists, and
            // before the window hides itself.
            LobbyController.Instance.OnCloseJoinLAN += DeactivateFromButton;
        }
        gameObject.SetActive(false);
    }

    void Update() {
        if (InputManagerController.IsStartKeyDown()) {
            JoinLobby();
        }
    }

    public void Activate() {
        gameObject.SetActive(true);
        UICamera.selectedObject = ipAddress.gameObject;
        LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.JoinLAN;
        port.value = "2500";

        _windowTween.ResetToBeginning();
        _alphaTween.ResetToBeginning();
        _windowTween.PlayForward();
        _alphaTween.PlayForward();
        BlackDefocus.In(GetComponent<UIWidget>().depth, -1f, -1f, 0.6f);

        // UsePhoton stays false while this window is open; DeactivateFromButton sets it back to
        // true, while CloseOnJoin leaves it false.
        NetworkManager.UsePhoton = false;
    }

    public void DeactivateFromButton() {
        Deactivate(true);
    }

    public void Deactivate(bool usePhoton) {
        OnlineMenu.Instance.SetOnlineMenuEnabled(true);
        LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.OnlineMenu;
        OnlineMenu.Instance.joinLANButton.GetComponent<LobbyOptionButton>().SetSelected();
        BlackDefocus.Out();
        gameObject.SetActive(false);
        NetworkManager.UsePhoton = usePhoton;
    }

    public void CloseOnJoin() {
        Deactivate(false);
        LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.None;
    }

    public void JoinLobby() {
        int _port;
        // An empty or non-numeric port field falls back to 2500, so "abc" connects on port 2500.
        if (!int.TryParse(port.value, out _port)) {
            _port = 2500;
        }
        Network.Connect(ipAddress.value, _port);
        OnlineMenu.JoinRoomNotification();
        AudioManager.ClickSound();
    }
}
