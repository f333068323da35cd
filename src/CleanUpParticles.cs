/*
 * Returns this object to the pool once its child particle systems should be done. Each time the
 * object is enabled, it waits for the longest start delay plus start lifetime among them, then
 * half a second more.
 */
using System.Collections;
using UnityEngine;


public class CleanUpParticles : MonoBehaviour
{
	private ParticleSystem[] _particleSystems;
	protected void Awake()
	{
		_particleSystems = GetComponentsInChildren<ParticleSystem>();
	}

	protected void OnEnable()
	{
		StartCoroutine( CleanUp() );
	}

	private IEnumerator CleanUp()
	{
		float duration = 0;
		foreach (ParticleSystem system in _particleSystems)
		{
			// With one system at lifetime 2 and delay 1 and another at lifetime 2.5 and no delay,
			// duration is 3, so the wait is 3.5 seconds.
			duration = Mathf.Max( duration, system.startLifetime + system.startDelay );
		}

		yield return new WaitForSeconds( duration + 0.5f );
		ObjectPool.Repool( gameObject );
	}
}
