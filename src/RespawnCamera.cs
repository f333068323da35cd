using UnityEngine;

/// <summary>
/// The view of a dead player. The player object is inactive while dead, so this separate object
/// shows its quadrant, counts down to ResumeTime for the HUD and brings the player back then.
/// GameSystem picks the spawn point shortly before ResumeTime (SetPotentialSpawn); the view
/// swings over to it in the last moments.
/// </summary>
public class RespawnCamera : MonoBehaviour
{
	/// <summary>
	/// How long the respawn is held back each time while the player is still picking a weapon.
	/// </summary>
	private const float DelayStep = 0.5f;
	/// <summary>
	/// Seconds before ResumeTime in which the view moves from the death spot to the spawn.
	/// </summary>
	private const float SwingTime = 0.5f;
	/// <summary>
	/// A local player still waiting for the host's spawn point picks its own after this long.
	/// </summary>
	private const float SpawnWait = 0.5f;

	/// <summary>
	/// When the player comes back; float.MaxValue while out of lives or not dead.
	/// </summary>
	public float ResumeTime { get; private set; } = float.MaxValue;

	private Player _player;
	private Camera _camera;
	private Vector3 _deathPosition;
	private Vector3 _up = Vector3.up;
	private Vector3 _back = Vector3.back;
	private Vector3? _spawn;

	internal static RespawnCamera Create(Player player)
	{
		var go = new GameObject(player.name + " Respawn Camera");
		var camera = go.AddComponent<Camera>();
		camera.enabled = false;
		var respawnCamera = go.AddComponent<RespawnCamera>();
		respawnCamera._player = player;
		respawnCamera._camera = camera;
		go.SetActive(false);
		return respawnCamera;
	}

	/// <summary>
	/// Takes over the player's view at its current position until resumeTime.
	/// </summary>
	internal void Begin(float resumeTime)
	{
		ResumeTime = resumeTime;
		_spawn = null;
		_deathPosition = _player.transform.position;
		_up = _player.transform.up;
		_back = -_player.transform.forward;
		gameObject.SetActive(true);
		Follow();
	}

	internal void SetSpawn(Vector3 position)
	{
		_spawn = position;
	}

	internal void Finish()
	{
		ResumeTime = float.MaxValue;
		_spawn = null;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// A new round respawns everyone itself, so nothing is left pending here.
	/// </summary>
	public void RoundRestart()
	{
		ResumeTime = float.MaxValue;
		_spawn = null;
		if (_player == null || _player.Alive)
			gameObject.SetActive(false);
	}

	protected void Update()
	{
		if (_player == null)
		{
			Destroy(gameObject);
			return;
		}
		if (_player.Alive)
		{
			Finish();
			return;
		}

		// Lives can run out after the death (a training dummy without a route), which cancels the
		// respawn.
		if (_player.livesRemaining == 0)
			ResumeTime = float.MaxValue;

		bool pending = ResumeTime < float.MaxValue;
		bool delayed = _player.RespawnDelayed;
		if (pending && delayed && ResumeTime < Time.time + DelayStep)
			ResumeTime = Time.time + DelayStep;

		_player.RaiseRespawnTimer(Mathf.Max(0f, ResumeTime - Time.time), !delayed);

		if (!pending || Time.time < ResumeTime || !_player.IsLocal)
			return;
		if (GameSystem.Instance == null || GameSystem.Instance.state != GameSystem.GameState.MainGame)
			return;
		if (_player.HasPotentialSpawn || Time.time >= ResumeTime + SpawnWait)
			_player.Respawn();
	}

	protected void LateUpdate()
	{
		Follow();
	}

	/// <summary>
	/// Copies the player's camera set-up (quadrant, field of view, layers, on or off) and looks at
	/// the death spot from behind and above, swinging to the spawn at the end.
	/// </summary>
	private void Follow()
	{
		if (_player == null || _camera == null)
			return;
		var playerCamera = _player.Camera;
		if (playerCamera != null)
		{
			_camera.rect = playerCamera.rect;
			_camera.fieldOfView = playerCamera.fieldOfView;
			_camera.cullingMask = playerCamera.cullingMask;
			_camera.depth = playerCamera.depth;
			_camera.enabled = playerCamera.enabled;
		}

		Vector3 position = _deathPosition + _up * 3f + _back * 4f;
		Vector3 target = _deathPosition;
		if (_spawn.HasValue && ResumeTime < float.MaxValue)
		{
			float f = 1f - Mathf.Clamp01((ResumeTime - Time.time) / SwingTime);
			position = Vector3.Lerp(position, _spawn.Value + _up, f);
			target = Vector3.Lerp(target, _spawn.Value + _up - _back, f);
		}
		transform.position = position;
		if ((target - position).sqrMagnitude > 1e-6f)
			transform.rotation = Quaternion.LookRotation(target - position, _up);
	}
}
