// Stands in for NGUI's UIButtonColor: a button's look by state (Normal, Hover, Pressed, Disabled). It follows the
// OnHover / OnPress / OnSelect messages that UICamera sends and colours its target widget (tweenTarget) with the
// state's colour. The game's addition: before the state changes, the message OnSetState(State) with the new state is
// sent to the button's GameObject, so the game's button scripts can follow it (they read the old `state` then).
using System;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled
	}

	/// <summary>The object whose widget takes the state colours (this one when unset).</summary>
	public GameObject tweenTarget;
	public Color hover = new Color(0.88f, 0.78f, 0.59f, 1f);
	public Color pressed = new Color(0.72f, 0.64f, 0.48f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	[NonSerialized] protected State mState = State.Normal;
	[NonSerialized] protected bool mInitDone;
	[NonSerialized] private Color mDefaultColor = Color.white;
	[NonSerialized] private UIWidget mWidget;

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	/// <summary>The Normal colour: the target widget's colour when the button started, unless set.</summary>
	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
		}
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	/// <summary>The state of an enabled button that is not pressed: Hover while it is hovered or selected.</summary>
	protected State restingState
	{
		get { return UICamera.hoveredObject == gameObject || UICamera.selectedObject == gameObject ? State.Hover : State.Normal; }
	}

	protected virtual void OnInit()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		mWidget = tweenTarget != null ? tweenTarget.GetComponent<UIWidget>() : null;
		if (mWidget != null) mDefaultColor = mWidget.color;
	}

	protected virtual void Awake()
	{
		if (!mInitDone) OnInit();
	}

	protected virtual void OnEnable()
	{
		if (!mInitDone) OnInit();
		SetState(isEnabled ? restingState : State.Disabled, true);
	}

	/// <summary>A disabled button goes back to its Normal look without telling anyone.</summary>
	protected virtual void OnDisable()
	{
		if (!mInitDone) return;
		mState = State.Normal;
		ApplyLook(State.Normal);
	}

	/// <summary>Changes the state; OnSetState(state) is sent to the GameObject first when it is a change.</summary>
	public virtual void SetState(State state, bool instant)
	{
		if (!mInitDone) OnInit();
		if (mState == state) return;
		gameObject.SendMessage("OnSetState", state, SendMessageOptions.DontRequireReceiver);
		mState = state;
		ApplyLook(state);
	}

	protected virtual void ApplyLook(State state)
	{
		if (mWidget == null) return;
		switch (state)
		{
			case State.Hover: mWidget.color = hover; break;
			case State.Pressed: mWidget.color = pressed; break;
			case State.Disabled: mWidget.color = disabledColor; break;
			default: mWidget.color = mDefaultColor; break;
		}
	}

	protected virtual void OnHover(bool isOver)
	{
		if (!isEnabled) return;
		SetState(isOver ? State.Hover : State.Normal, false);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (!isEnabled) return;
		SetState(isPressed ? State.Pressed : restingState, false);
	}

	/// <summary>With keyboard and pad, the selected button is the highlighted one.</summary>
	protected virtual void OnSelect(bool isSelected)
	{
		if (!isEnabled) return;
		OnHover(isSelected);
	}
}
