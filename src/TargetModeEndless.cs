/*
 * Endless training with the full target set, free weapon switching and three bots. It still uses
 * the basic map's weapon and record slots.
 */
using UnityEngine;

public class TargetModeEndless : TargetMode
{
    public TargetModeEndless()
    {
        info.LoggingName = "TrainingModeEndless";
        info.targetDummyEndlessMode = true;
        info.targetDummyUsePartialSet = false;
        info.weaponSwapType = GameMode.GameModeInfo.WeaponSwapType.FreeSwitching;

        botCount = 3;
    }
}
