// Stands in for NGUI's UIFont: a bitmap font asset (kept on a prefab) that labels draw their text with.
using UnityEngine;

public class UIFont : MonoBehaviour
{
	/// <summary>The size in pixels the font was made at.</summary>
	public int defaultSize = 16;
}
