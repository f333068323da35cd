// Stands in for NGUI's UISprite: a widget that draws one named sprite of an atlas, possibly flipped and, for
// filled sprites, only a fillAmount (0..1) of it.
using UnityEngine;

public class UISprite : UIWidget
{
	public enum Flip
	{
		Nothing,
		Horizontally,
		Vertically,
		Both
	}

	[SerializeField] private string mSpriteName = "";
	[SerializeField] private float mFillAmount = 1f;
	[SerializeField] private Flip mFlip = Flip.Nothing;

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if (value == null) value = "";
			if (mSpriteName == value) return;
			mSpriteName = value;
			MarkAsChanged();
		}
	}

	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mFillAmount == v) return;
			mFillAmount = v;
			MarkAsChanged();
		}
	}

	public Flip flip
	{
		get { return mFlip; }
		set
		{
			if (mFlip == value) return;
			mFlip = value;
			MarkAsChanged();
		}
	}
}
