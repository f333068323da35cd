/*
 * Keeps this object's Animator frozen until GameSystem raises its start-game event, then runs it
 * at normal speed.
 */
using UnityEngine;

public class WorldAnimationOnline : MonoBehaviour
{
	private NetView _netView;

	protected void Awake()
	{
		this._netView = base.GetComponent<NetView>();
	}

	protected void Start()
	{
		Animator anim = base.GetComponent<Animator>();
		anim.speed = 0f;
		GameSystem.Instance.OnStartGame += delegate
		{
			anim.speed = 1f;
		};
	}
}
