// Not part of NGUI: the stand-in's view of "what a player would see", for the start's `screen` command and the
// tests. VisibleLabels walks the scene depth-first (roots in creation order, children in order) and yields the text
// of every label that is active in the hierarchy, enabled, not empty and not fully transparent (its final alpha:
// its own alpha times the alphas of the widgets and panels above it), without markup. SelectedButton names the
// selected object and the text of its first such label.
using System.Collections.Generic;
using UnityEngine;

public static class NGUIScreen
{
	public static IEnumerable<string> VisibleLabels()
	{
		List<string> texts = new List<string>();
		foreach (GameObject root in Engine.Roots())
		{
			Collect(root.transform, texts, false);
		}
		return texts;
	}

	/// <summary>"name: label text" of the selected object ("name" when it shows no text); null when nothing (visible)
	/// is selected.</summary>
	public static string SelectedButton()
	{
		GameObject sel = UICamera.selectedObject;
		if (sel == null || !sel.activeInHierarchy) return null;
		List<string> texts = new List<string>();
		Collect(sel.transform, texts, true);
		return texts.Count > 0 ? sel.name + ": " + texts[0] : sel.name;
	}

	/// <summary>Whether a player can read the label now.</summary>
	public static bool IsVisible(UILabel label)
	{
		return label != null && label.isVisible && !string.IsNullOrEmpty(label.visibleText);
	}

	private static bool Collect(Transform t, List<string> texts, bool firstOnly)
	{
		if (!t.gameObject.activeInHierarchy) return false;
		foreach (UILabel label in t.GetComponents<UILabel>())
		{
			if (!IsVisible(label)) continue;
			texts.Add(label.visibleText);
			if (firstOnly) return true;
		}
		for (int i = 0; i < t.childCount; i++)
		{
			if (Collect(t.GetChild(i), texts, firstOnly) && firstOnly) return true;
		}
		return false;
	}
}
