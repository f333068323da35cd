// Stands in for NGUI's UIButton: a UIButtonColor that can be switched off (isEnabled, which also switches its
// collider) and that runs its onClick delegates when it receives OnClick, with UIButton.current set to it meanwhile.
// Its target UISprite shows normalSprite (or the hover/pressed/disabled sprite when set) by state.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	/// <summary>The button whose onClick delegates are running.</summary>
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	public string hoverSprite = "";
	public string pressedSprite = "";
	public string disabledSprite = "";
	[SerializeField] private string mNormalSprite = "";

	// Set when there is no collider to carry the switch.
	[SerializeField] private bool mSwitchedOff;

	[NonSerialized] private UISprite mSprite;

	/// <summary>False while the component is disabled or its collider is off.</summary>
	public override bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			if (col != null) return col.enabled;
			return !mSwitchedOff;
		}
		set
		{
			if (isEnabled == value) return;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else mSwitchedOff = !value;
			SetState(value ? restingState : State.Disabled, false);
		}
	}

	public string normalSprite
	{
		get
		{
			if (!mInitDone) OnInit();
			return mNormalSprite;
		}
		set
		{
			if (!mInitDone) OnInit();
			mNormalSprite = value ?? "";
			if (mState == State.Normal) ApplyLook(State.Normal);
		}
	}

	protected override void OnInit()
	{
		base.OnInit();
		mSprite = tweenTarget != null ? tweenTarget.GetComponent<UISprite>() : null;
		if (mSprite != null && string.IsNullOrEmpty(mNormalSprite)) mNormalSprite = mSprite.spriteName;
	}

	protected override void ApplyLook(State state)
	{
		base.ApplyLook(state);
		if (mSprite == null) return;
		string sprite = mNormalSprite;
		if (state == State.Hover && !string.IsNullOrEmpty(hoverSprite)) sprite = hoverSprite;
		else if (state == State.Pressed && !string.IsNullOrEmpty(pressedSprite)) sprite = pressedSprite;
		else if (state == State.Disabled && !string.IsNullOrEmpty(disabledSprite)) sprite = disabledSprite;
		if (!string.IsNullOrEmpty(sprite)) mSprite.spriteName = sprite;
	}

	/// <summary>Runs onClick when the button is enabled (and no other button's onClick is running).</summary>
	protected virtual void OnClick()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = null;
		}
	}
}
