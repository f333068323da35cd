// The language: every term that the scripts and the views read has its English and French rows, and the language
// picked in the options is the one the next start shows, down to the views' own labels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using I2.Loc;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LocalizationTests : GameRun
	{
		/// <summary>
		/// The terms: ScriptLocalization's members, and every string literal of src/ and scenes/ shaped as a term
		/// (Word_Word..., the way the sheet names them; a prefix that a script completes, ending in "_", is left out).
		/// </summary>
		[Fact]
		public void EveryTermThatTheScriptsAndViewsReadHasAnEnglishAndAFrenchRow()
		{
			string root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "Game.csproj"))) root = Path.GetDirectoryName(root);
			var terms = new SortedSet<string>(typeof(ScriptLocalization).GetProperties(BindingFlags.Public | BindingFlags.Static).Select(p => p.Name));
			foreach (string file in new[] { "src", "scenes" }.SelectMany(d => System.IO.Directory.GetFiles(Path.Combine(root, d), "*.cs")))
			{
				foreach (Match m in Regex.Matches(File.ReadAllText(file), "\"([A-Z][A-Za-z0-9]*_[A-Za-z0-9_]*[A-Za-z0-9])\"")) terms.Add(m.Groups[1].Value);
			}

			// A row: the term, then the English and French cells (quoted when they hold a comma).
			var rows = new Dictionary<string, string[]>();
			foreach (string line in File.ReadAllLines(Path.Combine(root, "stubs", "I2", "Localization.csv")).Skip(1))
			{
				Match m = Regex.Match(line, "^([^,]+),(\"(?:[^\"]|\"\")*\"|[^,]*),(\"(?:[^\"]|\"\")*\"|[^,]*)$");
				if (m.Success) rows[m.Groups[1].Value] = new[] { m.Groups[2].Value, m.Groups[3].Value };
			}
			Assert.Contains("Menu_Lobby_LobbySlots_Guest", terms);
			Assert.Contains("Menu_Main_Play", terms);
			Assert.Equal(Array.Empty<string>(), terms.Where(t => !rows.ContainsKey(t) || rows[t].Any(string.IsNullOrWhiteSpace)));
		}

		/// <summary>Options > Game > Language (its seventh row) to Français relabels the open menu; the next start in the same
		/// working directory begins in French, the main menu's own buttons included.</summary>
		[Fact]
		public void FrenchPickedInTheOptionsIsTheLanguageOfTheNextStart()
		{
			Engine.LoadScene(0);
			Run("wait 5", "type Alice", "press Return", "press Return", "wait 1");
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press Return", "wait 0.5", "press E", "wait 0.5");
			Run("press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press DownArrow", "press RightArrow", "wait 0.5");
			Assert.Equal("JOUER", MainMenuController.Instance.playButton.GetComponentInChildren<UILabel>().text);
			Run("quit");

			// The next start: the engine, the stand-ins and the stored preferences afresh, from the splash screen.
			Restart();
			Engine.LoadScene(0);
			Run("wait 5");
			Assert.Equal("French", LocalizationManager.CurrentLanguage);
			Assert.Equal("JOUER", MainMenuController.Instance.playButton.GetComponentInChildren<UILabel>().text);
			Assert.Contains(NGUIScreen.VisibleLabels(), l => l.Trim() == "QUITTER");
		}
	}
}
