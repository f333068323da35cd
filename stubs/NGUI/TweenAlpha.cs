// Stands in for NGUI's TweenAlpha: tweens the alpha of the object's UIRect (a widget or a panel), or else of its
// renderer's material colour, from `from` to `to`.
using System;
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	[NonSerialized] private UIRect mRect;
	[NonSerialized] private Renderer mRenderer;

	private void Cache()
	{
		if (mRect != null || mRenderer != null) return;
		mRect = GetComponent<UIRect>();
		if (mRect == null) mRenderer = GetComponent<Renderer>();
	}

	public float value
	{
		get
		{
			Cache();
			if (mRect != null) return mRect.alpha;
			if (mRenderer != null && mRenderer.material != null) return mRenderer.material.color.a;
			return 1f;
		}
		set
		{
			Cache();
			if (mRect != null)
			{
				mRect.alpha = value;
			}
			else if (mRenderer != null && mRenderer.material != null)
			{
				Color c = mRenderer.material.color;
				c.a = value;
				mRenderer.material.color = c;
			}
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	/// <summary>Fades the object's alpha from what it is now to `alpha` over the duration.</summary>
	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		comp.FinishIfInstant();
		return comp;
	}
}
