// Test helpers: each test runs the game as the start does (the same scene registry, the same input commands) in a
// fresh temporary working directory, with the engine stand-in reset.
using System;
using System.Collections.Generic;
using System.IO;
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
			Engine.Reset();
			InControl.InputManager.Reset();
			PlayerPrefs.Load();
			// The game's statics outlive a run (profiles, lobby slots, mode, settings, an open prompt,
			// online play): each test starts without them, as a new start does.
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
			_logHandler = (type, text) => Log.Add(type + ": " + text);
			Debug.OnLog += _logHandler;
			Engine.ClearScenes();
			Scenes.Register();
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
