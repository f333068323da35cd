/*
 * On wake, sets this object's LineRenderer vertices once: vertex i goes to target i's local
 * position.
 */
using UnityEngine;

public class RopeScript : MonoBehaviour
{
	private LineRenderer rope;

	public Transform[] targets;

	public bool staticRope;

	private void Awake()
	{
		this.rope = base.gameObject.GetComponent<LineRenderer>();
		for (int i = 0; i < this.targets.Length; i++)
		{
			this.rope.SetPosition(i, this.targets[i].localPosition);
		}
	}
}
