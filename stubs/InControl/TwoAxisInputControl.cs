// Stand-in for InControl's TwoAxisInputControl: a stick or d-pad seen as one vector, built each
// InputManager.Update from the device's X and Y controls, with its four directions as controls.
using UnityEngine;

namespace InControl
{
	public class TwoAxisInputControl
	{
		private float _lastX;
		private float _lastY;

		public TwoAxisInputControl()
		{
			Up = new InputControl("Up", InputControlType.None);
			Down = new InputControl("Down", InputControlType.None);
			Left = new InputControl("Left", InputControlType.None);
			Right = new InputControl("Right", InputControlType.None);
		}

		public float X { get; private set; }

		public float Y { get; private set; }

		public InputControl Up { get; private set; }

		public InputControl Down { get; private set; }

		public InputControl Left { get; private set; }

		public InputControl Right { get; private set; }

		public Vector2 Vector
		{
			get { return new Vector2(X, Y); }
		}

		public bool IsPressed
		{
			get { return X != 0f || Y != 0f; }
		}

		public bool WasPressed
		{
			get { return IsPressed && _lastX == 0f && _lastY == 0f; }
		}

		public bool WasReleased
		{
			get { return !IsPressed && (_lastX != 0f || _lastY != 0f); }
		}

		public bool HasChanged
		{
			get { return X != _lastX || Y != _lastY; }
		}

		internal void Update(float x, float y)
		{
			_lastX = X;
			_lastY = Y;
			X = x;
			Y = y;
			SetDirection(Up, Mathf.Max(0f, y));
			SetDirection(Down, Mathf.Max(0f, -y));
			SetDirection(Left, Mathf.Max(0f, -x));
			SetDirection(Right, Mathf.Max(0f, x));
		}

		private static void SetDirection(InputControl control, float value)
		{
			control.BeginUpdate();
			control.Offer(value);
			control.EndUpdate();
		}

		internal void Clear()
		{
			X = Y = _lastX = _lastY = 0f;
			Up.Clear();
			Down.Clear();
			Left.Clear();
			Right.Clear();
		}

		public static implicit operator bool(TwoAxisInputControl control)
		{
			return control != null && control.IsPressed;
		}

		public static implicit operator Vector2(TwoAxisInputControl control)
		{
			return control == null ? Vector2.zero : control.Vector;
		}
	}
}
