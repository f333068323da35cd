// Stand-in for GameAnalytics' GA_GameObjectManager: only its static onQuit, raised when the
// application quits (from a kept-alive "GA" object's OnApplicationQuit, created once something
// listens). The game logs its session summary there.
using System;
using UnityEngine;

public class GA_GameObjectManager : MonoBehaviour
{
	private static Action _onQuit;

	private static GA_GameObjectManager _instance;

	private static bool _watching;

	public static event Action onQuit
	{
		add
		{
			_onQuit += value;
			EnsureInstance();
			if (!_watching)
			{
				// Engine.Reset (tests) destroys every object: the listener object comes back next frame.
				_watching = true;
				Engine.PreUpdate += EnsureInstance;
			}
		}
		remove
		{
			_onQuit -= value;
		}
	}

	private static void EnsureInstance()
	{
		if (_instance == null && _onQuit != null)
		{
			GameObject holder = new GameObject("GA");
			UnityEngine.Object.DontDestroyOnLoad(holder);
			holder.AddComponent<GA_GameObjectManager>();
		}
	}

	protected void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
		}
	}

	protected void OnApplicationQuit()
	{
		if (_instance == this && _onQuit != null)
		{
			_onQuit();
		}
	}

	protected void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}
}
