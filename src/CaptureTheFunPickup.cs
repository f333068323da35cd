/*
 * Drives one pickup in the world: it spins, hovers above the surface along the local gravity
 * direction, is pushed apart from other enabled pickups and by vents, and rides moving platforms.
 * After 2 s out of bounds, or 30 s since it appeared outside Money mode, it asks
 * CaptureTheFunController to respawn it. A touching player either grabs it at once or gets an
 * interaction prompt, and the grab goes through the controller's PlayerPickedUp. The static
 * _pickups list holds the enabled pickups for the push-apart step.
 */
using System.Collections.Generic;
using UnityEngine;

public class CaptureTheFunPickup : MonoBehaviour
{
    public bool Hidden
    {
        get
        {
            return !gameObject.activeSelf;
        }
    }

    /// <summary>
    /// Enabled pickups only; OnEnable adds and OnDisable or OnDestroy remove.
    /// </summary>
    private static List<CaptureTheFunPickup> _pickups = new List<CaptureTheFunPickup>();

    public float speed;
    private Vector3 otherSpeed;
    public Vector3 ventSpeed;

    /// <summary>
    /// Layers 0 and 21 are the surfaces the pickup tests against.
    /// </summary>
    public LayerMask physicsMask = (1 << 0) | (1 << 21);

    public string spriteName;

    public AudioClipContainer pickUpSound;

    public GameObject pickUpParticle;

    private Vector3 _gravityDirection;
    private Vector3 Gravity
    {
        get
        {
            var gravity = SpinGravity.GetGravityDirection(transform.position);
            // When gravity reverses, speed's sign flips so it keeps the same meaning relative to
            // up.
            if (Vector3.Dot(gravity, _gravityDirection) < 0)
            {
                speed *= -1;
            }
            _gravityDirection = gravity;

            return _gravityDirection;
        }
    }

    public bool airbourne;

    protected void OnEnable()
    {
        // Lifts the pickup to sit 1.5 units clear of a surface below: a hit at 0.5 moves it up
        // 1.0.
        if (Physics.Raycast(transform.position, Gravity, out var hit, 1.5f, physicsMask))
        {
            transform.position += -Gravity * (1.5f - hit.distance);
        }

        _droppedTime = Time.time;
        _pickups.Add(this);

        speed = 0;

        transform.up = -Gravity;
    }

    protected void OnDisable()
    {
        _pickups.Remove(this);
    }

    protected void OnDestroy()
    {
        _pickups.Remove(this);
    }

    public void WakeUp()
    {
        _droppedTime = Time.time;
        gameObject.SetActive(true);

        transform.up = -Gravity;
    }

    protected void FixedUpdate()
    {
        transform.Rotate(0, Time.fixedDeltaTime * 90, 0);

        // A constant pull of 1 per second squared; positive speed moves along up.
        speed += -Time.fixedDeltaTime * 1;

        //influence other collectables
        float ignoreDistance = 2;
        foreach (var other in _pickups)
        {
            if (other == this)
            {
                continue;
            }

            var dif = other.transform.position - transform.position;
            // Only pickups within 1 unit push; dividing by squared length gives strength
            // 1/distance, so at 0.5 apart the push is 2.
            if (dif.sqrMagnitude > 0 && dif.sqrMagnitude < ignoreDistance * ignoreDistance / 4)
            {
                dif /= dif.sqrMagnitude;
                otherSpeed -= dif * Time.fixedDeltaTime * 0.5f;
            }
        }

        // Each ray is as long as one second's travel, and the speed is cut to the hit distance so
        // the pickup does not pass through surfaces.
        if (Physics.Raycast(transform.position, otherSpeed, out var hit, otherSpeed.magnitude, physicsMask))
        {
            otherSpeed = otherSpeed.ClampMagnitude(hit.distance);
        }

        if (Physics.Raycast(transform.position, ventSpeed, out hit, ventSpeed.magnitude, physicsMask))
        {
            ventSpeed = ventSpeed.ClampMagnitude(hit.distance);
        }

        otherSpeed = otherSpeed.ClampMagnitude(4);
        transform.position += otherSpeed * Time.fixedDeltaTime;

        transform.position += ventSpeed * Time.fixedDeltaTime;

        otherSpeed = Vector3.Lerp(otherSpeed, Vector3.zero, Time.deltaTime);

        if (ventSpeed.sqrMagnitude > 0.01f)
        {
            float m = ventSpeed.magnitude;
            // Vent speed fades by 2 per second and is zeroed once below 0.1.
            ventSpeed = ventSpeed / m * Mathf.Max(0, m - Time.fixedDeltaTime * 2);
        }
        else
        {
            ventSpeed = Vector3.zero;
        }

        //seek ground
        if (Physics.Raycast(transform.position - Gravity * 0.5f, Gravity, out hit, ignoreDistance, physicsMask))
        {
            if (!hit.collider.isTrigger)
            {
                float dist = hit.distance - 0.5f;
                if (dist > 0)
                {
                    speed += Time.fixedDeltaTime * (ignoreDistance - dist) * (ignoreDistance - dist) * 5 * (Mathf.Abs(speed) + 0.5f);
                    if (dist > ignoreDistance * 3 / 4 && speed < 0)
                    {
                        speed = 0;
                    }
                }

                MovingPlatform mp;
                if (MovingPlatform.sceneHasPlatforms && MovingPlatform.Platforms.TryGetValue(hit.collider.gameObject, out mp) && mp != null)
                {
                    transform.position += mp.GetVelocity(transform.position) * Time.fixedDeltaTime;
                }

                airbourne = false;
            }
        }

        // Slows upward motion when a solid surface lies within reach above.
        if (Physics.Raycast(transform.position + Gravity * 0.5f, -Gravity, out hit, ignoreDistance, physicsMask))
        {
            if (!hit.collider.isTrigger)
            {
                float dist = hit.distance - 0.5f;
                if (speed > 0 && dist > 0)
                {
                    speed -= Time.fixedDeltaTime * (ignoreDistance - dist) * (ignoreDistance - dist) * 5 * (Mathf.Abs(speed) + 0.5f);
                }
            }
        }

        if (airbourne)
        {
            speed -= Time.fixedDeltaTime * 0.2f;
        }
        else
        {
            // On the ground speed moves toward zero by 0.2 per second without crossing it, then
            // stays within -5 and 0.5.
            speed -= Mathf.Clamp(Mathf.Sign(speed) * Time.fixedDeltaTime * 0.2f, -Mathf.Abs(speed), Mathf.Abs(speed));
            speed = Mathf.Clamp(speed, -5, 0.5f);
        }

        transform.position += -Gravity * speed * Time.fixedDeltaTime * 10;

        if (IsOutOfBounds())
        {
            // -1 marks in bounds; the respawn happens only after more than 2 s out.
            if (_outOfBoundsTime < 0)
            {
                _outOfBoundsTime = Time.time;
            }
            else if (Time.time > _outOfBoundsTime + 2.0f)
            {
                speed = 0;
                CaptureTheFunController.Instance.ResetPickup(this);
                _outOfBoundsTime = -1;
            }
        }
        else
        {
            _outOfBoundsTime = -1;
        }

        // Money pickups never time out; others respawn after 30 s since being enabled or woken.
        if (Time.time - _droppedTime > 30 && GameSystem.gameMode.info.pickupType != CaptureTheFunController.PickupType.Money)
        {
            speed = 0;
            CaptureTheFunController.Instance.ResetPickup(this);
        }
    }

    private bool IsOutOfBounds()
    {
        if (SpinGravity.IsOutOfBounds(transform.position))
        {
            return true;
        }

        return Vector3.Dot(transform.position, -Gravity) < GameSystem.Instance.minCameraHeight;
    }

    private float _outOfBoundsTime;
    private float _droppedTime;

    protected void OnTriggerEnter(Collider col)
    {
        var player = col.gameObject.GetComponent<Player>();
        if (player != null)
        {
            // In Money mode a player may collect while already holding one.
            if (!CaptureTheFunController.Instance.HasPickup(player) ||
                GameSystem.gameMode.info.pickupType == CaptureTheFunController.PickupType.Money)
            {
                if (GameSystem.gameMode.info.autoPickup)
                {
                    OnInteract(player);
                }
                else
                {
                    player.PlayerInteractManager.SetInteraction(PlayerInteractManager.Interaction.GrabPickup,
                        OnInteract, this, 1f);
                }
            }
        }
    }

    protected void OnTriggerExit(Collider col)
    {
        var player = col.gameObject.GetComponent<Player>();
        if (player != null)
        {
            player.PlayerInteractManager.ClearInteraction(this);
        }
    }

    private void OnInteract(Player player)
    {
        // Ignored while the weapon is switching, so no grab starts mid-switch.
        if (player.Weapon.Switching)
        {
            return;
        }

        CaptureTheFunController.Instance.PlayerPickedUp(player, this);

        // Effects play locally even if the controller later rejects the claim.
        player.GrabbedPickup();

        if (pickUpParticle != null)
        {
            ObjectPool.Retrieve(pickUpParticle, transform.position, Quaternion.identity);
        }

        if (pickUpSound != null)
        {
            pickUpSound.Play();
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void InVent(Vector3 vSpeed)
    {
        ventSpeed = vSpeed;
        // Zeroing speed lets the vent push act alone.
        speed = 0;
    }

    public void DroppedByPlayer(Player player)
    {
        if (player != null)
        {
            transform.rotation = player.transform.rotation;

            // Faces the dropper's direction turned 65 degrees about the vertical.
            transform.Rotate(0, 65, 0);
        }
    }
}
