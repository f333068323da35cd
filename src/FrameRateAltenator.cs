/*
 * Pressing V switches vertical sync between off and once per frame and logs the new count; any
 * other vSyncCount value is left alone.
 */
using UnityEngine;


public class FrameRateAltenator : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.V) && QualitySettings.vSyncCount == 0)
		{
			QualitySettings.vSyncCount = 1;
			Debug.Log(QualitySettings.vSyncCount);
		}
		else if (Input.GetKeyDown(KeyCode.V) && QualitySettings.vSyncCount == 1)
		{
			QualitySettings.vSyncCount = 0;
			Debug.Log(QualitySettings.vSyncCount);
		}
	}
}
