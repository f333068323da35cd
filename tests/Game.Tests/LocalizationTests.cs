// The language: every term that the scripts and the views read has its English and French rows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using I2.Loc;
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
			Assert.Equal(Array.Empty<string>(), terms.Where(t => !rows.ContainsKey(t) || rows[t].Any(string.IsNullOrWhiteSpace)));
		}
	}
}
