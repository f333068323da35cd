/*
 * Switches its own GameObject off as soon as it wakes.
 */
using UnityEngine;

public class PlatformDiffedGameobject : MonoBehaviour
{
	private void Awake()
	{
		OnAwake();
	}

	private void OnAwake()
	{
		base.gameObject.SetActive(false);
	}
}
