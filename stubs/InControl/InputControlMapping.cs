// Stand-in for InControl's InputControlMapping: one entry of a profile, turning a source (a key, a
// key pair, a mouse axis, a joystick button or axis) into the value of one target control.
using UnityEngine;

namespace InControl
{
	public class InputControlMapping
	{
		public class Range
		{
			public static readonly Range Complete = new Range { Minimum = -1f, Maximum = 1f };
			public static readonly Range Positive = new Range { Minimum = 0f, Maximum = 1f };
			public static readonly Range Negative = new Range { Minimum = -1f, Maximum = 0f };

			public float Minimum;
			public float Maximum;
		}

		public string Handle;

		public InputControlSource Source;

		public InputControlType Target;

		/// <summary>Multiplies the source value before it is mapped.</summary>
		public float Scale = 1f;

		/// <summary>Negates the mapped value.</summary>
		public bool Invert;

		/// <summary>Passes the scaled source value on as it is: no range mapping, clamping or dead zone (mouse deltas).</summary>
		public bool Raw;

		public Range SourceRange = Range.Complete;

		public Range TargetRange = Range.Complete;

		/// <summary>
		/// The target's value for a source value: a value on the wrong side of a one-sided source
		/// range gives 0; otherwise the source range is mapped linearly onto the target range.
		/// </summary>
		public float MapValue(float value)
		{
			value *= Scale;
			if (Raw)
			{
				return Invert ? -value : value;
			}
			if ((SourceRange.Minimum >= 0f && value < 0f) || (SourceRange.Maximum <= 0f && value > 0f))
			{
				return 0f;
			}
			float t = Mathf.InverseLerp(SourceRange.Minimum, SourceRange.Maximum, value);
			float mapped = Mathf.Lerp(TargetRange.Minimum, TargetRange.Maximum, t);
			return Invert ? -mapped : mapped;
		}
	}
}
