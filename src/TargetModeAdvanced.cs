/*
 * Advanced training: the full target set, the advanced map settings and records, and three bot
 * slots.
 */
using UnityEngine;

public class TargetModeAdvanced : TargetMode
{
    public TargetModeAdvanced() : base()
    {
        info.LoggingName = "TrainingModeAdvanced";
        info.targetDummyUsePartialSet = false;

        botCount = 3;
    }
}
