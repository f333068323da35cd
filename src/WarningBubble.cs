/*
 * Shows a message by playing its position and alpha tweens forward; ResetWarning rewinds them for
 * the next showing.
 */
using UnityEngine;

public class WarningBubble : MonoBehaviour
{
    public UILabel label;
    public TweenPosition positionTween;
    public TweenAlpha alphaTween;

    public void ShowWarning(string message)
    {
        label.text = message;

        positionTween.PlayForward();
        alphaTween.PlayForward();
    }

    public void ResetWarning()
    {
        positionTween.ResetToBeginning();
        alphaTween.ResetToBeginning();
    }

    public void SetYPosition(float height, bool forceHeight = false)
    {
        // Unless forceHeight is set the bubble sits 29 units below the given height; both tween
        // ends take that y, so the tween moves only along x.
        float newHeight = forceHeight ? height : height - 29;

        transform.localPosition = new Vector3(transform.localPosition.x, newHeight, 0);
        positionTween.from = new Vector3(positionTween.from.x, newHeight, 0);
        positionTween.to = new Vector3(positionTween.to.x, newHeight, 0);
    }
}
