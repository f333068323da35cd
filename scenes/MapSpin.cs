// The Spin map: a wheel that SpinGravity turns gravity around. SpinGravity fixes the wheel in its code: its axis runs
// along z from -23.5 to 23.5, gravity pulls toward that axis, and only within the band |x| <= 6.8 (outside it a body
// keeps the gravity it had). So the ground is the outside of a solid around the axis, 13.6 wide: a flat top and a flat
// underside 47 long, joined at each end by a half-round of radius 6, all of box colliders; players walk on round it
// and stand upside down underneath. A tunnel through the middle, SpinGravity's trigger, speeds whoever drops into it
// through to the other side (the bots' links through it are spin tunnel links). Spawn points and the modes' objects
// lie on the top and the underside, each standing along its own up; fall catchers all round end whoever leaves the
// band and falls away.
using UnityEngine;

public static class MapSpin
{
	/// <summary>The map's scene name, as the game's code compares it (PlayerAchievements).</summary>
	public const string Name = "Spin";

	/// <summary>Half the length of the flat parts: the ends of SpinGravity's axis.</summary>
	private const float Length = 23.5f;

	/// <summary>Half the band's width: SpinGravity's slice.</summary>
	private const float HalfWidth = 6.8f;

	/// <summary>The wheel's radius: the ground is this far from the axis.</summary>
	private const float Radius = 6f;

	/// <summary>The tunnel's hole through the middle: half its width (x) and half its length (z).</summary>
	private const float HoleX = 2f, HoleZ = 1.5f;

	/// <summary>How many boxes lie round each half-round end, and how thick they are.</summary>
	private const int EndBoxes = 12;
	private const float Thickness = 1f;

	/// <summary>The eight start points (x, z) by player slot, even slots on the top, odd ones underneath.</summary>
	private static readonly Vector2[] Spawns =
	{
		new Vector2(-4f, -17f), new Vector2(4f, 17f), new Vector2(4f, 17f), new Vector2(-4f, -17f),
		new Vector2(4f, -7f), new Vector2(-4f, 7f), new Vector2(-4f, 7f), new Vector2(4f, -7f)
	};

	public static void Build()
	{
		// The overview camera looks at the wheel from the east side, the whole loop in view.
		GameObject camera = GameObject.Find("Main Camera");
		camera.transform.position = new Vector3(55f, 0f, 0f);
		camera.transform.rotation = Quaternion.LookRotation(Vector3.left);

		Wheel();
		Tunnel();
		for (int i = 0; i < Spawns.Length; i++)
		{
			bool top = i % 2 == 0;
			Vector2 p = Spawns[i];
			MapScene.Spawn("SpawnPoint" + (i + 1), Ground(p.x, p.y, top), Up(top), new Vector3(0f, 0f, -Mathf.Sign(p.y)), SpawnPoint.SpawnType.Neutral);
		}
		// Team A on the top at the south end, team B underneath at the north end, facing the middle.
		for (int i = 0; i < 3; i++)
		{
			MapScene.Spawn("TeamASpawn" + (i + 1), Ground(4f * (i - 1), -20f, true), Vector3.up, Vector3.forward, SpawnPoint.SpawnType.TeamA);
			MapScene.Spawn("TeamBSpawn" + (i + 1), Ground(4f * (1 - i), 20f, false), Vector3.down, Vector3.back, SpawnPoint.SpawnType.TeamB);
		}
		Modes();
		FallCatchers();
	}

	/// <summary>The ground at (x, z) on the top or underneath.</summary>
	private static Vector3 Ground(float x, float z, bool top)
	{
		return new Vector3(x, top ? Radius : -Radius, z);
	}

	private static Vector3 Up(bool top)
	{
		return top ? Vector3.up : Vector3.down;
	}

	/// <summary>
	/// The solid between the top and the underside (in four blocks round the tunnel's hole) and the boxes round each
	/// end, each a flat piece tangent to the half-round at its middle, the pieces meeting edge to edge.
	/// </summary>
	private static void Wheel()
	{
		float height = 2f * Radius, width = 2f * HalfWidth;
		float blockLength = Length - HoleZ;
		MapScene.Box("CoreSouth", new Vector3(0f, 0f, -(HoleZ + blockLength / 2f)), new Vector3(width, height, blockLength));
		MapScene.Box("CoreNorth", new Vector3(0f, 0f, HoleZ + blockLength / 2f), new Vector3(width, height, blockLength));
		float sideWidth = HalfWidth - HoleX;
		MapScene.Box("CoreWest", new Vector3(-(HoleX + sideWidth / 2f), 0f, 0f), new Vector3(sideWidth, height, 2f * HoleZ));
		MapScene.Box("CoreEast", new Vector3(HoleX + sideWidth / 2f, 0f, 0f), new Vector3(sideWidth, height, 2f * HoleZ));

		float step = Mathf.PI / EndBoxes;
		float pieceLength = 2f * Radius * Mathf.Tan(step / 2f) + 0.02f;
		foreach (float end in new[] { 1f, -1f })
		{
			Vector3 axisEnd = new Vector3(0f, 0f, end * Length);
			for (int i = 0; i < EndBoxes; i++)
			{
				// From the top (angle 0) over the end to the underside (angle pi).
				float angle = (i + 0.5f) * step;
				Vector3 up = new Vector3(0f, Mathf.Cos(angle), end * Mathf.Sin(angle));
				Vector3 along = Vector3.Cross(Vector3.right, up) * end;
				GameObject piece = MapScene.Box((end > 0f ? "NorthEnd" : "SouthEnd") + (i + 1), axisEnd + up * (Radius - Thickness / 2f), new Vector3(width, Thickness, pieceLength));
				piece.transform.rotation = Quaternion.LookRotation(along, up);
			}
		}
	}

	/// <summary>
	/// The tunnel through the middle: SpinGravity on a trigger filling the hole, and for the bots a spin tunnel link
	/// each way up (from the underside to the top, the way their paths climb), one from each side of the hole.
	/// </summary>
	private static void Tunnel()
	{
		MapProps.Trigger("SpinGravity", Vector3.zero, new Vector3(2f * HoleX, 2f * Radius, 2f * HoleZ)).Add<SpinGravity>();

		// A link starts over the hole's edge (a bot slows down as it nears a link's start, so it must already be
		// falling there) and ends beside the hole on the other side.
		float over = HoleZ - 0.5f, beside = HoleZ + 1f;
		TunnelLink("TunnelLinkSouth", new Vector3(0f, -Radius - 1.05f, -over), new Vector3(0f, Radius + 1.05f, beside));
		TunnelLink("TunnelLinkNorth", new Vector3(0f, -Radius - 1.05f, over), new Vector3(0f, Radius + 1.05f, -beside));
	}

	private static void TunnelLink(string name, Vector3 from, Vector3 to)
	{
		AIJumpDownLink link = MapProps.Link<AIJumpDownLink>(name, from, to);
		link.jump = false;
		link.isSpinTunnel = true;
	}

	/// <summary>
	/// The modes' objects: a hill on the top and one underneath (a hill counts those above its origin, so the one
	/// underneath has its origin at the bottom of its zone), pickups, one bomb base by each slot's spawn, crates,
	/// Murder Mystery's zones (the quadrants of the band) and the bears.
	/// </summary>
	private static void Modes()
	{
		MapModes.AddHillManager();
		MapModes.AddHill("TopHill", Ground(0f, 12f, true), 5f);
		MapModes.AddHill("UndersideHill", Ground(0f, -12f, false) + Vector3.down * 3f, 5f);

		Vector2[] pickups =
		{
			new Vector2(0f, -12f), new Vector2(0f, 12f), new Vector2(-5f, -3f), new Vector2(5f, 3f), new Vector2(3f, -21f), new Vector2(-3f, 21f),
			new Vector2(0f, 12f), new Vector2(0f, -12f), new Vector2(5f, -3f), new Vector2(-5f, 3f), new Vector2(-3f, -21f), new Vector2(3f, 21f)
		};
		Vector3[] places = new Vector3[pickups.Length], ups = new Vector3[pickups.Length];
		for (int i = 0; i < pickups.Length; i++)
		{
			// The first six on the top, the others underneath.
			bool top = i < pickups.Length / 2;
			places[i] = Ground(pickups[i].x, pickups[i].y, top);
			ups[i] = Up(top);
		}
		MapModes.Pickups(places, ups);

		places = new Vector3[Spawns.Length];
		ups = new Vector3[Spawns.Length];
		for (int i = 0; i < Spawns.Length; i++)
		{
			bool top = i % 2 == 0;
			places[i] = Ground(Spawns[i].x, Spawns[i].y * 0.8f, top);
			ups[i] = Up(top);
		}
		MapModes.Bases(places, ups);

		MapModes.Crates(
			new[] { Ground(-5f, -10f, true), Ground(5f, 10f, true), Ground(5f, -10f, false), Ground(-5f, 10f, false) },
			new[] { Vector3.up, Vector3.up, Vector3.down, Vector3.down });
		MapModes.MurderMystery();
		MapModes.Bears();
	}

	/// <summary>
	/// Fall catchers all round, far enough out that the tunnel's throw (up to about 17.5 over the ground) stays clear
	/// of them: whoever leaves the band falls on along the gravity they had and meets one.
	/// </summary>
	private static void FallCatchers()
	{
		const float far = 40f, size = 200f;
		MapProps.Trigger("FallCatcherOver", new Vector3(0f, far, 0f), new Vector3(size, 2f, size)).Add<FallCatcher>();
		MapProps.Trigger("FallCatcherUnder", new Vector3(0f, -far, 0f), new Vector3(size, 2f, size)).Add<FallCatcher>();
		MapProps.Trigger("FallCatcherNorth", new Vector3(0f, 0f, Length + far), new Vector3(size, size, 2f)).Add<FallCatcher>();
		MapProps.Trigger("FallCatcherSouth", new Vector3(0f, 0f, -Length - far), new Vector3(size, size, 2f)).Add<FallCatcher>();
	}

	/// <summary>
	/// Where training's objects go (TrainingView.Map lays them out for a floor at height 0, 32 wide): onto the top of
	/// the wheel, drawn in to the band's width; the player at the south, the dummies' routes across the band before them.
	/// </summary>
	public static readonly Vector3 TrainingOrigin = new Vector3(0f, Radius, 0f), TrainingScale = new Vector3(0.6f, 1f, 1f);
}
