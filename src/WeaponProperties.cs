/*
 * Holds a weapon's Weapon-layer properties and crate prefab; WeaponName localizes a term built
 * from guiName.
 */
using UnityEngine;
using I2.Loc;

public class WeaponProperties : MonoBehaviour
{
    public string WeaponName
    {
        get { return LocalizationManager.GetTermTranslation("Weapon_" + (string)weaponProperties.weapon.guiName); }
    }

    public PlayerProperties weaponProperties = new PlayerProperties(PlayerProperties.Layer.Weapon);
    public GameObject weaponCratePrefab;
}
