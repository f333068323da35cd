// Stand-in for UnityEngine.ParticleSystem: keeps its settings, whether it plays and what was emitted; no
// particles are simulated. A system that does not loop stops playing after its delay, duration and
// particle lifetime have passed (scaled time). Written from the game's calls.
using System;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct EmitParams
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float startSize { get; set; }
			public float startLifetime { get; set; }
			public Color32 startColor { get; set; }
		}

		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;
		public float playbackSpeed { get; set; } = 1f;
		public int maxParticles { get; set; } = 1000;

		// Run-time state (not serialised).
		private bool _playing;
		private bool _paused;
		private float _playTime;
		private int _emitted;
		private float _lastEmitTime = float.NegativeInfinity;

		// The particles emitted by hand since the last Clear (the count of the last burst's lifetime).
		public int particleCount
		{
			get { return Time.time - _lastEmitTime <= startLifetime ? _emitted : 0; }
		}

		// Seconds since Play (scaled).
		public float time
		{
			get { return _playing ? (Time.time - _playTime) * playbackSpeed : 0f; }
		}

		private bool Running()
		{
			if (!_playing) return false;
			if (loop) return true;
			float elapsed = (Time.time - _playTime) * Mathf.Max(0f, playbackSpeed);
			if (elapsed <= startDelay + duration + startLifetime) return true;
			_playing = false;
			return false;
		}

		public bool isPlaying { get { return Running() && !_paused; } }
		public bool isPaused { get { return Running() && _paused; } }
		public bool isStopped { get { return !Running(); } }
		public bool IsAlive() { return Running(); }
		/// <summary>
		/// withChildren is ignored here, unlike Unity, where true also counts the system alive
		/// while any child system still is.
		/// </summary>
		public bool IsAlive(bool withChildren) { return Running(); }

		private ParticleSystem[] Systems(bool withChildren)
		{
			if (!withChildren || gameObject == null) return new[] { this };
			return GetComponentsInChildren<ParticleSystem>();
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (ps._playing && ps._paused)
				{
					ps._paused = false;
					continue;
				}
				if (ps.Running()) continue;
				ps._playing = true;
				ps._paused = false;
				ps._playTime = Time.time;
			}
		}

		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps._playing = false;
				ps._paused = false;
			}
		}

		public void Pause() { Pause(true); }
		public void Pause(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (ps._playing) ps._paused = true;
			}
		}

		public void Clear() { Clear(true); }
		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps._emitted = 0;
			}
		}

		/// <summary>
		/// An empty body in this stub: Unity advances the system by t seconds, while here time,
		/// particleCount and isPlaying stay as they were.
		/// </summary>
		public void Simulate(float t) { }

		public void Emit(int count)
		{
			Count(count);
		}

		/// <summary>
		/// The emit parameters are ignored and only the count is kept, whereas Unity emits the
		/// particles with those overrides.
		/// </summary>
		public void Emit(EmitParams emitParams, int count)
		{
			Count(count);
		}

		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
		{
			Count(1);
		}

		private void Count(int count)
		{
			if (count <= 0) return;
			if (Time.time - _lastEmitTime > startLifetime) _emitted = 0;
			_emitted = Math.Min(maxParticles, _emitted + count);
			_lastEmitTime = Time.time;
		}
	}
}
