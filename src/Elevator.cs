/*
 * Runs a loop of moving elevator platforms. Awake works out the stop positions, spawns enough
 * platform copies to cover one full trip, and starts a loop that launches a platform every
 * delayBetweenPlatforms seconds. Each launch runs SingleElevator, which chains MoveTo and Pause
 * steps: the platform rises into view, waits, climbs to the top (optionally stopping midway),
 * waits, then slides back and out. Motion comes from setting the rigidbody velocity on each
 * physics step, and _offset shifts every target from the platform root to the rigidbody's parent.
 */
using System.Collections;
using Pathfinding;
using UnityEngine;

public class Elevator : MonoBehaviour
{
	public GameObject elevatorPlatform;
	public float delayBetweenPlatforms;
	public float height;
	public float appearHeight;
	public float retractDist;
	public TweenConfig appearConfig;
	public TweenConfig moveConfig;
	public TweenConfig disappearConfig;
	public bool useExtraStop;
	public float extraStopHeight;
	public float extraStopWait;

	private Transform[] _platforms;
	private GoTweenChain[] _platformChains;
	private int _currentPlatform;

	private Vector3 _appearPos;
	private Vector3 _extraStopPos;
	private Vector3 _bottomPos;
	private Vector3 _endValue;
	private Vector3 _disappearPos;
	private Vector3 _offset;

	protected void Awake()
	{
		// Time for one platform's whole trip plus a small margin; the extra stop adds a second
		// climb and its wait.
		float cycleDuration = appearConfig.duration+appearConfig.delay + moveConfig.duration+moveConfig.delay + disappearConfig.duration+disappearConfig.delay + .1f;
		if (useExtraStop)
		{
			cycleDuration += moveConfig.duration + extraStopWait;
		}
		// Spawns enough platforms that none is relaunched before its trip ends; a 7 s trip with 2
		// s spacing gives ceil(3.5) = 4 platforms.
		int platformNum = Mathf.CeilToInt(cycleDuration / delayBetweenPlatforms);
		_platforms = new Transform[platformNum];

		// The appear point lies appearHeight below the bottom stop along the elevator's own down
		// axis; the elevator's own position is the top stop.
		_appearPos = transform.position - transform.up * (height + appearHeight);
		_extraStopPos = transform.position - transform.up * extraStopHeight;
		_bottomPos = transform.position - transform.up * height;
		_endValue = transform.position;
		// The retract target lies retractDist behind the top stop, along the local back direction.
		_disappearPos = transform.position - transform.forward * retractDist;

		for (int i = 0; i < platformNum; i++)
		{
			var platform = (GameObject)Instantiate(elevatorPlatform, _appearPos, transform.rotation);
			_platforms[i] = platform.transform;
			platform.transform.parent = transform;
			// The offset is recomputed for each copy, and the last value is used for every
			// platform.
			_offset = platform.GetComponentInChildren<Rigidbody>().transform.parent.position - platform.transform.position;
		}

		StartCoroutine(ElevatorCoroutine());
	}

	protected void OnDrawGizmos()
	{
		// The gizmo draws the platform's collider box at the top, the bottom and, if enabled, the
		// extra stop.
		var collider = elevatorPlatform.GetComponentInChildren<BoxCollider>() ?? elevatorPlatform.transform.GetChild(0).GetComponent<BoxCollider>();
		if (collider == null)
		{
			return;
		}

		// Draw corners
		Vector3 size = transform.rotation * collider.size;
		Vector3 center = transform.TransformVector(collider.center);
		Gizmos.DrawWireCube(transform.position + center, size);
		Gizmos.DrawWireCube(transform.position - transform.up * height + center, size);
		if (useExtraStop)
		{
			Gizmos.DrawWireCube(transform.position - transform.up * extraStopHeight + center, size);
		}
	}

	protected void OnDestroy()
	{
		if (_platformChains == null) return;

		foreach (var chain in _platformChains)
		{
			chain.destroy();
		}
		_platformChains = null;
	}

	private IEnumerator ElevatorCoroutine()
	{
		while (true)
		{
			// Cycles through the platforms in order, so with 4 the indices go 0, 1, 2, 3, 0;
			// several trips run at the same time.
			StartCoroutine(SingleElevator(_currentPlatform++));
			_currentPlatform %= _platforms.Length;
			yield return new WaitForSeconds(delayBetweenPlatforms);
		}
	}

	private IEnumerator SingleElevator(int platform)
	{
		Rigidbody rigid = _platforms[platform].GetComponentInChildren<Rigidbody>();

		// Opening
		yield return StartCoroutine(MoveTo(rigid, _appearPos, _bottomPos, appearConfig.duration,appearConfig.easeType));

		yield return StartCoroutine(Pause(rigid, moveConfig.delay));

		// Stopping for random encounter or for safety
		if (useExtraStop)
		{
			yield return StartCoroutine(MoveTo(rigid, _bottomPos, _extraStopPos, moveConfig.duration, moveConfig.easeType));
			yield return StartCoroutine(Pause(rigid, extraStopWait));
			yield return StartCoroutine(MoveTo(rigid, _extraStopPos, _endValue, moveConfig.duration, moveConfig.easeType));
			yield return StartCoroutine(Pause(rigid, disappearConfig.delay));
		}
		else
		{
			// Opening stop to final start
			yield return StartCoroutine(MoveTo(rigid, _bottomPos, _endValue, moveConfig.duration, moveConfig.easeType));

			yield return StartCoroutine(Pause(rigid, disappearConfig.delay));
		}

		// Retracting
		yield return StartCoroutine(MoveTo(rigid, _endValue, _disappearPos, disappearConfig.duration, disappearConfig.easeType));
	}

	private IEnumerator Pause(Rigidbody rigid, float delay)
	{
		// Pause
		float t = 0;
		while (t < delay)
		{
			// Zeroing the velocity every frame holds the platform still for the whole wait.
			rigid.velocity = Vector3.zero;

			yield return null;
			t += Time.deltaTime;
		}
	}

	private IEnumerator MoveTo(Rigidbody rigid, Vector3 start, Vector3 end, float duration, GoEaseType easeType)
	{
		// Eek
		rigid.transform.position = start + _offset;

		float t = 0;
		while (t < duration)
		{
			yield return new WaitForFixedUpdate();

			// Eases toward the point one physics step ahead, so the velocity set below brings the
			// body there by the next step.
			float amt = GoTweenUtils.easeFunctionForType(easeType)(t+Time.fixedDeltaTime, 0, 1, duration);

			Vector3 targetPos = Vector3.Lerp(start, end, amt) + _offset;

			rigid.velocity = (targetPos - rigid.transform.position) / Time.fixedDeltaTime;

			t += Time.fixedDeltaTime;
		}

		// Stops the body and snaps it onto the end, which removes any drift left by the per-step
		// velocities.
		rigid.velocity = Vector3.zero;
		rigid.transform.position = end + _offset;
	}
}
