using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Maintains information relating to mutators for the context of a single game.
/// </summary>
public class MutatorManager : MonoBehaviour
{
    /// <summary>
    /// Bitmask of enabled mutators: bit n belongs to the mutator whose enum value is n.
    /// </summary>
    public static int MutatorsEnabled { get; private set; }

    /// <summary>
    /// All mutators in this set will *never* be enabled.
    /// </summary>
    public static HashSet<Mutator> disabledMutators = new HashSet<Mutator>()
    {
        Mutator.ReverseShooting,
        Mutator.Bearpocalypse,
        Mutator.FreeSwitching,
        Mutator.FlipGravityJump,
    };

    /// <summary>
    /// Mutator unlock levels
    /// </summary>
    public static Dictionary<Mutator, int> mutatorUnlockLevels = new Dictionary<Mutator, int>()
    {
        { Mutator.Kirby, 5 },
        { Mutator.PlankDolls, 9 },
        { Mutator.Matyrdom, 9 },
        { Mutator.DangerBears, 12 },
        { Mutator.Geddan, 12 },
        { Mutator.MassiveForce, 15 },
        { Mutator.HyperMode, 15 },
        { Mutator.WilhelmScream, 18 },
        { Mutator.BabyMode, 18 },
        { Mutator.GiantRagdolls, 21 },
        { Mutator.LowGravity, 21 },
        { Mutator.SlowMode, 24 },
        { Mutator.MultiTrackDrifting, 24 },
        { Mutator.SlowMoKills, 27 },
        { Mutator.IceSkates, 27 },
        { Mutator.Ragdolls, 31 },
        { Mutator.Australian, 31 }
    };

    // Masks given to UpdateMutatorsEnabled: None turns every mutator off.
    public static class ReasonForValidating { public const int None = 0; }

    /// <summary>
    /// Replaces the whole mask; nothing is merged.
    /// </summary>
    public static void UpdateMutatorsEnabled(int enabled)
    {
        MutatorsEnabled = enabled;
    }

    /// <summary>
    /// Checks to see if the specified mutator is active.
    /// </summary>
    /// <param name="mutator"></param>
    /// <returns></returns>
    public static bool Active(Mutator mutator)
    {
        //Some mutators are always off
        if (mutator == Mutator.ReverseShooting || mutator == Mutator.Bearpocalypse || mutator == Mutator.FreeSwitching)
            return false;

        // e.g. a mutator with value 3 tests bit 8. C# masks an int shift count to 0–31, so values
        // 32 and up reuse lower bits.
        return (MutatorsEnabled & (1 << (int)mutator)) != 0;
    }
}
