/*
 * Keeps a static list of bomb bases sorted by connectedPlayer, turns on the bases for the players
 * or teams in play, and raises events when a base is activated, ticks or is deactivated. Arming,
 * arm and disarm state, and detonation are sent to other clients as RPCs. These carry the base's
 * list index and the player's index in GameSystem.Instance.players, with -1 meaning no player.
 * Receiving handlers check both indices before they act on a base.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BaseManager : MonoBehaviour
{
	private NetView _netView;
	public static List<BombBase> Bombs = new List<BombBase>();
	public static BaseManager Instance { get; private set; }

	public event Action<BombBase, int> OnBaseActivate;
	public event Action<BombBase, int> OnBaseDeactivate;
	public event Action<BombBase, int> OnBaseTimer;

	public static void Register( BombBase bomb )
	{
		Bombs.Add( bomb );
		// The list is re-sorted on each registration, so indices follow connectedPlayer order and
		// not registration order.
		Bombs.Sort( ( bombBase, otherBombBase ) => bombBase.connectedPlayer.CompareTo( otherBombBase.connectedPlayer ) );
	}

	public static void Activate()
	{
		int count = GameSystem.Instance.players.Length;
		if( GameSystem.gameMode.info.useTeams )
		{
			// In team mode an index is treated as a team number, and a base is enabled only if
			// some player is on that team.
			count = 8;
		}

		for( var index = 0; index < Bombs.Count && index < count; index++ )
		{
			if( GameSystem.gameMode.info.useTeams )
			{
				bool isPlayer = false;
				foreach( Player player in GameSystem.Instance.players )
				{
					if( player.team == index )
					{
						isPlayer = true;
					}
				}

				if( !isPlayer )
				{
					continue;
				}
			}

			BombBase bombBase = Bombs[index];
			bombBase.gameObject.SetActive( true );
			if( Instance.OnBaseActivate != null )
			{
				Instance.OnBaseActivate( bombBase, index );
			}
		}
	}

	public static void Tick( BombBase bombBase )
	{
		if( Instance.OnBaseTimer != null )
		{
			Instance.OnBaseTimer( bombBase, Bombs.IndexOf( bombBase ) );
		}
	}

	public static void Deactivate( BombBase bombBase )
	{
		if( Instance.OnBaseDeactivate != null )
		{
			Instance.OnBaseDeactivate( bombBase, Bombs.IndexOf( bombBase ) );
		}
	}

	protected void Awake()
	{
		print("clear bombs");
		// The static list outlives the scene, so it is emptied each time a manager wakes.
		Bombs.Clear();
		Instance  = this;
		_netView = GetComponent<NetView>();
	}

	protected void Start()
	{
		GameSystem.Instance.OnStartGameCountdown += StartGameCountdown;
	}

	public void BaseIsArming( BombBase bombBase, bool arming )
	{
		if( NetworkManager.InRoom )
		{
			_netView.RPC( "BaseIsArmingRemote", PhotonTargets.Others, Bombs.IndexOf( bombBase ), arming );
		}
	}

	[RPC]
	protected void BaseIsArmingRemote( int bombBase, bool arming )
	{
		if( bombBase < 0 || bombBase >= Bombs.Count )
		{
			return;
		}

		Bombs[bombBase].SetArmingFromRemote( arming );
	}

	private void StartGameCountdown( int countdown )
	{
		// Runs only in BombAssault and only when the countdown reaches 0.
		if( !( GameSystem.gameMode is BombAssault ) ) return;
		if( countdown != 0 )
		{
			return;
		}

		int count = GameSystem.Instance.players.Length;
		if( GameSystem.gameMode.info.useTeams )
		{
			count = 2;
		}

		for( var index = 0; index < Bombs.Count; index++ )
		{
			BombBase bombBase = Bombs[index];
			bool     active   = GameSystem.Instance.players != null && index < count;

			// In team mode, team presence decides activation instead of the count: with players on
			// teams 0 and 1, bases 0 and 1 are enabled and every other base is disabled and raises
			// its deactivate event.
			if( GameSystem.gameMode.info.useTeams )
			{
				active = false;
				foreach( Player player in GameSystem.Instance.players )
				{
					if( player.team == index )
					{
						active = true;
					}
				}
			}

			bombBase.gameObject.SetActive( active );
			if( Instance.OnBaseActivate != null && active )
			{
				Instance.OnBaseActivate( bombBase, index );
			}

			if( !active )
			{
				Deactivate( bombBase );
			}
		}
	}

	public void SetBaseState( BombBase bombBase, bool armed, Player player, int bomb )
	{
		if( NetworkManager.InRoom )
		{
			// -1 is sent when no player is given.
			_netView.RPC( "SetBaseStateRemote", PhotonTargets.Others, Bombs.IndexOf( bombBase ), armed,
			              player == null ? -1 : Array.IndexOf( GameSystem.Instance.players, player ), bomb );
		}
	}

	[RPC]
	protected void SetBaseStateRemote( int bombBase, bool armed, int player, int bomb )
	{
		// Out-of-range indices from a remote client are ignored rather than thrown on.
		if( bombBase < 0 || bombBase >= Bombs.Count || !IsValidPlayerIndex( player ) )
		{
			return;
		}

		Player thePlayer = player < 0 ? null : GameSystem.Instance.players[player];
		if( armed )
		{
			Bombs[bombBase].ArmBase( thePlayer, bomb );
		}
		else
		{
			Bombs[bombBase].DisarmBase( thePlayer );
		}
	}

	public void DetonateBase( BombBase bombBase, Player player )
	{
		if( NetworkManager.InRoom )
		{
			_netView.RPC( "DetonateBaseRemote", PhotonTargets.Others, Bombs.IndexOf( bombBase ),
			              player == null ? -1 : Array.IndexOf( GameSystem.Instance.players, player ) );
		}
	}

	[RPC]
	public void DetonateBaseRemote( int bombBase, int player )
	{
		if( bombBase < 0 || bombBase >= Bombs.Count || !IsValidPlayerIndex( player ) )
		{
			return;
		}

		Player thePlayer = player < 0 ? null : GameSystem.Instance.players[player];
		Bombs[bombBase].Explode( thePlayer );
	}

	private static bool IsValidPlayerIndex( int player )
	{
		// A negative index is accepted because it means no player.
		return player < 0 || ( GameSystem.Instance.players != null && player < GameSystem.Instance.players.Length );
	}

	/// <summary>
	/// Returns the first base the player owns; in team mode it also returns a base owned by a
	/// teammate, whichever comes first in list order.
	/// </summary>
	public static BombBase GetMyBase( Player player )
	{
		foreach( BombBase bomb in Bombs )
		{
			if( bomb.Owner == player )
			{
				return bomb;
			}

			if( GameSystem.gameMode.info.useTeams )
			{
				if( bomb.Owner != null && bomb.Owner.team == player.team )
				{
					return bomb;
				}
			}
		}

		return null;
	}
}
