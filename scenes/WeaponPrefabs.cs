// The player's ten weapons (Weapon.weapons, in Weapon.Index order) as the inspector holds them: each weapon's stats (the
// WeaponProperties layer over the player's base values), its animator's states (shoot; reload, with the half-way point
// where a reload without spare rounds waits; the charge states of the weapons that charge) and the parts its own
// scripts read: the projectiles and their origin, the charge effects and movement, the scope, the shells, the smoke
// trails, the crate a crate mode shows it in, and the pooled effects (muzzle smoke, explosions). Also the weapon skins
// (the player's PlayerDLC packs) and the HUD's weapon switch panel.
// Models are blank placeholders; a prefab is built as an asset and copied by the pool.
using UnityEngine;

public static class WeaponPrefabs
{
	/// <summary>The weapons in Weapon.Index order (Blunderbuss … Wallhacker).</summary>
	public static GameObject[] Build()
	{
		GameObject smoke = Engine.Asset(MuzzleSmoke);
		GameObject explosion = Engine.Asset(Explosion);
		return new[]
		{
			Engine.Asset(() => Blunderbuss(smoke)),
			Engine.Asset(HobbyHorse),
			Engine.Asset(() => GrenadeLauncher(Engine.Asset(() => Grenade(explosion)))),
			Engine.Asset(CandleStick),
			Engine.Asset(Chefolet),
			Engine.Asset(() => RevolverRifle(smoke)),
			Engine.Asset(() => Crossbow(Engine.Asset(Bolt))),
			Engine.Asset(() => BearBomb(Engine.Asset(() => Bear(explosion)))),
			Engine.Asset(() => Yoyo(Engine.Asset(YoyoProjectile))),
			Engine.Asset(Wallhacker)
		};
	}

	// ---------------------------------------------------------------- the weapons

	/// <summary>A wide hitscan blast; one shell, dropped on the shot and loaded again half-way through the reload.</summary>
	private static GameObject Blunderbuss(GameObject smoke)
	{
		WeaponAnimator anim = Weapon("Blunderbuss", out PlayerProperties.Weapon stats, false);
		stats.reloadTime = F(1f);
		stats.maxRaduis = F(2f);
		stats.distToMaxWidth = F(10f);
		Muzzle(anim, smoke);
		anim.shells = new Renderer[] { Model(anim.gameObject, "Shell") };
		anim.Add<ShellRelease>();
		Animator animator = anim.GetComponent<Animator>();
		Event(animator, "Shoot", "HideShell", 0.05f, 0);
		Event(animator, "Reload", "ShowShell", 0.6f, 0);
		return anim.gameObject;
	}

	/// <summary>A charge at close range: the rider is pushed forwards and kills what the horse meets while charging.</summary>
	private static GameObject HobbyHorse()
	{
		WeaponAnimator anim = Weapon("HobbyHorse", out PlayerProperties.Weapon stats, true);
		Charge(stats, 1, 2f, 0.5f);
		stats.reloadTime = F(1.5f);
		stats.maxRange = F(3f);
		stats.maxRaduis = F(1.2f);
		stats.distToMaxWidth = F(1f);
		anim.lethalDuringCharge = true;
		ChargeMovement move = anim.Add<ChargeMovement>();
		move.forceForwardMovement = true;
		move.speedMod = 1.8f;
		move.slowLook = true;
		move.slowLookAmount = 60f;
		move.stickToGround = true;
		return anim.gameObject;
	}

	/// <summary>Lobs a grenade that blows up when its fuse runs out or when it hits a player.</summary>
	private static GameObject GrenadeLauncher(GameObject grenade)
	{
		WeaponAnimator anim = Weapon("GrenadeLauncher", out PlayerProperties.Weapon stats, false);
		stats.reloadTime = F(1.2f);
		stats.maxRange = F(25f);
		Launcher<ProjectileWeapon>(anim, grenade, 18f, 0.15f);
		return anim.gameObject;
	}

	/// <summary>A short burst of flame: it burns along the aim for its lethal time.</summary>
	private static GameObject CandleStick()
	{
		WeaponAnimator anim = Weapon("Candelabra", out PlayerProperties.Weapon stats, false);
		stats.lethalTime = F(0.5f);
		stats.reloadTime = F(1.5f);
		stats.maxRange = F(6f);
		stats.maxRaduis = F(1.5f);
		stats.distToMaxWidth = F(3f);
		anim.fireArc = View.Obj<ParticleSystem>("FireArc", anim.gameObject);
		anim.fireArc.loop = false;
		anim.fireArc.duration = 0.5f;
		return anim.gameObject;
	}

	/// <summary>Charges in steps, showing the charge on the crosshair, then fires one wide blast.</summary>
	private static GameObject Chefolet()
	{
		WeaponAnimator anim = Weapon("Chefolet", out PlayerProperties.Weapon stats, true);
		Charge(stats, 3, 0.5f, 0.5f);
		stats.reloadTime = F(1.5f);
		stats.maxRange = F(25f);
		stats.maxRaduis = F(3f);
		stats.distToMaxWidth = F(6f);
		anim.lethalDuringCharge = false;
		WeaponChargeEffects effects = anim.Add<WeaponChargeEffects>();
		effects.particleSystems = new[] { View.Obj<ParticleSystem>("ChargeGlow", anim.gameObject) };
		effects.cooldownSystems = new[] { View.Obj<ParticleSystem>("Steam", anim.gameObject) };
		effects.chargeSound = View.Clip("ChefoletCharge", 2f);
		effects.chargeDial = View.Obj("Dial", anim.gameObject).transform;
		effects.shakeInfo = new WeaponAnimator.WeaponShakeInfo { kick = 0f, rotationSize = 0.5f, translationSize = 0.02f };
		effects.endParticlesImmediate = true;
		return anim.gameObject;
	}

	/// <summary>A long-range rifle with six rounds a clip, whose shells drop out at the reload.</summary>
	private static GameObject RevolverRifle(GameObject smoke)
	{
		WeaponAnimator anim = Weapon("RevolverRifle", out PlayerProperties.Weapon stats, false);
		stats.clipSize = I(6);
		stats.timeBetweenShots = F(0.5f);
		stats.reloadTime = F(2.5f);
		stats.maxRange = F(150f);
		stats.maxRaduis = F(0.6f);
		stats.distToMaxWidth = F(10f);
		Muzzle(anim, smoke);
		anim.shells = new Renderer[6];
		for (int i = 0; i < anim.shells.Length; i++) anim.shells[i] = Model(anim.gameObject, "Shell" + (i + 1));
		anim.showAllShellsOnRespawn = true;
		anim.Add<ShellRelease>();
		return anim.gameObject;
	}

	/// <summary>
	/// The bolt leaves as the charge starts and a lethal beam joins it to the bow while the trigger is held; letting go
	/// flares the beam and ends it.
	/// </summary>
	private static GameObject Crossbow(GameObject bolt)
	{
		WeaponAnimator anim = Weapon("Crossbow", out PlayerProperties.Weapon stats, true);
		Charge(stats, 2, 0.75f, 0.5f);
		stats.reloadTime = F(1.5f);
		stats.maxRange = F(40f);
		Launcher<CrossbowProjectileWeapon>(anim, bolt, 60f, 0f);
		return anim.gameObject;
	}

	/// <summary>Sends a bear out as the charge starts (the crank turns); letting go makes it blow up.</summary>
	private static GameObject BearBomb(GameObject bear)
	{
		WeaponAnimator anim = Weapon("BearBomb", out PlayerProperties.Weapon stats, true);
		Charge(stats, 1, 3f, 0.5f);
		stats.reloadTime = F(2f);
		stats.maxRange = F(20f);
		// The crank is in the bear bomb's Awake, so it comes before the script.
		Transform crank = View.Obj("Crank", anim.gameObject).transform;
		Launcher<BearProjectileWeapon>(anim, bear, 5f, 0.3f).crank = crank;
		return anim.gameObject;
	}

	/// <summary>Throws the yoyo out; it comes back to where it was thrown from, killing whoever it meets.</summary>
	private static GameObject Yoyo(GameObject yoyo)
	{
		WeaponAnimator anim = Weapon("Yoyo", out PlayerProperties.Weapon stats, false);
		stats.reloadTime = F(1f);
		stats.maxRange = F(15f);
		Launcher<YoyoProjectileWeapon>(anim, yoyo, 20f, 0f);
		return anim.gameObject;
	}

	/// <summary>Charges with its scope's sight line showing, then shoots a narrow ray through walls.</summary>
	private static GameObject Wallhacker()
	{
		WeaponAnimator anim = Weapon("Wallhacker", out PlayerProperties.Weapon stats, true);
		Charge(stats, 1, 1.5f, 1f);
		stats.reloadTime = F(2f);
		stats.maxRange = F(200f);
		stats.maxRaduis = F(0.4f);
		stats.distToMaxWidth = F(10f);
		anim.goThroughWalls = true;
		anim.lethalDuringCharge = false;
		anim.muzzleOrigin = Origin(anim.gameObject, "Muzzle");
		LineRenderer sight = anim.Add<LineRenderer>();
		sight.sharedMaterial = View.Material("Particles/Additive");
		sight.SetVertexCount(2);
		sight.enabled = false;
		WallhackerScope scope = anim.Add<WallhackerScope>();
		scope.sightOrigin = Origin(anim.gameObject, "SightOrigin");
		return anim.gameObject;
	}

	// ---------------------------------------------------------------- skins

	/// <summary>
	/// The weapon skins (PlayerDLC.dlcPackages), one weapon a pack: a free pack (id -1, everyone's) with a golden
	/// blunderbuss, which lights itself, and the holiday pack, owned only where the platform says so (its DLC id), with a
	/// candelabra. A skin is the weapon again under another object name; its look is a blank placeholder.
	/// </summary>
	public static PlayerDLC.DLC[] Skins()
	{
		GameObject golden = Engine.Asset(() => Blunderbuss(Engine.Asset(MuzzleSmoke)));
		golden.name = "GoldenBlunderbuss";
		golden.GetComponent<WeaponAnimator>().useGoldenLight = true;
		GameObject holiday = Engine.Asset(CandleStick);
		holiday.name = "HolidayCandelabra";
		return new[] { Skin("Golden weapons", -1, golden, global::Weapon.Index.Blunderbuss, "Weapon_Skin_Golden"), Skin("Holiday pack", 337020, holiday, global::Weapon.Index.CandleStick, "Weapon_Skin_Holiday") };
	}

	private static PlayerDLC.DLC Skin(string pack, int id, GameObject weapon, global::Weapon.Index index, string skinName)
	{
		PlayerDLC.DLC.WeaponReplacement replacement = new PlayerDLC.DLC.WeaponReplacement { newWeapon = weapon, index = (int)index, replacementID = 1, skinName = skinName };
		return new PlayerDLC.DLC { name = pack, id = id, weaponReplacements = new[] { replacement } };
	}

	// ---------------------------------------------------------------- projectiles and effects

	/// <summary>The weapon's projectile body on the projectile layer: rigidbody, its net view, the Projectile.</summary>
	private static Projectile Body(string name, bool gravity, out GameObject go)
	{
		go = View.Obj(name);
		go.layer = View.IgnoreRaycastLayer;
		// The launcher turns the projectile half round (its origin's rotation × 180° × this one): this faces it forwards.
		go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
		go.Add<Rigidbody>().useGravity = gravity;
		go.Add<PhotonView>();
		go.Add<NetworkView>();
		go.Add<NetView>();
		// In a room projectiles are instantiated over the network, by name from the resources.
		Engine.RegisterResource(name, go);
		return go.Add<Projectile>();
	}

	/// <summary>A grenade: it falls, and explodes at the end of its fuse or on a player.</summary>
	private static GameObject Grenade(GameObject explosion)
	{
		Projectile p = Body("Grenade", true, out GameObject go);
		go.Add<SphereCollider>().radius = 0.15f;
		go.GetComponent<Rigidbody>().drag = 1f;
		p.timeToLive = 1.5f;
		p.radius = 3.5f;
		p.particles = explosion;
		p.explosionSound = View.Clip("GrenadeExplosion", 1.5f);
		p.explosionVolume = 1f;
		p.coloredRenderer = Model(go, "Model");
		return go;
	}

	/// <summary>A crossbow bolt: it flies straight, sticks in walls and kills what it touches; its lightning trails it.</summary>
	private static GameObject Bolt()
	{
		Projectile p = Body("CrossbowBolt", false, out GameObject go);
		CapsuleCollider shaft = go.Add<CapsuleCollider>();
		shaft.direction = 2;
		shaft.height = 0.8f;
		shaft.radius = 0.05f;
		p.dontExplode = true;
		p.timeToLive = 10f;
		p.radius = 0.5f;
		p.scaleColliders = false;
		LineRenderer beam = go.Add<LineRenderer>();
		beam.sharedMaterial = View.Material("Particles/Additive");
		ParticleSystem sparks = go.Add<ParticleSystem>();
		sparks.startLifetime = 0.3f;
		go.Add<StickToWalls>().rigidbodiesToStickTo = 0;
		go.Add<CrossbowBoltCleanup>();
		CrossbowLightningEffects lightning = go.Add<CrossbowLightningEffects>();
		lightning.nodes = new Transform[3];
		for (int i = 0; i < lightning.nodes.Length; i++)
		{
			lightning.nodes[i] = View.Obj("Node" + (i + 1), go).transform;
			lightning.nodes[i].localPosition = new Vector3(0f, 0f, 0.4f * (i - 1));
		}
		return go;
	}

	/// <summary>A bear: it bounds about (its hugging sense is a trigger the Danger Bears mutator wakes) until told to blow up.</summary>
	private static GameObject Bear(GameObject explosion)
	{
		Projectile p = Body("Bear", true, out GameObject go);
		go.Add<SphereCollider>().radius = 0.4f;
		SphereCollider sense = go.Add<SphereCollider>();
		sense.isTrigger = true;
		sense.radius = 4f;
		p.timeToLive = -1f;
		p.radius = 4f;
		p.particles = explosion;
		p.explosionSound = View.Clip("BearExplosion", 2f);
		p.explosionVolume = 1f;
		BearMovement bear = go.Add<BearMovement>();
		bear.bounceSound = new AudioClipContainer { clip = View.Clip("BearBounce", 0.3f) };
		GameObject model = View.Obj("Model", go, typeof(Animator));
		p.coloredRenderer = Model(model, "Body");
		View.Obj<ParticleSystem>("Love", go).enableEmission = false;
		return go;
	}

	/// <summary>The yoyo: out along the throw, back after a second and a half; it kills what it touches, its thrower too.</summary>
	private static GameObject YoyoProjectile()
	{
		Projectile p = Body("Yoyo", false, out GameObject go);
		go.Add<SphereCollider>().radius = 0.3f;
		p.dontExplode = true;
		p.timeToLive = 10f;
		// It grows to three times its size as it leaves: it reaches as far as it has grown.
		p.radius = 1.2f;
		p.coloredRenderer = Model(go, "Model");
		YoyoProjectile yoyo = go.Add<YoyoProjectile>();
		yoyo.movementNoise = new AudioClipContainer { clip = View.Clip("YoyoWhirr", 1f) };
		yoyo.acceleration = 30f;
		View.Obj<ParticleSystem>("Trail", go);
		return go;
	}

	/// <summary>The smoke out of a muzzle (pooled: warmed with the weapons, back in the pool when it has died away).</summary>
	private static GameObject MuzzleSmoke()
	{
		ParticleSystem smoke = View.Obj<ParticleSystem>("MuzzleSmoke");
		smoke.loop = false;
		smoke.duration = 0.3f;
		smoke.startLifetime = 0.7f;
		return smoke.gameObject;
	}

	/// <summary>An explosion (pooled: it puts itself back when its particles are done).</summary>
	private static GameObject Explosion()
	{
		ParticleSystem fire = View.Obj<ParticleSystem>("Explosion");
		fire.loop = false;
		fire.duration = 0.5f;
		fire.startLifetime = 1f;
		fire.Add<CleanUpParticles>();
		return fire.gameObject;
	}

	// ---------------------------------------------------------------- parts

	/// <summary>
	/// The weapon's root: its properties (stats over the player's base values), its animator with the reload's half-way
	/// point and the charge states of a weapon that charges, a blank model in the player's colour, and the crate a
	/// crate mode shows it in.
	/// </summary>
	private static WeaponAnimator Weapon(string name, out PlayerProperties.Weapon stats, bool charges)
	{
		WeaponAnimator anim = WeaponRoot(name);
		WeaponProperties properties = anim.GetComponent<WeaponProperties>();
		stats = properties.weaponProperties.weapon;
		properties.weaponCratePrefab = Engine.Asset(() =>
		{
			GameObject crate = View.Obj(name + "Crate");
			crate.transform.localPosition = new Vector3(0f, 0.6f, 0f);
			Model(crate, "Model");
			return crate;
		});

		Animator animator = anim.GetComponent<Animator>();
		// Half-way the reload asks whether there are rounds to load (without, it waits there: one-shot reloading).
		Event(animator, "Reload", "HalfReload", 0.5f, 0);
		if (charges)
		{
			// The "Charge" trigger leads into the charge's start, which runs into the loop held until the shot.
			animator.states.Add(new AnimatorStateSetting("Charge", 0f, "ChargeStart"));
			animator.states.Add(new AnimatorStateSetting("ChargeStart", 0.2f, "ChargeLoop"));
			animator.states.Add(new AnimatorStateSetting("ChargeLoop", 1f, "", true));
		}
		anim.coloredRenderers = new Renderer[] { Model(anim.gameObject, "Model") };
		return anim;
	}

	/// <summary>
	/// What every weapon's root holds (the player's and the fun's): its place in the hand, its properties with the name
	/// its icon, crosshair and term are made from, its animator's Shoot and Reload states, and its WeaponAnimator. The
	/// shot fires at once (there is no "ShootEffect" animation event here).
	/// </summary>
	internal static WeaponAnimator WeaponRoot(string name)
	{
		GameObject go = View.Obj(name);
		go.transform.localPosition = new Vector3(0.3f, -0.3f, 0.5f);
		WeaponProperties properties = go.Add<WeaponProperties>();
		properties.weaponProperties.weapon.guiName = S(name);
		properties.weaponProperties.killLoggingName = S(name);
		Animator animator = go.Add<Animator>();
		animator.states.Add(new AnimatorStateSetting("Shoot", 0.3f));
		animator.states.Add(new AnimatorStateSetting("Reload", 1f));
		WeaponAnimator anim = go.Add<WeaponAnimator>();
		anim.noShootTrigger = true;
		anim.hasWeaponSwitchTriggers = false;
		anim.ShakeInfo = new WeaponAnimator.WeaponShakeInfo();
		return anim;
	}

	/// <summary>
	/// The muzzle the smoke comes out of, and the smoke trail the shot leaves there (which the other players see too
	/// when the mode shows weapon trails).
	/// </summary>
	private static void Muzzle(WeaponAnimator anim, GameObject smoke)
	{
		anim.muzzleOrigin = Origin(anim.gameObject, "Muzzle");
		anim.particles = smoke;
		LineRenderer trail = View.Obj<LineRenderer>("SmokeTrail", anim.muzzleOrigin.gameObject);
		trail.sharedMaterial = View.Material("Particles/Alpha Blended");
		trail.enabled = false;
		trail.Add<WeaponSmokeTrail>();
	}

	/// <summary>The script that fires the weapon's projectile from a point at its front.</summary>
	private static T Launcher<T>(WeaponAnimator anim, GameObject projectile, float velocity, float shootUpAmount) where T : ProjectileWeapon
	{
		T launcher = anim.Add<T>();
		launcher.projectile = projectile;
		launcher.projectileOrigin = Origin(anim.gameObject, "ProjectileOrigin");
		launcher.velocity = velocity;
		launcher.shootUpAmount = shootUpAmount;
		return launcher;
	}

	/// <summary>A point at the weapon's front.</summary>
	private static Transform Origin(GameObject weapon, string name)
	{
		Transform t = View.Obj(name, weapon).transform;
		t.localPosition = new Vector3(0f, 0f, 0.6f);
		return t;
	}

	private static MeshRenderer Model(GameObject parent, string name)
	{
		MeshRenderer r = View.Obj<MeshRenderer>(name, parent);
		r.sharedMaterial = View.Material();
		return r;
	}

	private static void Event(Animator animator, string state, string function, float time, int parameter)
	{
		AnimatorStateSetting s = animator.states.Find(x => x.name == state);
		AnimationEvent e = new AnimationEvent { functionName = function, time = time, intParameter = parameter };
		AnimationEvent[] events = new AnimationEvent[s.events.Length + 1];
		s.events.CopyTo(events, 0);
		events[s.events.Length] = e;
		s.events = events;
	}

	/// <summary>A charging weapon's charge: how many steps, each step's time and the shortest charge that fires.</summary>
	private static void Charge(PlayerProperties.Weapon stats, int steps, float stepTime, float minimum)
	{
		stats.maxSteps = I(steps);
		stats.stepChargeTime = F(stepTime);
		stats.minumumChargeTime = F(minimum);
	}

	// A weapon's own value replaces the player's (a literal alone would inherit it).
	private static FloatProperty F(float value)
	{
		FloatProperty p = value;
		p.type = PlayerPropertyTypes.Overwrite;
		return p;
	}

	private static IntProperty I(int value)
	{
		IntProperty p = value;
		p.type = PlayerPropertyTypes.Overwrite;
		return p;
	}

	private static StringProperty S(string value)
	{
		StringProperty p = value;
		p.type = PlayerPropertyTypes.Overwrite;
		return p;
	}

	// ---------------------------------------------------------------- the HUD's weapon switch panel

	/// <summary>
	/// The weapon picker on a player's screen (WeaponSwitchPanel, reached by PlayerGameScreen.Init's SetPlayer): a ring of
	/// icons, the weapon's name between the switch keys, and the confirm prompt.
	/// </summary>
	public static WeaponSwitchPanel SwitchPanel(GameObject screen)
	{
		GameObject go = View.Obj("WeaponSwitch", screen);
		go.Add<UIPanel>();
		WeaponSwitchPanel panel = go.Add<WeaponSwitchPanel>();
		panel.slotCount = 5;
		panel.weaponSlotPrefab = Engine.Asset(() =>
		{
			UISprite icon = View.Obj<UISprite>("WeaponIcon");
			icon.SetDimensions(150, 150);
			return icon.gameObject;
		});
		panel.weaponName = View.Label(go, "WeaponName", "");
		GameObject confirm = View.Obj("Confirm", go);
		panel.confirmPrompt = confirm;
		panel.confirmPromptLabel = View.Label(confirm, "Label", "");
		return panel;
	}
}
