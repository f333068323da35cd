/*
 * Full-screen fade overlay kept as a single instance; a later copy destroys itself in Awake.
 * FadeIn plays the alpha tween forward from its start, and FadeOut plays it in reverse. When a
 * play finishes, the sprite is switched off unless the fading-out flag is set. The timed and
 * blocking fade-outs turn the collider on, and no method here turns it off.
 */
using System.Collections;
using UnityEngine;


public class ScreenFader : MonoBehaviour
{
	private static ScreenFader _instance;
	
	public UISprite sprite;
	public TweenAlpha tween;
	public BoxCollider collider;

	private bool _fadingOut;

	/// <summary>
	/// Static, so the extra 0.1 second wait happens only on the first FadeInExtraDelayed call of
	/// the whole run.
	/// </summary>
	private static bool _fadedDelayedOnce;

	protected void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy( gameObject );
			return;
		}
		else
		{
			_instance = this;
		}

		if (collider == null)
		{
			collider = GetComponent<BoxCollider>();
		}

		sprite.enabled = true;
		tween.Sample( 0, true );
	}

	protected void Start()
	{
		//Disable self when faded out
		_fadingOut = false;
		tween.AddOnFinished( OnFinished );
	}

	private void OnFinished()
	{
		// Hides the sprite only after a fade in; a finished fade out leaves it covering the
		// screen.
		if (!_fadingOut)
		{
			sprite.enabled = false;
		}
	}

	public bool IsFadingOut
	{
		// False while no tween is assigned, even if a fade out was requested.
		get { return tween != null && _fadingOut; }
	}

	public void FadeInDelayed()
	{
		StartCoroutine( FadeDelayed() );
	}

	public void FadeInExtraDelayed()
	{
		StartCoroutine( FadeExtraDelayed() );
	}

	private IEnumerator FadeExtraDelayed()
	{
		yield return null;

		print("fade in extra delayed");

		if (!_fadedDelayedOnce)
		{
			yield return new WaitForSeconds(.1f);
			_fadedDelayedOnce = true;
		}

		FadeIn();
	}

	private IEnumerator FadeDelayed()
	{
		yield return null;
		FadeIn();
	}

	public void FadeIn()
	{
		_fadingOut = false;
		sprite.enabled = true;
		tween.ResetToBeginning();
		tween.PlayForward();
	}

	public void FadeIn(float time)
	{
		_fadingOut = false;
		sprite.enabled = true;
		// The new duration stays on the tween for later fades too, since it is never restored.
		tween.duration = time;
		tween.ResetToBeginning();
		tween.PlayForward();
	}

	public void FadeOut()
	{
		sprite.enabled = true;
		tween.PlayReverse();
		_fadingOut = true;
	}

	public void FadeOut(float time)
	{
		sprite.enabled = true;
		tween.duration = time;
		tween.PlayReverse();
		collider.enabled = true;
		_fadingOut = true;
	}

	public void FadeOutInstant()
	{
		this.sprite.enabled = true;
		// Sets alpha directly without the tween, so the tween's own state is unchanged.
		this.sprite.alpha = 1;
		this.collider.enabled = true;
		this._fadingOut = true;
	}

	public void FadeOutAndBlock()
	{
		sprite.enabled = true;
		FadeOut();
		collider.enabled = true;
	}

	public static ScreenFader Instance
	{
		get { return _instance; }
	}

	public void OnApplicationQuit()
	{
		// Clears the static so a new instance can register.
		_instance = null;
	}

	public void SetInstantBlack()
	{
		sprite.enabled = true;
		sprite.alpha = 1;
	}
}
