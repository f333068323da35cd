/*
 * Plays one particle effect each time a collider enters or leaves this trigger, placed under the
 * collider horizontally but at this object's height.
 */
using UnityEngine;

public class WaterSplash : MonoBehaviour
{
	public ParticleSystem effects;

	private Transform effectPos;

	private void Awake()
	{
		this.effectPos = this.effects.gameObject.transform;
	}

	private void OnTriggerEnter(Collider col)
	{
		this.PlaySplash(col);
	}

	private void OnTriggerExit(Collider col)
	{
		this.PlaySplash(col);
	}

	private void PlaySplash(Collider col)
	{
		Vector3 position = col.transform.position;
		position.y = base.transform.position.y;
		this.effectPos.position = position;
		this.effects.Play();
	}
}
