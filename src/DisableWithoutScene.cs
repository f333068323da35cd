/*
 * Deactivates this object on Awake when the requireLevel scene can't be loaded.
 */
using UnityEngine;


public class DisableWithoutScene : MonoBehaviour
{
	public string requireLevel;

	protected void Awake()
	{
		if (Application.CanStreamedLevelBeLoaded( requireLevel ) == false)
		{
			gameObject.SetActive( false );
		}
	}
}
