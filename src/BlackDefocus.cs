/*
 * Drives one shared dimming overlay that fades in beneath a given UI depth and fades out again,
 * through static calls on the last-awakened instance. In fades the sprite in by playing an alpha
 * tween forward and turns on a back collider one depth below the caller. Out plays the same tween
 * in reverse, and OutInstant snaps it to its start. The static _active flag makes repeat In calls
 * only move the overlay to the new depth. Every call except MakeDefocusDarker returns quietly when
 * no instance has woken yet.
 */
using UnityEngine;

public class BlackDefocus : MonoBehaviour
{
    private static BlackDefocus _instance;

    public TweenAlpha tween;
    public UISprite sprite;
    public UIWidget backCollider;
    private static bool _active = false;

    public static BlackDefocus Instance { get { return _instance; } }

    protected void Awake()
    {
        _instance = this;
        _active = false;
    }

    /// <summary>
    /// Changes only the tween's target alpha, so the next fade-in that keeps the stored target ends
    /// at 0.8.
    /// </summary>
    public static void MakeDefocusDarker()
    {
        _instance.tween.to = 0.8f;
    }

    public static void Out()
    {
        if (_instance == null) return;
        _active = false;

        _instance.tween.PlayReverse();

        if (_instance.backCollider != null)
            _instance.backCollider.gameObject.SetActive(false);
    }

    public static void OutInstant()
    {
        if (_instance == null) return;
        _active = false;

        // Rewinds, samples the start value and disables the tween, so the overlay is at its start
        // alpha in this frame with no reverse fade.
        _instance.tween.ResetToBeginning();
        _instance.tween.Sample(0f, true);
        _instance.tween.enabled = false;

        if (_instance.backCollider != null)
            _instance.backCollider.gameObject.SetActive(false);
    }

    public static void In(int depth, float startDelay = -1, float duration = -1, float alpha = 0.6f)
    {
        if (_instance == null) return;

        // While already shown, a second caller only moves the overlay under its own depth and does
        // not restart the fade.
        if (_active)
        {
            SetDepth(depth);
            return;
        }

        _active = true;

        _instance.gameObject.SetActive(true);
        _instance.tween.PlayForward();
        _instance.tween.ResetToBeginning();
        _instance.tween.Sample(0f, true);
        // Placing sprite and collider at depth - 1 keeps them just under the caller's widget: a
        // popup at depth 10 gets the overlay at 9.
        _instance.sprite.depth = depth - 1;
        _instance.backCollider.depth = depth - 1;
        _instance.backCollider.gameObject.SetActive(true);

        // With the default alpha of 0.6 this branch runs, so a plain In(depth) fades to 0.6 rather
        // than the stored target.
        if (duration > 0 || startDelay > 0 || alpha > 0)
        {
            float oldDuration = _instance.tween.duration;
            float oldDelay = _instance.tween.delay;
            float oldAlpha = _instance.tween.to;
            if (startDelay > 0)
                _instance.tween.delay = startDelay;
            if (duration > 0)
                _instance.tween.duration = duration;
            if (alpha > 0)
                _instance.tween.to = alpha;
            _instance.tween.PlayForward();
            // The one-shot finish callback puts back the stored delay, duration and target once
            // this fade completes, so later fades use the inspector values again.
            _instance.tween.onFinished.Add(new EventDelegate(() =>
            {
                _instance.tween.delay = oldDelay;
                _instance.tween.duration = oldDuration;
                _instance.tween.to = oldAlpha;
            })
            { oneShot = true });
        }
        else
        {
            _instance.tween.PlayForward();
        }
    }

    public static void SetDepth(int depth)
    {
        if (_instance == null) return;

        // Marks the overlay active even if it was never faded in, so a later In only repositions
        // it.
        _active = true;
        _instance.sprite.depth = depth - 1;
        _instance.backCollider.depth = depth - 1;
    }
}
