/*
 * Builds a name-to-clip lookup in Awake; PlaySound, triggered by animation events, uses the
 * event's string parameter to play that clip as a sound effect at its volume, with pitch
 * randomized by ±randomPitch around 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationEventSound : MonoBehaviour {

	public SoundEvent[] soundEvents;
    private readonly Dictionary<string,SoundEvent> _soundLookupDictionary = new Dictionary<string, SoundEvent>();

	[System.Serializable]
	public class SoundEvent {
		public string name;
		public AudioClip clip;
		public float volume = 1f;
		public float randomPitch = 0.01f;
	}

	protected void Awake () {
		foreach (SoundEvent soundEvent in soundEvents) {
			// With duplicate names, the later entry wins.
			_soundLookupDictionary[soundEvent.name] = soundEvent;
		}
	}
	
	protected void PlaySound(AnimationEvent e) {
		SoundEvent soundEvent;
		if (!(_soundLookupDictionary.TryGetValue(e.stringParameter, out soundEvent))) {
			Debug.LogWarning("Sound event "+e.stringParameter+" not found!");
			return;
		}
		
		if (soundEvent.clip != null) {
			AudioManager.PlayClip(soundEvent.clip, AudioManager.ClipType.Sfx, soundEvent.volume, 1f + Random.Range(-soundEvent.randomPitch, soundEvent.randomPitch));
		}
	}

}
