/*
 * Lets the player choose which maps are in the random rotation, stored as a bitmask where bit i
 * stands for entry i of LobbyController.maps. Init builds the checkbox slots and wires each click
 * to flip that map's bit in the working mask _mapMask. Activate copies LobbyController.shuffleMaps
 * into _mapMask and syncs the checkboxes to it. Deactivate writes the mask back only when saving
 * and at least one map bit is set. The Start, Y and X keys save, select all or clear all.
 */
using UnityEngine;
using System.Collections;

public class LobbyMapSwitch : MonoBehaviour {
    private LobbyController _lobbyController;
    private LobbyGameSettings _gameSettings;
    private bool _active;
    private ObjectList _objectList;
    /// <summary>
    /// Static, so the value is shared across instances; Awake resets it, and Activate calls Init
    /// again while it is false.
    /// </summary>
    public static bool initialised = false;

    private int _mapMask;

    public static LobbyMapButton previouslySelectedButton;

    private TweenPosition _windowTween;
    private TweenAlpha _alphaTween;

    protected void Awake() {
        _lobbyController = FindObjectOfType<LobbyController>();
        _objectList = GetComponentInChildren<ObjectList>();
        _windowTween = GetComponent<TweenPosition>();
        _alphaTween = GetComponent<TweenAlpha>();
        _gameSettings = FindObjectOfType<LobbyGameSettings>();
        initialised = false;
    }

    protected void Start() {
        Init();
        _lobbyController.OnCloseMapSwitch += CloseMenu;
        gameObject.SetActive(false);
    }

    void Init() {
        if (_objectList.slots.Length > 0) {
            _objectList.ClearSlots();
        }

        _objectList.Init(_lobbyController.maps.Length, true);

        for (int i = 0; i < _objectList.slots.Length; i++) {
            // Slots past the end of maps show randomMapInfo instead.
            Map map = i < _lobbyController.maps.Length ? _lobbyController.maps[i] : _lobbyController.randomMapInfo;

            // The initial checkbox state comes from the saved mask: shuffleMaps 5 (binary 101)
            // checks slots 0 and 2.
            bool enabled = ((LobbyController.shuffleMaps) & (1 << i)) != 0;
            _objectList.slots[i].GetComponent<MapCheckbox>().Init(map.sceneName, map.Name, enabled);          
            
            UIEventListener listener = UIEventListener.Get(_objectList.slots[i]);
            // The lambda captures the map declared inside the loop body, so each slot toggles its
            // own map.
            listener.onClick += (obj) => {
                UpdateShuffleMaps(map);
            };
        }

        initialised = true;
    }

    void CloseMenu() {
        if (!_lobbyController.SuppressCloseMenus) {
            Cancel();
        }
    }

    public void SetInitial(int index) {
        UICamera.selectedObject = _objectList.slots[index];
        _objectList.slots[index].GetComponentInChildren<UIKeyNavigation>().startsSelected = true;
    }

    public void UpdateShuffleMaps(Map map) {
        int i = System.Array.IndexOf(_lobbyController.maps, map);
        // XOR flips one bit, so clicking twice restores the mask; a map at index 3 turns 0b0101
        // into 0b1101.
        _mapMask = _mapMask ^ (1 << i);
    }

    public bool AnyMapsInRandomRotation() {
        bool valid = false;

        // Only bits for existing map indices count, so -1 from TurnOnAll passes as long as maps is
        // non-empty.
        for (int i = 0; i < _lobbyController.maps.Length; i++) {
            if ((_mapMask & (1 << i)) != 0) {
                valid = true;
            }
        }

        if (!valid) {
            GameObject previouslySelected = UICamera.selectedObject;
            ConfirmPrompt.ShowInfo(I2.Loc.ScriptLocalization.Menu_Lobby_MapSwitch_Error, previouslySelected);
        }

        return valid;
    }

    public void Activate() {
        _active = true;
        gameObject.SetActive(true);
        if (!initialised) {
            Init();
        }
        _mapMask = LobbyController.shuffleMaps;
        for (int i = 0; i < _objectList.slots.Length; i++) {
            bool enabled = ((_mapMask) & (1 << i)) != 0;
            _objectList.slots[i].GetComponent<MapCheckbox>().toggle.value = enabled;
        }

        SetInitial(0);

        _windowTween.ResetToBeginning();
        _alphaTween.ResetToBeginning();
        _windowTween.PlayForward();
        _alphaTween.PlayForward();

        _lobbyController.CurrentSubMenu = LobbyController.SubMenu.MapSwitch;
        _gameSettings.ShowMenu(false, true);
        BlackDefocus.SetDepth(GetComponent<UIWidget>().depth);
    }

    public void TurnOnAll() {
        // -1 has every bit set, so every map index tests as enabled.
        _mapMask = -1;
        for (int i = 0; i < _objectList.slots.Length; i++) {
            _objectList.slots[i].GetComponent<MapCheckbox>().toggle.value = true;
        }
    }

    public void TurnOffAll() {
        _mapMask = 0;
        for (int i = 0; i < _objectList.slots.Length; i++) {
            _objectList.slots[i].GetComponent<MapCheckbox>().toggle.value = false;
        }
    }

    void LateUpdate() {      
        if (InputManagerController.IsStartKeyDown()) {
            // Saving is deferred by one frame through the coroutine instead of closing inside
            // LateUpdate.
            StartCoroutine(SaveAndCloseNextFrame());
        } else if (InputManagerController.IsYKeyDown()) {
            TurnOnAll();
        } else if (InputManagerController.IsXKeyDown()) {
            TurnOffAll();
        }
    }

    IEnumerator SaveAndCloseNextFrame() {
        yield return null;
        SaveAndCloseViaController();
    }

    public void SaveAndCloseViaController() {
        Deactivate(true, true);
    }

    public void SaveAndClose() {
        Deactivate(true);
    }

    public void Cancel() {
        Deactivate(false);
    }

    public void Deactivate(bool save, bool usedController = false) {
        // Cancel always closes. Saving closes only when AnyMapsInRandomRotation finds a set bit;
        // otherwise the error prompt shows and the window stays open.
        if (!save || (save && AnyMapsInRandomRotation())) {            
            // _active stops a second close from re-running the restore steps until Activate sets
            // it again.
            if (_active) {
                _active = false;
                if (save) {
                    LobbyController.shuffleMaps = _mapMask;
                    LobbyController.Instance.SetRandomMap(_mapMask);
                    AudioManager.ClickSound();
                }
                _gameSettings.ShowMenu(true, true);
                UICamera.selectedObject = _gameSettings.mapSwitchButton;
                // After a controller close, the map switch button is forced into the hover state.
                if (usedController) {
                    _gameSettings.mapSwitchButton.GetComponent<UIButton>().state = UIButtonColor.State.Hover;
                }
                gameObject.SetActive(false);
            }
        }
    }
}
