/*
 * Press runs the onPress callback when one is assigned.
 */
using System;
using UnityEngine;


public class OptionListButton : MonoBehaviour
{
	public UILabel description;
	public Action onPress;

	public void Press()
	{
		if (onPress != null)
		{
			onPress();
		}
	}
}
