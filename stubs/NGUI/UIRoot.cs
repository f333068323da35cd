// Stands in for NGUI's UIRoot: the top of a UI hierarchy, which decides how many virtual pixels high the screen is
// (the screen's own height, kept between a minimum and maximum, or a fixed manual height), and scales itself so that
// this height spans 2 world units.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		Flexible,
		Constrained,
		ConstrainedOnMobiles
	}

	public static readonly List<UIRoot> list = new List<UIRoot>();

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	/// <summary>The screen's height in the UI's pixels.</summary>
	public int activeHeight
	{
		get
		{
			if (scalingStyle == Scaling.Flexible) return Mathf.Clamp(Screen.height, minimumHeight, maximumHeight);
			return manualHeight;
		}
	}

	protected void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
		transform.localScale = Vector3.one * (2f / activeHeight);
	}

	protected void OnDisable()
	{
		list.Remove(this);
	}
}
