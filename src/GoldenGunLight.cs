/*
 * A static field holds the light of the most recently awakened instance, so any code can switch it
 * with Set, TurnOn or TurnOff.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class GoldenGunLight : MonoBehaviour
{
	private static Light _light;

	protected void Awake()
	{
		_light = GetComponent<Light>();
	}

	public static void Set(bool on)
	{
		// Not in levels with this script
		if (_light != null)
		{
			_light.enabled = on;
		}
	}

	public static void TurnOn()
	{
		Set(true);
	}

	public static void TurnOff()
	{
		Set(false);
	}
}
