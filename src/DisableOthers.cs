using UnityEngine;

/// <summary>
/// Something to speed up editing by just disabling a bunch of junk on start so you can get to working
/// </summary>
public class DisableOthers : MonoBehaviour
{
	public GameObject[] disableOnStart;

	protected void Start()
	{
		// Throws on a null array entry.
		foreach (GameObject go in disableOnStart)
		{
			go.SetActive(false);
		}
	}
}
