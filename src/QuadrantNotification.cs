/*
 * Drives one notification panel with alpha and scale tweens, timed in real seconds so it runs
 * while the game is paused. Plain notifications scale in, hold and then fade. Priority
 * notifications stay up, call BlackDefocus.In and block closing the lobby submenu until they are
 * closed, either at once or after a hold. The spinner variant sets the label's left anchor to 99,
 * and any close or plain display hides the spinner and puts the anchor back to 35.
 */
using System.Collections;
using UnityEngine;

public class QuadrantNotification : MonoBehaviour
{
	public TweenAlpha alpha;
	public TweenScale scale;
	public UILabel label;
	public UISprite sprite;

	public GameObject progressSpinner;

	private Coroutine closeRoutine;

	public IEnumerator EliminatedNotification(string text)
	{
		// Returns at once if the panel is already active, so a second call can't restart a message
		// that is showing.
		if (gameObject.activeSelf)
			yield break;
		gameObject.SetActive(true);
		label.text = text;
		alpha.ResetToBeginning();
		scale.ResetToBeginning();
		yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(.5f));
		scale.PlayForward();
		alpha.PlayReverse();
	}

	public void CloseEliminatedNotification(Player p)
	{
		// Hides the panel at once with no tween.
		gameObject.SetActive(false);
	}

	public void DisplayAndHideNotification(string text)
	{
		// Holds for half a second here, against the one-second default of DisplayNotification.
		StartCoroutine(DisplayNotification(text, .5f));
	}

	public IEnumerator DisplayNotification(string text, float time = 1f)
	{
		if (progressSpinner != null && progressSpinner.activeSelf)
		{
			label.leftAnchor.absolute = 35;
			progressSpinner.SetActive(false);
		}

		label.text = text;
		alpha.ResetToBeginning();
		scale.ResetToBeginning();
		scale.PlayForward();
		// The whole run takes time plus half a second, so a caller yielding on it also waits out
		// the fade.
		yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(time));
		alpha.PlayForward();
		yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(.5f));
	}

	public void ShowPriorityNotification(string text)
	{
		if (closeRoutine != null)
		{
			// Stops a pending close so it can't fade out the new message.
			StopCoroutine(closeRoutine);
			closeRoutine = null;
		}
		if (LobbyController.Instance != null)
		{
			// Stays true until one of the close methods clears it.
			LobbyController.BlockClosingCurrentSubMenu = true;
		}
		label.text = text;
		alpha.ResetToBeginning();
		scale.ResetToBeginning();
		BlackDefocus.In(GetComponent<UIWidget>().depth, -1, -1, .6f);
		scale.PlayForward();
	}

	public void InstantClosePriorityNotification(bool keepFade, int fadeDepth = -1)
	{
		if (progressSpinner != null && progressSpinner.activeSelf)
		{
			label.leftAnchor.absolute = 35;
			progressSpinner.SetActive(false);
		}

		// With a sprite, hiding is instant by zeroing its alpha; without one, the alpha tween
		// plays.
		if (sprite != null)
		{
			sprite.alpha = 0;
		}
		else
		{
			alpha.PlayForward();
		}

		// A fadeDepth other than -1 moves the fade and keeps it, whatever keepFade says.
		if (fadeDepth != -1)
		{
			BlackDefocus.SetDepth(fadeDepth);
		}
		else if (!keepFade)
		{
			BlackDefocus.Out();
		}

		if (LobbyController.Instance != null)
		{
			LobbyController.BlockClosingCurrentSubMenu = false;
		}
	}

	public void ClosePriorityNotification(string text = null, bool keepFade = false, float holdTime = .5f)
	{
		if (progressSpinner != null && progressSpinner.activeSelf)
		{
			label.leftAnchor.absolute = 35;
			progressSpinner.SetActive(false);
		}

		if (text != null)
		{
			label.text = text;
		}
		// Stored so ShowPriorityNotification can cancel it.
		closeRoutine = StartCoroutine(CloseAnimation(keepFade, holdTime));

		// The submenu block is lifted at once, before the close animation ends.
		if (LobbyController.Instance != null)
		{
			LobbyController.BlockClosingCurrentSubMenu = false;
		}
	}

	public void ShowProgressSpinner(string text)
	{
		ShowPriorityNotification(text);
		label.leftAnchor.absolute = 99;
		if (progressSpinner != null)
		{
			progressSpinner.SetActive(true);
		}
	}

	IEnumerator CloseAnimation(bool keepFade, float holdTime = .5f)
	{
		yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(holdTime));

		alpha.PlayForward();
		if (!keepFade)
		{
			BlackDefocus.Out();
		}
	}
}
