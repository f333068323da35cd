using UnityEngine;

/// <summary>
/// Sits on a weapon's animator object. WeaponAnimator.Reload sets how many shells the reload
/// drops.
/// </summary>
public class ShellRelease : MonoBehaviour
{
	public int shellsToRelease;
}
