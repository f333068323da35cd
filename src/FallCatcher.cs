using UnityEngine;

/// <summary>
/// Used for things that kill the player dead instantly
/// </summary>
internal class FallCatcher : MonoBehaviour
{
	protected void OnTriggerEnter(Collider col)
	{
		var player = col.gameObject.GetComponent<Player>();
		// Only the local copy of a living player is hit, so each death is reported once.
		if (player != null && player.IsLocal && player.Alive)
		{
			// The hit point gets up to 2 units of random offset.
			player.GotHit(null, player.transform.position + (Random.insideUnitSphere * 2), true);
		}
	}
}
