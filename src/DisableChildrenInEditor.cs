/*
 * On Awake, activates the direct children in play mode, and in edit mode only when showForEditing
 * is set.
 */
using UnityEngine;


[ExecuteInEditMode]
public class DisableChildrenInEditor : MonoBehaviour
{
	public bool showForEditing = false;

	protected void Awake()
	{
		foreach (Transform t in transform)
		{
			t.gameObject.SetActive( Application.isPlaying || showForEditing );
		}
	}
}
