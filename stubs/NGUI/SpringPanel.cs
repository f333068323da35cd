// Stands in for NGUI's SpringPanel: eases a panel (and its clip offset, the other way) towards a target local
// position, faster with a higher strength, then stops and calls onFinished.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	/// <summary>Starts (or retargets) the spring on the panel's object.</summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}

	protected void Update()
	{
		float dt = Time.deltaTime;
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * dt));
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done) after = target;
		Vector3 offset = after - before;
		transform.localPosition = after;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) panel.clipOffset = new Vector2(panel.clipOffset.x - offset.x, panel.clipOffset.y - offset.y);
		UIScrollView sv = GetComponent<UIScrollView>();
		if (sv != null) sv.UpdateScrollbars();
		if (done)
		{
			enabled = false;
			if (onFinished != null) onFinished();
		}
	}
}
