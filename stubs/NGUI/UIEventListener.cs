// Stands in for NGUI's UIEventListener: turns the UI messages an object receives (OnClick, OnHover, OnSelect,
// OnPress, OnKey, OnSubmit) into C# delegates. Get(go) finds or adds it.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void KeyCodeDelegate(GameObject go, KeyCode key);

	/// <summary>Whatever the caller wants to keep with the listener.</summary>
	public object parameter;

	public VoidDelegate onClick;
	public VoidDelegate onSubmit;
	public BoolDelegate onHover;
	public BoolDelegate onPress;
	public BoolDelegate onSelect;
	public KeyCodeDelegate onKey;

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}

	protected void OnClick()
	{
		if (onClick != null) onClick(gameObject);
	}

	protected void OnSubmit()
	{
		if (onSubmit != null) onSubmit(gameObject);
	}

	protected void OnHover(bool isOver)
	{
		if (onHover != null) onHover(gameObject, isOver);
	}

	protected void OnPress(bool isPressed)
	{
		if (onPress != null) onPress(gameObject, isPressed);
	}

	protected void OnSelect(bool selected)
	{
		if (onSelect != null) onSelect(gameObject, selected);
	}

	protected void OnKey(KeyCode key)
	{
		if (onKey != null) onKey(gameObject, key);
	}
}
