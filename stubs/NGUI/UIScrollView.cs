// Stands in for NGUI's UIScrollView: scrolls the content of its clipped UIPanel (on the same object) by moving the
// panel's transform and shifting its clip offset the other way, so the view stays put while the content moves. A
// momentum (world units per 1/60 s) keeps moving it and fades out; the scroll bars show where the view is in the
// content.
using System;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom
	}

	public enum ShowCondition
	{
		Always,
		OnlyIfNeeded,
		WhenDragging
	}

	public Movement movement = Movement.Vertical;
	public Vector2 customMovement = new Vector2(1f, 0f);
	public float dampenStrength = 9f;
	public ShowCondition showScrollBars = ShowCondition.OnlyIfNeeded;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;

	/// <summary>The movement still to come, in world units per 1/60 s; it fades out by dampenStrength.</summary>
	[NonSerialized] public Vector3 currentMomentum = Vector3.zero;

	[NonSerialized] private bool mDragging;
	[NonSerialized] private bool mHaveStart;
	[NonSerialized] private Vector3 mStartPosition;
	[NonSerialized] private Vector2 mStartClipOffset;

	public UIPanel panel
	{
		get { return GetComponent<UIPanel>(); }
	}

	/// <summary>True while a pointer drags the content; the stand-in has no pointer.</summary>
	public bool isDragging
	{
		get { return mDragging; }
	}

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); }
	}

	protected void Awake()
	{
		RememberStart();
	}

	private void RememberStart()
	{
		if (mHaveStart) return;
		mHaveStart = true;
		mStartPosition = transform.localPosition;
		UIPanel p = panel;
		mStartClipOffset = p != null ? p.clipOffset : Vector2.zero;
	}

	/// <summary>Scrolls back to where the content started (its top) and stops.</summary>
	public void ResetPosition()
	{
		RememberStart();
		currentMomentum = Vector3.zero;
		transform.localPosition = mStartPosition;
		UIPanel p = panel;
		if (p != null) p.clipOffset = mStartClipOffset;
		UpdateScrollbars();
	}

	/// <summary>Moves the content by an offset in the panel's space.</summary>
	public void MoveRelative(Vector3 relative)
	{
		RememberStart();
		if (!canMoveHorizontally) relative.x = 0f;
		if (!canMoveVertically) relative.y = 0f;
		relative.z = 0f;
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null) p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
		UpdateScrollbars();
	}

	/// <summary>Moves the content by an offset in world space.</summary>
	public void MoveAbsolute(Vector3 absolute)
	{
		Vector3 a = transform.InverseTransformPoint(absolute);
		Vector3 b = transform.InverseTransformPoint(Vector3.zero);
		MoveRelative(a - b);
	}

	/// <summary>The content's bounds (the widgets under the panel) in the panel's space.</summary>
	private bool ContentBounds(out Vector2 min, out Vector2 max)
	{
		min = new Vector2(float.MaxValue, float.MaxValue);
		max = new Vector2(float.MinValue, float.MinValue);
		bool any = false;
		foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			foreach (Vector3 c in w.worldCorners)
			{
				Vector3 l = transform.InverseTransformPoint(c);
				min = Vector2.Min(min, new Vector2(l.x, l.y));
				max = Vector2.Max(max, new Vector2(l.x, l.y));
				any = true;
			}
		}
		return any;
	}

	/// <summary>Sets the scroll bars from where the view is in the content, and shows them as showScrollBars says.</summary>
	public void UpdateScrollbars()
	{
		UIPanel p = panel;
		if (p == null || (verticalScrollBar == null && horizontalScrollBar == null)) return;
		Vector4 clip = p.finalClipRegion;
		bool any = ContentBounds(out Vector2 min, out Vector2 max);
		UpdateBar(verticalScrollBar, any, min.y, max.y, clip.y - clip.w * 0.5f, clip.y + clip.w * 0.5f, true);
		UpdateBar(horizontalScrollBar, any, min.x, max.x, clip.x - clip.z * 0.5f, clip.x + clip.z * 0.5f, false);
	}

	private void UpdateBar(UIProgressBar bar, bool any, float contentMin, float contentMax, float viewMin, float viewMax, bool vertical)
	{
		if (bar == null) return;
		float contentSize = contentMax - contentMin;
		float viewSize = viewMax - viewMin;
		bool needed = any && contentSize > viewSize + 0.5f;
		float amount = 0f;
		if (needed)
		{
			// Vertical bars count from the top, horizontal ones from the left.
			amount = vertical ? (contentMax - viewMax) / (contentSize - viewSize) : (viewMin - contentMin) / (contentSize - viewSize);
		}
		bar.value = Mathf.Clamp01(amount);
		if (showScrollBars == ShowCondition.Always) bar.alpha = 1f;
		else if (showScrollBars == ShowCondition.OnlyIfNeeded) bar.alpha = needed ? 1f : 0f;
		else bar.alpha = mDragging && needed ? 1f : 0f;
	}

	protected void LateUpdate()
	{
		if (mDragging || currentMomentum.sqrMagnitude < 1e-10f) return;
		float dt = Time.deltaTime;
		MoveAbsolute(currentMomentum * (dt * 60f));
		currentMomentum *= Mathf.Exp(-dampenStrength * dt);
		if (currentMomentum.sqrMagnitude < 1e-10f) currentMomentum = Vector3.zero;
	}
}
