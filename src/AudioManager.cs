/*
 * A persistent singleton that plays music and one-shot sounds. Static PlayClip takes the first
 * idle AudioSource from a pool on the manager's object, or adds a new one when every source is
 * busy. It scales the volume by the Volumes entry for the clip type, and also by the SFX setting
 * for Sfx clips. Music uses a main loop and an optional event loop: RandomiseTrack starts them and
 * fades out the previous ones, and Update recomputes their volumes every frame from game intensity
 * and a decaying kill counter. Sounds queued with PlayClipNextFrame play during the next Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class AudioManager : MonoBehaviour
{
	[Serializable]
	public class TrackPair
	{
		public AudioClip mainLoop;
		public AudioClip eventLoop;

		[Range( 0f, 1f )]
		public float eventLoopVolume = 1f;
	}

	public class PendingSound
	{
		public readonly AudioClip sound;
		public readonly float volume;

		public readonly float pitch;

		public PendingSound( AudioClip sound, float volume, float pitch )
		{
			this.sound  = sound;
			this.volume = volume;
			this.pitch  = pitch;
		}
	}

	public enum ClipType
	{
		Sfx,
		Announcer,
		Music
	}

	private static AudioManager _instance;

	/// <summary>
	/// Indexed by (int)ClipType, so the order is Sfx, Announcer, Music; the music sources also read
	/// index 2 directly.
	/// </summary>
	public static readonly float[] Volumes = { 0.7f, 1f, 0.45f };

	private static float _sfxVolume = 1f;

	public static bool tempMuteMusic;

	/// <summary>
	/// The effective one-shot SFX level, e.g. 0.7 × a saved setting of 0.5 = 0.35.
	/// </summary>
	public static float SFXVolume => Volumes[0] * _sfxVolume;

	public bool inMenu;

	public bool playerWon;

	public TrackPair[] tracks;

	public TrackPair menuMusic;

	private float _currentTrackLength;

	private float _currentTrackPlayedTime;

	private float _lastShotTime = -100f;

	public AudioClipContainer clickSound;

	public AudioClipContainer startSound;

	public AudioClipContainer cancelSound;

	public AudioClip killConfirmed, killConfirmedNegative, wilhelmScream;

	public AudioClip[] aussieMode;

	public AudioClip aussieModeMusic;

	public AudioClip bombArmClip, bombDisarmClip, flapClip;

	private AudioSource _mainLoopSource;

	private AudioSource _eventLoopSource;

	private readonly List<AudioSource> _soundClipPool = new List<AudioSource>();

	private float _quietLoudBalance;

	/// <summary>
	/// Goes up by 1 per confirmed kill and by 5 when the player wins, then drains by 0.2 per second
	/// in Update; it raises the event loop's intensity and saturates at 3.
	/// </summary>
	private float _killVolume;

	private float _volume = 1f;

	public float menuVolume = 1f;

	private bool _menuMusic = false;
	private float _timeLastLevelSoundPlayed;
	private readonly Queue<PendingSound> _playNextFrame = new Queue<PendingSound>();
	private TrackPair _lastTrackPair;
	/// <summary>
	/// Set by a duplicate manager in Awake so that the surviving instance picks music on its next
	/// Update.
	/// </summary>
	private bool _randomiseTrackNextFrame;

	public static AudioSource PlayClip( AudioClip clip, ClipType clipType = ClipType.Sfx, float volume = 1f,
	                                    float pitch = 1f )
	{
		if( clip == null || _instance == null )
		{
			return null;
		}

		// The Australian mutator replaces any clip: music with the aussie music clip and anything
		// else with a random aussie clip, with pitch moved by up to ±0.1.
		if( MutatorManager.Active( Mutator.Australian ) && _instance.aussieMode.Length > 0 && GameSystem.Instance != null )
		{
			clip = clipType == ClipType.Music
				       ? _instance.aussieModeMusic
				       : _instance.aussieMode[ Random.Range( 0, _instance.aussieMode.Length ) ];

			pitch += Random.Range( -0.1f, 0.1f );
		}

		// Example: an Sfx clip at volume 1 with _sfxVolume 0.5 plays at 1 × 0.7 × 0.5 = 0.35.
		volume *= Volumes[(int)clipType];

		if( clipType == ClipType.Sfx )
		{
			volume *= _sfxVolume;
		}

		AudioSource source = null;

		// A source is reused once it has stopped playing, so looping music sources stay reserved
		// until they are faded and stopped.
		foreach( AudioSource p in _instance._soundClipPool )
		{
			if( p.isPlaying )
			{
				continue;
			}

			source = p;
			break;
		}

		if( source == null )
		{
			source = _instance.gameObject.AddComponent<AudioSource>();
			_instance._soundClipPool.Add( source );
		}

		source.clip   = clip;
		source.volume = volume;
		source.pitch  = pitch;
		// Pooled sources may have been music loops before, so looping is cleared for each new
		// clip.
		source.loop   = false;
		source.enabled = true;
		source.Play();
		return source;
	}

	public static void ClickSound() => Instance.clickSound.Play();

	public static void StartGameSound() => Instance.startSound.Play();

	public static void CancelSound() => Instance.cancelSound.Play();

	protected void Awake()
	{
		if( _instance != null && _instance != this )
		{
			// The existing instance keeps its playing sources, and this duplicate object is
			// destroyed.
			_instance._randomiseTrackNextFrame = true;
			Destroy( gameObject );
		}

		else {
			_instance = this;
			DontDestroyOnLoad( gameObject );
			inMenu = true;
		}
	}

	public void StopMusic() {
		if( _mainLoopSource != null ) {
			StartCoroutine( FadeAndStop( _mainLoopSource ) );
		}
	}

	public void RandomiseTrack()
	{
		// A random game track is picked first, then replaced by menuMusic when there is no running
		// game.
		var randomTrack = tracks[ Random.Range( 0, tracks.Length ) ];

		// If we're not loading into a game (in the menu) then always play the menu music
		if( GameSystem.Instance == null )
		{
			randomTrack = menuMusic;
		}
		// If there doesn't need to be a new track then just exit the method 
		else if( _currentTrackPlayedTime < _currentTrackLength )
		{
			return;
		}
		else
		{
			_currentTrackLength     = randomTrack.mainLoop.length;
			_currentTrackPlayedTime = 0f;
		}

		// If we're in the menu then don't play a new track if we're on the menu track already
		if( GameSystem.Instance == null && _lastTrackPair == randomTrack )
		{
			return;
		}

		// The event loop reference is cleared at once; the fade coroutine keeps its own reference
		// and stops the old source later.
		if( _eventLoopSource != null )
		{
			_eventLoopSource.loop = false;
			StartCoroutine( FadeAndStop( _eventLoopSource ) );
			_eventLoopSource = null;
		}

		if( _mainLoopSource != null )
		{
			_mainLoopSource.loop = false;
			StartCoroutine( FadeAndStop( _mainLoopSource ) );
		}

		_lastTrackPair = randomTrack;

		if( randomTrack.eventLoop != null )
		{
			// The event loop starts silent; Update raises its volume with intensity.
			_eventLoopSource = PlayClip( randomTrack.eventLoop, ClipType.Music, 0 );
			_eventLoopSource.loop = true;
		}

		_mainLoopSource = PlayClip( randomTrack.mainLoop, ClipType.Music, _volume );
		_mainLoopSource.loop = true;
	}

	/// <summary>
	/// Fades linearly over about one second of scaled time, e.g. a volume of 0.45 is near 0.225
	/// after half a second, then stops the source.
	/// </summary>
	private IEnumerator FadeAndStop( AudioSource loopSource )
	{
		AudioSource source = loopSource;
		float       vol    = source.volume;
		float       t      = 0f;
		while( t < 1f )
		{
			source.volume = vol * ( 1f - t );
			yield return null;
			t += Time.deltaTime;
		}
		source.Stop();
	}

	protected IEnumerator Start()
	{
		// Saved settings are applied before any music starts; with a splash screen present, music
		// waits an extra half second.
		AudioListener.volume = CustomPlayerPrefs.GetFloat( CustomPlayerPrefs.Setting.GlobalVolume, 0.75f );
		menuVolume = CustomPlayerPrefs.GetFloat( CustomPlayerPrefs.Setting.MusicVolume, 1f );
		_sfxVolume = CustomPlayerPrefs.GetFloat( CustomPlayerPrefs.Setting.SfxVolume, 1f );
		_volume = menuVolume;
		if( SplashScreen.Instance != null )
		{
			yield return new WaitForSeconds( 0.5f );
		}

		RandomiseTrack();
	}

	private void OnLevelWasLoaded( int level )
	{
		// Zeroing both makes the next RandomiseTrack choose a new track.
		_currentTrackPlayedTime = 0f;
		_currentTrackLength     = 0f;
	}

	public void SetVolume( float vol )
	{
		_volume = vol;
		if( _mainLoopSource != null )
		{
			// Sets the volume at once; Update overwrites it again on the next frame.
			_mainLoopSource.volume = _volume * Volumes[2];
		}
		else
		{
			Debug.LogWarning( "No main loop source" );
		}

		menuVolume = _volume;
	}

	public void SetSfxVolume( float vol ) => _sfxVolume = vol;

	public void Update()
	{
		_currentTrackPlayedTime += Time.deltaTime;
		if( _randomiseTrackNextFrame )
		{
			RandomiseTrack();
			_randomiseTrackNextFrame = false;
		}

		while( _playNextFrame.Count > 0 )
		{
			PendingSound next = _playNextFrame.Dequeue();
			PlayClip( next.sound, ClipType.Sfx, next.volume, next.pitch );
		}

		float intensity = GameSystem.gameMode == null ? 0 : GameSystem.gameMode.Intensity();
		// Intensity is the game mode's value plus up to 0.8 from kills, e.g. _killVolume 1.5 adds
		// 0.8 × 0.5 = 0.4; in the menu it is forced to 0, which silences the event loop.
		intensity += 0.8f * Mathf.Clamp01( _killVolume / 3f );
		if( inMenu ) intensity = 0;

		_quietLoudBalance = intensity;

		if( _eventLoopSource != null )
		{
			_eventLoopSource.volume = 1f * _quietLoudBalance * _volume * Volumes[2]
			                          * ( _lastTrackPair == null ? 1 : _lastTrackPair.eventLoopVolume );
		}

		if( _mainLoopSource != null )
		{
			// During a game the main loop follows menuVolume; otherwise it uses _volume, cut to
			// 40% in the menu unless the player won, and then it is scaled by the music factor.
			_mainLoopSource.volume = ( GameSystem.Instance != null
				                           ? menuVolume
				                           : 1f * _volume * ( inMenu && !playerWon ? 0.4f : 1f ) ) * Volumes[2];
		}

		// This runs after the volume calculations, so the mute wins for that frame.
		if( tempMuteMusic )
		{
			if( _mainLoopSource != null )
			{
				_mainLoopSource.volume = 0;
			}

			if( _eventLoopSource != null )
			{
				_eventLoopSource.volume = 0;
			}
		}

		if( _killVolume > 0 )
		{
			// From 3 it takes about 15 seconds to drain.
			_killVolume -= Time.deltaTime * 0.2f;
		}

		// Under SlowMoKills, restores normal music pitch once the slow-motion effect is off.
		if( _mainLoopSource != null && MutatorManager.Active( Mutator.SlowMoKills )
		                            && !Player.SlowMoKillEffectEnabled && _mainLoopSource.pitch < 1 )
		{
			_mainLoopSource.pitch = 1;
		}
	}

	public static void PlayKillConfirmed( bool positive = true )
	{
		PlayClip( positive ? Instance.killConfirmed : Instance.killConfirmedNegative );
		Instance._killVolume++;

		if( MutatorManager.Active( Mutator.WilhelmScream ) )
		{
			// The scream plays 0.1 seconds after the kill sound.
			Instance.StartCoroutine( Instance.PlayWilhelmScream() );
		}
	}

	private IEnumerator PlayWilhelmScream()
	{
		yield return new WaitForSeconds( 0.1f );
		PlayClip( wilhelmScream );
	}

	public void PlayerWon() => _killVolume += 5f;

	public void ShotsFired() => _lastShotTime = Time.time;

	public static AudioManager Instance => _instance;

	/// <summary>
	/// With the instance cleared, static PlayClip and PlayClipNextFrame do nothing.
	/// </summary>
	public void OnApplicationQuit() => _instance = null;
	
	public static void PlayClipNextFrame( AudioClip sound, float volume = 1f, float pitch = 1 )
	{
		if( _instance == null )
		{
			return;
		}

		// Queued sounds always play as Sfx.
		_instance._playNextFrame.Enqueue( new PendingSound( sound, volume, pitch ) );
	}

	public static void PlayLevelUpSound( AudioClip clip )
	{
		// Limits level-up sounds to one per 0.25 seconds; calls inside that window are dropped,
		// not delayed.
		if( Time.time > _instance._timeLastLevelSoundPlayed + 0.25f )
		{
			PlayClip( clip );
			_instance._timeLastLevelSoundPlayed = Time.time;
		}
	}

	public void PlayArmSound() => PlayClip( bombArmClip );

	public void PlayDisarmSound() => PlayClip( bombDisarmClip );

	public void PlayFlapSound() => PlayClip( flapClip );
}
