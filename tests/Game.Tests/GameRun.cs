// Test helpers: each test runs the game as the start does (the same scene registry, the same input commands) in a
// fresh temporary working directory, with the engine stand-in reset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	public abstract class GameRun : IDisposable
	{
		private readonly string _previousDirectory;
		protected readonly string Directory;
		protected readonly List<string> Log = new List<string>();
		private readonly Action<LogType, string> _logHandler;

		protected GameRun()
		{
			_previousDirectory = System.IO.Directory.GetCurrentDirectory();
			Directory = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
			System.IO.Directory.CreateDirectory(Directory);
			System.IO.Directory.SetCurrentDirectory(Directory);
			Restart();
			_logHandler = (type, text) => Log.Add(type + ": " + text);
			Debug.OnLog += _logHandler;
			Scenes.Register();
		}

		/// <summary>A new start in the same working directory: the engine and the game's statics afresh, the files kept.</summary>
		protected static void Restart()
		{
			Engine.Reset();
			InControl.InputManager.Reset();
			PlayerPrefs.Load();
			// The game's statics outlive a run (profiles, lobby slots, mode, settings, an open prompt,
			// online play, the options read from the prefs): each test starts without them, as a new start does.
			Profile.profiles = null;
			Profile.needsUserName = false;
			LobbyCharacter.characters = null;
			GameSystem.gameMode = null;
			LobbyController.trainingMode = false;
			ConfirmPrompt.SetInactive();
			InputManagerController.allowAny = false;
			OnlineMenu.useMultiplayer = false;
			GenericSettings<RoomSetting>.ClearAllSettings();
			GenericSettings<GameSetting>.ClearAllSettings();
			ConventionModeOptions.InitSettings();
			// The lobby's modes keep the rules they were first selected with as their defaults (GameMode.DefaultModeInfo).
			for (int i = 0; i < LobbyController.GameModes.Length; i++)
			{
				LobbyController.GameModes[i] = (GameMode)Activator.CreateInstance(LobbyController.GameModes[i].GetType());
			}
		}

		/// <summary>Runs commands of the input script, as the start does.</summary>
		protected void Run(params string[] commands)
		{
			foreach (string c in commands) Program.Run(c);
		}

		protected static T Find<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectOfType<T>();
		}

		/// <summary>The mode as the lobby's list holds it.</summary>
		protected static GameMode Mode<T>() where T : GameMode
		{
			return LobbyController.GameModes.OfType<T>().First();
		}

		/// <summary>
		/// What the lobby leaves behind when its countdown ends: the characters in their slots (the first on the
		/// keyboard with the saved profile, the others on no device, or bots if so named), the mode with its rules (as
		/// the game settings change them); then the map loads. Returns the players once the match runs, in slot order.
		/// </summary>
		protected Player[] StartMatch(string map, GameMode mode, bool teams, Action<GameMode.GameModeInfo> rules, params string[] names)
		{
			Engine.LoadScene(0);
			Profile.profiles = null;
			Profile.LoadProfiles();
			Profile.profiles[0].name = names[0];
			Profile.needsUserName = false;
			InputDevice keyboard = InputManager.Devices.First(d => d is UnityInputDevice u && u.Profile is KeyboardProfile);

			LobbyCharacter.characters = new LobbyCharacter[8];
			for (int i = 0; i < LobbyCharacter.characters.Length; i++)
			{
				LobbyCharacter character = new LobbyCharacter { team = i / 2 };
				LobbyCharacter.characters[i] = character;
				if (i >= names.Length) continue;
				character.profile = i == 0 ? Profile.profiles[0] : new Profile { name = names[i] };
				character.Controller = i == 0 ? keyboard : null;
				character.SetOnlinePlayer(0);
				character.isBot = names[i].StartsWith("Bot");
				character.SetReady(true);
			}
			GenericSettings<RoomSetting>.CurrentSettings[(int)RoomSetting.Setting.BotCount] = 0;
			GameSystem.gameMode = mode;
			LobbyPrefabs.Controller.UpdatePlayerColorsWithoutUpdate(teams);

			Engine.LoadScene(5 + Array.IndexOf(LobbyPrefabs.MapScenes, map));
			mode.LobbySelected(null, teams);
			rules?.Invoke(mode.info);
			Run("wait 3.5");
			Assert.Equal(GameSystem.GameState.MainGame, GameSystem.Instance.state);
			return GameSystem.Instance.players.OrderBy(p => Array.IndexOf(LobbyCharacter.characters, p.LobbyCharacter)).ToArray();
		}

		protected static string Seconds(float s)
		{
			return s.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		public void Dispose()
		{
			Debug.OnLog -= _logHandler;
			Engine.Reset();
			System.IO.Directory.SetCurrentDirectory(_previousDirectory);
			try
			{
				System.IO.Directory.Delete(Directory, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
