/*
 * Drives a projectile weapon with a crank: only the local player's charge spawns the projectile,
 * shooting flags it to explode at once, and clearing cuts its lifetime to one second. An animation
 * event starts a coroutine that eases the crank half a turn about X over 0.3 seconds, writing into
 * a cached Euler vector that LateUpdate applies each frame, so the crank's pose comes from this
 * script rather than from the animation.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

// ReSharper disable once CheckNamespace
public class BearProjectileWeapon : ProjectileWeapon
{
    private WeaponAnimator _weaponAnimator;
    public Transform crank;
    private Vector3 _crankRotation;
    /// <summary>
    /// The crank's X angle at Awake; every crank tween starts here and ends 180 degrees past it.
    /// </summary>
    private float _startRot;
    private GoEaseType crankEaseType = GoEaseType.SineInOut;

    protected void Awake()
    {
        _weaponAnimator = GetComponent<WeaponAnimator>();
        _crankRotation = crank.localRotation.eulerAngles;
        _startRot = _crankRotation.x;
    }

    public override void Charge(Player player, float chargeStartTime)
    {
        if (!player.IsLocal) return;
        ShootInternal(player, 1f);
        _weaponAnimator.FixChargeLoopDuration(player.PlayerProperties.weapon.stepChargeTime);
    }

    public override void Shoot(Player player, float chargeAmount = 1)
    {
        proj.ExplodeNow = true;
        CleanUp();
    }

    public override void Clear()
    {
        if (proj != null) proj.timeToLive = 1;
        CleanUp();
    }

    protected void CrankAnim(AnimationEvent e)
    {
        // ReSharper disable once Unity.NoNullPropagation
        if (crank != null) StartCoroutine(Crank(0.3f));
    }

    private IEnumerator Crank(float duration)
    {
        for (float t = 0; t < 1; t += Time.deltaTime / duration)
        {
            var easeFunction = GoTweenUtils.easeFunctionForType(crankEaseType);
            var amt = easeFunction(t * duration + Time.deltaTime, 0, 1, duration);
            _crankRotation.x = _startRot + amt * 180;
            yield return null;
        }
        _crankRotation.x = _startRot + 180;
    }

    protected void LateUpdate()
    {
        crank.localRotation = Quaternion.Euler(_crankRotation);
    }
}
