// Stands in for NGUI's UITexture: a widget that draws one whole texture.
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] private Texture mTexture;

	public Texture mainTexture
	{
		get { return mTexture; }
		set
		{
			if (mTexture == value) return;
			mTexture = value;
			MarkAsChanged();
		}
	}
}
