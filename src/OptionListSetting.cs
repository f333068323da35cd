/*
 * Stepped option row. The right and left arrows, or IncUp and IncDown, call myIncrement with +1 or
 * -1, then OnIncrement, and the label text is refreshed from settingValue.
 */
using System;
using UnityEngine;


public class OptionListSetting : MonoBehaviour
{
	public UILabel valueLabel;
	public UILabel description;

	public Action OnIncrement;
	public Action<int> myIncrement;
	public Func<string> settingValue;
	
	public void Start()
	{
		RefreshText();
	}

	public void RefreshText()
	{
		if (settingValue != null)
		{
			valueLabel.text = settingValue();
		}
	}

	protected void OnKey( KeyCode key )
	{
		// With no myIncrement set, keys do nothing, not even OnIncrement.
		if (myIncrement == null)
		{
			return;
		}
		if (key == KeyCode.RightArrow)
		{
			myIncrement(1);
			valueLabel.text = settingValue();
		}
		if (key == KeyCode.LeftArrow)
		{
			myIncrement(-1);
			valueLabel.text = settingValue();
		}

		if (OnIncrement != null)
		{
			OnIncrement();
		}

		RefreshText();
	}

	public void IncUp()
	{
		OnKey(KeyCode.RightArrow);
	}

	public void IncDown()
	{
		OnKey(KeyCode.LeftArrow);
	}
}
