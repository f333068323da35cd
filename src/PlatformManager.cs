/*
 * A singleton component that survives scene loads. Awake keeps the first instance, destroys later
 * duplicates, then runs the Xbox setup hook and makes sure a NetworkHandler exists. Start runs the
 * Xbox hook and then the PS4 hook. UpdatePresence stores the requested presence, and
 * ResendPresence replays the stored one.
 */
using Hedgehog.Shared;
using UnityEngine;
using Hedgehog.UI;
using System.Collections.Generic;

public class PlatformManager : MonoBehaviour
{
	static PlatformManager _instance;
	public static PlatformManager Instance { get { return _instance; } }
	public static bool ConnectedOnline = false;

	public enum PresenceState
	{
		AboutToPlay,
		InMenu,
		OfflineMatch,
		StandardMatch,
		Training,
		MatchmakingMenu,
		MatchmakingSearching,
		/// <summary>
		/// These aliases share values with OfflineMatch and Training, so they compare equal to
		/// those members.
		/// </summary>
		Playing = OfflineMatch, SingleplayerMatch = OfflineMatch, SingleplayerTraining = Training,
	}

	public TextAsset xboxOneDataManifest;

	static readonly Dictionary<int, int> CachedPresence = new Dictionary<int, int>();
	static PresenceState _lastPresence = PresenceState.InMenu;

	protected void Awake()
	{
		// A duplicate destroys its own GameObject and returns before touching _instance or calling
		// any setup.
		if (_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		DontDestroyOnLoad(gameObject);

		AwakeXbox();

		NetworkHandler.EnsureInstance();
	}

	protected void Start()
	{
		StartXbox();
		StartPS4();
	}

    void AwakePS4()
    {

	}

    public static void UpdatePS4()
    {

    }

    void StartPS4()
    {

    }

    void AwakeXbox()
    {
    }

    void StartXbox()
    {

    }

    protected void Update()
    {
    }

    public static void InviteFriends()
    {

	}

    public static void OpenPartyApp()
    {

    }

	public static void ResendPresence()
	{
		// Starts as InMenu if UpdatePresence has never been called.
		UpdatePresence(_lastPresence);
	}

	public static void UpdatePresence(PresenceState presenceState)
	{
		// Register last presence, so we can send again on signon.
		_lastPresence = presenceState;
	}
}
