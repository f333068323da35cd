// What the game modes read in a map scene, on every map: the hills of King of the Hill (the HillManager moves the
// live one between them), the places pickups appear (Capture the Fun, Coin Battle, Bomb Assault) with the
// controller that hands them out, one bomb base per player slot (the first four also the team bases), the weapon
// crates of Murder Mystery with its clue zones, and the Bearpocalypse's bear spawner. A mode leaves the others'
// objects idle: bases and crates hide themselves until their mode starts, a hill shows only while it is live.
// Build lays them out on the flat maps (Museum, Garden); the Spin map (MapSpin) lays the same objects around its
// wheel, each standing on the ground along its own "up".
using UnityEngine;

public static class MapModes
{
	/// <summary>The eight start points, one per player slot; bomb base i sits by spawn i.</summary>
	public static readonly Vector3[] Spawns =
	{
		new Vector3(-11f, 0f, -11f), new Vector3(11f, 0f, 11f), new Vector3(11f, 0f, -11f), new Vector3(-11f, 0f, 11f),
		new Vector3(0f, 0f, -13f), new Vector3(0f, 0f, 13f), new Vector3(-13f, 0f, 0f), new Vector3(13f, 0f, 0f)
	};

	/// <summary>The mode objects of the map; the Museum's centre hill is returned for its achievement.</summary>
	public static Hill Build(string map)
	{
		bool museum = map == "Museum";
		Hill centre = null;

		AddHillManager();
		if (museum)
		{
			centre = AddHill("CentreHill", Vector3.zero, 6f);
			AddHill("EastHill", new Vector3(6f, 0f, -6f), 4f);
			AddHill("WestHill", new Vector3(-6f, 0f, 6f), 4f);
		}
		else
		{
			AddHill("RoseHill", new Vector3(-4f, 0f, 7f), 5f);
			AddHill("PondHill", new Vector3(4f, 0f, -7f), 5f);
		}

		Pickups(museum
			? new[] { P(-3, -8), P(3, 8), P(8, -3), P(-8, 3), P(-12, -5), P(12, 5), P(-5, 12), P(5, -12), P(7, 7), P(-7, -7), P(12, -12), P(-12, 12) }
			: new[] { P(0, -10), P(0, 10), P(-10, 0), P(10, 0), P(-6, -4), P(6, 4), P(-4, -13), P(4, 13), P(13, -8), P(-13, -8), P(-2, 2), P(8, -13) },
			Ups(12));

		Vector3[] bases = new Vector3[Spawns.Length];
		for (int i = 0; i < Spawns.Length; i++)
		{
			bases[i] = Spawns[i] * 0.9f;
		}
		Bases(bases, Ups(bases.Length));

		Crates(museum
			? new[] { P(-13, -6), P(13, 6), P(6, 13), P(-6, -13) }
			: new[] { P(-13, -4), P(13, -6), P(-6, 13), P(6, -13) },
			Ups(4));

		MurderMystery();
		Bears();
		return centre;
	}

	private static Vector3 P(float x, float z)
	{
		return new Vector3(x, 0f, z);
	}

	/// <summary>The ups of n places on flat ground.</summary>
	private static Vector3[] Ups(int n)
	{
		Vector3[] ups = new Vector3[n];
		for (int i = 0; i < n; i++)
		{
			ups[i] = Vector3.up;
		}
		return ups;
	}

	/// <summary>The hill manager; it wakes before the hills, which register with it when they start.</summary>
	public static void AddHillManager()
	{
		View.Obj("HillManager", null, typeof(PhotonView), typeof(NetworkView), typeof(NetView), typeof(HillManager));
	}

	/// <summary>Murder Mystery's controller and its four clue zones (the quadrants around the middle).</summary>
	public static void MurderMystery()
	{
		GameObject murder = View.Obj("MurderMystery", null, typeof(PhotonView), typeof(NetworkView), typeof(NetView), typeof(MurderMysteryController));
		MurderMysteryZones zones = murder.Add<MurderMysteryZones>();
		zones.zoneType = MurderMysteryZones.ZoneType.Radial;
		zones.zones = new[] { Color.red, Color.blue, Color.green, Color.yellow };
	}

	/// <summary>The Bearpocalypse's spawner (its bears come out of the spawn points).</summary>
	public static void Bears()
	{
		View.Obj<BearpocalypseController>("Bearpocalypse").bearPrefab = ModePrefabs.Bear;
	}

	/// <summary>The rotation that stands an object made upright on a ground whose up is up.</summary>
	private static Quaternion Stand(Vector3 up)
	{
		return Quaternion.FromToRotation(Vector3.up, up);
	}

	/// <summary>
	/// A hill: a trigger zone over the ground (players standing in it and above its origin hold it) whose ring shows,
	/// in the holder's colour, while it is the live hill.
	/// </summary>
	public static Hill AddHill(string name, Vector3 at, float size)
	{
		GameObject go = MapProps.Trigger(name, at, new Vector3(size, 3f, size), new Vector3(0f, 1.5f, 0f));
		Hill hill = go.Add<Hill>();
		View.Obj("Ring", go).Add<MeshRenderer>().sharedMaterial = View.Material("Particles/Additive");
		return hill;
	}

	/// <summary>
	/// The places pickups appear (a unit over the ground along its up), and the controller with the three sets of
	/// pickups: the fun (with its weapon), the bomb (the carrier keeps their own weapon) and the coins.
	/// </summary>
	public static void Pickups(Vector3[] places, Vector3[] ups)
	{
		GameObject go = View.Obj("CaptureTheFun", null, typeof(PhotonView), typeof(NetworkView), typeof(NetView));
		CaptureTheFunController controller = go.Add<CaptureTheFunController>();
		controller.prefabs = new[]
		{
			new CaptureTheFunController.dlcSet { funPickupPrefab = ModePrefabs.FunPickup, funWeaponPrefab = ModePrefabs.FunWeapon }
		};
		controller.bombAssaultSet = new CaptureTheFunController.dlcSet { funPickupPrefab = ModePrefabs.BombPickup };
		controller.moneySet = new CaptureTheFunController.dlcSet { funPickupPrefab = ModePrefabs.Coin };
		for (int i = 0; i < places.Length; i++)
		{
			GameObject place = View.Obj("PickupPoint" + (i + 1), go);
			place.transform.position = places[i] + ups[i];
			place.Add<Pickup>();
		}
	}

	/// <summary>The base manager with one bomb base per player slot, base i on the ground at places[i].</summary>
	public static void Bases(Vector3[] places, Vector3[] ups)
	{
		GameObject bases = View.Obj("BaseManager", null, typeof(PhotonView), typeof(NetworkView), typeof(NetView), typeof(BaseManager));
		for (int i = 0; i < places.Length; i++)
		{
			AddBase(bases, i, places[i], ups[i]);
		}
	}

	/// <summary>
	/// Player slot i's bomb base (in team games, team i's): a trigger the carrier arms and the owner disarms, its pad
	/// in the owner's colour and the bomb shown while armed. It hides itself until Bomb Assault starts.
	/// </summary>
	private static void AddBase(GameObject parent, int slot, Vector3 at, Vector3 up)
	{
		GameObject go = MapProps.Trigger("Base" + (slot + 1), at, new Vector3(3f, 3f, 3f), new Vector3(0f, 1.5f, 0f), parent);
		go.transform.rotation = Stand(up);
		BombBase bombBase = go.Add<BombBase>();
		bombBase.connectedPlayer = slot;
		bombBase.explosionPrefab = ModePrefabs.Explosion;
		bombBase.explosionSound = new AudioClipContainer { clip = View.Clip("BaseExplosion", 2f) };
		View.Obj("Pad", go).Add<MeshRenderer>().sharedMaterial = View.Material();
		GameObject bomb = View.Obj("Bomb", go);
		bomb.transform.localPosition = new Vector3(0f, 0.5f, 0f);
		bomb.Add<MeshRenderer>().sharedMaterial = View.Material();
		bomb.SetActive(false);
		bombBase.visualBomb = bomb;
	}

	/// <summary>The weapon crates (Murder Mystery): a player facing one takes its weapon on touch.</summary>
	public static void Crates(Vector3[] places, Vector3[] ups)
	{
		GameObject go = View.Obj("WeaponCacheManager", null, typeof(PhotonView), typeof(NetworkView), typeof(NetView));
		for (int i = 0; i < places.Length; i++)
		{
			GameObject crate = View.Obj("Crate" + (i + 1), go);
			crate.transform.position = places[i] + ups[i] * 0.5f;
			crate.transform.rotation = Stand(ups[i]);
			crate.Add<BoxCollider>();
			crate.Add<MeshRenderer>().sharedMaterial = View.Material();
			crate.Add<WeaponCache>();
		}
		go.Add<WeaponCacheManager>();
	}
}
