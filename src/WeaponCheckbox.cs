/*
 * Shows one weapon as a lobby button with icon, name and a rotation checkbox. It highlights its
 * frames when selected and un-highlights the previously selected button, shared through
 * LobbyWeaponSwitch.previouslySelectedButton. EnableCheckbox turns its input on or off and dims
 * it.
 */
using UnityEngine;
using I2.Loc;

public class WeaponCheckbox : LobbyMapButton
{
    public UISprite labelFrame;
    public UISprite checkboxFrame;
    public UIToggle toggle;

    public int index;

    public void Init(int ind, string weaponIcon, string weaponName, bool inRotation)
    {
        // The sprite name is the given icon name with "Icon" appended, so "Rifle" looks up
        // "RifleIcon".
        backgroundSprite.spriteName = weaponIcon + "Icon";
        label.text = weaponName;
        toggle.value = inRotation;

        index = ind;
    }

    public override void OnSelect(bool selected)
    {
        if (selected)
        {
            // Only one button stays highlighted: the last selected one is turned off before this
            // one records itself.
            if (LobbyWeaponSwitch.previouslySelectedButton != null)
                LobbyWeaponSwitch.previouslySelectedButton.OnSelect(false);
            LobbyWeaponSwitch.previouslySelectedButton = this;
            frame.color = frameHighlightColour;
            labelFrame.color = frameHighlightColour;
            checkboxFrame.color = frameHighlightColour;
        }
        else
        {
            frame.color = frameDefaultColour;
            labelFrame.color = frameDefaultColour;
            checkboxFrame.color = frameDefaultColour;
        }
    }

    public void EnableCheckbox( bool on )
    {
        GetComponent<Collider>().enabled = on;
        toggle.enabled = on;
        GetComponent<UIKeyNavigation>().enabled = on;
        GetComponent<UIButton>().enabled = on;
        // When disabled, the collider, toggle, key navigation and button all stop, and the sprite
        // dims to 0.2 alpha.
        if (!on)
            GetComponent<UISprite>().alpha = 0.2f;
        else
            GetComponent<UISprite>().alpha = 1f;
    }

}
