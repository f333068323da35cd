/*
 * Builds and runs the profile editing list: ragdoll, favourite weapon, an optional skin-picker
 * button, and then either a control-options button (keyboard) or look inversion, sensitivity and
 * presets (controller). The skin picker reuses the same list as a stacked menu. SkinsPicker hides
 * the main profile options, copies the profile's weapon replacement bytes into a working array,
 * and adds one cycling setting for each weapon that an owned or default DLC package reskins.
 * CloseSkinsPicker writes that array back only if no chosen skin is locked, then unstacks the menu
 * and restores the main view. Under convention settings, several entries are dimmed and removed
 * from key navigation.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

public class ProfileOptionsList : OptionsList
{
    private CustomiseProfile _customiseProfile;
    private UIWidget _myWidget;
    public bool skinsPickerOpen;
    private UIToggle mouseAimInvert;
    public UIToggle aimInvert;

	public GameObject presetMenuButton;
    public GameObject keyConfigButton;
    public GameObject ragdollSetting;
    public GameObject skinPickerButton;

    /// <summary>
    /// Holds one entry per skin setting, filled by that setting's display callback. An entry is
    /// true while the shown skin needs a higher profile level than the profile has.
    /// </summary>
    private bool[] skinsLocked;
    public WarningBubble skinWarning;
    /// <summary>
    /// Records the ragdoll warning's visibility when the picker opens, so closing can restore it.
    /// </summary>
    private bool _ragdollWarningWasVisible;
    /// <summary>
    /// The working copy edited by the skin settings; it reaches the profile only when the picker
    /// closes with save.
    /// </summary>
    private byte[] _weaponReplacements;
    private byte[] _initialWeaponReplacements;
    private OptionListSetting _favouriteWeaponSetting;
    /// <summary>
    /// An index into Weapon.WeaponPrefabProperties, exposed through FavouriteWeapon.
    /// </summary>
    private int _favouriteWeapon;

    public int FavouriteWeapon { get { return _favouriteWeapon; } }

    protected override void Awake()
    {
        base.Awake();
        _customiseProfile = FindObjectOfType<CustomiseProfile>();
        _myWidget = GetComponent<UIWidget>();
        skinWarning.ResetWarning();
    }

    public void InitList()
    {
        ragdollSetting = AddSetting(ScriptLocalization.Menu_Lobby_ProfileMenu_Ragdoll, _customiseProfile.RagdollIncrement, _customiseProfile.RagdollSettingValue).gameObject;
        
        // Falls back to index 0 when there is no profile.
        _favouriteWeapon = CustomiseProfile.Profile != null ? CustomiseProfile.Profile.favouriteWeapon : 0;
        _favouriteWeaponSetting = AddSetting(ScriptLocalization.Menu_Profile_FavouriteWeapon, FavouriteWeaponIncrement, FavouriteWeaponValue);

        if (HasDLCSkins())
        {
            skinPickerButton = AddButton(ScriptLocalization.Menu_Lobby_ProfileMenu_WeaponSkin_Button, SkinsPicker).gameObject;
        }

        // The keyboard branch is taken when a new profile is being created without a controller in
        // use, or when the profile being edited belongs to a keyboard lobby character. Every other
        // case gets the controller settings.
        bool autoSelectController = !ControllerEmoteButton.UsingController && CustomiseProfile.Creation;
        if (autoSelectController || (!CustomiseProfile.Creation && LobbyCharacter.GetLobbyCharacterWithProfile(CustomiseProfile.Profile).keyboardPlayer))
        {
            AddButton(ScriptLocalization.Menu_Profile_ControlOptions, GraphicsOptions.Instance.OpenControlOptions);
        }
        else
        {
            // The checkbox has no callback; its value reaches the profile only through
            // SaveInvertSettings.
            aimInvert = AddCheckbox(ScriptLocalization.Menu_Lobby_ProfileMenu_LookInversion, null, CustomiseProfile.Profile.inverted).toggle;
            AddSetting(ScriptLocalization.Menu_Lobby_ProfileMenu_LookSensitivity, _customiseProfile.LookSettingIncrement, _customiseProfile.LookSettingValue);
            presetMenuButton = AddButton(ScriptLocalization.ControlSettings_ControlPresets, ControlPresetMenu.OpenMenu).gameObject;
        }

        _customiseProfile.GetComponent<UIWidget>().height = 740;

        // Under convention settings, the ragdoll, skin and favourite-weapon entries are drawn at
        // half alpha and lose key navigation. SkinsPicker also returns at once in this mode.
        if(PlatformUtils.ConventionSettings)
        {
            ragdollSetting.GetComponent<UISprite>().alpha = 0.5f;
            if (skinPickerButton != null) skinPickerButton.GetComponent<UISprite>().alpha = 0.5f;
            _favouriteWeaponSetting.GetComponent<UISprite>().alpha = 0.5f;

            ragdollSetting.GetComponent<UIKeyNavigation>().enabled = false;
            if (skinPickerButton != null) skinPickerButton.GetComponent<UIKeyNavigation>().enabled = false;
            _favouriteWeaponSetting.GetComponent<UIKeyNavigation>().enabled = false;
        }
    }

    private void FavouriteWeaponIncrement(int i)
    {
        _favouriteWeapon += i;
        // Wraps both ways. For example, with 5 weapons, +1 from 4 gives 0 and -1 from 0 gives 4.
        if (_favouriteWeapon >= Weapon.WeaponPrefabProperties.Length) _favouriteWeapon = 0;
        else if (_favouriteWeapon < 0) _favouriteWeapon = Weapon.WeaponPrefabProperties.Length - 1;
    }

    private string FavouriteWeaponValue() { return Weapon.WeaponPrefabProperties[_favouriteWeapon].WeaponName; }

    public void SelectFirst()
    {
        // With convention settings and no stacked menu, focus goes straight to the third slot and
        // skips the ragdoll and favourite-weapon entries. The hover notify makes key navigation
        // respond.
        if (PlatformUtils.ConventionSettings && !IsMenuStacked){
            UICamera.selectedObject = _slots[2].gameObject;
            //Needed for key navigation to unlock
            UICamera.Notify(_slots[2].gameObject, "OnHover", true);
        }else{
            base.SelectFirst();
        }
    }

    public void SaveInvertSettings()
    {
        // The checkbox exists only when InitList took the controller branch.
        if(aimInvert != null)
            CustomiseProfile.Profile.inverted = aimInvert.value;
    }

    public void CloseSkinsPicker(bool useController = false, bool save = true)
    {
        // Does nothing unless the picker is open as a stacked menu.
        if (IsMenuStacked)
        {
            if (save)
            {
                foreach (bool locked in skinsLocked)
                {
                    print("close skin pickers "+locked);
                    // Any locked skin stops both the save and the close: the picker stays open and
                    // shows an info prompt.
                    if (locked)
                    {
                        ConfirmPrompt.ShowInfo(ScriptLocalization.Menu_Lobby_ProfileMenu_SkinUnlockError, GetSlot(0), -1);
                        return;
                    }
                }
                _weaponReplacements.CopyTo(CustomiseProfile.Profile.weaponReplacements, 0);
            }
            else
            {
                // Cancelling skips the copy, so edits in the working array are dropped.
                skinWarning.ResetWarning();
                skinWarning.gameObject.SetActive(false);
            }

            EnableLevelInfo(true);

            UnstackMenu(useController);
            // The title goes back to the create or edit wording, depending on whether a profile is
            // being created.
            _customiseProfile.title.text = CustomiseProfile.Creation ? ScriptLocalization.Menu_Lobby_ProfileMenu_Title : ScriptLocalization.Menu_Lobby_ProfileMenu_EditTitle;
            skinsPickerOpen = false;
            _customiseProfile.EnableMainProfileOptions(true);
            _customiseProfile.tempWarning.SetActive(CustomiseProfile.Profile.tempProfile);
            _customiseProfile.ragdollLockedWarning.gameObject.SetActive(_ragdollWarningWasVisible);
            _myWidget.UpdateAnchors();
        }
    }

    public void EnableLevelInfo(bool on)
    {
        if (on)
        {
            // With level progression, the list is anchored at -58 and level info is shown only
            // when editing. Without it, the anchor is -15 and the info is hidden. Passing false
            // only hides the info; SkinsPicker sets its own anchor.
            if (ConventionModeOptions.UseLevelProgression)
            {
                _myWidget.topAnchor.absolute = -58;
                if (!CustomiseProfile.Creation) _customiseProfile.levelInfo.SetActive(true);
            }
            else
            {
                _myWidget.topAnchor.absolute = -15;
                _customiseProfile.levelInfo.SetActive(false);
            }
        }
        else
        {
            _customiseProfile.levelInfo.SetActive(false);
        }
    }

    public void ClearList()
    {
        ClearAll();
    }

    public bool HasDLCSkins()
    {
        PlayerDLC dlc = _customiseProfile.playerPrefab.GetComponent<PlayerDLC>();
        // True when the player prefab lists any DLC package, whether or not it is owned.
        return dlc.dlcPackages.Length > 0;
    }

	private void SkinsPicker()
    {
        if (PlatformUtils.ConventionSettings)
            return;

        _ragdollWarningWasVisible = _customiseProfile.ragdollLockedWarning.gameObject.activeSelf;
        _customiseProfile.ragdollLockedWarning.gameObject.SetActive(false);
        _customiseProfile.tempWarning.SetActive(false);
        _customiseProfile.title.text = ScriptLocalization.Menu_Lobby_ProfileMenu_SkinsTitle;
        EnableLevelInfo(false);
        skinsPickerOpen = true;
        _myWidget.topAnchor.absolute = 51;
        _customiseProfile.EnableMainProfileOptions(false);
        StackMenu();

        PlayerDLC dlc = _customiseProfile.playerPrefab.GetComponent<PlayerDLC>();
        GameObject[] weapons = _customiseProfile.playerPrefab.GetComponent<Weapon>().weapons;

        var weaponSkins = new Dictionary<int, List<WeaponSkin>>();
        // Groups skins by weapon index. Packages that are owned, and packages with id -1 whatever
        // their ownership, add each replacement with its id, translated name and the package's
        // unlock level. Two packages for the same weapon add to the same list.
        foreach (PlayerDLC.DLC dl in dlc.dlcPackages)
        {
            //Includes weapon skins available by the dlc owned
            if (dl.Owned || dl.id == -1)
            {
                foreach (PlayerDLC.DLC.WeaponReplacement wep in dl.weaponReplacements)
                {
                    if (!weaponSkins.ContainsKey(wep.index))
                        weaponSkins.Add(wep.index, new List<WeaponSkin>());
                    List<WeaponSkin> skins = weaponSkins[wep.index];
                    skins.Add(new WeaponSkin(wep.replacementID, LocalizationManager.GetTermTranslation(wep.skinName), dl.UnlockLevel));
                }
            }
        }

        _weaponReplacements = new byte[CustomiseProfile.Profile.weaponReplacements.Length];
        CustomiseProfile.Profile.weaponReplacements.CopyTo(_weaponReplacements, 0);
        skinWarning.gameObject.SetActive(true);
        // Sized to the number of reskinnable weapons, with one entry for each setting added below.
        skinsLocked = new bool[weaponSkins.Count];
        int c = 0;
        foreach (KeyValuePair<int,List<WeaponSkin>> pair in weaponSkins)
        {
            int weaponIndex = pair.Key; 
            List<WeaponSkin> skins = pair.Value;
            // Each row's warning sits 75 units lower than the previous row's; for example, the
            // third setting (c = 2) uses -150.
            float warningYPos = -75 * c;
            // Copying c per iteration gives each closure its own fixed skinsLocked index.
            int count = c++;
            AddSetting(string.Format(ScriptLocalization.Menu_Lobby_ProfileMenu_WeaponSkin, weapons[weaponIndex].GetComponent<WeaponProperties>().WeaponName),
                (int i) =>
                {
                    //some tricks to avoid negative numbers from upstetting the total
                    //find which replacement is being used currently
                    int currentIndex = -1;
                    // With three skins the setting cycles none, 0, 1, 2, none. From none (-1), +1
                    // gives 0. From 2, +1 gives 3, which is past the end and stores 0. From none,
                    // -1 gives -2, which wraps to 2. From 0, -1 gives -1, which stores 0.
                    for (int j = 0; j < skins.Count; j++)
                    {
                        if (skins[j].replacement == _weaponReplacements[weaponIndex])
                            currentIndex = j;
                    }
                    //add the increment to the current index
                    currentIndex += i;
                    //add an extra -1 so that we can correct the increment
                    if (currentIndex < -1)
                        currentIndex = skins.Count - 1;

                    //currentIndex will either be -1 (no skin) or in the valid range of all skins
                    //use this to update the appropriate index in the weaponReplacement array
                    _weaponReplacements[weaponIndex] = (currentIndex == -1 || currentIndex >= skins.Count) ? (byte) 0 : (byte) skins[currentIndex].replacement;
                },
                () =>
                {
                    //find skin to display on button
                    //find the skin that maps to our current replacement value
                    skinWarning.ResetWarning();
                    // The display callback also updates the lock state and the shared warning, so
                    // skinsLocked is current only once each row's text has been computed.
                    int cur = _weaponReplacements[weaponIndex];
                    for (int k = 0; k < skins.Count; k++)
                    {
                        if (skins[k].replacement == cur)
                        {
                            //check if the skin is unlocked
                            bool levelReached = CustomiseProfile.Profile.level >= skins[k].level;
                            skinsLocked[count] = !levelReached;
                            if (levelReached)
                            {
                                return skins[k].skinName;
                            }
                            else
                            {
                                skinWarning.SetYPosition(warningYPos);
                                skinWarning.ShowWarning(string.Format(ScriptLocalization.Menu_Lobby_ProfileMenu_RagdollUnlockWarning, skins[k].level));
                                return "(PADLOCK) " + skins[k].skinName;
                            }

                        }
                    }
                    // A value that matches no skin counts as unlocked and is shown as no skin.
                    skinsLocked[count] = false;
                    return ScriptLocalization.Menu_Lobby_ProfileMenu_WeaponSkin_None;
                });
        }

        // This setting appears only when the platform reports that DLC as owned. It flips bit 0 of
        // toggleables directly on the profile instead of in the working copy, so cancelling the
        // picker does not undo it.
        if (PlatformUtils.IsDLCOwned(337020))
        {
            AddSetting(ScriptLocalization.Menu_Lobby_ProfileMenu_CtfSkin , (int i) =>
            {
                CustomiseProfile.Profile.toggleables ^= 1u;
            },
            () =>
            {
                return ((CustomiseProfile.Profile.toggleables & 1u) == 1u) ? 
                    ScriptLocalization.Weapon_CTF_HumbleHoliday : ScriptLocalization.Menu_Lobby_ProfileMenu_WeaponSkin_None;
            });
        }

        // When nothing was added, a button with no action fills the list as a placeholder.
        if (!HasSlots())
        {
            AddButton(ScriptLocalization.Menu_Lobby_ProfileMenu_NoWeaponSkins, null);
        }

        SelectFirst();
    }

    /// <summary>
    /// One selectable skin: its replacement id, display name and the profile level needed to use
    /// it.
    /// </summary>
    struct WeaponSkin
    {
        public int replacement;
        public string skinName;
        public int level;
        public WeaponSkin(int rep, string name, int lev)
        {
            replacement = rep;
            skinName = name;
            level = lev;
        }
    }
}
