/*
 * Wraps a toggle row: hover or selection highlights the background button, a click on that button
 * flips the toggle, and ToggleValue passes the toggle's current value to myIncrement when one is
 * set.
 */
using System;
using UnityEngine;


public class CheckboxSetting : MonoBehaviour
{
	public UIButton myButtonBackground;
	public UIToggle toggle;
	public UILabel description;

	public Action<bool> myIncrement;

	void OnHover( bool selected )
	{
		if (selected)
		{
			myButtonBackground.state = UIButtonColor.State.Hover;
		}
		else
		{
			myButtonBackground.state = UIButtonColor.State.Normal;
		}
	}

	/// <summary>
	/// Selection shows the same highlight as hover.
	/// </summary>
	void OnSelect( bool selected )
	{
		OnHover( selected );
	}
	
	public void InitCheckbox(bool on)
	{
		toggle.value = on;
		UIEventListener.Get( myButtonBackground.gameObject ).onClick += delegate {toggle.value = !toggle.value; };
	}

	public void ToggleValue()
	{
		if (myIncrement != null)
		{
			myIncrement(toggle.value);
		}
	}

	public void SetValue(bool value)
	{
		toggle.value = value;
	}
}
