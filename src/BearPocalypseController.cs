/*
 * Spawns bears at random team-0 spawn points while the Bearpocalypse mutator is on. Start
 * registers Activate on game start, and Activate turns spawning on only if the mutator is active.
 * Activate also subscribes Deactivate to the pre-game-over event, and Deactivate unsubscribes
 * itself and stops spawning. Each frame Update spawns with probability deltaTime, which averages
 * about one bear per second.
 */
using UnityEngine;
using System.Collections.Generic;

public class BearpocalypseController : MonoBehaviour
{
    bool _isActive = false;
    /// <summary>
    /// Assigned in Awake, so it holds whichever instance woke most recently.
    /// </summary>
    static BearpocalypseController _instance;

    List<GameObject> _spawnPoints;

    public GameObject bearPrefab;
    public GameObject weaponPrefab;
    static int _weaponIndex;

    public void Activate(Player[] players)
    {
        if (!MutatorManager.Active(Mutator.Bearpocalypse))
            return;

        _isActive = true;
        GameSystem.Instance.OnPreGameOver += Deactivate;
    }

    void Deactivate()
    {
        GameSystem.Instance.OnPreGameOver -= Deactivate;

        _isActive = false;
    }

    void Awake()
    {
        _instance = this;
    }

    // Use this for initialization
    void Start ()
    {
        // Cached once at Start and used by every spawn.
        _spawnPoints = GameSystem.Instance.SpawnPoints(0);

        GameSystem.Instance.OnStartGame += () => Activate(null);
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (!_isActive)
            return;

        // At 60 fps deltaTime is about 0.0167, so the chance is about 1.7% per frame, or roughly
        // one bear per second.
        if (Random.value < Time.deltaTime)
        {
            SpawnBear();
        }
    }

    void SpawnBear()
    {
        Transform spawn = _spawnPoints[Random.Range(0, _spawnPoints.Count)].transform;
        GameObject prefab = null;
        if (!NetworkManager.InRoom)
        {
            // Offline, the bear is created locally and turned 180 degrees from the spawn point's
            // facing.
            prefab = Instantiate(bearPrefab, spawn.position, spawn.rotation * Quaternion.Euler(0, 180, 0)) as GameObject;
        }
        else if (NetworkManager.IsAuthorityOnline)
        {
            // Online, only the authority creates the bear through the network; other clients leave
            // prefab null and skip initialisation.
            prefab = NetworkManager.Instantiate(bearPrefab, spawn.position, spawn.rotation * Quaternion.Euler(0, 180, 0));
        }

        if (prefab != null)
        {
            Projectile projectile = prefab.GetComponent<Projectile>();
            projectile.timeToLive = 50;
            // Launched along the spawn point's forward axis at speed 5, with a lifetime of 50.
            projectile.Init(null, 1, spawn.forward * 5, spawn.position);
        }
    }

}
