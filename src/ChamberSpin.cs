/*
 * Spins a transform about its local Z axis. Each spin is a coroutine that adds up to 90 degrees to
 * an accumulated angle, and LateUpdate applies that angle on top of the rest rotation captured in
 * Awake.
 */
using System.Collections;
using UnityEngine;

// ReSharper disable once CheckNamespace

public class ChamberSpin : MonoBehaviour
{
    public float Rot { get; private set; }
    public Transform spin;
    private Quaternion _spinRot;
    public float duration = 0.3f;

    protected void Awake()
    {
        _spinRot = spin.localRotation;
        StartCoroutine(Spin());
    }

    protected void SpinChamber(AnimationEvent e)
    {
        StartCoroutine(Spin());
        // ReSharper disable once HeapView.BoxingAllocation
        SendMessage("PlaySound", new AnimationEvent { stringParameter = "SpinChamber" });
    }

    private IEnumerator Spin()
    {
        float amt = 0, t = 0;
        while (t < 1)
        {
            // Ease in-out (slowest at beginning and end of movement)
            var newAmt = (0.5f - 0.5f * Mathf.Cos(t * Mathf.PI)) * 90;
            // Adds only the change since the last frame, so overlapping spins add together instead
            // of overwriting each other.
            Rot += newAmt - amt;
            amt = newAmt;
            yield return null;
            t += Time.deltaTime / duration;
        }
    }

    protected void LateUpdate()
    {
        spin.localRotation = Quaternion.Euler(0, 0, Rot) * _spinRot;
    }
}
