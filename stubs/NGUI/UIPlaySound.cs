// Stands in for NGUI's UIPlaySound: plays its clip on a UI event of its object (a click by default) or when Play()
// is called, through NGUITools.PlaySound.
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
		Custom,
		OnEnable,
		OnDisable
	}

	public AudioClip audioClip;
	public Trigger trigger = Trigger.OnClick;
	public float volume = 1f;
	public float pitch = 1f;

	public void Play()
	{
		if (enabled) NGUITools.PlaySound(audioClip, volume, pitch);
	}

	protected void OnEnable()
	{
		if (trigger == Trigger.OnEnable) Play();
	}

	protected void OnDisable()
	{
		if (trigger == Trigger.OnDisable) NGUITools.PlaySound(audioClip, volume, pitch);
	}

	protected void OnHover(bool isOver)
	{
		if (trigger == (isOver ? Trigger.OnMouseOver : Trigger.OnMouseOut)) Play();
	}

	protected void OnPress(bool isPressed)
	{
		if (trigger == (isPressed ? Trigger.OnPress : Trigger.OnRelease)) Play();
	}

	protected void OnClick()
	{
		if (trigger == Trigger.OnClick) Play();
	}
}
