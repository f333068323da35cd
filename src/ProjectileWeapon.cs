/*
 * Spawns a projectile at a muzzle transform, holds it while the weapon charges, and launches it
 * when fired. Charge creates or re-shows the held shot and passes the charge on to its Projectile.
 * Shoot then launches the shot with a velocity built from the aim and the shooter's own motion.
 * After that it drops the references, so the next Charge spawns a new projectile. The shot and
 * proj fields are the state these calls share, and SetProjectile can fill them from outside.
 */
using UnityEngine;

public class ProjectileWeapon : MonoBehaviour {
    public GameObject projectile;
    public Transform projectileOrigin;
    public float velocity = 10;
    public float shootUpAmount = 0.1f;
    public float inheritVelocityAmount = 0.5f;

    /// <summary>
    /// The projectile object kept between Charge and Shoot; it is null after CleanUp, or when this
    /// weapon is not allowed to spawn one.
    /// </summary>
    protected GameObject shot;
    ParticleSystem _particleSystem;
    float _startSize;
    protected Projectile proj;

    public Projectile CurrentProjectile { get { return proj; } }

    public virtual void Charge(Player player, float chargeStartTime) {
        // Clear only deactivates the shot, so a hidden but still held projectile is shown again
        // instead of spawning a second one.
        if (shot != null) {
            shot.SetActive(true);
        } else {
            shot = CreateProjectile(player);
        }

        if (shot == null) {
            return;
        }

        if (proj != null) {
            proj.Charge(player);
        }
    }

    protected GameObject CreateProjectile(Player player) {
        GameObject createdProjectile;

        // Offline, the prefab is instantiated locally. In a room, only the local player's weapon
        // spawns it through NetworkManager; any other player's weapon gets null, so Charge and
        // ShootInternal skip the rest.
        if (!NetworkManager.InRoom) {
            // The spawn rotation is the muzzle rotation turned 180 degrees about Y, then combined
            // with the prefab's own rotation.
            createdProjectile = (GameObject)Instantiate(projectile, projectileOrigin.position,
                projectileOrigin.rotation * Quaternion.Euler(0, 180, 0) * projectile.transform.rotation);
        } else if (player.IsLocal) {
            createdProjectile = NetworkManager.Instantiate(projectile, projectileOrigin.position,
                projectileOrigin.rotation * Quaternion.Euler(0, 180, 0) * projectile.transform.rotation, 0);
        } else {
            return null;
        }

        proj = createdProjectile.GetComponent<Projectile>();
        _particleSystem = createdProjectile.GetComponentInChildren<ParticleSystem>();

        if (_particleSystem != null) {
            _startSize = _particleSystem.startSize;
        }

        player.Weapon.CreateProjectile(proj);

        if (MutatorManager.Active(Mutator.Australian)) {
            var renderers = createdProjectile.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers) {
                renderer.material.mainTexture = GameSystem.Instance.australiaColTexture;
            }
        }

        return createdProjectile;
    }

    protected void OnDisable() {
        Clear();
    }

    public virtual void Clear() {
        if (shot != null) {
            shot.SetActive(false);
        }
    }

    public virtual void Shoot(Player player, float chargeAmount = 1) {
        // Maps a 0..1 charge onto 0.5..1, so an uncharged shot still has half power: 0 gives 0.5
        // and 0.6 gives 0.8.
        ShootInternal(player, chargeAmount * 0.5f + 0.5f);
        CleanUp();
    }

    protected void CleanUp() {
        // Clearing the references leaves the launched projectile alone, and the next Charge
        // creates a fresh one.
        shot = null;
        _particleSystem = null;
    }

    protected virtual void ShootInternal(Player player, float chargeAmount) {
        Transform towards = transform.parent;

        if (shot == null) {
            shot = CreateProjectile(player);
        }

        if (shot != null) {
            var playerVelocity = transform.parent.parent.GetComponent<Rigidbody>().velocity;
            var dir = towards.forward + towards.up * shootUpAmount;

            // The aim direction is normalized before scaling, so shootUpAmount only tilts the
            // shot. The shooter's velocity, taken from the grandparent's Rigidbody, is then added
            // in at inheritVelocityAmount.
            var forceToApply = dir.normalized * velocity * chargeAmount + playerVelocity * inheritVelocityAmount;
            var cameraPosition = player.Camera.transform.position;
            Vector3 shotPos = projectileOrigin.position;

            var direction = shotPos - cameraPosition;
            float magnitude = direction.magnitude;

            RaycastHit hit;
            // Casts from the camera to the muzzle against layer mask 1 (the Default layer only).
            // If something lies between them, the spawn point is pulled back to 0.1 before the
            // hit, so the shot does not start on the far side of a wall. For example, a hit at 0.8
            // of a 1.0 gap spawns the shot 0.7 from the camera.
            if (Physics.Raycast(cameraPosition, direction / magnitude, out hit, magnitude, 1)) {
                shotPos = cameraPosition + (hit.distance - 0.1f)*direction/magnitude;
            }

            var proj = shot.GetComponent<Projectile>();
            proj.Init(player, chargeAmount, forceToApply, shotPos);
        }
    }

    public virtual void SetProjectile(Projectile p, Player player) {
        proj = p;
        shot = p.gameObject;
        print ("Set projectile from remote");
    }
}
