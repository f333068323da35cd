// Stands in for NGUI's UIRect: the base of widgets and panels. It holds the four edge anchors (a target transform,
// a relative point along the target's rect and an absolute pixel offset), lays the rect out from them, and computes
// the final alpha as the product of the alphas of this rect and the rects above it.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		[NonSerialized] public UIRect rect;
		[NonSerialized] private Transform mRectOf;

		public AnchorPoint()
		{
		}

		public AnchorPoint(float relative)
		{
			this.relative = relative;
		}

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			Set(relative, absolute);
		}

		/// <summary>The UIRect on the target, looked up again whenever the target changes.</summary>
		internal UIRect TargetRect()
		{
			if (target == null)
			{
				rect = null;
				mRectOf = null;
				return null;
			}
			if (mRectOf != target || rect == null)
			{
				mRectOf = target;
				rect = target.GetComponent<UIRect>();
			}
			return rect;
		}

		internal void Forget()
		{
			rect = null;
			mRectOf = null;
		}

		/// <summary>The target's four sides (left, top, right, bottom) in the space of relativeTo (world when null).</summary>
		internal Vector3[] TargetSides(Transform relativeTo)
		{
			UIRect r = TargetRect();
			if (r != null) return r.GetSides(relativeTo);
			Vector3 p = target.position;
			if (relativeTo != null) p = relativeTo.InverseTransformPoint(p);
			return new[] { p, p, p, p };
		}
	}

	public enum AnchorUpdate
	{
		OnEnable,
		OnUpdate,
		OnStart
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);
	public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

	private static readonly List<UIRect> sEnabled = new List<UIRect>();

	private static int sPass;
	private static int sFramePass;
	private static int sFramePassFrame = -1;

	[NonSerialized] private int mAnchorPass;
	[NonSerialized] private bool mStarted;

	public GameObject cachedGameObject
	{
		get { return gameObject; }
	}

	public Transform cachedTransform
	{
		get { return transform; }
	}

	public abstract float alpha { get; set; }

	/// <summary>This rect's alpha times the alphas of the rects above it.</summary>
	public float finalAlpha
	{
		get { return CalculateFinalAlpha(); }
	}

	public virtual float CalculateFinalAlpha()
	{
		UIRect p = parent;
		return p != null ? alpha * p.CalculateFinalAlpha() : alpha;
	}

	/// <summary>The nearest UIRect above this one in the hierarchy.</summary>
	public UIRect parent
	{
		get
		{
			Transform t = transform.parent;
			return t != null ? NGUITools.FindInParents<UIRect>(t) : null;
		}
	}

	public abstract Vector3[] localCorners { get; }

	/// <summary>The local corners in world space.</summary>
	public Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			for (int i = 0; i < 4; i++) c[i] = transform.TransformPoint(c[i]);
			return c;
		}
	}

	public bool isAnchoredHorizontally
	{
		get { return leftAnchor.target != null || rightAnchor.target != null; }
	}

	public bool isAnchoredVertically
	{
		get { return bottomAnchor.target != null || topAnchor.target != null; }
	}

	public bool isAnchored
	{
		get { return isAnchoredHorizontally || isAnchoredVertically; }
	}

	public bool isFullyAnchored
	{
		get { return leftAnchor.target != null && rightAnchor.target != null && bottomAnchor.target != null && topAnchor.target != null; }
	}

	/// <summary>The middles of the left, top, right and bottom edges, in the space of relativeTo (world when null).</summary>
	public virtual Vector3[] GetSides(Transform relativeTo)
	{
		Vector3[] c = worldCorners;
		Vector3[] sides =
		{
			(c[0] + c[1]) * 0.5f,
			(c[1] + c[2]) * 0.5f,
			(c[2] + c[3]) * 0.5f,
			(c[0] + c[3]) * 0.5f
		};
		if (relativeTo != null)
		{
			for (int i = 0; i < 4; i++) sides[i] = relativeTo.InverseTransformPoint(sides[i]);
		}
		return sides;
	}

	/// <summary>Anchors all four edges to t, keeping their relative points and offsets, and lays the rect out.</summary>
	public void SetAnchor(Transform t)
	{
		leftAnchor.target = t;
		rightAnchor.target = t;
		bottomAnchor.target = t;
		topAnchor.target = t;
		ResetAnchors();
		UpdateAnchors();
	}

	public void SetAnchor(GameObject go)
	{
		SetAnchor(go != null ? go.transform : null);
	}

	/// <summary>Looks the anchor targets' rects up again (after the targets were changed).</summary>
	public void ResetAnchors()
	{
		leftAnchor.Forget();
		rightAnchor.Forget();
		bottomAnchor.Forget();
		topAnchor.Forget();
	}

	/// <summary>Lays the rect out from its anchors now (after the rects it is anchored to).</summary>
	public void UpdateAnchors()
	{
		if (isAnchored) UpdateAnchorsNow(++sPass);
	}

	/// <summary>Lays out again every enabled anchored rect (after the screen layout changed).</summary>
	public static void UpdateOnResizeRects()
	{
		int pass = ++sPass;
		foreach (UIRect r in sEnabled.ToArray())
		{
			if (r != null && r.isAnchored && r.mAnchorPass != pass) r.UpdateAnchorsNow(pass);
		}
	}

	/// <summary>Anchors this rect once per frame, after the rects it is anchored to.</summary>
	internal void UpdateAnchorsOncePerFrame()
	{
		if (sFramePassFrame != Time.frameCount)
		{
			sFramePassFrame = Time.frameCount;
			sFramePass = ++sPass;
		}
		if (mAnchorPass == sFramePass || !isAnchored) return;
		UpdateAnchorsNow(sFramePass);
	}

	// Each layout pass has a number; a rect is laid out once in a pass, the rects it follows first.
	private void UpdateAnchorsNow(int pass)
	{
		mAnchorPass = pass;
		UpdateTarget(leftAnchor, pass);
		UpdateTarget(rightAnchor, pass);
		UpdateTarget(bottomAnchor, pass);
		UpdateTarget(topAnchor, pass);
		OnAnchor();
	}

	private void UpdateTarget(AnchorPoint a, int pass)
	{
		if (a.target == null) return;
		UIRect r = a.TargetRect();
		if (r != null && r != this && r.mAnchorPass != pass && r.isAnchored) r.UpdateAnchorsNow(pass);
	}

	/// <summary>Sets this rect from the anchors.</summary>
	protected abstract void OnAnchor();

	/// <summary>The position along the anchor target's sides that an edge follows, in the space of relativeTo.</summary>
	protected static float AnchorValue(AnchorPoint a, Transform relativeTo, bool horizontal)
	{
		Vector3[] sides = a.TargetSides(relativeTo);
		float v = horizontal ? Mathf.Lerp(sides[0].x, sides[2].x, a.relative) : Mathf.Lerp(sides[3].y, sides[1].y, a.relative);
		return v + a.absolute;
	}

	/// <summary>Sets each anchored edge (left, bottom, right, top, in the parent's space) to where its anchor puts it; an
	/// edge without an anchor keeps its value.</summary>
	protected void AnchoredEdges(ref float left, ref float bottom, ref float right, ref float top)
	{
		Transform p = transform.parent;
		if (leftAnchor.target != null) left = AnchorValue(leftAnchor, p, true);
		if (rightAnchor.target != null) right = AnchorValue(rightAnchor, p, true);
		if (bottomAnchor.target != null) bottom = AnchorValue(bottomAnchor, p, false);
		if (topAnchor.target != null) top = AnchorValue(topAnchor, p, false);
	}

	/// <summary>After the rect was moved or resized by hand, the anchored edges' offsets are set to keep it there.</summary>
	protected void KeepAnchorOffsets(float left, float bottom, float right, float top)
	{
		Transform p = transform.parent;
		if (leftAnchor.target != null) leftAnchor.absolute = Mathf.FloorToInt(left - (AnchorValue(leftAnchor, p, true) - leftAnchor.absolute) + 0.5f);
		if (rightAnchor.target != null) rightAnchor.absolute = Mathf.FloorToInt(right - (AnchorValue(rightAnchor, p, true) - rightAnchor.absolute) + 0.5f);
		if (bottomAnchor.target != null) bottomAnchor.absolute = Mathf.FloorToInt(bottom - (AnchorValue(bottomAnchor, p, false) - bottomAnchor.absolute) + 0.5f);
		if (topAnchor.target != null) topAnchor.absolute = Mathf.FloorToInt(top - (AnchorValue(topAnchor, p, false) - topAnchor.absolute) + 0.5f);
	}

	protected virtual void OnEnable()
	{
		if (!sEnabled.Contains(this)) sEnabled.Add(this);
		if (mStarted && updateAnchors == AnchorUpdate.OnEnable) UpdateAnchors();
	}

	protected virtual void OnDisable()
	{
		sEnabled.Remove(this);
	}

	protected virtual void Start()
	{
		mStarted = true;
		UpdateAnchors();
	}

	protected virtual void Update()
	{
		if (updateAnchors == AnchorUpdate.OnUpdate) UpdateAnchorsOncePerFrame();
	}
}
