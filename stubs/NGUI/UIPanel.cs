// Stands in for NGUI's UIPanel: the rect that draws the widgets under it, with an alpha that multiplies theirs, a
// depth among panels, and an optional clip region (baseClipRegion: centre x, y and size z, w, moved by clipOffset)
// that scroll views move. An unclipped panel covers the whole screen of its UIRoot.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	public static readonly List<UIPanel> list = new List<UIPanel>();

	[SerializeField] private float mAlpha = 1f;
	[SerializeField] private int mDepth;
	[SerializeField] private UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] private Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] private Vector2 mClipOffset = Vector2.zero;
	[SerializeField] private Vector2 mClipSoftness = new Vector2(4f, 4f);

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	public bool hasClipping
	{
		get { return mClipping == UIDrawCall.Clipping.SoftClip || mClipping == UIDrawCall.Clipping.TextureMask; }
	}

	/// <summary>Centre (x, y) and size (z, w) of the clip region in the panel's space, before clipOffset.</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	/// <summary>The clip region with the offset applied (centre x, y; size z, w).</summary>
	public Vector4 finalClipRegion
	{
		get
		{
			if (mClipping == UIDrawCall.Clipping.None)
			{
				Vector2 size = ScreenSize();
				Vector3 c = ScreenCentreInPanel();
				return new Vector4(c.x, c.y, size.x, size.y);
			}
			return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
		}
	}

	public float width
	{
		get { return finalClipRegion.z; }
	}

	public float height
	{
		get { return finalClipRegion.w; }
	}

	private UIRoot Root()
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		if (root == null && UIRoot.list.Count > 0) root = UIRoot.list[0];
		return root;
	}

	private Vector2 ScreenSize()
	{
		UIRoot root = Root();
		float h = root != null ? root.activeHeight : Screen.height;
		float w = Screen.height > 0 ? h * Screen.width / Screen.height : h;
		// The root's scale maps its pixels to the world; undo this panel's own share of it.
		if (root != null)
		{
			Vector3 rs = root.transform.lossyScale;
			Vector3 ps = transform.lossyScale;
			if (ps.x != 0f) w *= rs.x / ps.x;
			if (ps.y != 0f) h *= rs.y / ps.y;
		}
		return new Vector2(w, h);
	}

	private Vector3 ScreenCentreInPanel()
	{
		UIRoot root = Root();
		Vector3 world = root != null ? root.transform.position : transform.root.position;
		return transform.InverseTransformPoint(world);
	}

	public override Vector3[] localCorners
	{
		get
		{
			Vector4 r = finalClipRegion;
			float x0 = r.x - r.z * 0.5f;
			float y0 = r.y - r.w * 0.5f;
			float x1 = x0 + r.z;
			float y1 = y0 + r.w;
			return new[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	/// <summary>Redraws the panel's widgets now (after their layout changed).</summary>
	public void Refresh()
	{
		foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
		{
			if (w.panel == this && w.isAnchored) w.UpdateAnchors();
		}
	}

	/// <summary>An anchored clipped panel sets its clip region from the anchors.</summary>
	protected override void OnAnchor()
	{
		if (mClipping == UIDrawCall.Clipping.None) return;
		Vector3 pos = transform.localPosition;
		Vector4 r = finalClipRegion;
		float lt = pos.x + r.x - r.z * 0.5f;
		float rt = lt + r.z;
		float bt = pos.y + r.y - r.w * 0.5f;
		float tt = bt + r.w;
		AnchoredEdges(ref lt, ref bt, ref rt, ref tt);
		float w = Mathf.Max(rt - lt, 2f);
		float h = Mathf.Max(tt - bt, 2f);
		mClipRange = new Vector4((lt + rt) * 0.5f - pos.x - mClipOffset.x, (bt + tt) * 0.5f - pos.y - mClipOffset.y, w, h);
	}

	protected override void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		list.Remove(this);
		base.OnDisable();
	}
}
