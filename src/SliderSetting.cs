using System;
using UnityEngine;


public class SliderSetting : MonoBehaviour
{
	public UISlider slider;

	public Action<float> myIncrement;
	public Action<float> mySetValue;

	public float settingValue;
	public float incrementAmount = 0.1f;
	
	private void Start()
	{
		RefreshSlider();
	}

	public void RefreshSlider()
	{
		slider.value = settingValue;
	}

	protected void OnKey( KeyCode key )
	{
		if (key == KeyCode.RightArrow)
		{
			UpdateValue(1);
		}
		if (key == KeyCode.LeftArrow)
		{
			UpdateValue(-1);
		}
	}

	/// <summary>
	/// The callback gets the change, not the new value. With the default 0.1, a right step takes
	/// settingValue from 0.5 to 0.6. The value is held within 0 to 1, as the slider is.
	/// </summary>
	private void UpdateValue(int factor)
	{
		myIncrement(factor * incrementAmount);
		settingValue = Mathf.Clamp01(settingValue + factor * incrementAmount);
		RefreshSlider();
	}

	public void IncUp()
	{
		OnKey(KeyCode.RightArrow);
	}

	public void IncDown()
	{
		OnKey(KeyCode.LeftArrow);
	}

	/// <summary>
	/// Here the slider is the source, and mySetValue receives the absolute value.
	/// </summary>
	public void SetValueFromSlider()
	{
		settingValue = slider.value;
		mySetValue(settingValue);
	}
}
