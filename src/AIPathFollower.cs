/*
 * Drives a bot player by choosing an opponent, requesting A* paths toward it and turning its
 * progress along the path into movement input on the Moveable each frame. Awake turns off
 * PlayerInput, adds a Seeker and an AIWeaponHandler, and hooks the seeker callback, respawn and
 * pre-game-over events. A coroutine started in OnEnable re-runs UpdateTarget at random intervals;
 * UpdatePath starts a seeker request, and OnPathComplete loads the result into the shared
 * RichPath. Update either steers along funnel parts with wall avoidance or starts a
 * TraverseSpecial coroutine for link parts, and the TraversingSpecialPath flag keeps those two
 * modes apart. A tether timer starts a back-pedal and a replan when the bot stops moving, and a
 * later deadline calls GotHit on its own player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;

using System;

public class AIPathFollower : MonoBehaviour {

	/// <summary>
	/// Wall segments count only when their point nearest the bot lies within this distance of the
	/// steering origin; it is also the search range passed to FindWalls.
	/// </summary>
	public float wallDist = 1;
	/// <summary>
	/// Multiplier on the sideways wall push; zero or less turns wall avoidance off.
	/// </summary>
	public float wallForce = 3;
	public float slowdownTime = 0.5f;
	/// <summary>
	/// Once the bot is closer than this to a funnel part's final corner, the path advances to its
	/// next part.
	/// </summary>
	public float endReachedDistance = 0.3f;

	/// <summary>
	/// Set to a phase name by each traversal coroutine and included in the jump-pad skip warning.
	/// </summary>
	public string debugState;
	public MonoBehaviour debugObj;

	/// <summary>
	/// Corner points written by the funnel every frame; index 0 is the nearest corner and is read
	/// without a count check.
	/// </summary>
	protected List<Vector3> buffer = new List<Vector3>();
	/// <summary>
	/// Wall segments stored as consecutive point pairs (i, i+1), refreshed only every fifth frame.
	/// </summary>
	protected List<Vector3> wallBuffer = new List<Vector3>();

	/// <summary>
	/// True while a link traversal or back-pedal runs; it blocks funnel steering, blocks a second
	/// traversal start, and makes OnPathComplete keep the current path while on a special part.
	/// </summary>
	public bool TraversingSpecialPath { get; private set; }
	private Moveable _moveable;
	private Player _player;
	private Seeker _seeker;

	protected void Awake()
	{
		_moveable = GetComponent<Moveable>();
		_player = GetComponent<Player>();
		_rigidbody = GetComponent<Rigidbody>();
		// With player input off, only this component feeds the Moveable.
		GetComponent<PlayerInput>().enabled = false;

		_seeker = gameObject.AddComponent<Seeker>();
		_aiWeaponHandler = gameObject.AddComponent<AIWeaponHandler>();

		// Every seeker request, whether started here or in UpdatePath, comes back through
		// OnPathComplete.
		_seeker.pathCallback += OnPathComplete;

		// A respawn replans at once instead of waiting for the next replanning tick.
		_player.OnRespawn += Repath;

		GameSystem.Instance.OnPreGameOver += StopEverything;
	}

	protected void OnDestroy()
	{
		// Without this, the event on the GameSystem instance would still call StopEverything on a
		// destroyed component.
		GameSystem.Instance.OnPreGameOver -= StopEverything;
	}

	protected void Start()
	{
		// A bot spawned after the game has ended freezes at once instead of planning.
		if (GameSystem.Instance.state == GameSystem.GameState.GameOver ||
			GameSystem.Instance.state == GameSystem.GameState.PreGameOver ||
			GameSystem.Instance.state == GameSystem.GameState.GameOverPlayerOptions) {
			StopEverything();
		} else {
			StartGame();
		}
	}

	private void StartGame() {
		// Repath ignores its argument, so null is enough.
		Repath(null);
	}

	private void Repath(Player obj)
	{
		UpdateTarget();
	}

	protected void OnEnable () {
		// Clears flags that an interrupted traversal or back-pedal coroutine may have left set.
		TraversingSpecialPath = false;
		_aiWeaponHandler.IsInBackPedal = false;
		StartCoroutine(ContinualReplanning());
	}

	private IEnumerator ContinualReplanning() {
		// The loop has no exit; it runs until Unity stops the coroutine.
		while (true) {
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 0.9f));
			UpdateTarget();
		}
	}

	private void StopEverything()
	{
		enabled = false;
		_aiWeaponHandler.enabled = false;
		if (_moveable != null) {
			// Zeroing the input keeps the bot from continuing on its last command.
			_moveable.SetDesiredInput(Vector3.zero);
		}
	}

	protected void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(_lastPathAttempt, 0.3f);
	}

	/// <summary>
	/// Cancels any seeker request still in progress, then starts a new one from the current
	/// position; the target is kept for the gizmo.
	/// </summary>
	public virtual void UpdatePath (Vector3 target) {

		_lastPathAttempt = target;

		//Start a new path to the targetPoint
		waitingForPathCalc = false;

		Path p = _seeker.GetCurrentPath();
		// Marking an unfinished path as errored means OnPathComplete drops it when it arrives.
		if (p != null && !_seeker.IsDone()) {
			p.Error();
			p.Claim(this);
			p.Release(this);
		}

		// Stays true until the callback runs, so the funnel's repath request in UpdateTarget(fn)
		// does not start a second search.
		waitingForPathCalc = true;
		_seeker.StartPath(transform.position, target);
	}

	private bool waitingForPathCalc;

	private void OnPathComplete (Path p) {
		waitingForPathCalc = false;
		// Claimed before use and released on every exit so the library's reference count on the
		// path stays balanced.
		p.Claim(this);
		if (p.error) {
			p.Release(this);
			return;
		}

		// A special link being traversed keeps its path; periodic replanning supplies a new one
		// after the traversal.
		if (TraversingSpecialPath && rp != null && rp.GetCurrentPart() is RichSpecial) {
			p.Release(this);
			return;
		}

		if (rp == null) {
			rp = new RichPath();
		}

		// Reuses the one RichPath, replacing its parts with the new path and no funnel
		// simplification.
		rp.Initialize(_seeker, p, true, RichFunnel.FunnelSimplification.None);
		p.Release(this);
	}

	private RichPath rp;

	private bool lastCorner;
	private Vector3 currentTargetDirection;
	private Vector3 lastTargetPoint;
	private float distanceToWaypoint;
	private AIWeaponHandler _aiWeaponHandler;
	private Vector3 _lastPathAttempt;
	private Rigidbody _rigidbody;
	private Vector3 _tetherPos;
	private float _tetherTime;
	private Coroutine _traverseCoroutine;
	private float _suicideTime;

	public float Speed {
		// The difficulty cast to int, times 0.2, plus 0.6; for example, a difficulty value of 2
		// gives 1.0. It scales funnel input and slowInput moves.
		get { return (int)_aiWeaponHandler.difficulty * 0.2f + 0.6f; }
	}

	/// <summary>
	/// Advances the funnel from the bot's position, asks for up to two corners in buffer, and
	/// returns the position the funnel reports, which Update uses as the steering origin.
	/// </summary>
	protected virtual Vector3 UpdateTarget (RichFunnel fn) {
		buffer.Clear();

		var pos = transform.position;
		bool dummy;
		pos = fn.Update(pos, buffer, 2, out lastCorner, out dummy);

		// The second out flag asks for a new path; a new target search starts only when no request
		// is already pending.
		if (dummy && !waitingForPathCalc) {
			UpdateTarget();
		}
		return pos;

	}

	private void NextPart()
	{
		rp.NextPart();
		lastCorner = false;
		// Once the last part is consumed, a new target search starts instead of the bot idling.
		if (!rp.PartsLeft()) {
			//Path ended
			OnTargetReached();
		}
	}

	private void OnTargetReached()
	{
		UpdateTarget();
	}

	/// <summary>
	/// Skips itself and allies: same juggernaut status when the mode has juggernauts, or the same
	/// team in team modes. Among living opponents without spawn protection, it tracks the nearest
	/// by squared distance and the nearest with a clear line. It prefers visible, then closest,
	/// then the last opponent seen, and passes the choice to the weapon handler for a goal.
	/// </summary>
	private void UpdateTarget()
	{
		float confusion;
		Player visibleTarget = null;
		float visibleDist = float.MaxValue;
		Player closestTarget = null;
		float closestDist = float.MaxValue;
		Player anyTarget = null;

		foreach (var other in GameSystem.Instance.players) {
			if (other == null || other == _player) continue;
			if (GameSystem.gameMode.info.juggernautCount > 0 && other.IsJuggernaut == _player.IsJuggernaut
			    || GameSystem.gameMode.info.useTeams && other.team == _player.team) continue;

			if (other.Alive && !_aiWeaponHandler.PlayerHasSpawnProtection(other)) {
				var sqrDist = (other.transform.position - transform.position).sqrMagnitude;
				if (sqrDist < visibleDist) {
					if (sqrDist < closestDist) {
						closestTarget = other;
						closestDist = sqrDist;
					}
					// A hit on layer mask 1 (the Default layer) means the view is blocked, so the
					// player stays only a closest candidate.
					if (Physics.Raycast(transform.position, other.transform.position - transform.position, Mathf.Sqrt(sqrDist), 1)) continue;
					visibleTarget = other;
					visibleDist = sqrDist;
				}
			}
			// Records every opponent that passes the ally filter, whether or not it is alive or
			// protected, so the last one in the list is the final fallback.
			anyTarget = other;
		}

		var target = visibleTarget ?? closestTarget ?? anyTarget;

		float range;
		var goal = _aiWeaponHandler.GetGoalObject(target, out confusion, out range);
		if (goal == null && target != null) {
			goal = target.transform;
		}

		// With a positive range, ConstantPath gathers the nodes reachable within range times 1000
		// in the library's integer cost units (range 5 becomes 5000), and a random one becomes the
		// destination, offset by up to confusion units.
		if (goal != null && range > 0f) {
			var constantPath = ConstantPath.Construct(goal.position, Mathf.RoundToInt(range * 1000f), path => {
				var cp = path as ConstantPath;
				path.Claim(this);
				if (cp != null) {
					if (cp.allNodes.Count > 0) {
						var node = cp.allNodes[UnityEngine.Random.Range(0, cp.allNodes.Count)];
						UpdatePath((Vector3)node.position + transform.InverseTransformVector(UnityEngine.Random.insideUnitCircle * confusion));
					} else {
						UpdatePath(goal.position + transform.InverseTransformVector(UnityEngine.Random.insideUnitCircle * confusion));
					}
				}
				path.Release(this);
			});
			// The search completes asynchronously in the callback above, so this returns before
			// the direct UpdatePath below.
			AstarPath.StartPath(constantPath, false);
			return;
		}

		if (goal != null) {
			UpdatePath(goal.position + transform.InverseTransformVector(UnityEngine.Random.insideUnitCircle * confusion));
		}
	}

	/// <summary>
	/// For one second the bot holds input of plus or minus 1 on y with up to 0.1 sideways jitter,
	/// and it counts as traversing so that funnel steering stays off.
	/// </summary>
	private IEnumerator BackPedal()
	{
		TraversingSpecialPath = true;
		_aiWeaponHandler.IsInBackPedal = true;
		var dir = new Vector2(UnityEngine.Random.Range(-0.1f, 0.1f), (UnityEngine.Random.value > 0.5f ? 1 : -1));
		var t = 0f;
		while (t < 1f) {
			_moveable.SetDesiredInput(dir);
			yield return null;
			t += Time.deltaTime;
		}
		_aiWeaponHandler.IsInBackPedal = false;
		TraversingSpecialPath = false;
		_traverseCoroutine = null;
	}

	protected void Update()
	{
		if (_player.PlayerInput.forceForwardMovement) {
			// Vector2.down is local +z under the (x, -z) input mapping used below.
			var dir = Vector2.down;
			_moveable.SetDesiredInput(dir);
		} else if (rp != null) {
			// Moving more than about 0.45 units (squared 0.2) from the tether point, being outside
			// the main game, or arming or disarming a base resets the tether and pushes the
			// self-hit deadline 10 s ahead.
			if ((_tetherPos - transform.position).sqrMagnitude > 0.2f
			    || GameSystem.Instance.state != GameSystem.GameState.MainGame
			    || _player.PlayerInteractManager.CurrentInteraction == PlayerInteractManager.Interaction.ArmBase
			    || _player.PlayerInteractManager.CurrentInteraction == PlayerInteractManager.Interaction.DisarmBase) {
				_tetherPos = transform.position;
				_tetherTime = Time.time;
				_suicideTime = Time.time + 10;
			} else if (Time.time > _tetherTime + 1.4f) {
				if (_traverseCoroutine != null) {
					StopCoroutine(_traverseCoroutine);
					_traverseCoroutine = null;
				}
				if (_player.Weapon.WeaponEnum == Weapon.Index.HobbyHorse) {
					_aiWeaponHandler.StopCharge();
				}
				TraversingSpecialPath = false;
				_traverseCoroutine = StartCoroutine(BackPedal());
				_tetherTime = Time.time;
				UpdateTarget();
			}

			// When the tether has not been reset for 10 s, a local bot that is alive and
			// unprotected calls GotHit on itself at a random point within 2 units.
			if (_suicideTime < Time.time && _player.IsLocal && _player.Alive && !_player.HasSpawnProtection) {
				_suicideTime = Time.time;
				_player.GotHit(null, transform.position + UnityEngine.Random.insideUnitSphere * 2, true);
			}

			var part = rp.GetCurrentPart();
			var fn = part as RichFunnel;

			// While airborne, and not already on a jump-pad traversal, it looks ahead for a
			// jump-pad part whose pad is within 4 units horizontally (squared 16). It jumps the
			// path to that part and cancels the current traversal, so the block below starts
			// traversing it.
			if (_moveable.Airbourne && (!TraversingSpecialPath || _specialPath == null || !(_specialPath.nodeLink is AIJumpPadLink))) {
				for (var i = rp.currentPart; i < rp.parts.Count; ++i) {
					var traverse = rp.parts[i] as RichSpecial;
					if (traverse == null) continue;
					var aiJumpPadLink = traverse.nodeLink as AIJumpPadLink;
					if (aiJumpPadLink == null) continue;
					var toJumpPad = transform.position - aiJumpPadLink.transform.position;
					toJumpPad.y = 0;
					if (toJumpPad.sqrMagnitude > 16) continue;

					Debug.LogWarning("Skipping jump pad to thingy: " + debugState);

					rp.currentPart = i;
					part = traverse;
					fn = null;

					if (_traverseCoroutine != null) {
						StopCoroutine(_traverseCoroutine);
						_traverseCoroutine = null;
					}
					TraversingSpecialPath = false;

					break;
				}
			}

			// Handle if the specified part is a RichFunnel
			if (fn != null && !TraversingSpecialPath) {
				var tgt = UpdateTarget(fn);

				// Wall search runs every fifth frame; between searches the previous segments are
				// reused.
				if (Time.frameCount % 5 == 0) {
					wallBuffer.Clear();
					fn.FindWalls(wallBuffer, wallDist);
				}

				var steeringPos = 0;
				var currentTargetPoint = buffer[steeringPos];
				var diff = currentTargetPoint - tgt;
				diff -= transform.up * Vector3.Dot(transform.up, diff);
				var sign = Vector3.Dot(diff, currentTargetDirection);

				// If the nearest corner lies behind the stored heading, which shows as a negative
				// dot after removing the up component, the bot steers for the next corner when one
				// exists.
				if (sign < 0 && (buffer.Count - steeringPos) > 1) {
					steeringPos++;
					currentTargetPoint = buffer[steeringPos];
				}

				// The heading is recomputed only when the steering corner changes, flattened and
				// normalized.
				if (currentTargetPoint != lastTargetPoint) {
					currentTargetDirection = currentTargetPoint - tgt;
					currentTargetDirection -= transform.up * Vector3.Dot(transform.up, currentTargetDirection);
					currentTargetDirection.y = 0;
					currentTargetDirection.Normalize();
					lastTargetPoint = currentTargetPoint;
				}

				// Unit direction to the corner in the plane perpendicular to the bot's up; a zero
				// distance gives a zero direction instead of dividing by zero.
				var dir = currentTargetPoint - transform.position;
				dir -= transform.up * Vector3.Dot(transform.up, dir);
				var magn = dir.magnitude;
				distanceToWaypoint = magn;
				dir = magn == 0 ? Vector3.zero : dir / magn;

				var normdir = dir;

				var wallVelocity = Vector3.zero;

				if (wallForce > 0f && wallDist > 0) {
					var wLeft = 0f;
					var wRight = 0f;

					for (var i = 0; i < wallBuffer.Count; i += 2) {
						var closest = AstarMath.NearestPointStrict(wallBuffer[i], wallBuffer[i+1], transform.position);
						var dist = (closest-tgt).sqrMagnitude;

						if (dist > wallDist*wallDist) continue;

						var dir2 = (wallBuffer[i+1] - wallBuffer[i]).normalized;

						// With d the squared distance, the falloff is 1 - max(0, 2·d/wallDist² -
						// 1). For wallDist 1, d 0.25 gives 1, d 0.75 gives 0.5 and d 1 gives 0.
						// Positive dots feed wRight and negative dots feed wLeft, each side
						// keeping its strongest value.
						var dot = Vector3.Dot(normdir, dir2) * (1f - Math.Max(0, 2*(dist / (wallDist*wallDist)) - 1));

						if (dot > 0) {
							wRight = Math.Max(wRight, dot);
						} else {
							wLeft = Math.Max(wLeft, -dot);
						}
					}

					var normal = Vector3.Cross(Vector3.up, normdir);
					// Pushes sideways, perpendicular to the heading, by the difference between the
					// two sides.
					wallVelocity = normal * (wRight-wLeft);
				}

				// On the final corner, the wall push fades within 0.5 units (0.25 away halves it),
				// and reaching endReachedDistance moves to the next part.
				var walkingTowardsLastCorner = lastCorner && buffer.Count - steeringPos == 1;

				if (walkingTowardsLastCorner) {
					if (slowdownTime < 0.001f) slowdownTime = 0.001f;
					var diff2 = currentTargetPoint - tgt;
					diff2 -= transform.up * Vector3.Dot(transform.up, diff2);
					wallVelocity *= Math.Min(magn/0.5f, 1);

					if (magn < endReachedDistance) NextPart();
				}

				var velocity = transform.InverseTransformDirection(dir + wallVelocity * wallForce);
				velocity.y = 0;
				// Converted to local space and flattened, then limited to length 1 when heading
				// straight ahead and down to 0.65 when the forward component is small or negative.
				velocity = velocity.ClampMagnitude(1 * Mathf.Clamp(velocity.normalized.z, 0.65f, 1));

				var input = new Vector2(velocity.x, -velocity.z)*Speed;

				_moveable.SetDesiredInput(input);
			}

			// Handle other types of parts, e.g RichSpecial
			if (part is RichSpecial) {
				var rs = part as RichSpecial;
				// The coroutine sets TraversingSpecialPath before its first yield, so later frames
				// do not start it again.
				if (!TraversingSpecialPath) {
					StartCoroutine(TraverseSpecial(rs));
				}
			}
		}
	}

	/// <summary>
	/// The special part last traversed; Update checks it to recognise a jump-pad traversal.
	/// </summary>
	private RichSpecial _specialPath;

	/// <summary>
	/// Dispatches on the link type, keeps the inner coroutine in _traverseCoroutine so stuck
	/// handling can stop it, and waits for it. After one more frame it clears the flag and advances
	/// the path; an unknown link type goes straight to that frame wait.
	/// </summary>
	private IEnumerator TraverseSpecial (RichSpecial rs)
	{
		TraversingSpecialPath = true;
		_specialPath = rs;

		var elevatorLink = rs.nodeLink as AIElevatorLink;
		if (elevatorLink != null) {
			yield return _traverseCoroutine = StartCoroutine(TraverseElevator(elevatorLink));
		} else if (rs.nodeLink is AIWindTunnelLink) {
			yield return _traverseCoroutine = StartCoroutine(TraverseWindTunnel(((AIWindTunnelLink)rs.nodeLink)));
		} else if (rs.nodeLink is AIJumpDownLink) {
			yield return _traverseCoroutine = StartCoroutine(TraverseJumpDown(((AIJumpDownLink)rs.nodeLink)));
		} else if (rs.nodeLink is AIJumpPadLink) {
			yield return _traverseCoroutine = StartCoroutine(TraverseJumpPad(((AIJumpPadLink)rs.nodeLink)));
		}
		_traverseCoroutine = null;

		yield return null;
		TraversingSpecialPath = false;
		NextPart();
	}

	/// <summary>
	/// Walks to the pad until airborne, then steers in the air until grounded, aiming one up-unit
	/// above the link end.
	/// </summary>
	private IEnumerator TraverseJumpPad (AIJumpPadLink link)
	{
		debugState = "Traverse JumpPad toPad";
		while (!_player.Moveable.Airbourne) {
			var toTarget = link.transform.position - transform.position;
			MoveInDirection(toTarget);
			yield return null;
		}

		debugState = "Traverse JumpPad inAir";
		while (_player.Moveable.Airbourne || !_moveable.IsGrounded) {
			var velocity = _rigidbody.velocity;
			var toTargetFull = link.end.position - transform.position + transform.up;
			var sqrPart = 2*Physics.gravity.y * toTargetFull.y + velocity.y * velocity.y;
			// A negative value means the target height is out of reach on this arc; clamping to 0
			// gives the time to the apex.
			if (sqrPart < 0) sqrPart = 0;
			// Solves the height equation for the time to the target; g is gravity.y (negative).
			// For g -10, vertical velocity 10 and height offset 0, the square root is 10 and the
			// time is (-10-10)/-10 = 2 s.
			var timeToTarget = (-velocity.y - Mathf.Sqrt(sqrPart)) / Physics.gravity.y;

			var toTarget = toTargetFull;
			toTarget.y = 0;

			// The desired horizontal velocity is the offset divided by the time left, and the
			// input is its difference from the current velocity, not scaled by Speed.
			MoveInDirection((toTarget / Mathf.Max(timeToTarget, 0.01f)) - velocity, false);
			yield return null;
		}

		debugState = "Traverse JumpPad Complete";
	}

	/// <summary>
	/// Bails out if already at the bottom. It runs up toward top plus the approach vector for at
	/// most 3 s, then walks until past the top along the top-to-bottom direction, jumps if the link
	/// asks, and steers toward the bottom until near it or airborne.
	/// </summary>
	private IEnumerator TraverseJumpDown (AIJumpDownLink link)
	{
		var top = link.transform.position;
		var bot = link.end.transform.position;
		var approach = link.ApproachVector;
		var approachNorm = approach.normalized;
		var approachSide = Vector3.Cross(approach, link.transform.up).normalized;

		var diff = bot - top;
		diff.y = 0;

		debugState = "Traverse Jump Down Runup";
		debugObj = link;

		var fromBot = transform.position - bot;
		if (Vector3.Dot(fromBot, -SpinGravity.GetGravityDirection(bot)) < 2) {
			fromBot.y = 0;
			if (fromBot.sqrMagnitude < 1) {
				debugState = "Traverse Jump Down Bail Out";
				yield break;
			}
		}

		var t = 0f;

		while (t < 3) {
			var dir = top + approach - transform.position;
			dir -= transform.up * Vector3.Dot(transform.up, dir);
			if (dir.sqrMagnitude < 0.2f) break;
			// The run-up ends early when the bot is already moving back along the approach at over
			// half its speed and is within 0.5 units sideways of the line.
			if (Vector3.Dot(_rigidbody.velocity, -approachNorm) > _player.Moveable.speed * 0.5f
			    && Mathf.Abs(Vector3.Dot(dir, approachSide)) < 0.5f) {
				break;
			}

			fromBot = transform.position - top;
			if (Vector3.Dot(fromBot, -SpinGravity.GetGravityDirection(top)) < -0.5f)  {
				break;
			}

			MoveInDirection(dir);

			yield return null;
			t += Time.deltaTime;
		}

		var toTarget = top - transform.position;

		debugState = "Traverse Jump Down ToJump";

		var startTime = Time.time;
		while (Vector3.Dot(diff, toTarget) > 0) {
			toTarget = top - transform.position;
			toTarget -= transform.up * Vector3.Dot(transform.up, toTarget);

			MoveInDirection(toTarget, false);
			// Gives up when still more than about 2.45 units (squared 6) from the top after 2 s.
			if (toTarget.sqrMagnitude > 6 && Time.time > startTime + 2) yield break;
			yield return null;
		}

		if (link.jump) {
			_moveable.Jump();
		}

		debugState = "Traverse Jump Down Falling";

		var jumpStartTime = Time.time;

		while (true) {
			var bottomDir = (transform.position - bot);
			if (Vector3.Dot(bottomDir, -SpinGravity.GetGravityDirection(bot)) < 2) {
				bottomDir.y = 0;
				if (bottomDir.sqrMagnitude < 1) break;
			}

			if (_moveable.Airbourne) {
				break;
			}

			if (!link.isSpinTunnel && !_moveable.IsGrounded) {
				var up = -SpinGravity.GetGravityDirection(transform.position);
				var velocity = _rigidbody.velocity;
				var toTargetFull = bot - transform.position + transform.up;

				var toTargetInUp = Vector3.Dot(up, toTargetFull);
				var velInUp = Vector3.Dot(up, velocity);

				// The same time-to-target solution as the jump pad, but measured along the local
				// gravity up axis.
				var sqrPart = 2*Physics.gravity.y * toTargetInUp + velInUp * velInUp;
				if (sqrPart < 0) sqrPart = 0;
				var timeToTarget = -(Mathf.Sqrt(sqrPart) + velInUp) / Physics.gravity.y;

				toTarget = toTargetFull - up * Vector3.Dot(up, toTargetFull);

				MoveInDirection((toTarget / Mathf.Max(timeToTarget, 0.01f)) - velocity, false);
			} else {
				// In a spin tunnel, a bot whose y has the opposite sign to the bottom's steers
				// along -position; otherwise it steers at the bottom with a gain of 10.
				if (link.isSpinTunnel && transform.position.y * bot.y < 0) {
					MoveInDirection(-transform.position, false);
				} else {
					MoveInDirection((bot - transform.position) * 10, false);
				}
			}
			yield return null;
		}

		debugState = "Traverse Jump Down Complete";
	}

	private IEnumerator TraverseWindTunnel (AIWindTunnelLink link)
	{
		debugState = "Traverse WindTunnel toTunnel";
		// Walks to the tunnel entrance, then gives no new input while the tunnel carries the bot.
		while (!_player.Moveable.IsInWindTunnel) {
			MoveInDirection(link.transform.position - transform.position, false);
			yield return null;
		}
		debugState = "Traverse WindTunnel inTunnel";
		while (_player.Moveable.IsInWindTunnel) {
			yield return null;
		}

		debugState = "Traverse WindTunnel Complete";
	}

	private IEnumerator TraverseElevator (AIElevatorLink link)
	{
		debugState = "Traverse Elevator";

		var top = link.end.transform.position;
		var bot = link.transform.position;

		while (transform.position.y < top.y) {
			// Height fraction between bottom and top, so the bot is pulled toward the shaft line
			// at its own height; with bottom y 0, top y 10 and bot y 4, it aims 40% along.
			var f = (transform.position.y - bot.y)/(top.y-bot.y);
			var pos = Vector3.Lerp(bot, top, f);
			var dir = pos - transform.position;
			MoveInDirection(dir, false);
			yield return null;
		}

		debugState = "Traverse Elevator Complete";
	}

	/// <summary>
	/// Uses the same local flatten and 0.65–1 clamp as funnel steering; slowInput false skips the
	/// Speed scaling.
	/// </summary>
	private void MoveInDirection(Vector3 dir, bool slowInput = true) {
		var localTargetDirection = transform.InverseTransformDirection(dir);
		localTargetDirection.y = 0;

		var targetDirection = localTargetDirection.ClampMagnitude(1 * Mathf.Clamp(localTargetDirection.normalized.z, 0.65f, 1));
		var input = new Vector2(targetDirection.x, -targetDirection.z);
		if(slowInput)
			input *= Speed;
		_moveable.SetDesiredInput(input);
	}
}
