/*
 * Keeps the static list of player profiles and converts it to and from a versioned binary file.
 * LoadProfiles fills the list once. It either creates and saves a default profile, or parses the
 * file through LoadFromBytes, which reads a header and then calls LoadProfileFromBytes for each
 * record. Two temporary guest profiles are then inserted after the first loaded profile.
 * SaveProfiles writes the header and then one SaveProfile record per non-temporary profile, so
 * guests never reach disk. When reading, each later field is read only if the file's version
 * number is high enough.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class Profile
{
	public enum ControllerPreset
	{
		Standard = 0,
		LeftieFlip = 1,
		Legacy = 2,
		LegacyFlip = 3,
		Count = 4
	}

	public enum Toggleables
	{
		useHumbleCTF = 0
	}

	/// <summary>
	/// Version stamped into every saved header; fields newer than a loaded file's version keep
	/// their default values.
	/// </summary>
	public const short FileVersion = 11;

	private const string ProfileFileName = "profiles/profiles.dat";

	private const bool ForceLocal = false;

	/// <summary>
	/// Set when no profile file existed, so the new profile got the platform's default name.
	/// </summary>
	public static bool needsUserName;

	/// <summary>
	/// Read from a loaded header of version 2 or later; otherwise it stays at FileVersion, and
	/// SaveProfiles writes it back unchanged.
	/// </summary>
	private static short _firstVersion = FileVersion;

	public bool syncUserName;

	public bool inverted;

	public bool invertedMouse;

	public bool tempProfile;

	public uint toggleables;

	[Obsolete("Use weaponReplacements instead")]
	public uint useReplacement;

	public int levelProgress;

	public int favouriteWeapon;

	public bool defaultGuestProfile;

	public ControllerPreset controllerPreset;

	public static List<Profile> profiles;

	public string name = string.Empty;

	/// <summary>
	/// -1 is saved as byte 255 and mapped back to -1 on load.
	/// </summary>
	public int ragdoll = -1;

	public float lookSensitivity = 1f;

	/// <summary>
	/// One byte per entry; files before version 10 fill these from bits of a 32-bit legacy value
	/// instead.
	/// </summary>
	public byte[] weaponReplacements = new byte[10];

	public int level = 1;

	/// <summary>
	/// Saved with a count, so after loading the length can differ from 12; see
	/// LoadProfileFromBytes.
	/// </summary>
	public float[] bestTrainingTime = new float[12];

	public float[] bestTrainingTimeAdvanced = new float[12];

	public string OnlineSyncName
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}

	public Profile BaseProfile { get; private set; }

	public object user
	{
		get
		{
			return null;
		}
	}

	public bool AchievementSafe
	{
		get
		{
			return true;
		}
	}

	public static short FirstVersion
	{
		get
		{
			return _firstVersion;
		}
	}

	public static void LoadProfiles()
	{
		// Loading runs only once; later calls keep the existing list, guests included.
		if (profiles != null)
		{
			return;
		}
		profiles = new List<Profile>();
		if (!File.Exists("profiles/profiles.dat"))
		{
			Debug.Log("File doesn't exist");
			profiles.Add(new Profile
			{
				name = PlatformUtils.DefaultUserName,
				syncUserName = true,
				useReplacement = uint.MaxValue
			});
			// The new default profile is saved straight away, so the file exists on the next
			// start.
			needsUserName = true;
			SaveProfiles();
		}
		else
		{
			PlatformUtils.LoadFileData("profiles/profiles.dat", LoadFromBytes, null);
		}
		// Guests go after the first stored profile, or at the front if none loaded. For example,
		// three loaded profiles become real, guest, inverted guest, real, real.
		int index = ((profiles.Count > 0) ? 1 : 0);
		profiles.Insert(index, new Profile
		{
			tempProfile = true,
			defaultGuestProfile = true,
			name = I2.Loc.ScriptLocalization.Menu_Lobby_LobbySlots_GuestPC
		});
		profiles.Insert(index + 1, new Profile
		{
			tempProfile = true,
			defaultGuestProfile = true,
			inverted = true,
			invertedMouse = true,
			name = string.Format(I2.Loc.ScriptLocalization.Menu_Lobby_LobbySlots_GuestPC + " ({0})", I2.Loc.ScriptLocalization.Menu_Lobby_InvertedProfileName)
		});
	}

	public static void RefreshDefaultProfileNames()
	{
		if (profiles != null && profiles.Count != 0)
		{
			// Finds the guests by the placement rule of LoadProfiles: index 0 if the first entry
			// is temporary, otherwise index 1. Only the localized names are re-read.
			int index = (profiles[0].tempProfile ? 0 : 1);
			profiles[index].name = I2.Loc.ScriptLocalization.Menu_Lobby_LobbySlots_GuestPC;
			profiles[index + 1].name = string.Format(I2.Loc.ScriptLocalization.Menu_Lobby_LobbySlots_GuestPC + " ({0})", I2.Loc.ScriptLocalization.Menu_Lobby_InvertedProfileName);
		}
	}

	/// <summary>
	/// Parses a whole file into the static list, which LoadProfiles has already created empty.
	/// </summary>
	private static void LoadFromBytes(byte[] bytes)
	{
		int index = 0;
		string text = string.Empty;
		foreach (byte b in bytes)
		{
			text += (char)((b == 0) ? 48 : b);
		}
		Debug.Log("Data loaded :" + text);
		int fileVersion = 0;
		// A leading marker byte 118 means a header follows: the version, then (from version 2) the
		// first version. Without the marker, the data is treated as version 0 and parsing starts
		// at byte 0.
		if (bytes.Length > 0 && bytes[0] == 118)
		{
			index++;
			fileVersion = BitConverter.ToInt16(bytes, index);
			index += 2;
			if (fileVersion >= 2)
			{
				_firstVersion = BitConverter.ToInt16(bytes, index);
				index += 2;
			}
		}
		try
		{
			// Records are read until fewer than six bytes remain. A malformed record throws, the
			// exception is logged, and the profiles parsed before it are kept.
			while (index < bytes.Length - 5)
			{
				Profile profile = LoadProfileFromBytes(bytes, ref index, fileVersion, new Profile());
				profiles.Add(profile);
			}
		}
		catch (ArgumentOutOfRangeException exception)
		{
			Debug.LogException(exception);
		}
		catch (IndexOutOfRangeException exception)
		{
			Debug.LogException(exception);
		}
		catch (ArgumentException exception)
		{
			Debug.LogException(exception);
		}
		// Duplicate removal runs for files older than version 11, and for version 11 files only in
		// the editor.
		if (fileVersion >= 11 && (fileVersion != 11 || !Application.isEditor))
		{
			return;
		}
		List<Profile> list = new List<Profile>();
		for (int profileIndex = 0; profileIndex < profiles.Count; profileIndex++)
		{
			Profile profile = profiles[profileIndex];
			bool keep = true;
			// A profile is dropped if another with the same name has a higher level, the same
			// level with higher progress, or equal level and progress at an earlier position. Two
			// "Ann" entries at levels 3 and 5 keep only the level-5 one; two identical entries
			// keep the first.
			for (int otherIndex = 0; otherIndex < profiles.Count; otherIndex++)
			{
				Profile otherProfile = profiles[otherIndex];
				if (otherProfile == profile || !(otherProfile.name == profile.name))
				{
					continue;
				}
				if (otherProfile.level > profile.level)
				{
					keep = false;
				}
				if (otherProfile.level == profile.level)
				{
					if (otherProfile.levelProgress > profile.levelProgress)
					{
						keep = false;
					}
					else if (otherProfile.levelProgress == profile.levelProgress && profileIndex > otherIndex)
					{
						keep = false;
					}
				}
			}
			if (keep)
			{
				list.Add(profile);
			}
		}
		Debug.LogFormat("Removed {0} duplicate profiles", profiles.Count - list.Count);
		profiles = list;
	}

	/// <summary>
	/// Reads one record starting at index and leaves index just past its terminator. The passed
	/// profile is filled in place and returned, and fields absent from older versions keep the
	/// values it already had.
	/// </summary>
	public static Profile LoadProfileFromBytes(byte[] bytes, ref int index, int fileVersion, Profile profile)
	{
		Debug.Log("Loading profile: data index=" + index + "/" + bytes.Length);
		string text = string.Empty;
		foreach (byte b in bytes)
		{
			if (b >= 48 && b <= 122)
			{
				text += (char)b;
			}
			else
			{
				text += b;
			}
		}
		Debug.Log(text);
		int bodyLength = 0;
		int bodyStart = index;
		// From version 4, each record starts with its body length, which lets the reader skip
		// trailing bytes it does not parse.
		if (fileVersion >= 4)
		{
			bodyLength = BitConverter.ToInt32(bytes, index);
			index += 4;
			bodyStart = index;
		}
		// Bits 0, 1 and 2 of the first body byte, matching the packing in SaveProfile.
		profile.inverted = (bytes[index] & 1) != 0;
		profile.syncUserName = (bytes[index] & 2) != 0;
		profile.invertedMouse = (bytes[index] & 4) != 0;
		index++;
		profile.ragdoll = bytes[index];
		if (profile.ragdoll == byte.MaxValue)
		{
			profile.ragdoll = -1;
		}
		index++;
		profile.lookSensitivity = BitConverter.ToSingle(bytes, index);
		index += 4;
		short nameLength = BitConverter.ToInt16(bytes, index);
		index += 2;
		// nameLength counts bytes, not characters: UTF-16 uses two bytes per character here, so
		// "Ann" gives 6.
		profile.name = Encoding.Unicode.GetString(bytes, index, nameLength);
		index += nameLength;
		// This legacy 32-bit value is read from version 3. For a pre-3 file it has all bits set on
		// the first profile and is zero on the others. Below version 10 it supplies
		// weaponReplacements.
		uint legacyFlags = 0u;
		if (fileVersion >= 3)
		{
			legacyFlags = BitConverter.ToUInt32(bytes, index);
			if (fileVersion < 5)
			{
				legacyFlags = (legacyFlags & 0xFFFFFFFDu) | ((legacyFlags & 2) >> 2);
				if (profiles.Count == 0)
				{
					legacyFlags |= 2u;
				}
			}
			index += 4;
		}
		else if (profiles.Count == 0)
		{
			legacyFlags = uint.MaxValue;
		}
		if (fileVersion >= 6)
		{
			profile.toggleables = BitConverter.ToUInt32(bytes, index);
			index += 4;
		}
		if (fileVersion >= 7)
		{
			profile.controllerPreset = (ControllerPreset)BitConverter.ToInt16(bytes, index);
			index += 2;
		}
		if (fileVersion >= 8)
		{
			profile.level = BitConverter.ToInt16(bytes, index);
			index += 2;
			profile.levelProgress = BitConverter.ToInt16(bytes, index);
			index += 2;
		}
		if (fileVersion >= 9)
		{
			short trainingTimeCount = BitConverter.ToInt16(bytes, index);
			index += 2;
			// The arrays are reallocated only when the stored count is larger. A smaller count
			// overwrites the first entries and leaves the rest as they were.
			if (profile.bestTrainingTime == null || trainingTimeCount > profile.bestTrainingTime.Length)
			{
				profile.bestTrainingTime = new float[trainingTimeCount];
				profile.bestTrainingTimeAdvanced = new float[trainingTimeCount];
			}
			for (int j = 0; j < trainingTimeCount; j++)
			{
				profile.bestTrainingTime[j] = BitConverter.ToSingle(bytes, index);
				index += 4;
				profile.bestTrainingTimeAdvanced[j] = BitConverter.ToSingle(bytes, index);
				index += 4;
			}
		}
		if (fileVersion >= 10)
		{
			for (int k = 0; k < profile.weaponReplacements.Length; k++)
			{
				profile.weaponReplacements[k] = bytes[index++];
			}
		}
		else
		{
			for (int l = 0; l < profile.weaponReplacements.Length; l++)
			{
				// Bit l of the legacy value sets entry l to 1 or 0; for example, 5 (binary 101)
				// sets entries 0 and 2.
				profile.weaponReplacements[l] = (((ulong)legacyFlags & (ulong)(1L << l)) != 0L) ? ((byte)1) : ((byte)0);
			}
		}
		if (fileVersion >= 11)
		{
			profile.favouriteWeapon = bytes[index++];
			Debug.Log("Weapon = " + profile.favouriteWeapon);
		}
		else
		{
			Debug.Log("File version = " + fileVersion);
		}
		Debug.Log(string.Format("Loaded profile: {0} {1} {2}", profile.name, profile.lookSensitivity, profile.ragdoll));
		// If the stored length exceeds what this version parsed, reading jumps to the end of the
		// body, skipping the extra bytes.
		if (fileVersion >= 4 && bodyStart + bodyLength > index)
		{
			Debug.Log("Skipped " + (bodyStart + bodyLength - index) + " Bytes of unknown profile data");
			index = bodyStart + bodyLength;
		}
		// Each record should end in byte 10. Any other byte is only logged and is still skipped.
		if (bytes[index] != 10)
		{
			Debug.LogWarning("Found unexpected character '" + bytes[index] + "'");
		}
		index++;
		return profile;
	}

	public static void SaveProfiles()
	{
		if (profiles != null)
		{
			MemoryStream memoryStream = new MemoryStream();
			Debug.Log("Saving file");
			List<byte> list = new List<byte>();
			// The header is marker byte 118, then FileVersion, then _firstVersion, each version as
			// two bytes.
			list.Add(118);
			list.AddRange(BitConverter.GetBytes(FileVersion));
			list.AddRange(BitConverter.GetBytes(_firstVersion));
			foreach (Profile profile in profiles)
			{
				// Temporary profiles are left out of the file.
				if (!profile.tempProfile)
				{
					SaveProfile(profile, list);
				}
			}
			string text = string.Empty;
			foreach (byte item in list)
			{
				text += item;
			}
			Debug.Log("Data saving :" + text);
			byte[] data = list.ToArray();
			PlatformUtils.SaveFileData(data, "profiles/profiles.dat", null);
		}
	}

	/// <summary>
	/// Appends one record to data in the layout that LoadProfileFromBytes reads for the current
	/// FileVersion.
	/// </summary>
	public static void SaveProfile(Profile profile, List<byte> data)
	{
		Debug.Log("Saving profile " + profile.name);
		int count = data.Count;
		byte item = (byte)(((profile.inverted ? 1 : 0) | (profile.syncUserName ? 2 : 0)) | (profile.invertedMouse ? 4 : 0));
		data.Add(item);
		// -1 becomes byte 255 here.
		data.Add((byte)profile.ragdoll);
		data.AddRange(BitConverter.GetBytes(profile.lookSensitivity));
		data.AddRange(BitConverter.GetBytes((short)Encoding.Unicode.GetByteCount(profile.name)));
		data.AddRange(Encoding.Unicode.GetBytes(profile.name));
		// The 4-byte legacy slot is still written, taken from the obsolete field.
		data.AddRange(BitConverter.GetBytes(profile.useReplacement));
		data.AddRange(BitConverter.GetBytes(profile.toggleables));
		data.AddRange(BitConverter.GetBytes((short)profile.controllerPreset));
		data.AddRange(BitConverter.GetBytes((short)profile.level));
		data.AddRange(BitConverter.GetBytes((short)profile.levelProgress));
		data.AddRange(BitConverter.GetBytes((short)((profile.bestTrainingTime != null) ? profile.bestTrainingTime.Length : 0)));
		if (profile.bestTrainingTime != null)
		{
			for (int i = 0; i < profile.bestTrainingTime.Length; i++)
			{
				data.AddRange(BitConverter.GetBytes(profile.bestTrainingTime[i]));
				data.AddRange(BitConverter.GetBytes(profile.bestTrainingTimeAdvanced[i]));
			}
		}
		data.AddRange(profile.weaponReplacements);
		data.Add((byte)profile.favouriteWeapon);
		// Once the body is complete, its length is inserted in front of it and the terminator is
		// appended. For the name "Ann" and 12 training times, the body is 137 bytes, so the record
		// takes 142.
		data.InsertRange(count, BitConverter.GetBytes(data.Count - count));
		data.Add(10);
	}

	/// <summary>
	/// Makes a shallow copy linked back to this profile through BaseProfile. weaponReplacements is
	/// copied so the guest can change it on its own, while the training-time arrays stay shared.
	/// </summary>
	public Profile CreateGuest(int guestNumber = 1)
	{
		Profile profile = (Profile)MemberwiseClone();
		profile.name = profile.name + " (" + guestNumber + ")";
		profile.BaseProfile = this;
		profile.tempProfile = true;
		profile.weaponReplacements = (byte[])profile.weaponReplacements.Clone();
		return profile;
	}

	public Profile CreateDefaultGuest()
	{
		// A plain shallow copy: every array is shared with this profile, and tempProfile and
		// BaseProfile are copied as they are.
		Profile result = (Profile)MemberwiseClone();
		return result;
	}
}
