/*
 * Shows a splash label at most once per run, and also skips it when onlyShowOnce finds its text
 * already confirmed, or when beta-only and a given DLC is unowned; while shown, the main menu is
 * disabled until Confirm hides it and passes control on.
 */
using UnityEngine;

public class BetaSplashMessage : MonoBehaviour {

	public bool onlyShowOnce;

	public bool betaPlayersOnly;

	public bool skip;

	private static bool _runOnce;

	[Multiline]
	public string drmFreeMessage;

	protected void Start () {
		GetComponent<UILabel> ().text = drmFreeMessage;

		if (onlyShowOnce) {
			int textHash = GetComponent<UILabel> ().text.GetHashCode ();
			// Confirm stores this hash, so editing the message makes it differ and show again; -1
			// is the default when nothing is stored.
			int lastSplashHash = PlayerPrefs.GetInt ("LastSplashMessage", -1);
			if (textHash == lastSplashHash) {
				_runOnce = true;
			}
		}

		if (betaPlayersOnly && !PlatformUtils.IsDLCOwned (324480)) {
			_runOnce = true;
		}

		if (_runOnce || skip) {
			Confirm ();
		}else{
			_runOnce = true;
			MainMenuController.Instance.SetMainMenuEnabled (false);
			UICamera.selectedObject = GetComponentInChildren<UIButton> ().gameObject;
		}
	}

	public void Confirm(){
		gameObject.SetActive (false);
		InitialProfile.PassControl ();
		int textHash = GetComponent<UILabel> ().text.GetHashCode ();
		PlayerPrefs.SetInt ("LastSplashMessage", textHash);
	}
}
