/*
 * On start, disables each listed button, greys its child label and turns off its key navigation if
 * it has one.
 */
using UnityEngine;


public class DisableButtons : MonoBehaviour
{
	public UIButton[] buttons;

	protected void Start()
	{
		foreach (UIButton b in buttons)
		{
			b.isEnabled = false;
			b.GetComponentInChildren<UILabel>().color = Color.gray;

			UIKeyNavigation nav = b.GetComponent<UIKeyNavigation>();
			if (nav != null)
			{
				nav.enabled = false;
			}
		}
	}
}
