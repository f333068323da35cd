/*
 * Tells whether a position lies in a numbered area of the current map, using fixed boundaries for
 * each layout chosen by zoneType.
 */
using System;
using UnityEngine;

public class MurderMysteryZones : MonoBehaviour {
	public ZoneType zoneType;
	public Color[] zones;

	public bool InArea(Player player, int area) {
		Vector3 pos = player.transform.position;
		// Dead players below 0 are raised by 50 before the test.
		if (!player.Alive && pos.y < 0) {
			pos.y += 50;
		}
		return this.InArea(pos, area);
	}

	public bool InArea(Vector3 pos, int area) {
		int subZone = 0;
		switch (this.zoneType) {
		case ZoneType.Height:
			// Height bands: y = 5.49 gives z = 1.0, which is within 0.5 of area + 0.4 for area 1.
			float z = (pos.y - 1.18F)/4.31F;
			return Mathf.Abs(z - 0.4F - area) < 0.5;
		case ZoneType.Radial:
			// Quadrants: z > 0 gives 0 or 1 and otherwise 2 or 3, with 1 added when x and z differ
			// in sign or either is 0; x = -1, z = -1 gives 2.
			subZone = (pos.z > 0 ? 0 : 2) + (pos.x*pos.z > 0 ? 0 : 1);
			return subZone == area;
		case ZoneType.Helix:
			if (pos.y > 3.8) {
				subZone = pos.z < 0 ? 2 : 3;
			} else {
				subZone = pos.x > 0 ? 0 : 1;
			}
			return subZone == area;
		case ZoneType.Mansion:
			pos.y -= 0.8F;
			if (pos.y > 12.5) {
				subZone = 3;
			} else if (pos.y < 8) {
				subZone = pos.x > 2.8 || pos.z < -6.7 ? 0 : 1;
			} else {
				subZone = pos.z < 5 && pos.x > -0.5 || pos.z < -4.8 ? 2 : 1;
			}
			return subZone == area;
		case ZoneType.CustomHouse:
			if (pos.z > 11.75 && pos.x > -20.25) {
				subZone = 1;
			} else if (pos.z < -11.75 && pos.x < 20.25) {
				subZone = 3;
			} else {
				subZone = pos.x < 0 ? 0 : 2;
			}
			return subZone == area;
		case ZoneType.JumpParty:
			bool halve = false;
			// The z < 0 half is rotated 180 degrees onto the other half and tested against
			// squared-distance thresholds, and its area is then shifted by 2 mod 4.
			if (pos.z < 0) {
				halve = true;
				pos.z = -pos.z;
				pos.x = -pos.x;
			}
			float mag = pos.x*pos.x + pos.z*pos.z;
			if (mag < 67.24f) {
				subZone = pos.x > pos.z ? 2 : 0;
			} else if (mag > 595.36) {
				subZone = pos.z > 0.93333334F*pos.x + 9.05F ? 1 : 2;
			} else if (pos.z < -0.8459F*pos.x - 6.8265F) {
				subZone = 0;
			} else {
				subZone = pos.z > 1.401F*pos.x - 2.62F ? 1 : 2;
			}
			if (halve) {
				subZone = (subZone + 2)%4;
			}
			return subZone == area;
		case ZoneType.Trifold:
			if (pos.x > -4.358f) {
				if (pos.z > 6.02f) {
					subZone = 2;
				} else {
					subZone = pos.x > 2.89f && pos.z > -5f ? 2 : 1;
				}
			} else if (pos.z > -4.25f) {
				subZone = pos.x > -5.63 && pos.z > 6.02f ? 2 : 3;
			} else {
				subZone = 0;
			}
			return subZone == area;
		default:
			// An unknown zone type throws.
			throw new ArgumentOutOfRangeException();
		}
	}

	public enum ZoneType {
		Height,
		Radial,
		Helix,
		Mansion,
		CustomHouse,
		JumpParty,
		Trifold
	}
}
