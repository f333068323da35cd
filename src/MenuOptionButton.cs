/*
 * A main-menu button that tweens its label color on hover. Selecting one deselects the previous
 * button held in a static field on MainMenuController and resets that button's UIButton state to
 * Normal.
 */
using UnityEngine;


public class MenuOptionButton : MonoBehaviour {

	public UILabel label;


	/// <summary>
	/// Needs a TweenColor on the label; the tween is reset before it plays forward or in reverse.
	/// </summary>
	public void Select(bool selected) {
		TweenColor textColorTween = label.GetComponent<TweenColor>();
		textColorTween.ResetToBeginning();

		if(selected) {
			if(MainMenuController.previouslySelectedMenuButton != null) {
				MainMenuController.previouslySelectedMenuButton.Select(false);
				MainMenuController.previouslySelectedMenuButton.GetComponent<UIButton>().state = UIButtonColor.State.Normal;
			}
			MainMenuController.previouslySelectedMenuButton = this;
            textColorTween.PlayForward();
        }else{
            textColorTween.PlayReverse();
        }
	}

	/// <summary>
	/// The highlight plays only if the hover notification left this object as UICamera's hovered
	/// object.
	/// </summary>
	public void SelectUponClosingSubMenu() {
		TweenColor textColorTween = label.GetComponent<TweenColor>();
		UICamera.Notify(gameObject, "OnHover", true);
		if(UICamera.hoveredObject == gameObject && textColorTween != null) {
            textColorTween.PlayForward();
		}
	}

    /// <summary>
    /// Hover selects the button; every other state deselects it.
    /// </summary>
    protected virtual void OnSetState(UIButtonColor.State state) {
        switch(state) {
            case UIButtonColor.State.Hover:
                Select(true);
                break;

            case UIButtonColor.State.Pressed:
                Select(false);
                break;

            case UIButtonColor.State.Disabled:
                Select(false);
                break;

            default:
                Select(false);
                break;
        }
    }

}
