// Stand-in for GoKit's GoEaseType and GoTweenUtils.easeFunctionForType: the ease curves, as the
// usual (t, b, c, d) functions: time, start value, change, duration.
using System;
using UnityEngine;

public enum GoEaseType
{
	Linear,
	SineIn,
	SineOut,
	SineInOut,
	QuadIn,
	QuadOut,
	QuadInOut,
	CubicIn,
	CubicOut,
	CubicInOut,
	QuartIn,
	QuartOut,
	QuartInOut,
	QuintIn,
	QuintOut,
	QuintInOut,
	ExpoIn,
	ExpoOut,
	ExpoInOut,
	CircIn,
	CircOut,
	CircInOut,
	ElasticIn,
	ElasticOut,
	ElasticInOut,
	BackIn,
	BackOut,
	BackInOut,
	BounceIn,
	BounceOut,
	BounceInOut
}

public static class GoTweenUtils
{
	/// <summary>The curve as f(t, b, c, d): the value at time t of a change from b by c over duration d.</summary>
	public static Func<float, float, float, float, float> easeFunctionForType(GoEaseType easeType)
	{
		switch (easeType)
		{
			case GoEaseType.Linear: return (t, b, c, d) => c * t / d + b;
			case GoEaseType.SineIn: return (t, b, c, d) => -c * Mathf.Cos(t / d * (Mathf.PI / 2f)) + c + b;
			case GoEaseType.SineOut: return (t, b, c, d) => c * Mathf.Sin(t / d * (Mathf.PI / 2f)) + b;
			case GoEaseType.SineInOut: return (t, b, c, d) => -c / 2f * (Mathf.Cos(Mathf.PI * t / d) - 1f) + b;
			case GoEaseType.QuadIn: return (t, b, c, d) => c * Pow(t / d, 2) + b;
			case GoEaseType.QuadOut: return (t, b, c, d) => b + c - c * Pow(1f - t / d, 2);
			case GoEaseType.QuadInOut: return (t, b, c, d) => InOut(t, b, c, d, x => Pow(x, 2));
			case GoEaseType.CubicIn: return (t, b, c, d) => c * Pow(t / d, 3) + b;
			case GoEaseType.CubicOut: return (t, b, c, d) => b + c - c * Pow(1f - t / d, 3);
			case GoEaseType.CubicInOut: return (t, b, c, d) => InOut(t, b, c, d, x => Pow(x, 3));
			case GoEaseType.QuartIn: return (t, b, c, d) => c * Pow(t / d, 4) + b;
			case GoEaseType.QuartOut: return (t, b, c, d) => b + c - c * Pow(1f - t / d, 4);
			case GoEaseType.QuartInOut: return (t, b, c, d) => InOut(t, b, c, d, x => Pow(x, 4));
			case GoEaseType.QuintIn: return (t, b, c, d) => c * Pow(t / d, 5) + b;
			case GoEaseType.QuintOut: return (t, b, c, d) => b + c - c * Pow(1f - t / d, 5);
			case GoEaseType.QuintInOut: return (t, b, c, d) => InOut(t, b, c, d, x => Pow(x, 5));
			case GoEaseType.ExpoIn: return (t, b, c, d) => c * ExpoIn(t / d) + b;
			case GoEaseType.ExpoOut: return (t, b, c, d) => b + c - c * ExpoIn(1f - t / d);
			case GoEaseType.ExpoInOut: return (t, b, c, d) => InOut(t, b, c, d, ExpoIn);
			case GoEaseType.CircIn: return (t, b, c, d) => c * CircIn(t / d) + b;
			case GoEaseType.CircOut: return (t, b, c, d) => b + c - c * CircIn(1f - t / d);
			case GoEaseType.CircInOut: return (t, b, c, d) => InOut(t, b, c, d, CircIn);
			case GoEaseType.ElasticIn: return (t, b, c, d) => c * ElasticIn(t / d) + b;
			case GoEaseType.ElasticOut: return (t, b, c, d) => b + c - c * ElasticIn(1f - t / d);
			case GoEaseType.ElasticInOut: return (t, b, c, d) => InOut(t, b, c, d, ElasticIn);
			case GoEaseType.BackIn: return (t, b, c, d) => c * BackIn(t / d) + b;
			case GoEaseType.BackOut: return (t, b, c, d) => b + c - c * BackIn(1f - t / d);
			// BackInOut keeps BackIn's overshoot of 1.70158 for each half. GoKit's in-out back
			// curve raises that overshoot 1.525 times, so this stub's version swings out less past
			// the start and end values.
			case GoEaseType.BackInOut: return (t, b, c, d) => InOut(t, b, c, d, BackIn);
			case GoEaseType.BounceIn: return (t, b, c, d) => b + c - c * BounceOut(1f - t / d);
			case GoEaseType.BounceOut: return (t, b, c, d) => c * BounceOut(t / d) + b;
			case GoEaseType.BounceInOut: return (t, b, c, d) => InOut(t, b, c, d, x => 1f - BounceOut(1f - x));
		}
		throw new ArgumentOutOfRangeException("easeType", easeType, null);
	}

	private static float Pow(float x, int n)
	{
		float r = 1f;
		for (int i = 0; i < n; i++) r *= x;
		return r;
	}

	/// <summary>The first half of the change eased in, the second half the mirror image (eased out).</summary>
	private static float InOut(float t, float b, float c, float d, Func<float, float> easeIn)
	{
		float x = t / d;
		if (x < 0.5f)
		{
			return b + c / 2f * easeIn(x * 2f);
		}
		return b + c - c / 2f * easeIn((1f - x) * 2f);
	}

	private static float ExpoIn(float x)
	{
		return x <= 0f ? 0f : Mathf.Pow(2f, 10f * (x - 1f));
	}

	private static float CircIn(float x)
	{
		return 1f - Mathf.Sqrt(Mathf.Max(0f, 1f - x * x));
	}

	private static float ElasticIn(float x)
	{
		if (x <= 0f) return 0f;
		if (x >= 1f) return 1f;
		const float period = 0.3f;
		return -Mathf.Pow(2f, 10f * (x - 1f)) * Mathf.Sin((x - 1f - period / 4f) * (2f * Mathf.PI) / period);
	}

	private static float BackIn(float x)
	{
		const float overshoot = 1.70158f;
		return x * x * ((overshoot + 1f) * x - overshoot);
	}

	private static float BounceOut(float x)
	{
		if (x < 1f / 2.75f) return 7.5625f * x * x;
		if (x < 2f / 2.75f) { x -= 1.5f / 2.75f; return 7.5625f * x * x + 0.75f; }
		if (x < 2.5f / 2.75f) { x -= 2.25f / 2.75f; return 7.5625f * x * x + 0.9375f; }
		x -= 2.625f / 2.75f;
		return 7.5625f * x * x + 0.984375f;
	}
}
