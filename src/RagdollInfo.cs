using UnityEngine;

[System.Serializable]
public class RagdollInfo
{
	public string displayName; // Used in menus for players to select their ragdoll model
	public GameObject ragdoll; // The actual gameobject to use the model from
	public int unlockLevel; // The level required to unlock this model
	public int consoleUnlockLevel; // The level required to unlock this model
	public string assetNameInternal; // Used for patching new models in
	public int dlcId = -1; // for premium ragdolls.

	/// <summary>
	/// This returns unlockLevel only. consoleUnlockLevel is not used here.
	/// </summary>
	public int UnlockLevel => unlockLevel;
}
