/*
 * Quits the application, calling Application.Quit three times in a row.
 */
using UnityEngine;

public class ExitGame : MonoBehaviour {
	public void Exit() {
        Application.Quit();
        Application.Quit();
        Application.Quit();
	}
}
