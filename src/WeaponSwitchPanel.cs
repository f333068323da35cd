/*
 * Lets a local player pick a weapon from those the game mode's weapon mask allows, shown as a
 * carousel of icon slots. Awake builds the slots and three parallel lists of the allowed weapons;
 * SetPlayer then picks free switching, round-start switching, or no panel, and subscribes to the
 * player's events. In round-start mode StartRoundSwitching opens a timed window on the first setup
 * and on each respawn. Update turns bumper or scroll input into index changes, eases the slots
 * toward their new positions through _catchUp, and SetSwitching commits the chosen weapon when
 * browsing closes. WeaponSwitchIndication displays a single indicated weapon.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;
using System.Collections;

public class WeaponSwitchPanel : MonoBehaviour
{
    public GameObject confirmPrompt;
    public UILabel confirmPromptLabel;
    public UILabel leftSwap;
    public UILabel rightSwap;
    public UILabel weaponName;
    public GameObject weaponSlotPrefab;
    public float firstSpacing = 40;
    public float addSpacing = 30;
    public int slotCount;
    public float switchSpeed = 10;

    public bool useScrollwheel;

    /// <summary>
    /// True while the player is browsing; SetSwitching applies its side effects only when this
    /// value changes.
    /// </summary>
    private bool _switching;
    /// <summary>
    /// Slot under the centre, kept in [0, slotCount) by UpdateSelection.
    /// </summary>
    private int _selectedIndex;
    /// <summary>
    /// Position in the filtered weapon lists, not a weapon id; wrapped into [0, count) by
    /// UpdateSelection.
    /// </summary>
    private int _selectedWeaponIndex;
    private GameObject[] _weaponSlots;
    private UIPanel _uiPanel;

    private Vector3 _center;
    /// <summary>
    /// Slot offset still to animate: a press adds or subtracts 1 and Update eases it back to zero
    /// at switchSpeed per second.
    /// </summary>
    private float _catchUp = 0;
    private Player _player;
    private PlayerInput _playerInput;
    private Vector3 _playerPos;
    private bool _hasSwitched;
    private float _scrollAmount;

    private bool _freeSwitching;
    private bool _switchAtSpawn;
    private float _endSwitchingTime;

    /// <summary>
    /// Cleared by the first Update; while set, StartRoundSwitching ignores a break condition.
    /// </summary>
    private bool _ignoreFirstFrame = true;
    private string _weaponSwitchButton1;
    private string _weaponSwitchButton2;
    private List<WeaponProperties> _weaponPrefabProperties;
    private List<string> _weaponIconNames;
    private List<int> _weaponIndices;
    private bool _hasUpdatedStrings;
    private int _selectedIndexForIndication;
    private bool _steamControllerEmotes;
    private float _steamControllerEmoteTimer = 1;
    private Vector3 _centerOffset;

    protected void Awake()
    {
        _weaponSlots = new GameObject[slotCount];
        for (int i = 0; i < slotCount; i++)
        {
            var instantiate = Instantiate(weaponSlotPrefab);
            instantiate.transform.parent = transform;
            instantiate.transform.localScale = weaponSlotPrefab.transform.localScale;
            _weaponSlots[i] = instantiate;
        }

        _weaponPrefabProperties = new List<WeaponProperties>();
        _weaponIconNames = new List<string>();
        _weaponIndices = new List<int>();
        // Keeps only weapons whose bit is set in weaponMask, and the three lists share positions:
        // a mask of 0b101 gives indices [0, 2].
        for (var i = 0; i < Weapon.WeaponPrefabProperties.Length; i++)
        {
            var weaponProperty = Weapon.WeaponPrefabProperties[i];
            if ((GameSystem.gameMode.info.weaponMask & (1 << i)) != 0)
            {
                _weaponPrefabProperties.Add(weaponProperty);
                _weaponIndices.Add(i);
                _weaponIconNames.Add(weaponProperty.weaponProperties.weapon.guiName + "Icon");
            }
        }

        _uiPanel = GetComponent<UIPanel>();
    }

    public void RefreshTextForTranslation()
    {
        // Remote characters see the indicated weapon's translated name; local players see the
        // switch hint and a confirm prompt naming the jump key or the controller emote prefix.
        if (_player.LobbyCharacter.Remote)
            weaponName.text = I2.Loc.LocalizationManager.GetTermTranslation("Weapon_" + _weaponPrefabProperties[_selectedIndexForIndication].weaponProperties.weapon.guiName);
        else
        {
            weaponName.text = string.Format("{0} {1} {2}", _weaponSwitchButton1, I2.Loc.ScriptLocalization.Game_SwitchWeapons_Keyboard, _weaponSwitchButton2);
            if (_playerInput != null)
            {
                confirmPromptLabel.text = _playerInput.keyboard ? string.Format("{0} {1} ", KeyboardProfile.JumpKeyString(), I2.Loc.ScriptLocalization.Game_ConfirmWeapon_Keyboard) : _playerInput.EmotePrefix + I2.Loc.ScriptLocalization.Game_ConfirmWeapon_Controller;
            }
        }
    }

    public void UpdateButtonStrings()
    {
        if (_steamControllerEmotes)
            return;
        // Requires _playerInput, which SetPlayer assigns only in the two switching modes.
        if (_playerInput.keyboard)
        {
            var left = KeyboardProfile.SwitchL;
            var right = KeyboardProfile.SwitchR;

            // The WSAD preset or a Q/E binding shows fixed (Q)/(E) labels; any other binding shows
            // KeyCode names such as "( Z )".
            if (ConventionModeOptions.CurrentKeyboardPreset == ConventionModeOptions.KeyboardPreset.WSAD || (left == KeyCode.Q && right == KeyCode.E))
            {
                _weaponSwitchButton1 = "(Q)";
                _weaponSwitchButton2 = "(E)";
            }
            else
            {
                _weaponSwitchButton1 = string.Format("( {0} )", left.ToString());
                _weaponSwitchButton2 = string.Format("( {0} )", right.ToString());
            }
        }
        else
        {
            Debug.Log("Emotes; things = '" + _playerInput.EmotePrefix+ "'");
            
            _weaponSwitchButton1 = _playerInput.EmotePrefix + "(LB)";
            _weaponSwitchButton2 = _playerInput.EmotePrefix + "(RB)";
        }
    }

    private void HideSwitchPanel(bool hide)
    {
        // Hides through alpha rather than deactivation, so Update and running coroutines carry on.
        _uiPanel.alpha = hide ? 0 : 1;
    }

    public void SetPlayer(Player player)
    {
        _player = player;
        // Both handlers are subscribed before the local check, so non-local players still receive
        // WeaponSwitchIndication.
        _player.OnWeaponSwitchIndication += WeaponSwitchIndication;
        _player.OnControllerDisconnected += HideSwitchPanel;
        if (!player.IsLocal)
        {
            gameObject.SetActive(false);
            return;
        }

        // -1 means no starting weapon yet; the loop then maps the weapon id to its filtered
        // position and leaves _selectedWeaponIndex unchanged if that weapon is masked out.
        if(_player.Weapon.startingWeaponIndexInMask == -1)
            _player.Weapon.InitFavouriteWeapon();

        for (var index = 0; index < _weaponIndices.Count; index++)
        {
            var weaponIndex = _weaponIndices[index];
            if (weaponIndex == _player.Weapon.startingWeaponIndexInMask)
            {
                _selectedWeaponIndex = index;
                break;
            }
        }

        // Either switching mode needs more than one allowed weapon; with only one, the panel is
        // deactivated.
        if ((GameSystem.gameMode.info.weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.FreeSwitching
            || MutatorManager.Active(Mutator.FreeSwitching))
            && _weaponPrefabProperties.Count > 1)
        {
            _playerInput = player.GetComponent<PlayerInput>();
            _player.OnRespawn += OnRespawn;
            _freeSwitching = true;
            UpdateSprites();
            UpdateButtonStrings();
        }
        else if (GameSystem.gameMode.info.weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.AtRoundStart
            && _weaponPrefabProperties.Count > 1)
        {
            _playerInput = player.GetComponent<PlayerInput>();
            _player.OnDeath += OnDeath;
            _player.OnRespawn += OnRespawn;
            _switchAtSpawn = true;
            UpdateSprites();
            UpdateButtonStrings();
            
            // Only the first setup opens a five-second window; afterwards the panel closes at once
            // and reopens on respawn.
            if (!_player.HasSeenWeaponSwitchOnce)
                StartCoroutine(StartRoundSwitching(5));
            else
                ForceCloseWeaponSwitch();
            _player.HasSeenWeaponSwitchOnce = true;
        }
        else
            gameObject.SetActive(false);

        if(_playerInput != null)
        {
            // A Steam controller sets _steamControllerEmotes, which stops all later button-string
            // and weaponName updates.
            if (_playerInput.InputDevice != null && _playerInput.InputDevice is SteamControllerInputDevice)
                _steamControllerEmotes = true;
        }
        
        confirmPrompt.SetActive(false);
        weaponName.enabled = true;
        if (!_steamControllerEmotes)
        {
            weaponName.text = _switchAtSpawn?string.Format("{0} {1} {2}", _weaponSwitchButton1, I2.Loc.ScriptLocalization.Game_SwitchWeapons_Keyboard, _weaponSwitchButton2):string.Empty;
        }
        if (_playerInput != null)
        {
            confirmPromptLabel.text = _playerInput.keyboard ? string.Format("{0} {1} ", KeyboardProfile.JumpKeyString(), I2.Loc.ScriptLocalization.Game_ConfirmWeapon_Keyboard) : _playerInput.EmotePrefix + I2.Loc.ScriptLocalization.Game_ConfirmWeapon_Controller;
        }

        if (gameObject.activeSelf)
        {
            // The same strings are written again one frame later.
            StartCoroutine(FixMessageDelayed());
        }
        // Bots keep the panel invisible.
        _uiPanel.alpha = _player.IsBot ? 0 : 1;
    }

    private void ForceCloseWeaponSwitch()
    {
        _player.UseWeaponSwitch(false);
        _switching = false;
        confirmPrompt.SetActive(false);
        gameObject.SetActive(false);
    }

    private IEnumerator FixMessageDelayed()
    {
        yield return null;
        UpdateButtonStrings();
        if(!_hasSwitched && !_steamControllerEmotes)
        {
            weaponName.text = _switchAtSpawn ? string.Format("{0} {1} {2}", _weaponSwitchButton1, I2.Loc.ScriptLocalization.Game_SwitchWeapons_Keyboard, _weaponSwitchButton2) : string.Empty;
        }
        if (_playerInput != null)
        {
            confirmPromptLabel.text = _playerInput.keyboard ? string.Format("{0} {1} ",KeyboardProfile.JumpKeyString(), I2.Loc.ScriptLocalization.Game_ConfirmWeapon_Keyboard) : _playerInput.EmotePrefix + I2.Loc.ScriptLocalization.Game_ConfirmWeapon_Controller;
        }
    }

    protected void OnDestroy()
    {
        // Unsubscribes along the branches SetPlayer used; removing a handler that was never added
        // has no effect.
        if (GameSystem.gameMode.info.weaponSwapType == GameMode.GameModeInfo.WeaponSwapType.AtRoundStart)
        {
            if (_player != null)
            {
                _player.OnDeath -= OnDeath;
                _player.OnRespawn -= OnRespawn;
            }
        }
        else if (_freeSwitching)
        {
            if(_player != null)
                _player.OnRespawn -= OnRespawn;
        }
        if (_player != null)
        {
            _player.OnWeaponSwitchIndication -= WeaponSwitchIndication;
            _player.OnControllerDisconnected -= HideSwitchPanel;
        }
    }

    private IEnumerator StartRoundSwitching(float duration)
    {
        _playerInput.canSwitchWeapons = true;
        _playerPos = _player.transform.position;

        _endSwitchingTime = Time.time + duration;
        _player.Weapon.breakSwitching = false;
        _player.UseWeaponSwitch(true);
        // Before the deadline the loop waits for a break condition, but once browsing starts it
        // waits only for browsing to end or a break, so the deadline no longer closes an open
        // carousel.
        while (Time.time < _endSwitchingTime)
        {
            if (_switching)
            {
                while (_switching && !BreakSwitching())
                    yield return null;
                break;
            }
            else
            {
                if (BreakSwitching() && !_ignoreFirstFrame)
                    break;

                yield return null;
            }
        }
        // SetSwitching may commit the weapon itself; it returns early when browsing never started,
        // so SetWeapon here covers that case.
        SetSwitching(false);
        _player.UseWeaponSwitch(false);
        if (!BreakSwitching())
            SetWeapon();
        else
        {
            gameObject.SetActive(false);
        }
        _player.Weapon.breakSwitching = false;
        GameSystemAnalytics.ConfirmWeapon(_player);
    }

    private bool BreakSwitching()
    {
        // Juggernauts never switch; in free switching a ready shot always allows it; otherwise an
        // unready shot, a held pickup or the breakSwitching flag stops it.
        if(_player.IsJuggernaut)
            return true;

        if (_freeSwitching && _player.Weapon.ShotReady)
            return false;

        if (!_player.Weapon.ShotReady || _player.Weapon.Pickup || _player.Weapon.breakSwitching)
            return true;

        return false;
    }

    private void OnDeath(Player p)
    {
        _hasSwitched = false;
        gameObject.SetActive(true);
        // Deactivating the panel clears this flag in OnDisable, so death sets it again.
        _playerInput.canSwitchWeapons = true;
    }

    protected void OnDisable()
    {
        if (_playerInput != null)
            _playerInput.canSwitchWeapons = false;
    }

    private void OnRespawn(Player player)
    {
        if (_hasSwitched && !_switching)
        {
            // Applies the weapon chosen before death, unless the carousel is still open.
            _player.Weapon.SetWeapon(_weaponIndices[_selectedWeaponIndex], false);
        }
        if (!_freeSwitching)
        {
            gameObject.SetActive(true);
            // Round-start mode opens a three-second window on every respawn.
            StartCoroutine(StartRoundSwitching(3));
        }
    }

    private void SetWeapon()
    {
        // A picked-up weapon stays in hand.
        if(! _player.Weapon.Pickup)
            _player.Weapon.SetWeapon(_weaponIndices[_selectedWeaponIndex], false);

        if (!_freeSwitching)
            gameObject.SetActive(false);
    }

    private void SetSwitching(bool switching)
    {
        if (switching == _switching)
            return;
        _player.UseWeaponSwitch(switching);
        _switching = switching;
        confirmPrompt.SetActive(switching);
        // Closing commits the weapon only for a living player with no break condition.
        if (!switching && _player.Alive && !BreakSwitching())
        {
            SetWeapon();
        }
        if (_freeSwitching && !switching)
        {
            weaponName.text = string.Empty;
        }
        // While browsing, respawn is delayed and non-basic input is suppressed; the indication
        // gets -1 once browsing closes.
        _player.DelayRespawn(switching);
        _playerInput.SupressNonBasic = switching;
        UpdateSprites();
        _player.SetSwitchingIndication(switching ? _selectedWeaponIndex : -1);
    }

    private void UpdateSelection()
    {
        // In free switching, presses are ignored while the shot is not ready or a pickup is held.
        if (_freeSwitching)
        {
            if (!_player.Weapon.ShotReady || _player.Weapon.Pickup)
                return;
        }
        _hasSwitched = true;
        // C# % keeps the dividend's sign, so negatives are shifted up: with slotCount 5, -1 % 5 is
        // -1, plus 5 gives 4.
        _selectedIndex %= slotCount;
        if (_selectedIndex < 0)
            _selectedIndex += slotCount;

        _selectedWeaponIndex %= _weaponPrefabProperties.Count;
        if (_selectedWeaponIndex < 0)
            _selectedWeaponIndex += _weaponPrefabProperties.Count;

        // Button strings are built once, on the first selection.
        if (!_hasUpdatedStrings)
        {
            UpdateButtonStrings();
            _hasUpdatedStrings = true;
        }

        if(!_steamControllerEmotes)
        {
            weaponName.text = string.Format("{0} {1} {2}", _weaponSwitchButton1, I2.Loc.LocalizationManager.GetTermTranslation("Weapon_" + _weaponPrefabProperties[_selectedWeaponIndex].weaponProperties.weapon.guiName), _weaponSwitchButton2);
        }

        SetSwitching(true);

        _player.SetSwitchingIndication(_selectedWeaponIndex);
    }

    protected void Update()
    {
        // The first frame only clears the flag and handles no input.
        if (_ignoreFirstFrame)
        {
            _ignoreFirstFrame = false;
            return;
        }

        if (GameSystem.Instance.state == GameSystem.GameState.Paused)
            return;
        if (_playerInput == null || _playerInput.InputDevice == null || !_player.Weapon.ShotReady)
            return;

        if (useScrollwheel)
            _scrollAmount += _playerInput.InputDevice.GetControl(InputControlType.ScrollWheel);
        // Picking up a weapon mid-browse closes the carousel, and SetWeapon leaves the pickup in
        // hand.
        if (_switching && _player.Weapon.Pickup)
            SetSwitching(false);
        if (_playerInput.enabled)
        {
            // The slot, catch-up and weapon indices move together, so a press leaves the drawn
            // offsets unchanged and the slots then glide; a scroll beyond 0.05 counts as a press
            // and is reset.
            if (_playerInput.InputDevice.RightBumper.WasPressed || _scrollAmount > 0.05f)
            {
                _selectedIndex++;
                _catchUp++;
                _selectedWeaponIndex++;
                
                _scrollAmount = 0;
                UpdateSelection ();
            }
        }

        // && binds tighter than ||, so a left scroll is read even while _playerInput is disabled.
        if (_playerInput.enabled && _playerInput.InputDevice.LeftBumper.WasPressed || _scrollAmount < -0.05f)
        {
            _selectedIndex--;
            _catchUp--;
            _selectedWeaponIndex--;
            _scrollAmount = 0;
            UpdateSelection();
        }
        // Action1 confirms, closing the carousel and committing the weapon.
        if (_playerInput.enabled && _playerInput.InputDevice.Action1.WasPressed)
        {
            SetSwitching(false);
        }

        SetCenter();
        for (int i = 0; i < _weaponSlots.Length; i++)
        {
            GameObject weaponSlot = _weaponSlots[i];
            // Offsets wrap into plus or minus half the ring; with slotCount 5, firstSpacing 40 and
            // addSpacing 30, slot 2 sits at 40 + 30 = 70 and slot 3 wraps to -2, giving -70.
            float diff = i - _selectedIndex + _catchUp;
            if (diff > slotCount / 2.0f)
                diff -= slotCount;
            if (diff < -slotCount / 2.0f)
                diff += slotCount;
            float pos = Mathf.Clamp(diff, -1, 1) * firstSpacing;
            if (Mathf.Abs(diff) > 1)
            {
                pos += Mathf.Sign(diff) * (Mathf.Abs(diff) - 1) * addSpacing;
            }
            weaponSlot.transform.localPosition = _center + Vector3.right * pos;
        }
        // Icons are refreshed only when the catch-up is within one frame's step of a whole slot,
        // so they swap as the slots settle.
        if (Mathf.Abs(Mathf.Round(_catchUp) - _catchUp) < Time.deltaTime * switchSpeed)
            UpdateSprites();
        // Snaps to zero instead of overshooting when less than one frame's step remains.
        if (Mathf.Abs(_catchUp) < Time.deltaTime * switchSpeed)
            _catchUp = 0;
        else
        {
            if (_catchUp > 0)
                _catchUp -= Time.deltaTime * switchSpeed;
            if (_catchUp < 0)
                _catchUp += Time.deltaTime * switchSpeed;
        }
    }

    private void UpdateSprites()
    {
        for (int i = 0; i < _weaponSlots.Length; i++)
        {
            int offset = i - _selectedIndex;
            // Wraps the offset into the ring around the centre: with slotCount 5, (15 / 2) is 7,
            // so slot 4 with the selection at 0 gives (4 + 7) % 5 - 2 = -1.
            offset = (offset + (3 * slotCount) / 2) % slotCount - slotCount / 2;

            int weaponIndex = offset + _selectedWeaponIndex;
            weaponIndex %= _weaponPrefabProperties.Count;
            if (weaponIndex < 0)
                weaponIndex += _weaponPrefabProperties.Count;

            var uiSprite = _weaponSlots[i].GetComponent<UISprite>();
            uiSprite.spriteName = _weaponIconNames[weaponIndex];
            // All icons show while browsing; otherwise only the centre icon shows, and only in
            // round-start mode.
            uiSprite.alpha = (_switching || (!_freeSwitching && offset == 0)) ? 1 : 0;
        }
    }

    public void WeaponSwitchIndication(int selectedIndex)
    {
        // Any index outside the filtered list, negatives included, hides the panel.
        if (selectedIndex < 0 || selectedIndex >= _weaponPrefabProperties.Count)
        {
            gameObject.SetActive(false);
            return;
        }
        _selectedIndexForIndication = selectedIndex;
        gameObject.SetActive(true);

        SetCenter();
        var weaponSlot = _weaponSlots[0];
        weaponSlot.transform.localPosition = _center;
        var sprite = weaponSlot.GetComponent<UISprite>();
        sprite.spriteName = _weaponIconNames[selectedIndex];
        sprite.alpha = 1;
        weaponName.text = I2.Loc.LocalizationManager.GetTermTranslation("Weapon_" + _weaponPrefabProperties[_selectedIndexForIndication].weaponProperties.weapon.guiName);
        confirmPrompt.SetActive(false);
    }

    private void SetCenter()
    {
        Vector3[] corners = _uiPanel.localCorners;
        // The centre is the midpoint of two opposite panel corners plus the layout offset from
        // UpdatePlayerScreens.
        _center = (corners[0] + corners[2]) / 2 + _centerOffset;
    }

    public void UpdatePlayerScreens()
    {
        // More than six players shrink the icons to 120, raise the prompt, shift the centre up and
        // lower the panel depth; otherwise the icons are 150.
        if (GameSystem.Instance.players.Length > 6)
        {
            for (int i = 0; i < _weaponSlots.Length; i++)
            {
                var slot = _weaponSlots[i];
                slot.GetComponent<UISprite>().SetDimensions(120, 120);
            }
            confirmPrompt.transform.localPosition = -69 * Vector3.up;
            _centerOffset = 9 * Vector3.up;
            _uiPanel.depth = 0;
        }
        else
        {
            for (int i = 0; i < _weaponSlots.Length; i++)
            {
                var slot = _weaponSlots[i];
                slot.GetComponent<UISprite>().SetDimensions(150, 150);
            }
            confirmPrompt.transform.localPosition = -86 * Vector3.up;
            _centerOffset = Vector3.zero;
            _uiPanel.depth = 2;
        }

        SetCenter();
    }
}
