/*
 * Mirrors hover on this arrow onto the UIButton two levels up the hierarchy, switching it between
 * Hover and Normal states.
 */
using UnityEngine;

public class OptionArrowHover : MonoBehaviour
{
    private UIButton _parent;

    private void Awake()
    {
        _parent = transform.parent.parent.gameObject.GetComponent<UIButton>();
    }

    void OnHover(bool on)
    {
        if (on)
        {
            _parent.state = UIButtonColor.State.Hover;
        }
        else
        {
            _parent.state = UIButtonColor.State.Normal;
        }
    }
}
