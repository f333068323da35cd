/*
 * Animates a lobby menu button's slide, background fade and label colour tweens for hover and
 * selection. The static LobbyController.previouslySelectedLobbyButton tracks the highlighted
 * button, so selecting one reverses the previous button and sets its state to Normal. NGUI
 * selection events, state changes and re-enabling all route into Select.
 */
using UnityEngine;
using System.Collections;

public class LobbyOptionButton : MonoBehaviour {
    public UILabel label;
    public UIButton button;
    private TweenColor _tweenColor;
    private TweenAlpha _bgTweenAlpha;
    private TweenPosition _tweenPosition;

    private float _lastSelectEvent;

    protected void Awake() {
        if (label != null) {
            _tweenColor = label.GetComponentInChildren<TweenColor>();
        }
        _bgTweenAlpha = GetComponentInChildren<TweenAlpha>();
        _tweenPosition = GetComponentInChildren<TweenPosition>();
        button = GetComponent<UIButton>();
    }

    protected void OnSelect(bool selected) {
        // Selection events within 0.1 s of the last one are ignored, so events at 1.00 s and 1.05
        // s select only once.
        if (selected && Time.time - _lastSelectEvent > 0.1f) {
            _lastSelectEvent = Time.time;
            Select(true);
        }
    }

    public void Select(bool selected) {
        if (selected) {
            // A button already in Hover state skips the hand-over, so the previous button is left
            // untouched.
            if (button.state != UIButtonColor.State.Hover) {
                _lastSelectEvent = Time.time;
                if (LobbyController.previouslySelectedLobbyButton != null) {
                    LobbyController.previouslySelectedLobbyButton.Select(false);
                    LobbyController.previouslySelectedLobbyButton.button.state = UIButtonColor.State.Normal;
                }

                LobbyController.previouslySelectedLobbyButton = this;
                ActivateHover(true);
            }
        } else {
            ActivateHover(false);
        }
        
    }

    public void SetSelected() {
        UICamera.selectedObject = gameObject;
        SelectUponClosingSubMenu();
    }

    public void SelectUponClosingSubMenu() {
        // Forces the hover state and tweens without updating previouslySelectedLobbyButton, so no
        // previous button is reversed here.
        if (button != null) {
            button.state = UIButtonColor.State.Hover;
        }
        ActivateHover(true);
    }

    public IEnumerator SetSelectedNextFrame() {
        // Waits one frame before taking the selection.
        yield return null;
        UICamera.selectedObject = gameObject;
        SelectUponClosingSubMenu();
    }

    void Press(bool isDown) {
        if (isDown) {
            ActivateHover(false);
        }
    }

    void ActivateHover(bool on) {
        if (on) {
            // The position and background tweens run only when both exist; the colour tween also
            // needs a label.
            if (_tweenPosition != null && _bgTweenAlpha != null ) {
                _tweenPosition.PlayForward();
                _bgTweenAlpha.PlayForward();
            }

            if (_tweenColor != null) {
                _tweenColor.PlayForward();
            }
        } else {

                if (_tweenPosition != null && _bgTweenAlpha != null) {
                    _tweenPosition.PlayReverse();
                    _bgTweenAlpha.PlayReverse();
                }

                if (_tweenColor != null) {
                    _tweenColor.PlayReverse();
                }
        }
    }

    protected virtual void OnEnable() {
        // Restores the highlight when a button that still holds the selection becomes active
        // again.
        if (UICamera.selectedObject == gameObject) {
            Select(true);
        }
    }

    protected virtual void OnSetState(UIButtonColor.State state) {
        switch (state) {
            case UIButtonColor.State.Hover: Select(true); break;
            case UIButtonColor.State.Pressed: Press(true); break;
            // Every state other than Hover and Pressed clears the highlight; Pressed only reverses
            // the tweens.
            case UIButtonColor.State.Disabled: Select(false); break;
            default: Select(false); break;
        }
    }
}
