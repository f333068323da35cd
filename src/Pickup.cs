/*
 * Keeps a static registry of pickup points, from which spawn positions are chosen.
 */
using UnityEngine;
using System.Collections.Generic;

public class Pickup : MonoBehaviour {
	private static readonly List<Pickup> Pickups = new List<Pickup>();
	public static Vector3 GetPickupPos(){
		int pickupCount = GameSystem.gameMode.info.pickupCount;
		// With fewer points than the mode wants, a spawnpoint is used with probability 1 -
		// count/pickupCount; 2 of 5 gives 60%.
		if (pickupCount > Pickups.Count && UnityEngine.Random.value > (float) Pickups.Count / (float) pickupCount) {
			return GameSystem.Instance.GetRandomSpawnpoint().position;
		}

		return Pickups[UnityEngine.Random.Range (0, Pickups.Count)].transform.position;
	}

	public static Vector3 GetPickupPos(Vector3 pickupPos){

		// Picks among all but the last point, falling back to the last one if the pick lies within
		// 1 unit of pickupPos.
		Vector3 position = Pickups [UnityEngine.Random.Range (0, Pickups.Count-1)].transform.position;
		if ((position - pickupPos).sqrMagnitude < 1) {
			position = Pickups [Pickups.Count-1].transform.position;
		}
		return position;
	}

	protected void Awake() {
		Pickups.Add(this);
	}

	protected void OnDestroy() {
		Pickups.Remove(this);
	}

	protected void OnDrawGizmosSelected() {
		Gizmos.DrawWireSphere (transform.position, 1);
	}
}
