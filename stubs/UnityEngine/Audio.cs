// Stand-in for UnityEngine's audio (AudioClip, AudioSource, AudioListener): nothing is heard; a source
// "plays" its clip for the clip's length in scaled game time (divided by its pitch), or until stopped when it
// loops. Each clip that starts playing is logged, one line, with the volume it would be heard at. Written from
// the game's calls.
using System;
using System.Globalization;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;

		// Seconds; a placeholder clip made with new AudioClip() has none.
		public float length
		{
			get { return frequency > 0 ? (float)samples / frequency : 0f; }
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.samples = Math.Max(0, lengthSamples);
			clip.channels = channels;
			clip.frequency = frequency;
			return clip;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;

		// Play state (not serialised: a copy of a playing source is silent).
		private bool _playing;
		private bool _paused;
		private float _position;
		private float _lastTime;
		private AudioClip _playingClip;

		private void Advance()
		{
			float now = Time.time;
			float dt = now - _lastTime;
			_lastTime = now;
			if (dt < 0f) dt = 0f;
			if (!_playing) return;
			if (!isActiveAndEnabled)
			{
				// Disabling a source (or its object) stops it.
				_playing = false;
				_paused = false;
				return;
			}
			if (_paused || dt <= 0f) return;
			_position += dt * Mathf.Abs(pitch);
			float len = _playingClip != null ? _playingClip.length : 0f;
			if (_position >= len)
			{
				if (loop && len > 0f) _position %= len;
				else if (!loop) _playing = false;
			}
		}

		public bool isPlaying
		{
			get
			{
				Advance();
				return _playing && !_paused;
			}
		}

		// Seconds into the clip.
		public float time
		{
			get
			{
				Advance();
				return _playing ? _position : 0f;
			}
			set
			{
				Advance();
				_position = Mathf.Max(0f, value);
			}
		}

		public void Play()
		{
			Advance();
			if (clip == null) return;
			if (!isActiveAndEnabled)
			{
				Debug.LogWarning("Can not play a disabled audio source");
				return;
			}
			Heard(clip, volume);
			_playingClip = clip;
			_playing = true;
			_paused = false;
			_position = 0f;
			// A clip with no length ends at once unless it loops.
			if (!loop && clip.length <= 0f) _playing = false;
		}

		public void Play(ulong delay)
		{
			Play();
		}

		public void Stop()
		{
			Advance();
			_playing = false;
			_paused = false;
			_position = 0f;
		}

		public void Pause()
		{
			Advance();
			if (_playing) _paused = true;
		}

		public void UnPause()
		{
			Advance();
			_paused = false;
		}

		// A one-shot plays over whatever the source plays; nothing to keep.
		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null) Heard(clip, volume * volumeScale);
		}

		/// <summary>Logs a clip that starts playing with its effective volume: this source's (none when muted) times
		/// the listener's.</summary>
		private void Heard(AudioClip clip, float sourceVolume)
		{
			float heard = mute ? 0f : sourceVolume * AudioListener.volume;
			Debug.Log("sound: " + clip.name + ", volume " + heard.ToString("0.00", CultureInfo.InvariantCulture));
		}
	}

	public class AudioListener : Behaviour
	{
		// The master volume, 0..1.
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }

		internal static void Reset()
		{
			volume = 1f;
			pause = false;
		}
	}
}
