/*
 * Scrolls the credits view with the active device's left stick while inside local Y bounds.
 * Otherwise, when the view is not being dragged, momentum eases toward a slow upward drift until
 * the bottom bound is reached.
 */
using UnityEngine;

using InControl;

public class CreditsScroll : MonoBehaviour
{
    private UIScrollView _uiScrollView;
    private float _topY = -100f;
    private float _bottomY = 3601f;

    protected void Awake()
    {
        _uiScrollView = GetComponent<UIScrollView>();
    }

    protected void OnEnable()
    {
        _uiScrollView.ResetPosition();
    }

    protected void Update()
    {
        InputDevice device = InputManager.ActiveDevice;
        if (device != null)
        {
            InputControl controlInput = device.GetControl(InputControlType.LeftStickY);
            if (((float)controlInput < 0f && transform.localPosition.y < _bottomY) || ((float)controlInput > 0f && transform.localPosition.y > _topY))
            {
                // A full deflection of 1 moves the view by -0.04 along Y, and clearing momentum
                // stops it from carrying on.
                _uiScrollView.MoveAbsolute(-0.04f * Vector3.up * (float)controlInput);
                _uiScrollView.currentMomentum = Vector3.zero;
                return;
            }
        }

        if (!_uiScrollView.isDragging)
        {
            if (transform.localPosition.y < _bottomY)
            {
                _uiScrollView.currentMomentum = Vector3.Lerp(_uiScrollView.currentMomentum, Vector3.up * 0.02f, Time.deltaTime);
            }
        }
    }
}
