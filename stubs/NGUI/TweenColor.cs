// Stands in for NGUI's TweenColor: tweens the colour of the object's UIWidget, or else of its renderer's material,
// from `from` to `to`.
using System;
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	[NonSerialized] private UIWidget mWidget;
	[NonSerialized] private Renderer mRenderer;

	private void Cache()
	{
		if (mWidget != null || mRenderer != null) return;
		mWidget = GetComponent<UIWidget>();
		if (mWidget == null) mRenderer = GetComponent<Renderer>();
	}

	public Color value
	{
		get
		{
			Cache();
			if (mWidget != null) return mWidget.color;
			if (mRenderer != null && mRenderer.material != null) return mRenderer.material.color;
			return Color.black;
		}
		set
		{
			Cache();
			if (mWidget != null) mWidget.color = value;
			else if (mRenderer != null && mRenderer.material != null) mRenderer.material.color = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}

	/// <summary>Tweens the object's colour from what it is now to `color` over the duration.</summary>
	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		comp.FinishIfInstant();
		return comp;
	}
}
