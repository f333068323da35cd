using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Updated object pool (v2) that doesn't crash when the editor assemblies are updated while in Play mode
/// </summary>
public class ObjectPool : MonoBehaviour
{
	/// <summary>
	/// Only one pool exists at a time; Awake overwrites it and OnDestroy clears it only if it is
	/// still this instance.
	/// </summary>
	private static ObjectPool _instance;

	/// <summary>
	/// Frame counters shared by warming and keep-ready refills, advanced in LateUpdate so new
	/// instances wait for quiet frames.
	/// </summary>
	private static int _framesSinceExpensive = 0;
	private static int _framesSinceCheap = 0;

	// Pools we have for retrieving. Maps prefab to its pool
	private readonly Dictionary<GameObject, Queue<GameObject>> _pools = new Dictionary<GameObject, Queue<GameObject>>();
	
	// Items that should always have at least one entry
	private readonly HashSet<GameObject> _keepReady = new HashSet<GameObject>();
	/// <summary>
	/// Prefabs whose pool ran dry on Retrieve; LateUpdate tops them back up by one instance at a
	/// time.
	/// </summary>
	private readonly Queue<GameObject> _keepReadyNeedsOne = new Queue<GameObject>();



	public static Transform PoolParent
	{
		// Throws if no pool exists yet, since nothing here calls EnsureInstance first.
		get { return _instance.transform; }
	}

	/// <summary>
	/// Warming is spread over later frames, so the pool is not filled when this returns.
	/// </summary>
	public static void WarmPool(GameObject prefab, int minAmount, bool keepAtLeastOne = false)
	{
		if (!EnsureInstance()) return;

		_instance.StartCoroutine(WarmPoolCoroutine(prefab, minAmount));
		if (keepAtLeastOne)
		{
			_instance._keepReady.Add(prefab);
		}
	}

	private static IEnumerator WarmPoolCoroutine(GameObject prefab, int minAmount)
	{
		// Two idle frames keep warming out of the frame that requested it, usually a load.
		yield return null;
		yield return null;
		int existingCount = GetPool(prefab).Count;
		// Counts only what already exists, so repeat warm calls top up to minAmount rather than
		// adding more each time.
		for (int i = 0; i < minAmount - existingCount; i++)
		{
			// Needs at least one cheap frame and four since the last expensive one; with several
			// coroutines waiting, resetting the cheap counter lets only one create per frame.
			while (_framesSinceCheap < 1 || _framesSinceExpensive < 4)
			{
				yield return null;
			}
			_framesSinceCheap = 0;
			Repool(CreateNew(prefab));
			yield return null;
		}
	}

	public static GameObject Retrieve(GameObject prefab)
	{
		// With no GameSystem there is no pool, so a fresh instance is returned that Repool will
		// later destroy.
		if (!EnsureInstance()) return CreateNew(prefab);

		Queue<GameObject> pool = GetPool(prefab);

		// It's possible the item is null because the last instance was destroyed which will cause a null reference error.
		// To fix this we just find the first object that isn't null.
		GameObject obj = null;
		// Destroyed instances compare equal to null in Unity, so stale entries are skipped and
		// dropped.
		while (obj == null && pool.Count > 0)
		{
			obj = pool.Dequeue();
		}

		// If we didn't find a valid object, create a new one
		if (obj == null)
		{
			obj = CreateNew(prefab);
		}

		// Let the poolable know it was unpooled
		obj.GetComponent<Poolable>().Unpool();

		// Runs only once the last pooled instance is taken, and asks LateUpdate for a replacement.
		if (pool.Count == 0 && _instance._keepReady.Contains(prefab))
		{
			_instance._keepReadyNeedsOne.Enqueue(prefab);
		}

		return obj;
	}

	public static GameObject Retrieve(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		// Only this overload guards against a null prefab.
		if (prefab == null) return null;
		GameObject obj = Retrieve(prefab);

		Transform trans = obj.transform;
		trans.position = position;
		trans.rotation = rotation;

		return obj;
	}

	/// <summary>
	/// Call from code that just did heavy work, so warming waits at least four more frames.
	/// </summary>
	public static void FrameWasExpensive()
	{
		_framesSinceExpensive = 0;
	}

	private static Queue<GameObject> GetPool(GameObject prefab)
	{
		Queue<GameObject> pool;
		// Creates the queue on first use, so every prefab, including one never warmed, gets its
		// own pool.
		if (!_instance._pools.TryGetValue(prefab, out pool))
		{
			pool = new Queue<GameObject>();
			_instance._pools[prefab] = pool;
		}
		return pool;
	}

	private static GameObject CreateNew(GameObject prefab)
	{
		// The Poolable always exists after this, so Retrieve and Repool can rely on it.
		GameObject obj = (GameObject)Instantiate(prefab);

		Poolable poolable = obj.GetComponent<Poolable>();
		
		// Add poolable if it doesn't exist
		if (poolable == null)
		{
			poolable = obj.AddComponent<Poolable>();
		}

		// Tell the poolable about us, so that it can repool
		if (_instance != null)
		{
			// Without an instance the Poolable keeps no queue, and calling its Repool would fail.
			poolable.SetPool(GetPool(prefab));
		}

		// Australian Mutator! Wooooo
		if (MutatorManager.Active(Mutator.Australian))
		{
			GameSystem gameSystem = GameSystem.Instance;
			if (gameSystem == null)
			{
				gameSystem = FindObjectOfType<GameSystem>();
			}
			if (gameSystem != null)
			{
				Renderer[] renderers = poolable.GetComponentsInChildren<Renderer>();

				foreach (Renderer r in renderers)
				{
					foreach (Material mat in r.materials)
					{
						if (mat.shader.name.Contains("Ragdoll"))
						{
							mat.mainTexture = gameSystem.australiaTexture;
						}
						else
						{
							mat.mainTexture = gameSystem.australiaColTexture;
						}
					}
				}
			}
		}

		return obj;
	}

	public static void Repool(GameObject obj)
	{
		// Without a pool the object is destroyed, so callers never need to check whether pooling
		// is on.
		if (!EnsureInstance())
		{
			Destroy(obj);
		}
		else
		{
			Poolable poolable = obj.GetComponent<Poolable>();
			if (poolable != null)
			{
				poolable.Repool();
			}
			else
			{
				Destroy(obj);
			}	
		}
	}

	private static bool EnsureInstance()
	{
		if (_instance == null && GameSystem.Instance != null)
		{
			// Creates the pool lazily on the GameSystem object, which fires Awake and warms the
			// weapon pools.
			_instance = GameSystem.Instance.gameObject.AddComponent<ObjectPool>();
		}
		return _instance != null;
	}

	protected void Awake()
	{
		_instance = this;



		// Pre create some weapon particles and weapons
		var gameSystem = GameSystem.Instance;
		if (gameSystem == null)
		{
			gameSystem = GetComponent<GameSystem>();
		}
		if (gameSystem != null)
		{
			// The player prefab's weapon list decides which weapons and particles are warmed: 4 of
			// each weapon and 8 of each particle.
			GameObject[] weps = gameSystem.playerPrefab.GetComponent<Weapon>().weapons;

			foreach (GameObject weapon in weps)
			{
				WarmPool(weapon, 4);

				var anim = weapon.GetComponent<WeaponAnimator>();
				if (anim != null && anim.particles != null)
				{
					WarmPool(anim.particles, 8);
				}
			}
		}
	}

	/// <summary>
	/// Both counters are post-incremented, so with no expensive frames the body runs every frame
	/// after the first few.
	/// </summary>
	protected void LateUpdate()
	{
		// Ignore individual warms unless we've had at least four frames where everything was done.
		// This should prevent single dequeues interrupting a spike in load.
		if (_framesSinceExpensive++ < 4 || _framesSinceCheap++ < 1) return;

		// Go through items that need at least one.
		// We only want one per frame (if it's at zero) since it will cause a spike otherwise
		while (_keepReadyNeedsOne.Count > 0)
		{
			GameObject prefab = _keepReadyNeedsOne.Dequeue();
			// Skips prefabs that were refilled in some other way since they were queued.
			if (GetPool(prefab).Count == 0)
			{
				Repool(CreateNew(prefab));

				// Shortcircuit this to ensure it doesn't happen more than once per frame
				break;
			}
		}
	}

	protected void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// Repools the object after a given amount of time
	/// </summary>
	public static void Repool(GameObject part, float delay)
	{
		// The coroutine runs on the pool, so the delayed repool happens even if the object is
		// deactivated first.
		_instance.StartCoroutine(RepoolDelayed(part, delay));
	}

	private static IEnumerator RepoolDelayed(GameObject part, float delay)
	{
		yield return new WaitForSeconds(delay);
		Repool(part);
	}
}
