// The map props the scripts offer, shared out between the two maps. The Museum: a balcony on the east wall that an
// elevator of rising platforms serves, a ledge on the west wall with a moving platform that lifts players onto it,
// and a vent along the south wall that blows everything east. The Garden: a terrace on the west wall that a jump pad
// throws players onto, with an open edge over the garden wall, and a pond that splashes. Under both maps a fall
// catcher ends whoever falls out. Off-mesh links mark for the bots where each prop takes them: a bot after a player
// up on the balcony or the terrace rides the elevator or takes the jump pad.
using UnityEngine;
using Pathfinding;

public static class MapProps
{
	public static void Build(string map)
	{
		if (map == "Museum")
		{
			Museum();
		}
		else
		{
			Garden();
		}
		Trigger("FallCatcher", new Vector3(0f, -20f, 0f), new Vector3(200f, 2f, 200f)).Add<FallCatcher>();
	}

	private static void Museum()
	{
		MapScene.Box("Balcony", new Vector3(14.5f, 2f, -7f), new Vector3(3f, 4f, 10f));
		Elevator(new Vector3(11.5f, 3.85f, -7f), 3.85f);
		Link<AIElevatorLink>("ElevatorLink", new Vector3(11.5f, 0f, -7f), new Vector3(14.5f, 4f, -7f));

		MapScene.Box("Ledge", new Vector3(-14.5f, 2f, 7f), new Vector3(3f, 4f, 10f));
		GameObject lift = MapScene.Box("Lift", new Vector3(-11.5f, 0f, 7f), new Vector3(3f, 0.3f, 3f));
		lift.Add<MovingPlatform>();
		lift.Add<Animator>();
		lift.Add<PhotonView>();
		lift.Add<NetworkView>();
		lift.Add<NetView>();
		lift.Add<WorldAnimationOnline>();
		MapClip clip = lift.Add<MapClip>();
		clip.from = new Vector3(-11.5f, 0f, 7f);
		clip.to = new Vector3(-11.5f, 3.85f, 7f);
		clip.period = 8f;

		GameObject vent = Trigger("Vent", new Vector3(0f, 1.5f, -15f), new Vector3(20f, 3f, 2f));
		WindTunnel tunnel = vent.Add<WindTunnel>();
		tunnel.force = Vector3.right;
		tunnel.forceMagnitude = 100f;
		tunnel.speed = 12f;
		Link<AIWindTunnelLink>("VentLink", new Vector3(-10.5f, 0f, -15f), new Vector3(10.5f, 0f, -15f));
	}

	private static void Garden()
	{
		// The terrace is as high as the garden wall behind it: walk on over the wall, and there is nothing below.
		MapScene.Box("Terrace", new Vector3(-14.25f, 2f, 7.75f), new Vector3(3.5f, 4f, 10.5f));
		JumpPad pad = JumpPad(new Vector3(-8f, 0f, 6f), new Vector3(-6.25f, 4f, 1.75f), 3f, 1f);
		Link<AIJumpPadLink>("JumpPadLink", pad.transform.position, pad.TargetWorldPosition).transform.SetParent(pad.transform, true);
		AIJumpDownLink down = Link<AIJumpDownLink>("TerraceJumpDown", new Vector3(-12.75f, 4f, 10f), new Vector3(-10.5f, 0f, 10f));
		down.jump = false;

		GameObject pond = Trigger("Pond", new Vector3(9f, 0.3f, -4f), new Vector3(5f, 0.6f, 4f));
		WaterSplash splash = pond.Add<WaterSplash>();
		splash.effects = View.Obj<ParticleSystem>("Splash", pond);
	}

	/// <summary>
	/// A trigger volume, on the layer that shots and sight lines pass through: a box of that size round the object's
	/// position, or round centre in the object's own space.
	/// </summary>
	internal static GameObject Trigger(string name, Vector3 at, Vector3 size, Vector3 centre = default(Vector3), GameObject parent = null)
	{
		GameObject go = View.Obj(name, parent);
		go.layer = View.IgnoreRaycastLayer;
		go.transform.position = at;
		BoxCollider box = go.Add<BoxCollider>();
		box.center = centre;
		box.size = size;
		box.isTrigger = true;
		return go;
	}

	/// <summary>
	/// An elevator whose top stop is at top: platforms rise from the floor one after another, stop there, then slide
	/// on backwards (the way it faces: west, so they slide over the balcony) and sink away.
	/// </summary>
	private static void Elevator(Vector3 top, float height)
	{
		GameObject go = View.Obj("Elevator");
		go.transform.position = top;
		go.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
		Elevator elevator = go.Add<Elevator>();
		elevator.elevatorPlatform = ModePrefabs.ElevatorPlatform;
		elevator.height = height;
		elevator.appearHeight = 0.5f;
		elevator.retractDist = 3f;
		elevator.delayBetweenPlatforms = 3f;
		elevator.appearConfig = new TweenConfig { duration = 0.5f, easeType = GoEaseType.Linear };
		elevator.moveConfig = new TweenConfig { duration = 2.5f, delay = 0.5f, easeType = GoEaseType.Linear };
		elevator.disappearConfig = new TweenConfig { duration = 1f, delay = 0.5f, easeType = GoEaseType.Linear };
	}

	/// <summary>
	/// A jump pad throwing whoever steps on it to its target (offset from the pad). The launch speed and flight time
	/// are worked out from the jump height as the editor stores them (JumpPad.UpdateJumpSpeed, gravity 15).
	/// </summary>
	private static JumpPad JumpPad(Vector3 at, Vector3 targetOffset, float jumpHeight, float magicNumber)
	{
		GameObject go = Trigger("JumpPad", at, new Vector3(2f, 0.6f, 2f), new Vector3(0f, 0.3f, 0f));
		View.Obj("Model", go).Add<MeshRenderer>().sharedMaterial = View.Material();
		JumpPad pad = go.Add<JumpPad>();
		pad.soundEffect = new AudioClipContainer { clip = View.Clip("JumpPad", 0.5f) };
		pad.targetOffset = targetOffset;
		pad.jumpHeight = jumpHeight;
		pad.magicNumber = magicNumber;
		const float gravity = 15f;
		pad.jumpSpeed = Mathf.Sqrt(2f * gravity * jumpHeight);
		pad.jumpDuration = (pad.jumpSpeed + Mathf.Sqrt(2f * gravity * targetOffset.y - pad.jumpSpeed)) / gravity;
		return pad;
	}

	/// <summary>An off-mesh link for the bots from one point to another (its end is its child).</summary>
	internal static T Link<T>(string name, Vector3 from, Vector3 to) where T : NodeLink2
	{
		GameObject go = View.Obj(name);
		go.transform.position = from;
		GameObject end = View.Obj("End", go);
		end.transform.position = to;
		T link = go.Add<T>();
		link.end = end.transform;
		return link;
	}
}
