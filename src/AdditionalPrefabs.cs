/*
 * Instantiates each prefab in the array as a child on Awake, copying the prefab's local scale and
 * position.
 */
using UnityEngine;

public class AdditionalPrefabs : MonoBehaviour {
	public GameObject[] prefabs;

	protected void Awake() {
		foreach(GameObject g in prefabs) {
			GameObject obj = (GameObject) Instantiate(g);
			obj.transform.parent = transform;
			obj.transform.localScale = g.transform.localScale;
			obj.transform.localPosition = g.transform.localPosition;
		}
	}
}
