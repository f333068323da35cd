/*
 * Exposes initialization as a static flag that is true only while an active instance exists and
 * has its initialized field set.
 */
using UnityEngine;

public class SteamworksHandler : MonoBehaviour
{
	private static SteamworksHandler activeInstance;

	private string status;

	private string achievementStatus;

	private bool hasLicense;

	private bool _shutdown;

	public bool forceLicense;

	private bool m_bInitialized;

	public static bool Initialized
	{
		get
		{
			return SteamworksHandler.activeInstance != null && SteamworksHandler.activeInstance.m_bInitialized;
		}
	}
}
