/*
 * When a local player touches the cache while facing it and not in a pickup, switches that player
 * to the cache's weapon.
 */
using UnityEngine;

public class WeaponCache : MonoBehaviour
{
    public int weapon;

    protected void OnCollisionStay(Collision col)
    {
        Player player = col.collider.GetComponent<Player>();
        // A positive dot product means the cache lies in front of the player.
        if (player != null && player.IsLocal && Vector3.Dot(player.transform.forward, transform.position - player.transform.position) > 0 && !player.Weapon.Pickup)
        {
            player.Weapon.SetWeapon(weapon, false);
        }
    }
}
