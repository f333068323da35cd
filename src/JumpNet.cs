/*
 * Plays the parent object's Animation whenever any collider enters this trigger.
 */
using UnityEngine;

public class JumpNet : MonoBehaviour
{
	private Animation anim;

	private void Start()
	{
		this.anim = base.transform.parent.GetComponent<Animation>();
	}

	private void OnTriggerEnter()
	{
		this.anim.Play();
	}
}
