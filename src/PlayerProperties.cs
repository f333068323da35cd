/*
 * Layered player and weapon stats in which each value carries a rule for combining it with a layer
 * below. A PlayerProperties set, tagged with a Layer, holds weapon values, player values and a
 * kill-log name. Apply folds another set into this one field by field. The incoming field's type
 * decides whether to keep the current value, take the incoming one, add it, or multiply by it.
 * Literals assigned to Int, Float and String property fields become Inherit entries, so a field
 * left at its default does not change the set it is applied onto.
 */
using System;
using UnityEngine;

public abstract class PlayerPropertyAbs
{
    public PlayerPropertyTypes type;
}

public class PlayerProperty<T> : PlayerPropertyAbs
{
    public T trueValue;

    /// <summary>
    /// Returns a plain T, and callers assign it back to a property field. That conversion makes the
    /// stored result an Inherit entry, whatever rule produced it.
    /// </summary>
    public T Apply(PlayerProperty<T> other)
    {
        switch (other.type)
        {
            case PlayerPropertyTypes.Inherit:
                return this;
            case PlayerPropertyTypes.Overwrite:
                return other;
            case PlayerPropertyTypes.Add:
                // Add and Multiply run on this instance, so subclass arithmetic combines this
                // value with the incoming one; the base versions return the incoming value
                // unchanged.
                return new PlayerProperty<T>() { trueValue = Add(other.trueValue) };
            case PlayerPropertyTypes.Multiply:
                return new PlayerProperty<T>() { trueValue = Multiply(other.trueValue) };
        }
        // Reached for any type outside the four handled cases.
        throw new ArgumentOutOfRangeException();
    }

    protected virtual T Multiply(T x)
    {
        return x;
    }

    protected virtual T Add(T x)
    {
        return x;
    }

    public static implicit operator T(PlayerProperty<T> p)
    {
        return p.trueValue;
    }

    /// <summary>
    /// The generic conversion marks the value as Overwrite, unlike the subclass conversions, which
    /// mark it Inherit.
    /// </summary>
    public static implicit operator PlayerProperty<T>(T t)
    {
        return new PlayerProperty<T>()
        {
            trueValue = t,
            type = PlayerPropertyTypes.Overwrite
        };
    }
}

[Serializable]
public class IntProperty : PlayerProperty<int>
{
    protected override int Multiply(int x)
    {
        return x * trueValue;
    }

    protected override int Add(int x)
    {
        return x + trueValue;
    }

    public static implicit operator IntProperty(int i)
    {
        var ip = new IntProperty();
        ip.trueValue = i;
        ip.type = PlayerPropertyTypes.Inherit;
        return ip;
    }
}

[Serializable]
public class FloatProperty : PlayerProperty<float>
{
    protected override float Multiply(float x)
    {
        return x * trueValue;
    }

    protected override float Add(float x)
    {
        return x + trueValue;
    }

    public static implicit operator FloatProperty(float f)
    {
        var ip = new FloatProperty();
        ip.trueValue = f;
        ip.type = PlayerPropertyTypes.Inherit;
        return ip;
    }
}

[Serializable]
public class ColorProperty : PlayerProperty<Color>
{
    protected override Color Multiply(Color x)
    {
        return x * trueValue;
    }

    protected override Color Add(Color x)
    {
        return x + trueValue;
    }
}

[Serializable]
public class StringProperty : PlayerProperty<string>
{
    /// <summary>
    /// The incoming text comes first: "Rifle" with an incoming Add of "Mk2" gives "Mk2Rifle". With
    /// no Multiply override, Multiply simply takes the incoming string.
    /// </summary>
    protected override string Add(string x)
    {
        return x + trueValue;
    }

    public static implicit operator StringProperty(string s)
    {
        var ip = new StringProperty();
        ip.trueValue = s;
        ip.type = PlayerPropertyTypes.Inherit;
        return ip;
    }
}

[Serializable]
public class PlayerProperties
{
    /// <summary>
    /// Fixed at construction.
    /// </summary>
    public readonly Layer layer;

    public StringProperty killLoggingName = "Unknown";
    
    public Weapon weapon = new Weapon();

    public Player player = new Player();

    public PlayerProperties(Layer layer)
    {
        this.layer = layer;
    }

    public PlayerProperties Apply(PlayerProperties additional)
    {
        // Mutates this set's nested objects in place; the return value only allows calls to be
        // chained.
        weapon.Apply(additional.weapon);
        player.Apply(additional.player);
        killLoggingName = killLoggingName.Apply(additional.killLoggingName);
        return this;
    }

    [Serializable]
    public class Weapon
    {
        /// <summary>
        /// Not one of the fields SetWeaponSpeed changes.
        /// </summary>
        public FloatProperty speedMultiplyer = 1f;
        public FloatProperty reloadTime = 1f;
        public FloatProperty timeBetweenShots = 0.0f;
        public FloatProperty stepChargeTime = 0.0f;
        public FloatProperty minumumChargeTime = 0.0f;
        public FloatProperty lethalTime = 0.0f; // Charge until it kills

        public IntProperty maxSteps = 0;
        public IntProperty clipSize = 1;

        public IntProperty ammoReserve = -1;

        public FloatProperty maxRaduis = 2f;
        public FloatProperty distToMaxWidth = 10f;
        public FloatProperty maxRange = 100f;

        public StringProperty guiName = string.Empty;

        public void Apply(Weapon additional)
        {
            speedMultiplyer = speedMultiplyer.Apply(additional.speedMultiplyer);
            // Example: a current reloadTime of 2 with an incoming Multiply of 0.5 gives 1, stored
            // as an Inherit entry.
            reloadTime = reloadTime.Apply(additional.reloadTime);
            timeBetweenShots = timeBetweenShots.Apply(additional.timeBetweenShots);
            stepChargeTime = stepChargeTime.Apply(additional.stepChargeTime);
            minumumChargeTime = minumumChargeTime.Apply(additional.minumumChargeTime);
            lethalTime = lethalTime.Apply(additional.lethalTime);
            maxSteps = maxSteps.Apply(additional.maxSteps);
            clipSize = clipSize.Apply(additional.clipSize);
            ammoReserve = ammoReserve.Apply(additional.ammoReserve);
            maxRaduis = maxRaduis.Apply(additional.maxRaduis);
            distToMaxWidth = distToMaxWidth.Apply(additional.distToMaxWidth);
            maxRange = maxRange.Apply(additional.maxRange);
            guiName = guiName.Apply(additional.guiName);
        }

        /// <summary>
        /// Turns the four timing fields into Multiply entries with factor speed. Applying this set
        /// onto another scales its timings, so speed 0.5 halves a reload time of 2 to 1.
        /// </summary>
        public void SetWeaponSpeed(float speed)
        {
            // Speed affects:
            // ReloadTime,
            // TimeBetweenShots,
            // StepChargeTime,
            // MinimumChargeTime
            reloadTime.type = PlayerPropertyTypes.Multiply;
            timeBetweenShots.type = PlayerPropertyTypes.Multiply;
            minumumChargeTime.type = PlayerPropertyTypes.Multiply;
            stepChargeTime.type = PlayerPropertyTypes.Multiply;

            reloadTime.trueValue = speed;
            timeBetweenShots.trueValue = speed;
            minumumChargeTime.trueValue = speed;
            stepChargeTime.trueValue = speed;
        }

        /// <summary>
        /// Scales the four timing values in place and keeps their types. After SetWeaponSpeed(0.5),
        /// a factor of 2 brings each value to 1.
        /// </summary>
        public void MultiplyBaseWeaponSpeed(float factor)
        {
            reloadTime.trueValue *= factor;
            timeBetweenShots.trueValue *= factor;
            minumumChargeTime.trueValue *= factor;
            stepChargeTime.trueValue *= factor;
        }
    }

    [Serializable]
    public class Player
    {
        public FloatProperty moveSpeed = 1f;
        public FloatProperty gravity = 1f;

        /// <summary>
        /// Same per-field rule as Weapon.Apply, for movement speed and gravity.
        /// </summary>
        public void Apply(Player additional)
        {
            moveSpeed = moveSpeed.Apply(additional.moveSpeed);
            gravity = gravity.Apply(additional.gravity);
        }
    }

    public enum Layer
    {
        Base,
        Weapon,
        Team,
        GameMode,
        Buff,
        Powerup
    }
}
