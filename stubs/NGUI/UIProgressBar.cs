// Stands in for NGUI's UIProgressBar: a value from 0 to 1 (optionally in numberOfSteps steps) shown by a foreground
// widget (a UISprite's fillAmount), with an alpha for its widgets and onChange delegates run when the value changes,
// with UIProgressBar.current set meanwhile. Scroll bars and sliders are progress bars.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	/// <summary>The bar whose onChange delegates are running.</summary>
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;
	/// <summary>0 or 1 for a continuous value; otherwise the count of evenly spaced values.</summary>
	public int numberOfSteps;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set
		{
			float before = this.value;
			mValue = Mathf.Clamp01(value);
			float after = this.value;
			if (before == after) return;
			ForceUpdate();
			EventDelegate.Execute(onChange, ref current, this);
		}
	}

	/// <summary>The alpha of the bar's widgets.</summary>
	public float alpha
	{
		get
		{
			if (foregroundWidget != null) return foregroundWidget.alpha;
			if (backgroundWidget != null) return backgroundWidget.alpha;
			return 1f;
		}
		set
		{
			if (foregroundWidget != null) foregroundWidget.alpha = value;
			if (backgroundWidget != null) backgroundWidget.alpha = value;
		}
	}

	/// <summary>Shows the value on the foreground widget.</summary>
	public virtual void ForceUpdate()
	{
		if (foregroundWidget is UISprite sprite) sprite.fillAmount = value;
	}

	protected virtual void Start()
	{
		ForceUpdate();
	}
}
