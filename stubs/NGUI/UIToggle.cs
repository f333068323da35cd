// Stands in for NGUI's UIToggle: a checkbox or radio button. It keeps its value (startsActive before it starts),
// shows activeSprite only while on, turns the other toggles of its group off when it turns on, flips on OnClick,
// and runs its onChange delegates, with UIToggle.current set to it, when the value changes.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	public static readonly List<UIToggle> list = new List<UIToggle>();

	/// <summary>The toggle whose onChange delegates are running.</summary>
	public static UIToggle current;

	/// <summary>Toggles with the same non-zero group are radio buttons: one of them is on.</summary>
	public int group;
	public UIWidget activeSprite;
	public bool startsActive;
	/// <summary>Whether a radio button can be turned off by clicking it again.</summary>
	public bool optionCanBeNone;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[NonSerialized] private bool mIsActive;
	[NonSerialized] private bool mStarted;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted)
			{
				startsActive = value;
				mIsActive = value;
				ShowState(value);
			}
			else if (group == 0 || value || optionCanBeNone)
			{
				Set(value, true);
			}
		}
	}

	/// <summary>The toggle of the group that is on, or null.</summary>
	public static UIToggle GetActiveToggle(int group)
	{
		foreach (UIToggle t in list)
		{
			if (t != null && t.group == group && t.mIsActive) return t;
		}
		return null;
	}

	protected void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	protected void OnDisable()
	{
		list.Remove(this);
	}

	protected void Start()
	{
		if (mStarted) return;
		mStarted = true;
		mIsActive = startsActive;
		ShowState(mIsActive);
	}

	protected void OnClick()
	{
		if (enabled) value = !value;
	}

	private void Set(bool state, bool notify)
	{
		if (mIsActive == state) return;
		if (state && group != 0)
		{
			foreach (UIToggle t in list.ToArray())
			{
				if (t != this && t != null && t.group == group && t.mIsActive) t.Set(false, true);
			}
		}
		mIsActive = state;
		ShowState(state);
		if (!notify) return;
		EventDelegate.Execute(onChange, ref current, this);
	}

	private void ShowState(bool state)
	{
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
	}
}
