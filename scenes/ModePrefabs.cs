// The prefabs of the game modes and map props, as the inspector would hold them: the pickups of Capture the Fun,
// Bomb Assault and Coin Battle with the weapon the fun hands its holder, a base's explosion, an elevator's
// platform and the bear of the Bearpocalypse. Built once, the first time a map asks for them.
using UnityEngine;

public static class ModePrefabs
{
	private static GameObject _funPickup, _funWeapon, _bombPickup, _coin, _explosion, _elevatorPlatform, _bear;

	/// <summary>The fun of Capture the Fun: its holder scores by the second.</summary>
	public static GameObject FunPickup
	{
		get { return _funPickup ?? (_funPickup = Engine.Asset(() => Pickup("FunPickup", "fun"))); }
	}

	/// <summary>What the fun's holder fights with (an extra weapon: Weapon.AdditionalWeapons).</summary>
	public static GameObject FunWeapon
	{
		get { return _funWeapon ?? (_funWeapon = Engine.Asset(() => Weapon("Fun"))); }
	}

	/// <summary>The bomb of Bomb Assault, carried to an enemy base and armed there.</summary>
	public static GameObject BombPickup
	{
		get { return _bombPickup ?? (_bombPickup = Engine.Asset(() => Pickup("BombPickup", "bomb"))); }
	}

	/// <summary>A coin of Coin Battle: taken on touch, worth points.</summary>
	public static GameObject Coin
	{
		get { return _coin ?? (_coin = Engine.Asset(() => Pickup("Coin", "coin"))); }
	}

	/// <summary>A base's explosion: it goes back to the pool when its (blank) particles are done.</summary>
	public static GameObject Explosion
	{
		get { return _explosion ?? (_explosion = Engine.Asset(() => View.Obj("BaseExplosion", null, typeof(CleanUpParticles)))); }
	}

	/// <summary>One platform of an elevator: the body the elevator drives, a moving platform the riders stand on.</summary>
	public static GameObject ElevatorPlatform
	{
		get
		{
			return _elevatorPlatform ?? (_elevatorPlatform = Engine.Asset(() =>
			{
				GameObject go = View.Obj("ElevatorPlatform");
				GameObject platform = View.Obj("Platform", go);
				Rigidbody body = platform.Add<Rigidbody>();
				body.useGravity = false;
				platform.Add<BoxCollider>().size = new Vector3(3f, 0.3f, 3f);
				platform.Add<MeshRenderer>().sharedMaterial = View.Material();
				platform.Add<MovingPlatform>();
				return go;
			}));
		}
	}

	/// <summary>The Bearpocalypse's bear: a projectile that bounds about and hugs the players it meets.</summary>
	public static GameObject Bear
	{
		get
		{
			return _bear ?? (_bear = Engine.Asset(() =>
			{
				GameObject go = View.Obj("Bear");
				Rigidbody body = go.Add<Rigidbody>();
				body.useGravity = false;
				go.Add<SphereCollider>().radius = 0.5f;
				SphereCollider sense = go.Add<SphereCollider>();
				sense.isTrigger = true;
				sense.radius = 4f;
				Projectile projectile = go.Add<Projectile>();
				projectile.scaleColliders = false;
				go.Add<BearMovement>();
				View.Obj("Model", go, typeof(Animator)).Add<MeshRenderer>().sharedMaterial = View.Material();
				return go;
			}));
		}
	}

	/// <summary>
	/// A floating pickup: a trigger that players walk into, on a kinematic body so that jump pads and wind tunnels
	/// can push it, and its model.
	/// </summary>
	private static GameObject Pickup(string name, string sprite)
	{
		GameObject go = View.Obj(name);
		go.layer = View.IgnoreRaycastLayer;
		Rigidbody body = go.Add<Rigidbody>();
		body.isKinematic = true;
		body.useGravity = false;
		SphereCollider zone = go.Add<SphereCollider>();
		zone.isTrigger = true;
		zone.radius = 1f;
		CaptureTheFunPickup pickup = go.Add<CaptureTheFunPickup>();
		pickup.spriteName = sprite;
		pickup.pickUpSound = new AudioClipContainer { clip = View.Clip(name + "PickUp", 0.5f) };
		GameObject model = View.Obj("Model", go);
		model.layer = View.IgnoreRaycastLayer;
		model.Add<MeshRenderer>().sharedMaterial = View.Material();
		return go;
	}

	/// <summary>A weapon that hits along the aim ray, paced by its animator's Shoot and Reload states.</summary>
	private static GameObject Weapon(string name)
	{
		return WeaponPrefabs.WeaponRoot(name).gameObject;
	}
}
