// Stands in for a map object's animation clip (art the scene file would hold): moves the object to and fro between
// two points, eased at the ends, at the speed of its Animator, which WorldAnimationOnline keeps at 0 until the match
// starts. A moving platform on it works out its own velocity to carry its riders.
using UnityEngine;

public class MapClip : MonoBehaviour
{
	public Vector3 from;
	public Vector3 to;
	/// <summary>Seconds for the way there and back.</summary>
	public float period = 8f;

	private Animator _animator;
	private float _time;

	protected void Awake()
	{
		_animator = GetComponent<Animator>();
		transform.position = from;
	}

	protected void Update()
	{
		_time += Time.deltaTime * (_animator != null ? _animator.speed : 1f);
		float along = Mathf.PingPong(_time * 2f / period, 1f);
		transform.position = Vector3.Lerp(from, to, Mathf.SmoothStep(0f, 1f, along));
	}
}
