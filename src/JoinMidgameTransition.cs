using System.Collections;
using UnityEngine;

/// <summary>
/// The cut GameSystem plays when spectators join a running match (time is stopped meanwhile, so
/// it runs on real time): StartTransition covers the screens, WaitingForPlayers holds while the
/// joiners are given slots and spawned, and AddNewPlayers uncovers the new layout. The cover is
/// this object's widget (a full-screen sprite), kept active at alpha 0 between transitions.
/// </summary>
public class JoinMidgameTransition : MonoBehaviour
{
	private const float FadeTime = 0.5f;
	/// <summary>
	/// Real seconds to wait for the joiners before uncovering anyway.
	/// </summary>
	private const float WaitForPlayersTimeout = 5f;

	public static JoinMidgameTransition Instance { get; private set; }

	/// <summary>
	/// From StartTransition until AddNewPlayers has uncovered the screens.
	/// </summary>
	public bool IsTransitioning { get; private set; }
	/// <summary>
	/// While the cover is coming down; new players are connected once it is down.
	/// </summary>
	public bool Starting { get; private set; }
	/// <summary>
	/// Set once the screens are covered; GameSystem clears it when nobody is left to join.
	/// </summary>
	public bool WaitingForPlayers { get; set; }

	private UIWidget _cover;
	private int _transition;

	protected void Awake()
	{
		Instance = this;
		_cover = GetComponent<UIWidget>();
		SetCover(0f);
	}

	protected void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public Coroutine StartTransition()
	{
		IsTransitioning = true;
		Starting = true;
		return StartCoroutine(Cover(++_transition));
	}

	/// <summary>
	/// Ends when the screens are covered, which is what StartTransition's caller waits for.
	/// </summary>
	private IEnumerator Cover(int transition)
	{
		yield return StartCoroutine(Fade(0f, 1f));
		Starting = false;
		WaitingForPlayers = true;
		JoinMidgameBanner.Update();
		StartCoroutine(StopWaitingAfterTimeout(transition));
	}

	/// <summary>
	/// GameSystem's own timeout counts game time, which is stopped during the transition, so the
	/// wait for joiners also ends after WaitForPlayersTimeout real seconds.
	/// </summary>
	private IEnumerator StopWaitingAfterTimeout(int transition)
	{
		float timeout = Time.realtimeSinceStartup + WaitForPlayersTimeout;
		while (WaitingForPlayers && transition == _transition && Time.realtimeSinceStartup < timeout)
		{
			yield return null;
		}
		if (transition == _transition)
		{
			WaitingForPlayers = false;
		}
	}

	public Coroutine AddNewPlayers()
	{
		return StartCoroutine(Uncover());
	}

	private IEnumerator Uncover()
	{
		WaitingForPlayers = false;
		JoinMidgameBanner.Update();
		yield return StartCoroutine(Fade(1f, 0f));
		IsTransitioning = false;
		JoinMidgameBanner.Update();
	}

	private IEnumerator Fade(float from, float to)
	{
		float start = Time.realtimeSinceStartup;
		float t = 0f;
		while (t < 1f)
		{
			SetCover(Mathf.Lerp(from, to, t));
			yield return null;
			t = (Time.realtimeSinceStartup - start) / FadeTime;
		}
		SetCover(to);
	}

	private void SetCover(float alpha)
	{
		if (_cover != null)
		{
			_cover.alpha = alpha;
		}
	}
}
