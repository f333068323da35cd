// Stands in for NGUI's UIWidget: a rectangle of width x height pixels placed by its pivot at the transform's
// position, with a colour (whose alpha is the widget's alpha), a draw depth and the anchors of UIRect.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;

	public int minWidth = 2;
	public int minHeight = 2;

	public Color color
	{
		get { return mColor; }
		set
		{
			if (mColor != value)
			{
				mColor = value;
				MarkAsChanged();
			}
		}
	}

	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			if (mColor.a != value)
			{
				mColor.a = value;
				MarkAsChanged();
			}
		}
	}

	public int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth != value)
			{
				mDepth = value;
				MarkAsChanged();
			}
		}
	}

	/// <summary>Changing the pivot keeps the widget where it is on screen.</summary>
	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			Vector3 before = worldCorners[0];
			mPivot = value;
			Vector3 after = worldCorners[0];
			Vector3 pos = transform.position;
			pos.x += before.x - after.x;
			pos.y += before.y - after.y;
			transform.position = pos;
			MarkAsChanged();
		}
	}

	/// <summary>Where the pivot sits in the rect: (0,0) bottom-left, (1,1) top-right.</summary>
	public Vector2 pivotOffset
	{
		get { return GetPivotOffset(mPivot); }
	}

	public static Vector2 GetPivotOffset(Pivot p)
	{
		float x = p == Pivot.TopLeft || p == Pivot.Left || p == Pivot.BottomLeft ? 0f : (p == Pivot.TopRight || p == Pivot.Right || p == Pivot.BottomRight ? 1f : 0.5f);
		float y = p == Pivot.BottomLeft || p == Pivot.Bottom || p == Pivot.BottomRight ? 0f : (p == Pivot.TopLeft || p == Pivot.Top || p == Pivot.TopRight ? 1f : 0.5f);
		return new Vector2(x, y);
	}

	/// <summary>The width in pixels. Set on an anchored widget, the anchors' offsets follow so the size sticks.</summary>
	public int width
	{
		get { return mWidth; }
		set { SetDimensions(value, mHeight); }
	}

	public int height
	{
		get { return mHeight; }
		set { SetDimensions(mWidth, value); }
	}

	public float aspectRatio
	{
		get { return mHeight == 0 ? 0f : (float)mWidth / mHeight; }
	}

	/// <summary>Resizes around the pivot.</summary>
	public void SetDimensions(int w, int h)
	{
		w = Mathf.Max(w, minWidth);
		h = Mathf.Max(h, minHeight);
		if (w == mWidth && h == mHeight) return;
		mWidth = w;
		mHeight = h;
		KeepRectInAnchors();
		MarkAsChanged();
	}

	/// <summary>Places the rect in its parent's space: (x, y) is the bottom-left corner.</summary>
	public void SetRect(float x, float y, float width, float height)
	{
		Vector2 po = pivotOffset;
		int w = Mathf.Max(Mathf.FloorToInt(width + 0.5f), minWidth);
		int h = Mathf.Max(Mathf.FloorToInt(height + 0.5f), minHeight);
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Floor(x + po.x * w + 0.5f);
		pos.y = Mathf.Floor(y + po.y * h + 0.5f);
		transform.localPosition = pos;
		mWidth = w;
		mHeight = h;
		KeepRectInAnchors();
		MarkAsChanged();
	}

	/// <summary>The rect's edges in the parent's space: left, bottom, right, top.</summary>
	private void ParentRect(out float left, out float bottom, out float right, out float top)
	{
		Vector2 po = pivotOffset;
		Vector3 pos = transform.localPosition;
		Vector3 scale = transform.localScale;
		float w = mWidth * scale.x;
		float h = mHeight * scale.y;
		left = pos.x - po.x * w;
		bottom = pos.y - po.y * h;
		right = left + w;
		top = bottom + h;
	}

	private void KeepRectInAnchors()
	{
		if (!isAnchored) return;
		ParentRect(out float l, out float b, out float r, out float t);
		KeepAnchorOffsets(l, b, r, t);
	}

	/// <summary>Corners in the widget's own space: bottom-left, top-left, top-right, bottom-right.</summary>
	public override Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth;
			float y0 = -po.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	/// <summary>Shown at all: active, enabled and not fully transparent.</summary>
	public bool isVisible
	{
		get { return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; }
	}

	/// <summary>The panel that draws this widget.</summary>
	public UIPanel panel
	{
		get { return NGUITools.FindInParents<UIPanel>(gameObject); }
	}

	/// <summary>In NGUI the widget is drawn anew after a change; the stand-in draws nothing.</summary>
	public virtual void MarkAsChanged()
	{
	}

	/// <summary>Lays the widget out again now (the game calls it after changing a label's text or anchors).</summary>
	public virtual void OnResize()
	{
		ResetAnchors();
		UpdateAnchors();
		MarkAsChanged();
	}

	protected override void OnAnchor()
	{
		ParentRect(out float lt, out float bt, out float rt, out float tt);
		Vector3 scale = transform.localScale;
		float sx = scale.x == 0f ? 1f : scale.x;
		float sy = scale.y == 0f ? 1f : scale.y;

		AnchoredEdges(ref lt, ref bt, ref rt, ref tt);

		// An edge anchored on one side only keeps the size and moves the rect.
		if (leftAnchor.target != null && rightAnchor.target == null) rt = lt + mWidth * sx;
		else if (rightAnchor.target != null && leftAnchor.target == null) lt = rt - mWidth * sx;
		if (bottomAnchor.target != null && topAnchor.target == null) tt = bt + mHeight * sy;
		else if (topAnchor.target != null && bottomAnchor.target == null) bt = tt - mHeight * sy;

		Vector2 po = pivotOffset;
		int w = Mathf.Max(Mathf.FloorToInt((rt - lt) / sx + 0.5f), minWidth);
		int h = Mathf.Max(Mathf.FloorToInt((tt - bt) / sy + 0.5f), minHeight);
		Vector3 pos = transform.localPosition;
		Vector3 newPos = new Vector3(Mathf.Lerp(lt, rt, po.x), Mathf.Lerp(bt, tt, po.y), pos.z);
		if ((newPos - pos).sqrMagnitude > 1e-6f) transform.localPosition = newPos;
		if (w != mWidth || h != mHeight)
		{
			mWidth = w;
			mHeight = h;
			MarkAsChanged();
		}
	}
}
