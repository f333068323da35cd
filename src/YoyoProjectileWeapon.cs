/*
 * Fires a projectile like the base weapon, then gives the shot's yoyo its owner so it can steer.
 */
using UnityEngine;

public class YoyoProjectileWeapon : ProjectileWeapon {
    public override void Shoot(Player player, float chargeAmount = 1)
    {
        ShootInternal(player, chargeAmount);
        if (shot != null)
            shot.GetComponent<YoyoProjectile>().SetOwner(player);
        CleanUp();
    }
}
