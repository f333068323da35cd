/*
 * Shows a paged list of open Photon rooms as server slots, with optional friends-only and
 * hide-locked filters and keyboard or controller navigation. Activate opens the window and fills
 * it, and UpdateRooms rebuilds the slots whenever the page, the room list or the friend list
 * changes. The start of the current page is kept in _offset, while _slotsOnScreen is measured from
 * the layout during each rebuild and used to step and label pages. CloseLobbyBrowser undoes
 * Activate and returns focus to the online menu.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class LobbyBrowser : MonoBehaviour
{
    //For doing Singleton
    public static LobbyBrowser Instance { get; private set; }
    public bool active;

    public ObjectList lobbyList;
    public GameObject selectOnStart;

    public UIToggle friendsOnly;
    public UIToggle hideLocked;
    public UILabel serverPage;
    public UIWidget createButton;
    public bool ignoreLobbyInput;

    public UILabel pageLeft, pageRight;

    private OnlineMenu _onlineMenu;
    private int _offset;
    /// <summary>
    /// Page size. It starts at 15 and UpdateRooms replaces it with the number of slots that fit
    /// above the create button.
    /// </summary>
    private int _slotsOnScreen = 15;

    private TweenPosition _windowTween;
    private TweenAlpha _alphaTween;

    public void Awake()
    {
        //Grab and cache commonly used objects
        _onlineMenu = FindObjectOfType<OnlineMenu>();

        //Generate the fading in and out of the window
        _windowTween = GetComponent<TweenPosition>();
        _alphaTween = GetComponent<TweenAlpha>();

        //Set up singleton
        Instance = this;
    }

    public void Activate()
    {
        gameObject.SetActive(true);
        LobbyController.Instance.allowJoinGame = false;
        UpdateRooms(PhotonNetwork.GetRoomList());
        _onlineMenu.SetOnlineMenuEnabled(false);
        _onlineMenu.ConnectToNetwork();
        // The friends-only toggle is hidden here, so UpdateRooms treats the list as unfiltered
        // until the toggle is shown again.
        friendsOnly.gameObject.SetActive(false);

        LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.LobbyBrowser;
        // CloseLobbyBrowser runs when the lobby controller raises this event.
        LobbyController.Instance.OnCloseLobbyBrowser += CloseLobbyBrowser;

        selectOnStart = FriendsOnlyOrHideLocked();
        UICamera.selectedObject = selectOnStart;

        // Tweens are rewound before playing, so each opening animates from the start.
        _windowTween.ResetToBeginning();
        _alphaTween.ResetToBeginning();
        _windowTween.PlayForward();
        _alphaTween.PlayForward();
        BlackDefocus.In(GetComponent<UIWidget>().depth, -1, -1, 0.6f);
        active = true;
    }
    public void CloseLobbyBrowser()
    {
        UICamera.selectedObject = LobbyController.Instance.lobbyBrowserButton.gameObject;
        _onlineMenu.SetOnlineMenuEnabled(true);
        LobbyController.Instance.CurrentSubMenu = LobbyController.SubMenu.OnlineMenu;
        BlackDefocus.Out();
        LobbyController.Instance.lobbyBrowserButton.GetComponent<LobbyOptionButton>().SelectUponClosingSubMenu();

        gameObject.SetActive(false);
        active = false;
    }
    public void ToggleFriendsOnly()
    {
        OnReceivedRoomListUpdate();
    }

    /// <summary>
    /// Photon room-list callback. It requests friend status when a friend list exists, then
    /// rebuilds from the current list. The friend result arrives later through OnUpdatedFriendList.
    /// </summary>
    protected void OnReceivedRoomListUpdate()
    {
        if (OnlineMenu.Friends != null)
            PhotonNetwork.FindFriends(OnlineMenu.Friends);
        UpdateRooms(PhotonNetwork.GetRoomList());
    }

    public void OnUpdatedFriendList()
    {
        UpdateRooms(PhotonNetwork.GetRoomList());
    }

    protected void Update()
    {
        if (!active)
            return;
        //Check Shift-ing by a page based on controller and keyboard buttons
        if (InputManagerController.IsLBKeyDown() || Input.GetKeyDown(KeyboardProfile.SwitchL))
        {
            // Stepping back from the first page clamps the offset to 0 and returns without
            // rebuilding.
            _offset -= _slotsOnScreen;

            //Don't Shift up if at first page
            if (_offset < 0)
            {
                _offset = 0;
                return;
            }

            UpdateRooms(PhotonNetwork.GetRoomList());
        }

        if (InputManagerController.IsRBKeyDown() || Input.GetKeyDown(KeyboardProfile.SwitchR))
        {
            var rooms = PhotonNetwork.GetRoomList();
            print("o " + _offset + " s " + _slotsOnScreen + " l" + rooms.Length);
            // Page numbers use integer division. With 15 rooms per page and 20 rooms, the last
            // page is 1 + 20/15 = 2, so at offset 15 (page 2) a step right is ignored.
            if (1 + _offset/_slotsOnScreen == 1 + rooms.Length/_slotsOnScreen)
                return;
            // With 30 rooms the last page is reported as 3, but 15 + 15 is not below 30, so the
            // offset stays and the list is only redrawn.
            if (_offset + _slotsOnScreen < rooms.Length)
                _offset += _slotsOnScreen;
            UpdateRooms(rooms);
        }

        if (InputManagerController.IsStartKeyDown())
        {
            OnlineOptions.Instance.Activate();
        }

        string lbs, rbs;
        // The page hints follow the active input device every frame.
        if (ControllerEmoteButton.UsingController)
        {
            lbs = ControllerEmoteButton.PlatformModifier() + "(LBs)";
            rbs = ControllerEmoteButton.PlatformModifier() + "(RBs)";
        }
        else {
            lbs = KeyboardProfile.SwitchLKeyString();
            rbs = KeyboardProfile.SwitchRKeyString();
        }
        pageLeft.text = lbs;
        pageRight.text = rbs;
    }

    //Checks a room's list of properties to see whether it fits the criteria, and set it to be (in)active
    //Then makes slots for the next 15
    private void UpdateRooms(RoomInfo[] rooms)
    {
        // Names of rooms that friends are currently in. The set is used both to list friend rooms
        // first and to keep them out of the second pass.
        var friendRooms = new HashSet<string>();
        if (PhotonNetwork.Friends != null)
            foreach (var friend in PhotonNetwork.Friends)
            {
                if (friend.IsInRoom) friendRooms.Add(friend.Room);
            }

        int amt = rooms.Length;
        var isFriendsOnly = friendsOnly.gameObject.activeSelf && friendsOnly.value;
        if (isFriendsOnly)
        {
            amt = friendRooms.Count;
        }
        lobbyList.Init(amt, false);
        int k = 0;
        // Countdown of rooms to skip for the current page. Both passes decrement it, so friend
        // rooms use up the skip before other rooms.
        int offset = _offset;
        var done = false;

        foreach (var room in rooms)
        {
            if (!friendRooms.Contains(room.name)) continue;
            if (--offset >= 0)
            {
                print("Skipped room "+ room.name);
                continue;
            }
            // A room with a non-empty pw property is treated as locked.
            if (hideLocked.value && !string.IsNullOrEmpty((string)room.customProperties["pw"]))
            {
                continue;
            }
            var slot = lobbyList.slots[k].GetComponent<ServerSlot>();
            slot.Setup(room);
            // NGUI world corner 0 is bottom-left and corner 1 is top-left. If the slot's bottom
            // lies below the create button's top plus one slot height and a 10-unit gap, the slot
            // doesn't fit. It is not counted, and the number of slots placed so far becomes the
            // page size.
            if (createButton.worldCorners[1].y + (slot.UIWidget.height + 10) * slot.transform.lossyScale.y > slot.UIWidget.worldCorners[0].y)
            {
                done = true;
                _slotsOnScreen = k;
                break;
            }
            if (k == 0)
            {
                selectOnStart = lobbyList.slots[k].gameObject;
                print("SERVER SELECTED");
            }
            if (++k == lobbyList.slots.Length)
                break;
        }
        // The second pass fills the remaining slots with non-friend rooms. It is skipped in
        // friends-only mode or when the first pass ran out of space.
        if (!isFriendsOnly && !done)
        {
            for (int i = 0; i < rooms.Length && k < lobbyList.slots.Length; i++)
            {
                if (--offset >= 0)
                {
                    print("Skipped room "+rooms[i].name);
                    continue;
                }
                if (hideLocked.value && !string.IsNullOrEmpty((string)rooms[i].customProperties["pw"]))
                {
                    continue;
                }
                if (friendRooms.Contains(rooms[i].name))
                {
                    print("Hid room " + rooms[i].name);
                    continue;
                }
                // Rooms whose f property is 1 are left out of this pass, and the cast requires
                // every room to carry an int f.
                if ((int)rooms[i].customProperties["f"] == 1) continue;
                var slot = lobbyList.slots[k].GetComponent<ServerSlot>();
                // Here k is counted before the fit check, so the slot that crosses the limit stays
                // active and is included in _slotsOnScreen.
                k++;
                slot.Setup(rooms[i]);
                //Detects how many slots fit on the screen
                if (createButton.worldCorners[1].y + (slot.UIWidget.height + 10) * slot.transform.lossyScale.y > slot.UIWidget.worldCorners[0].y)
                {
                    _slotsOnScreen = k;
                    break;
                }
            }
        }
        // Every slot after the last filled one is hidden.
        for (int i = k; i < lobbyList.slots.Length; i++)
        {
            lobbyList.slots[i].SetActive(false);
        }

        // Paging controls appear once there are at least as many rooms as fit on one page. The
        // label shows the current and last page, using the same integer division as Update.
        var enablePages = !(1 + rooms.Length / _slotsOnScreen == 1);
        pageLeft.enabled = enablePages;
        pageRight.enabled = enablePages;
        serverPage.enabled = enablePages;
        serverPage.text = string.Format(ScriptLocalization.Menu_Lobby_Browser_PageNumber, 1 + _offset / _slotsOnScreen, 1 + rooms.Length / _slotsOnScreen);

        //keynav stuff

        GameObject top = null, bottom = null;
        // Top and bottom are the first and last visible slots with enabled key navigation. Top
        // falls back to the create button, and bottom falls back to the visible filter toggle.
        if (lobbyList.slots.Length > 0)
        {
            foreach (var slot in lobbyList.slots)
            {
                if (slot.activeSelf && slot.GetComponent<UIKeyNavigation>().enabled)
                {
                    if (top == null)
                        top = slot;
                    bottom = slot;
                }
            }
        }
        if (top == null)
            top = createButton.gameObject;
        if (bottom == null && friendsOnly.gameObject.activeSelf)
            bottom = FriendsOnlyOrHideLocked();
        var topNav = top.GetComponentInChildren<UIKeyNavigation>();
        if (topNav != null)
            topNav.onUp = selectOnStart;
        if (bottom != null)
        {
            var bottomNav = bottom.GetComponentInChildren<UIKeyNavigation>();
            if (bottomNav != null)
                bottomNav.onDown = createButton.gameObject;
        }
        // Selection moves to the top entry only when nothing active is selected, so a rebuild
        // keeps focus on a slot that is still shown.
        if (UICamera.selectedObject == null || !UICamera.selectedObject.activeSelf || !UICamera.selectedObject.activeInHierarchy)
            UICamera.selectedObject = top;
        if (friendsOnly.gameObject.activeSelf)
            friendsOnly.GetComponentInChildren<UIKeyNavigation>().onDown = top;
        hideLocked.GetComponentInChildren<UIKeyNavigation>().onDown = top;
    }

    public void EnableKeyNavs(bool on)
    {
        // Switches key navigation on or off together for every slot, both toggles and the create
        // button.
        var slots = GetComponentsInChildren<ServerSlot>();
        foreach (var slot in slots)
        {
            slot.EnableKeyNav(on);
        }
        friendsOnly.gameObject.GetComponent<UIKeyNavigation>().enabled = on;
        hideLocked.gameObject.GetComponent<UIKeyNavigation>().enabled = on;
        createButton.gameObject.GetComponent<UIKeyNavigation>().enabled = on;
    }

    private GameObject FriendsOnlyOrHideLocked()
    {
        if (friendsOnly.gameObject.activeSelf)
            return friendsOnly.gameObject;
        return hideLocked.gameObject;
    }

    /// <summary>
    /// Photon callback on joining a room. It hides the browser object and leaves active as it was.
    /// </summary>
    protected void OnJoinedRoom()
    {
        gameObject.SetActive(false);
    }
}
