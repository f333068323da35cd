// Stands in for the part of NGUI's UIDrawCall that scenes name: the kinds of panel clipping.
public static class UIDrawCall
{
	public enum Clipping
	{
		None,
		TextureMask,
		SoftClip,
		ConstrainButDontClip
	}
}
