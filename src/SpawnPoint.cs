/*
 * Marks a neutral or team spawn spot. It hides its renderer when the game starts, lifts itself
 * above the ground on reset, and draws its facing in the editor.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
	public enum SpawnType
	{
		Neutral = 0,
		TeamA = 1,
		TeamB = 2
	};

	public int usedCount = 0;
	public SpawnType team = 0;
	
	// Use this for initialization
	protected void Start ()
	{
		// Makes the spawnpoint ™ appear cleaner
		GetComponent<Renderer>().enabled = false;
	}

	protected void Reset()
	{
		RaycastHit hit;
		if (Physics.Raycast(transform.position, Vector3.down, out hit, 2.0f, 1))
		{
			// Sets the height to 1.05 above the ground hit; ground 0.8 below raises it by 0.25.
			transform.position += Vector3.up * (1.05f - hit.distance);
		}
	}
	
	protected void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(transform.position, .35f);
		// The forward line shows which way the spawn faces, and the flat cube one unit down marks
		// the floor.
		Gizmos.DrawLine(transform.position, transform.position + transform.forward * 2.5f);
		Gizmos.DrawLine(transform.position, transform.position - transform.up);
		Gizmos.DrawWireCube(transform.position - transform.up, new Vector3(.5f, .1f, .5f));
	}
}
