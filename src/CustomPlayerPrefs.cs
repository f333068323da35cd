/*
 * Stores game settings keyed by the Setting enum. With UseCustom false, the getters, setters,
 * HasKey and Save go straight to Unity PlayerPrefs under the enum member's name. Otherwise the
 * values live in the Loaded dictionary, which is filled from a platform file and written back as
 * bytes. After a load or a failed load, the language and audio settings are refreshed and
 * ConventionModeOptions.initialised is cleared.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public static class CustomPlayerPrefs
{
	public const string FileName = "CustomPlayerPrefs";
	private static bool _hasLoaded;

	/// <summary>
	/// Read only when UseCustom is true. Each getter casts to its own type, so reading a float with
	/// GetInt throws.
	/// </summary>
	private static readonly Dictionary<Setting, object> Loaded = new Dictionary<Setting, object>();

	//THIS IS DEPRECATED
	private static readonly bool UseCustom = false;

	public static void LoadCustomPlayerPrefs()
	{
		Debug.Log("Load custom player prefs...");
		_hasLoaded = true;
		// The result comes back through LoadFromBytes or FailedToLoad rather than as a return
		// value.
		PlatformUtils.LoadFileData(FileName, LoadFromBytes, FailedToLoad);
	}

	private static void FailedToLoad()
	{
		Debug.LogWarning("Failed to load custom player prefs");
		// Drops values from any earlier load so the defaults apply.
		Loaded.Clear();
		LocalizationManager.SelectStartupLanguage();

		ConventionModeOptions.UpdateLanguage();

		if (GraphicsOptions.Instance != null)
		{
			GraphicsOptions.Instance.InitAudioPrefsAfterAssigningPrimaryUser();
		}
		else
		{
			Debug.Log("Couldn't init audio because graphics options is null");
		}
		
		ConventionModeOptions.initialised = false;
	}

	/// <summary>
	/// Reads a run of records, each a 2-byte setting id followed by a value that BytesToObject
	/// reads while moving i past it; ToBytes writes the same layout.
	/// </summary>
	private static void LoadFromBytes(byte[] data)
	{
		Debug.Log("Custom prefs: data.length=" + data.Length);
		try
		{
			int i = 0;

			// A record is read only while more than two bytes remain: with 5 bytes, i = 2 is read
			// (4 < 5) but i = 3 is not (5 < 5 is false).
			while (i + 2 < data.Length)
			{
				Setting settingID = (Setting) BitConverter.ToInt16(data, i);
				i += 2;
				object value;
				bool found = CustomGamemodes.BytesToObject(data, out value, ref i);
				if (!found)
				{
					Debug.LogError("Tried to load unknown type for property " + settingID);
					// Stops at an unknown type because where that value ends is unknown; values
					// read before it are kept.
					break;
				}
				// A repeated id overwrites the earlier value.
				Loaded[settingID] = value;
				Debug.Log("loaded " + settingID + " = " + value);
			}

			ConventionModeOptions.UpdateLanguage();

			if (GraphicsOptions.Instance != null)
			{
				GraphicsOptions.Instance.InitAudioPrefsAfterAssigningPrimaryUser();
			}
			else
			{
				Debug.Log("Couldn't init audio because graphics options is null");
			}
			ConventionModeOptions.initialised = false;
		}
		catch (ArgumentOutOfRangeException e)
		{
			// Truncated data throws from the byte reads. The error is logged, values read so far
			// stay in Loaded, and the language and audio refresh is skipped.
			Debug.LogError(e);
		}
		catch (IndexOutOfRangeException e)
		{
			Debug.LogError(e);
		}
	}

	public static void SetInt(Setting property, int value)
	{
		// UseCustom is a readonly false field, so the PlayerPrefs branch is the one taken here and
		// in every accessor below.
		if (UseCustom)
		{
			Loaded[property] = value;
		}
		else
		{
			PlayerPrefs.SetInt(property.ToString(), value);
		}
	}

	public static void SetFloat(Setting property, float value)
	{
		if (UseCustom)
		{
			Loaded[property] = value;
		}
		else
		{
			PlayerPrefs.SetFloat(property.ToString(), value);
		}
	}

	public static void SetString(Setting property, string value)
	{
		if (UseCustom)
		{
			Loaded[property] = value;
		}
		else
		{
			PlayerPrefs.SetString(property.ToString(), value);
		}
	}

	public static int GetInt(Setting property, int defaultValue=0)
	{
		if (UseCustom)
		{
			// A key missing from Loaded gives defaultValue, as PlayerPrefs does below.
			return Loaded.ContainsKey(property) ? (int) Loaded[property] : defaultValue;
		}
		return PlayerPrefs.GetInt(property.ToString(), defaultValue);
	}

	public static string GetString(Setting property, string defaultValue)
	{
		if (UseCustom)
		{
			return Loaded.ContainsKey(property) ? (string) Loaded[property] : defaultValue;
		}
		return PlayerPrefs.GetString(property.ToString(), defaultValue);
	}

	public static float GetFloat(Setting property, float defaultValue = 0f)
	{
		if (UseCustom)
		{
			return Loaded.ContainsKey(property) ? (float) Loaded[property] : defaultValue;
		}
		return PlayerPrefs.GetFloat(property.ToString(), defaultValue);
	}

	public static bool HasKey(Setting property)
	{
		if (UseCustom)
		{
			return Loaded.ContainsKey(property);
		}
		return PlayerPrefs.HasKey(property.ToString());
	}

	/// <summary>
	/// onComplete is called only on the custom path, after the file write reports back; the
	/// PlayerPrefs path never calls it.
	/// </summary>
	public static void Save(Action onComplete=null)
	{
		if (UseCustom)
		{
			PlatformUtils.SaveFileData(ToBytes(), FileName, b =>
			{
				Debug.Log( b ? "Saved customPlayerPrefs" : "FAILED TO SAVE CUSTOM PLAYER PREFS");
				if (onComplete != null)
				{
					onComplete();
				}
			});
		}
		else
		{
			PlayerPrefs.Save();
		}
	}

	private static byte[] ToBytes()
	{
		List<byte> writtenData = new List<byte>();

		foreach (KeyValuePair<Setting, object> setting in Loaded)
		{
			// Writes the id as a 2-byte short, which LoadFromBytes reads back with ToInt16.
			writtenData.AddRange(BitConverter.GetBytes((short)setting.Key));
			CustomGamemodes.SaveObjToBytes(writtenData, setting.Value);
		}

		return writtenData.ToArray();
	}
	
	/// <summary>
	/// PlayerPrefs keys are the member names, but the byte file stores the numbers, so reordering
	/// or inserting members changes which saved value each number maps to.
	/// </summary>
	public enum Setting
	{
		GlobalVolume,
		MusicVolume,
		SfxVolume,
		ConventionMode,
		ShowPlayerNames,
		ScreenSplit,
		ColorblindMode,
		ScreenShake,
		UseEnglishKillMessages,
		UseXInput,
		UseRumble,
		KeyboardPreset,
		I2Language,
		FieldOfView,
		Announcer,
		AnnouncerVolume,
		QualityLevel,
		AAIndex,
		VSyncCount,
		RagdollCap,
		Fullscreen,
		ResolutionIndex,
		DetailLevel,
		SeenSplash,
        UseControllerSpeaker,
        MouseLookInversion,
        MouseSensitivity,
        UseRagdollClearing,
        OpenedCustomModesTab,
        AddedDefaultCustomModes,
		ServerCreationBotCount,
		ServerCreationBotDifficulty,
		DisableTextChat,
		ShowTutorial_Mutators,
		ShowTutorial_LobbySettings,
		ShowTutorial_BotSettings,
		ShowTutorial_ControlSchemes,
		ShowTutorial_PlayerSettings,
		Tutorial_TimesEnteredLobby,
		Tutorial_OpenedBotSettings,
		Tutorial_OpenedLobbySettings
	}
}
