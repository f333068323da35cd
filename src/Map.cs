/*
 * Serializable description of a map: its scene name, preview image, and basic and advanced
 * training settings with medal times. The name and description are localization terms built from
 * the scene name.
 */
using UnityEngine;

[System.Serializable]
public class Map
{
    public string sceneName;
    public Texture2D previewImage;

    [System.Serializable]
    public class TrainingModeInfo
    {
        public float goldTime;
        public float silverTime;
        public float bronzeTime;

        public Weapon.Index fixedWeapon;
        public float moveSpeed = 0.5f;
    }

    public TrainingModeInfo basicTrainingMode;
    public TrainingModeInfo advancedTrainingMode;

    public string Name
    {
        get
        {
            // For example, a sceneName of Arena looks up the term Map_Arena_Name.
            return I2.Loc.LocalizationManager.GetTermTranslation("Map_" + sceneName + "_Name");
        }
    }

    public string Description
    {
        get
        {
            return I2.Loc.LocalizationManager.GetTermTranslation("Map_" + sceneName + "_Description");
        }
    }
}
