/*
 * Launches a random ragdoll from the player's set as the projectile and knocks back nearby players
 * in front of the shooter.
 */
using System;
using UnityEngine;


public class RagdollProjectileWeapon : ProjectileWeapon {
    protected override void ShootInternal(Player player, float chargeAmount) {
        // A new ragdoll prefab is picked for every shot, but it is only spawned if no shot is
        // already held from Charge.
        projectile = player.ragdolls[UnityEngine.Random.Range(0,player.ragdolls.Length)].ragdoll;
        Transform towards = transform.parent;
        if (shot == null) {
            shot = CreateProjectile(player);
        }

        if (shot != null) {
            var playerVelocity = transform.parent.parent.GetComponent<Rigidbody>().velocity;
            var dir = towards.forward + towards.up*shootUpAmount;

            var forceToApply = dir.normalized*velocity*chargeAmount + playerVelocity*0.5f;

            // A Projectile is added at runtime to the first rigidbody found in the spawned ragdoll
            // and told to move all its bodies. The shot also ignores inheritVelocityAmount and
            // inherits a fixed half of the shooter's velocity.
            proj = shot.GetComponentInChildren<Rigidbody>().gameObject.AddComponent<Projectile>();
            proj.multiRigidbodies = true;
            proj.timeToLive = -1;
            proj.coloredRenderer = shot.GetComponentInChildren<SkinnedMeshRenderer>();
            proj.Init(player, chargeAmount, forceToApply, projectileOrigin.position);
        }

        foreach (var other in GameSystem.Instance.players) {
            if (other == null) continue;
            if (other != player) {
                var diff = other.transform.position - transform.position;
                var mag = diff.magnitude;
                if (mag < 4) {
                    // Strength falls from 3 at 1 unit or less to 0 at 4 units, scaled by how
                    // squarely the other player stands in front. For example, 2 units dead ahead
                    // gives 2, which adds 20 upward and a 20-strength horizontal push. Players
                    // beside or behind the shooter are skipped.
                    var force = (4 - Mathf.Max(diff.magnitude, 1))*Vector3.Dot(diff.normalized, transform.forward);
                    if (force > 0) {
                        other.GetComponent<Rigidbody>().velocity += Vector3.up*10*force;
                        var moveable = other.GetComponent<Moveable>();
                        diff.y = 0;
                        moveable.FlightSpeed(diff.normalized*force*10f);
                    }
                }
            }
        }
    }
}
