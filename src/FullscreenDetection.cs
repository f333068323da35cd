/*
 * Keeps one persistent component that polls Screen.fullScreen once a second and, whenever the
 * application regains focus, reapplies the fullscreen state last polled before focus was lost.
 * EnsureInstance creates it on demand, and Awake removes the component from any later copy so only
 * the first survives scene loads.
 */
using System.Collections;
using UnityEngine;

public class FullscreenDetection : MonoBehaviour
{
    private bool _isFullscreen;
    private bool _resumeValue;

    private static FullscreenDetection _instance = null;
    public static void EnsureInstance()
    {
        if (_instance == null)
        {
            // create new GameObject on fly
            _instance = new GameObject("Fullscreen Detection").AddComponent<FullscreenDetection>();
        }
    }

    protected void Awake()
    {
        if (_instance != null)
        {
            Destroy(this); // delete component
            return; // Exit Awake method
        }

        DontDestroyOnLoad(gameObject);
        _instance = this; // This is the first instance so make it the Singleton

        _resumeValue = Screen.fullScreen;
        StartCoroutine(Monitor());
    }

    protected void Start()
    {
        _resumeValue = Screen.fullScreen;
    }

    protected void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            // Uses the polled value rather than reading Screen.fullScreen now, so the state saved
            // can be up to a second old.
            _resumeValue = _isFullscreen;
        }
        else
        {
            Screen.fullScreen = _resumeValue;
        }
    }

    private IEnumerator Monitor()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            _isFullscreen = Screen.fullScreen;
        }
    }
}
