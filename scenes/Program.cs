// The start: registers the scenes and prefabs (scenes/Scenes.cs), runs the engine stand-in from scene 0 and drives
// it with the commands of an input script (the file named by the first argument, else standard input):
//   wait SECONDS | press KEY | hold KEY | release KEY | type TEXT | mouse DX DY | screen | quit
//   pad N press|hold|release CONTROL... | pad N stick LEFT|RIGHT X Y | pad N unknown
// KEY is a KeyCode name, CONTROL an InputControlType name; several CONTROLs act in the same frame. `pad N unknown`
// attaches gamepad N as a pad that InControl does not recognise (before any other command for it). At the end of the
// commands the run quits. A first argument --convention starts the convention build: the scenes without MainMenu.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		bool convention = args.Length > 0 && args[0] == "--convention";
		if (convention) args = args[1..];
		TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
		Debug.OnLog += (type, text) => Console.WriteLine("[" + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + "] " + (type == LogType.Log ? "" : type + ": ") + text);
		Scenes.Register(!convention);
		Engine.LoadScene(0);
		string line;
		while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
		{
			try
			{
				Run(line.Trim());
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
			{
				Console.WriteLine("? " + line + " (" + e.Message + ")");
			}
		}
		if (!Engine.QuitRequested)
		{
			Application.Quit();
			Engine.RunFrame();
		}
		Console.WriteLine("[" + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + "] quit");
		return 0;
	}

	/// <summary>Runs one command of the input script.</summary>
	public static void Run(string line)
	{
		if (line.Length == 0 || line.StartsWith("#")) return;
		string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		switch (w[0])
		{
			case "wait":
				Wait(float.Parse(w[1], CultureInfo.InvariantCulture));
				break;
			case "press":
				Input.SetKey(Key(w[1]), true);
				Engine.RunFrame();
				Input.SetKey(Key(w[1]), false);
				Engine.RunFrame();
				break;
			case "hold":
				Input.SetKey(Key(w[1]), true);
				Engine.RunFrame();
				break;
			case "release":
				Input.SetKey(Key(w[1]), false);
				Engine.RunFrame();
				break;
			case "type":
				Input.Type(line.Substring(line.IndexOf(' ') + 1));
				Engine.RunFrame();
				break;
			case "pad":
				Pad(w);
				break;
			case "mouse":
				Input.MoveMouse(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture));
				Engine.RunFrame();
				break;
			case "screen":
				Console.Write(Screen());
				break;
			case "quit":
				Application.Quit();
				Engine.RunFrame();
				break;
			default:
				throw new FormatException("unknown command");
		}
	}

	/// <summary>Runs the frames of so many seconds (1/60 s each), or until the game quits.</summary>
	public static void Wait(float seconds)
	{
		int frames = Mathf.Max(1, Mathf.RoundToInt(seconds * 60f));
		for (int i = 0; i < frames && !Engine.QuitRequested; i++) Engine.RunFrame();
	}

	private static KeyCode Key(string name)
	{
		return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
	}

	private static void Pad(string[] w)
	{
		int n = int.Parse(w[1], CultureInfo.InvariantCulture);
		if (w[2] == "unknown")
		{
			InControl.StandInGamepads.Unknown(n);
			Engine.RunFrame();
			return;
		}
		if (w[2] == "stick")
		{
			bool left = w[3].Equals("LEFT", StringComparison.OrdinalIgnoreCase);
			InControl.StandInGamepads.Stick(n, left, float.Parse(w[4], CultureInfo.InvariantCulture), float.Parse(w[5], CultureInfo.InvariantCulture));
			Engine.RunFrame();
			return;
		}
		InControl.InputControlType[] controls = Array.ConvertAll(w[3..], c => (InControl.InputControlType)Enum.Parse(typeof(InControl.InputControlType), c, true));
		switch (w[2])
		{
			case "press":
				foreach (var control in controls) InControl.StandInGamepads.Hold(n, control);
				Engine.RunFrame();
				foreach (var control in controls) InControl.StandInGamepads.Release(n, control);
				Engine.RunFrame();
				break;
			case "hold":
				foreach (var control in controls) InControl.StandInGamepads.Hold(n, control);
				Engine.RunFrame();
				break;
			case "release":
				foreach (var control in controls) InControl.StandInGamepads.Release(n, control);
				Engine.RunFrame();
				break;
			default:
				throw new FormatException("pad N press|hold|release CONTROL..., pad N stick LEFT|RIGHT X Y or pad N unknown");
		}
	}

	/// <summary>What a player would see: the active UI labels' texts in order, the selected button, and in a match where
	/// each player is, with his weapon and its shots loaded.</summary>
	public static string Screen()
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		sb.AppendLine("---- screen [" + Application.loadedLevelName + ", t=" + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + "]");
		foreach (string label in NGUIScreen.VisibleLabels()) sb.AppendLine("  " + label.Replace("\n", " / "));
		sb.AppendLine("  selected: " + (NGUIScreen.SelectedButton() ?? "(none)"));
		if (GameSystem.Instance != null)
		{
			foreach (Player p in GameSystem.Instance.players)
			{
				if (p == null) continue;
				Vector3 at = p.transform.position;
				string weapon = p.PlayerProperties.weapon.guiName;
				sb.AppendLine("  player " + p.playerName + " at (" + Mathf.RoundToInt(at.x) + ", " + Mathf.RoundToInt(at.y) + ", " + Mathf.RoundToInt(at.z) + "): "
					+ (string.IsNullOrEmpty(weapon) ? "no weapon" : weapon + SkinHeld(p)) + ", " + p.Weapon.ShotsLoaded + " loaded");
			}
		}
		sb.AppendLine("----");
		return sb.ToString();
	}

	/// <summary>" (MODEL)" when the player holds a weapon skin (a DLC pack's model in his weapon's place), else "".</summary>
	private static string SkinHeld(Player p)
	{
		if (p.Weapon.Pickup) return "";
		GameObject held = p.Weapon.weapons[p.Weapon.WeaponIndex];
		foreach (PlayerDLC.DLC pack in p.GetComponent<PlayerDLC>().dlcPackages)
		{
			foreach (PlayerDLC.DLC.WeaponReplacement replacement in pack.weaponReplacements)
			{
				if (replacement.newWeapon == held) return " (" + held.name + ")";
			}
		}
		return "";
	}
}
