using System;
using UnityEngine;

/// <summary>
/// A colour as hue, saturation, brightness and alpha, each from 0 to 1.
/// </summary>
public struct HSBColor
{
	public float h;
	public float s;
	public float b;
	public float a;

	public HSBColor(float h, float s, float b, float a)
	{
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = a;
	}

	/// <summary>
	/// The hue goes round the colour wheel: 0 red, 1/3 green, 2/3 blue, and 1 is red again.
	/// </summary>
	public Color ToColor()
	{
		float hue = h - MathF.Floor(h);
		float sat = Math.Clamp(s, 0f, 1f);
		float bri = Math.Clamp(b, 0f, 1f);

		float sector = hue * 6f;
		int i = (int)MathF.Floor(sector) % 6;
		float f = sector - MathF.Floor(sector);
		float p = bri * (1f - sat);
		float q = bri * (1f - sat * f);
		float t = bri * (1f - sat * (1f - f));

		switch (i)
		{
			case 0:
				return new Color(bri, t, p, a);
			case 1:
				return new Color(q, bri, p, a);
			case 2:
				return new Color(p, bri, t, a);
			case 3:
				return new Color(p, q, bri, a);
			case 4:
				return new Color(t, p, bri, a);
			default:
				return new Color(bri, p, q, a);
		}
	}
}
