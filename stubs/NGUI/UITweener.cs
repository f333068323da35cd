// Stands in for NGUI's UITweener: the base of the tweens. A tween moves its factor from 0 to 1 (forward) or 1 to 0
// (reverse) over `duration` seconds after waiting `delay`, advancing in Update by Time.deltaTime (unscaled when
// ignoreTimeScale) while the component is enabled, and applies the eased factor through Sample. Style Once stops at
// the end: the last value is applied, the component disables itself and runs onFinished (UITweener.current is the
// tween meanwhile; one-shot delegates are then removed). Loop starts over, PingPong turns round.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
		BounceIn,
		BounceOut
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong
	}

	/// <summary>The tween whose onFinished delegates are running.</summary>
	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;
	public int tweenGroup;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[NonSerialized] private bool mStarted;
	[NonSerialized] private float mStartTime;
	[NonSerialized] private float mDuration;
	[NonSerialized] private float mAmountPerDelta = 1000f;
	[NonSerialized] private float mFactor;

	/// <summary>The change of the factor per second: positive forward, negative in reverse.</summary>
	public float amountPerDelta
	{
		get
		{
			if (mDuration != duration)
			{
				mDuration = duration;
				float sign = mAmountPerDelta < 0f ? -1f : 1f;
				mAmountPerDelta = sign * (duration > 0f ? 1f / duration : 1000f);
			}
			return mAmountPerDelta;
		}
	}

	/// <summary>Where the tween is, from 0 (start) to 1 (end).</summary>
	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	public bool isPlayingForward
	{
		get { return amountPerDelta >= 0f; }
	}

	protected virtual void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		float time = ignoreTimeScale ? Time.unscaledTime : Time.time;
		if (!mStarted)
		{
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;

		float step = amountPerDelta;
		mFactor += step * delta;

		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
			else if (mFactor < 0f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mAmountPerDelta = -mAmountPerDelta;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mAmountPerDelta = -mAmountPerDelta;
			}
		}

		if (style == Style.Once && (duration <= 0f || (step > 0f && mFactor >= 1f) || (step < 0f && mFactor <= 0f)))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			if (current != this)
			{
				UITweener before = current;
				current = this;
				try
				{
					EventDelegate.Execute(onFinished);
				}
				finally
				{
					current = before;
				}
			}
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	protected virtual void OnDisable()
	{
		mStarted = false;
	}

	/// <summary>Applies the tween at a factor (0 start, 1 end) through its easing method.</summary>
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		const float pi2 = Mathf.PI * 2f;
		switch (method)
		{
			case Method.EaseIn:
				val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
				break;
			case Method.EaseOut:
				val = Mathf.Sin(0.5f * Mathf.PI * val);
				break;
			case Method.EaseInOut:
				val = val - Mathf.Sin(val * pi2) / pi2;
				break;
			case Method.BounceIn:
				val = 1f - Bounce(1f - val);
				break;
			case Method.BounceOut:
				val = Bounce(val);
				break;
		}
		OnUpdate(val, isFinished);
	}

	/// <summary>Rises from 0 to 1 as t goes from 0 to 1, bouncing back three times before it settles at 1.</summary>
	private static float Bounce(float t)
	{
		if (t < 0.363636f) return 7.5625f * t * t;
		if (t < 0.727272f)
		{
			t -= 0.545454f;
			return 7.5625f * t * t + 0.75f;
		}
		if (t < 0.90909f)
		{
			t -= 0.818181f;
			return 7.5625f * t * t + 0.9375f;
		}
		t -= 0.9545454f;
		return 7.5625f * t * t + 0.984375f;
	}

	/// <summary>Sets the tweened value for the eased factor.</summary>
	protected abstract void OnUpdate(float factor, bool isFinished);

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	/// <summary>Plays from where the tween is, forward or in reverse (enabling it).</summary>
	public void Play(bool forward)
	{
		float a = Mathf.Abs(amountPerDelta);
		mAmountPerDelta = forward ? a : -a;
		enabled = true;
	}

	/// <summary>Turns the direction round.</summary>
	public void Toggle()
	{
		mAmountPerDelta = -amountPerDelta;
		enabled = true;
	}

	/// <summary>Puts the tween back at the start of its direction (0 forward, 1 in reverse) and applies it; the delay
	/// is waited again.</summary>
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = amountPerDelta < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	public void SetOnFinished(EventDelegate.Callback del)
	{
		EventDelegate.Set(onFinished, del);
	}

	public void SetOnFinished(EventDelegate del)
	{
		EventDelegate.Set(onFinished, del);
	}

	public void AddOnFinished(EventDelegate.Callback del)
	{
		EventDelegate.Add(onFinished, del);
	}

	public void AddOnFinished(EventDelegate del)
	{
		EventDelegate.Add(onFinished, del);
	}

	public void RemoveOnFinished(EventDelegate del)
	{
		EventDelegate.Remove(onFinished, del);
	}

	/// <summary>Gets or adds a T on the object and plays it forward once from the start over the duration.</summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
		comp.style = Style.Once;
		comp.delay = 0f;
		comp.enabled = true;
		return comp;
	}

	/// <summary>A tween begun with no duration is applied at once.</summary>
	protected void FinishIfInstant()
	{
		if (duration <= 0f)
		{
			Sample(1f, true);
			enabled = false;
		}
	}
}
