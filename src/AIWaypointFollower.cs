/*
 * Walks this player around a waypoint set instead of reading player input, turning toward each
 * waypoint at the map's training move speed. On death it takes another set and teleports to its
 * first waypoint; on respawn it restarts at waypoint 0 and fixes its orientation. Update advances
 * the index within one unit horizontally, looping or ping-ponging.
 */
using UnityEngine;

public class AIWaypointFollower : MonoBehaviour {

	public AIWaypointSet waypointSet = null;
	public int nextWaypoint = 0;

	private Moveable _moveable;
	private Player _player;
	private float _moveSpeed;
	private bool reversed = false;
	private Vector2 _lastDesiredInput;

	protected void Awake()
	{
		_moveable = GetComponent<Moveable>();
		_player = GetComponent<Player>();
		GetComponent<PlayerInput>().enabled = false;

		_player.OnDeath += GetNextSet;
		_player.OnRespawn += GoToSet;

		GetNextSet(_player);

		var tmi = GameSystem.gameMode.info.targetDummyUsePartialSet ?
			LobbyController.CurrentlyLoadedMap.basicTrainingMode :
			LobbyController.CurrentlyLoadedMap.advancedTrainingMode;

		_moveSpeed = tmi.moveSpeed;
	}

	private void GetNextSet(Player p)
	{
		waypointSet = AIWaypointSet.GetASet();
		// With no set available, lives drop to 0.
		if (waypointSet == null) {
			_player.livesRemaining = 0;
		} else {
			nextWaypoint = 0;
			transform.position = waypointSet.Waypoints[0].transform.position;
		}
	}

	private void GoToSet(Player p) {
		nextWaypoint = 0;
		reversed = false;
		if (waypointSet != null) {
			transform.position = waypointSet.Waypoints[0].transform.position;
		}
		SpinGravity.FixOrientation(_player);
	}

	protected void Update () {

		if (!_player.Alive) {
			return;
		}
		if (waypointSet == null) {
			return;
		}

		var diff = waypointSet.Waypoints[nextWaypoint].transform.position - transform.position;
		diff = transform.InverseTransformDirection(diff);
		diff.y = 0;

		if (diff.sqrMagnitude < 1) {
			nextWaypoint += reversed ? -1 : 1;

			// Ping-pong turns around at either end; the modulo wraps looping sets (length 4, index
			// 4 becomes 0).
			if (waypointSet.pingPong) {
				if (nextWaypoint == 0) {
					reversed = false;
				}
				if (nextWaypoint == waypointSet.Waypoints.Length-1) {
					reversed = true;
				}
			}
			nextWaypoint %= waypointSet.Waypoints.Length;
		}

		// The sideways-to-forward ratio; a target almost straight behind gets at least 0.05 so the
		// player still turns.
		var zScale = diff.x / Mathf.Max(0.01f, Mathf.Abs(diff.z));
		if (Mathf.Abs(zScale) < 0.05f && diff.z < 0) {
			zScale = Mathf.Sign(zScale) * 0.05f;
		}

		float rotationSpeed = Mathf.Clamp(zScale * _moveSpeed * 3f, -1, 1) * 250;
		PlayerProperty<float> base_speed = (PlayerProperty<float>)_player.basePlayerProperties.player.moveSpeed;
		PlayerProperty<float> current_speed = (PlayerProperty<float>)_player.PlayerProperties.player.moveSpeed;
		// Dividing by current/base speed cancels speed modifiers; at 1.5× base, the input length
		// is limited to moveSpeed/1.5.
		float moveMod = (float)current_speed / (float)base_speed;

		// A target behind scales the input down to 5%.
		diff = diff.ClampMagnitude(_moveSpeed / moveMod * Mathf.Clamp(diff.normalized.z, 0.05f, 1));

		_lastDesiredInput = new Vector2(diff.x, -diff.z);
		_moveable.SetDesiredInput(_lastDesiredInput);
		_moveable.LookRelative(rotationSpeed * Time.deltaTime);
	}
}
