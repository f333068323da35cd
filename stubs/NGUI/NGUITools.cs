// Stands in for NGUI's NGUITools: the helpers the game and the other stand-ins use (finding a component in a
// GameObject or its parents, playing a UI sound).
using UnityEngine;

public static class NGUITools
{
	/// <summary>Scales every UI sound.</summary>
	public static float soundVolume = 1f;

	/// <summary>The first T on the object or on one of its parents; null when there is none.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go == null ? null : FindInParents<T>(go.transform);
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// <summary>Plays a clip once through an AudioSource beside the scene's AudioListener; null when nothing played.</summary>
	public static AudioSource PlaySound(AudioClip clip, float volume = 1f, float pitch = 1f)
	{
		volume *= soundVolume;
		if (clip == null || volume <= 0.01f) return null;
		AudioListener listener = Object.FindObjectOfType<AudioListener>();
		if (listener == null) return null;
		AudioSource source = listener.GetComponent<AudioSource>();
		if (source == null) source = listener.gameObject.AddComponent<AudioSource>();
		source.pitch = pitch;
		source.PlayOneShot(clip, volume);
		return source;
	}
}
