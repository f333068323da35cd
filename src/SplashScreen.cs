/*
 * Shows the splash for three seconds between fades, records SeenSplash in PlayerPrefs, then loads
 * the next scene by build index. Any key skips ahead, but only once SeenSplash has been saved on
 * this or an earlier run.
 */
using System.Collections;
using UnityEngine;


public class SplashScreen : MonoBehaviour
{
	public static bool InitialisingData = false;

	public static SplashScreen Instance
	{
		get; private set;
	}

	private void Awake()
	{
		Instance = this;
	}
	

	private IEnumerator Start()
	{
		ScreenFader.Instance.FadeIn();
		yield return new WaitForSeconds(3);
		ScreenFader.Instance.FadeOut();

		PlayerPrefs.SetInt(CustomPlayerPrefs.Setting.SeenSplash.ToString(), 1);
		PlayerPrefs.Save();

		yield return new WaitForSeconds(1);
		Application.LoadLevel(Application.loadedLevel + 1);
	}

	private void Update()
	{
		if (Input.anyKey && PlayerPrefs.GetInt(CustomPlayerPrefs.Setting.SeenSplash.ToString(), 0) == 1)
		{
			Application.LoadLevel(Application.loadedLevel + 1);
		}
	}
}
