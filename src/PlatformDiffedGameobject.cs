using UnityEngine;

public class PlatformDiffedGameobject : MonoBehaviour
{
	private void OnAwake()
	{
		base.gameObject.SetActive(false);
	}
}
