/*
 * Shows one checkbox per weapon prefab, filled from a bitmask, and writes the edited mask back to
 * a game setting when it is closed with save. Activate stores the mask and setting and builds the
 * slots on first use through Init. It then sets each checkbox and its navigation, plays the open
 * tweens and hides the game settings menu. Deactivate checks the minimum-weapon rule when saving,
 * writes the mask, brings the settings menu back and focuses the button that opened this panel. In
 * one-weapon mode a click unchecks every other slot; otherwise the Y and X keys check or uncheck
 * all.
 */
using UnityEngine;
using System.Collections;

public class LobbyWeaponSwitch : MonoBehaviour
{
    private LobbyController _lobbyController;
    private LobbyGameSettings _gameSettings;
    public UILabel titleLabel;
    private bool _active = false;
    /// <summary>
    /// Bit i records whether the weapon at prefab index i is enabled; -1 sets every bit. Activate
    /// replaces it with the start mask.
    /// </summary>
    private int _weaponMask = -1;
    /// <summary>
    /// Static, so every instance shares it. Awake clears it and Init sets it, so slots are built
    /// only on the first Activate after Awake.
    /// </summary>
    public static bool initialised = false;
    private ObjectList _objectList;
    public static LobbyMapButton previouslySelectedButton;
    /// <summary>
    /// Set in Activate when the game mode uses one-shot reloading or the Juggernaut weapon mask is
    /// being edited. It turns on single selection and hides the bulk hotkeys.
    /// </summary>
    private bool _onlyOneWeapon;
    /// <summary>
    /// True when the game mode's swap type is WeaponCrates, which raises the minimum checked count
    /// in MinimumWeaponsEnabled to four.
    /// </summary>
    private bool _crates;
    public GameObject hotkeys;

    private TweenPosition _windowTween;
    private TweenAlpha _alphaTween;

    /// <summary>
    /// The setting SaveValues writes to. It also decides which settings button gets focus back in
    /// Deactivate.
    /// </summary>
    private GameSetting.Setting _setting;

    /// <summary>
    /// Caches the scene lookups and hooks CloseMenu to the controller's close event. If no
    /// LobbyController is in the scene, the subscription throws a NullReferenceException.
    /// </summary>
    protected void Awake()
    {
        _lobbyController = GameObject.FindObjectOfType<LobbyController>();
        _objectList = GetComponentInChildren<ObjectList>();
        _windowTween = GetComponent<TweenPosition>();
        _alphaTween = GetComponent<TweenAlpha>();
        _gameSettings = GameObject.FindObjectOfType<LobbyGameSettings>();
        _lobbyController.OnCloseWeaponSwitch += CloseMenu;
        
        initialised = false;

        // The panel starts hidden, so LateUpdate does not poll hotkeys until Activate shows it.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears any existing slots and creates one per entry in Weapon.WeaponPrefabProperties, so
    /// slot index i, prefab index i and mask bit i all line up.
    /// </summary>
    private void Init()
    {
        if (_objectList.slots.Length != 0)
        {
            _objectList.ClearSlots();
        }

        _objectList.Init(Weapon.WeaponPrefabProperties.Length, true);
        for (int i = 0; i < _objectList.slots.Length; i++)
        {
            PlayerProperties properties = Weapon.WeaponPrefabProperties[i].weaponProperties;
            // Example: a mask of 5 (binary 101) checks slots 0 and 2 and leaves slot 1 unchecked.
            bool enabled = ((_weaponMask & (1 << i)) != 0);
            _objectList.slots[i].GetComponent<WeaponCheckbox>().Init(i, (string)properties.weapon.guiName, Weapon.WeaponPrefabProperties[i].WeaponName, enabled);
            UIEventListener listener = UIEventListener.Get(_objectList.slots[i]);
            // A fresh copy per iteration. A for-loop variable is shared across iterations, so
            // capturing i directly would give every handler the final value.
            int ind = i;
            listener.onClick += (GameObject go) => { OnWeaponToggled(ind); };
        }

        initialised = true;
    }

    private void LateUpdate()
    {
        if (InputManagerController.IsStartKeyDown())
        {
            // The save-and-close runs one frame later through the coroutine, not inside this
            // LateUpdate.
            StartCoroutine(SaveAndCloseNextFrame());
        }

        // Bulk check is only offered with multiple weapons, since checking all would break the
        // single-selection rule.
        if (!_onlyOneWeapon)
        {
            if (InputManagerController.IsYKeyDown())
            {
                EnableAll();
            }
            else if (InputManagerController.IsXKeyDown())
            {
                ResetCheckboxes(false);
            }
        }
    }

    private IEnumerator SaveAndCloseNextFrame()
    {
        yield return null;
        SaveAndCloseViaController();
    }

    /// <summary>
    /// Only changes the toggles. _weaponMask stays as it is until SaveValues rebuilds it from them.
    /// </summary>
    public void ResetCheckboxes(bool resetValue)
    {
        for (int i = 0; i < _objectList.slots.Length; i++)
        {
            _objectList.slots[i].GetComponent<WeaponCheckbox>().toggle.value = resetValue;
        }
    }

    /// <summary>
    /// The slot at ind keeps whatever value the click gave it, so zero slots can end up checked.
    /// Saving then stops at MinimumWeaponsEnabled.
    /// </summary>
    public void DeselectAllExceptFor(int ind)
    {
        for (int i = 0; i < _objectList.slots.Length; i++)
        {
            if (i != ind)
            {
                _objectList.slots[i].GetComponent<WeaponCheckbox>().toggle.value = false;
            }
        }
    }

    /// <summary>
    /// Runs on every slot click, after the toggle has been set.
    /// </summary>
    private void OnWeaponToggled(int ind)
    {
        if (_onlyOneWeapon)
        {
            DeselectAllExceptFor(ind);
        }
        else if (_crates)
        {
        }
    }

    public void EnableAll()
    {
        ResetCheckboxes(true);
    }

    public void DisableAll()
    {
        ResetCheckboxes(false);
    }

    /// <summary>
    /// Closes without saving when the controller raises OnCloseWeaponSwitch, unless the controller
    /// is currently suppressing menu closes.
    /// </summary>
    private void CloseMenu()
    {
        if (!_lobbyController.SuppressCloseMenus)
        {
            Deactivate(false);
        }
    }

    public void SetInitial(int index)
    {
        // Gives slot index focus now and marks its key navigation as the starting selection.
        UICamera.selectedObject = _objectList.slots[index];
        _objectList.slots[index].GetComponentInChildren<UIKeyNavigation>().startsSelected = true;
    }

    public void Activate(GameMode.GameModeInfo.WeaponSwapType weaponSwapType, int startMask, GameSetting.Setting setting, string title)
    {
        // Stored before Init runs, so a first-time build is seeded from this mask. The loop below
        // applies the mask again on every open, because Init runs only once.
        _weaponMask = startMask;
        _setting = setting;

        titleLabel.text = title;

        _active = true;
        gameObject.SetActive(true);
        _onlyOneWeapon = _lobbyController.GameMode.info.oneShotReloading || setting == GameSetting.Setting.JuggernautWeaponMask;
        _crates = (_lobbyController.GameMode.info.weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.WeaponCrates);
        if (!initialised)
        {
            Init();
        }

        for (int i = 0; i < _objectList.slots.Length; i++)
        {
            bool enabled = ((_weaponMask & (1 << i)) != 0);
            WeaponCheckbox wep = _objectList.slots[i].GetComponent<WeaponCheckbox>();
            wep.toggle.value = enabled;            
            // Under one-shot reloading, slots whose background sprite matches one of these two
            // icon names get a disabled checkbox. All other slots are re-enabled on each open, so
            // no state carries over from an earlier mode.
            if (_lobbyController.GameMode.info.oneShotReloading && (wep.backgroundSprite.spriteName == "BearBombIcon" || wep.backgroundSprite.spriteName == "CandelabraIcon"))
            {            
                wep.EnableCheckbox(false);
            }                
            else
            {        
                wep.EnableCheckbox(true);
            }
        }

        // In one-weapon mode, moving left from slot 2 jumps to slot 0; otherwise that link is
        // cleared. Either branch needs at least three slots.
        if (_onlyOneWeapon)
        {
            _objectList.slots[2].GetComponent<UIKeyNavigation>().onLeft = _objectList.slots[0];
        }
        else
        {
            _objectList.slots[2].GetComponent<UIKeyNavigation>().onLeft = null;
        }

        hotkeys.SetActive(!_onlyOneWeapon);

        SetInitial(0);
        // The tweens are reset before playing so each opening animates from the start position and
        // alpha.
        _windowTween.ResetToBeginning();
        _alphaTween.ResetToBeginning();
        _windowTween.PlayForward();
        _alphaTween.PlayForward();

        _lobbyController.CurrentSubMenu = LobbyController.SubMenu.WeaponSwitch;

        _gameSettings.ShowMenu(false, true);

        // Moves the defocus backdrop to this panel's widget depth.
        BlackDefocus.SetDepth(GetComponent<UIWidget>().depth);
    }

    /// <summary>
    /// Starts from the current mask, so bits above the slot count are kept. Example: mask -1, three
    /// slots, slot 1 unchecked gives ...11111101, which is -3.
    /// </summary>
    private void SaveValues()
    {
        int mask = _weaponMask;
        for (int i = 0; i < _objectList.slots.Length; i++)
        {
            if (_objectList.slots[i].GetComponent<WeaponCheckbox>().toggle.value)
            {
                mask |= (1 << i);
            }
            else
            {
                mask &= ~(1 << i);
            }
        }

        // Request change available weapons?
        GameSetting.SetProperty(setting:_setting, property:mask);
    }

    /// <summary>
    /// Without crates, at least one box must be checked; with crates, at least four. On failure it
    /// shows a prompt anchored to the selected object and returns false, which keeps the panel
    /// open.
    /// </summary>
    public bool MinimumWeaponsEnabled()
    {
        if (!_crates)
        {
            bool result = false;
            for (int i = 0; i < _objectList.slots.Length; i++)
            {
                if (_objectList.slots[i].GetComponent<WeaponCheckbox>().toggle.value)
                {
                    result = true;
                }
            }
            if (!result)
            {
                GameObject go = UICamera.selectedObject;
                ConfirmPrompt.ShowInfo(I2.Loc.ScriptLocalization.Menu_Lobby_WeaponSwitch_Error, go);
            }
            return result;
        }
        else
        {
            bool result;
            int enabledCt = 0;
            for (int i = 0; i < _objectList.slots.Length; i++)
            {
                if (_objectList.slots[i].GetComponent<WeaponCheckbox>().toggle.value)
                {
                    enabledCt++;
                }
            }
            // Example: three checked slots in crate mode gives false, and the message is formatted
            // with 4.
            result = enabledCt >= 4;
            if (!result)
            {
                GameObject go = UICamera.selectedObject;
                ConfirmPrompt.ShowInfo(string.Format(I2.Loc.ScriptLocalization.Menu_Lobby_WeaponSwitch_ErrorVariable, 4), go);
            }
            return result;
        }


    }

    public void SaveAndCloseViaController()
    {
        Deactivate(true, true);
    }

    public void SaveAndClose()
    {
        Deactivate(true);
    }

    public void Cancel()
    {
        Deactivate(false);
    }

    /// <summary>
    /// Validation runs only when saving. The _active check makes any later call a no-op once the
    /// panel has closed, for example CloseMenu after Cancel.
    /// </summary>
    public void Deactivate(bool save, bool usedController = false)
    {
        if (!save || (save && MinimumWeaponsEnabled()))
        {
            if (_active)
            {
                if (save)
                {
                    AudioManager.ClickSound();
                    SaveValues();
                }

                _active = false;
                _gameSettings.ShowMenu(true, true);

                // Focus goes back to whichever settings button matches the setting that was
                // edited. With a controller, the button is also forced to Hover so the highlight
                // is visible.
                if (_setting == GameSetting.Setting.JuggernautWeaponMask)
                {
                    UICamera.selectedObject = _gameSettings.juggernautButton;
                    if (usedController)
                    {
                        _gameSettings.juggernautButton.GetComponent<UIButton>().state = UIButtonColor.State.Hover;
                    }
                }
                else
                {
                    UICamera.selectedObject = _gameSettings.weaponSwitchButton;
                    if (usedController)
                    {
                        _gameSettings.weaponSwitchButton.GetComponent<UIButton>().state = UIButtonColor.State.Hover;
                    }
                }

                // Sends OnHover to the newly selected button so it draws highlighted right away.
                UICamera.Notify(UICamera.selectedObject, "OnHover", true);
                gameObject.SetActive(false);
            }
        }
    }
}
