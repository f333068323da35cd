// Stand-in for I2 Localization's LocalizationManager, LanguageSource and LanguageData: the languages and
// terms come from Localization.csv, shipped next to the program (header "Key,English [en],French [fr]",
// then one term a line). Switching CurrentLanguage keeps the language in PlayerPrefs ("I2 Language"), which the
// next start begins in, relocalises every Localize component and raises OnLocalizeEvent. An unknown term reads as
// its own name. IsEnglish, IndexOfCurrentLanguage and UsingAsianLanguage are the game's own additions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
	public class LanguageData
	{
		public string Name;
		public string Code;
	}

	internal class TermData
	{
		public string Term;
		public string[] Languages;
	}

	/// <summary>A table of terms: one translation per language.</summary>
	public class LanguageSource
	{
		public List<LanguageData> mLanguages = new List<LanguageData>();
		internal readonly List<TermData> mTerms = new List<TermData>();

		private readonly Dictionary<string, TermData> _dictionary = new Dictionary<string, TermData>();

		internal int GetLanguageIndex(string language)
		{
			for (int i = 0; i < mLanguages.Count; i++)
			{
				if (mLanguages[i].Name == language)
				{
					return i;
				}
			}
			return -1;
		}

		internal TermData GetTermData(string term)
		{
			TermData data;
			return term != null && _dictionary.TryGetValue(term, out data) ? data : null;
		}

		/// <summary>The term's text in that language, falling back to the first language; null if unknown.</summary>
		internal string GetTranslation(string term, int languageIndex)
		{
			var data = GetTermData(term);
			if (data == null)
			{
				return null;
			}
			if (languageIndex >= 0 && languageIndex < data.Languages.Length && !string.IsNullOrEmpty(data.Languages[languageIndex]))
			{
				return data.Languages[languageIndex];
			}
			return data.Languages.Length > 0 ? data.Languages[0] : null;
		}

		internal void AddTerm(string term, string[] translations)
		{
			var data = new TermData { Term = term, Languages = translations };
			mTerms.Add(data);
			_dictionary[term] = data;
		}

		/// <summary>Reads the CSV: a header "Key,Name [code],...", then "term,text,..." lines.</summary>
		internal static LanguageSource FromCsv(string text)
		{
			var source = new LanguageSource();
			var rows = ParseCsv(text);
			if (rows.Count == 0)
			{
				return source;
			}
			var header = rows[0];
			for (int c = 1; c < header.Count; c++)
			{
				var cell = header[c].Trim();
				string name = cell, code = string.Empty;
				int open = cell.LastIndexOf('[');
				int close = cell.LastIndexOf(']');
				if (open >= 0 && close > open)
				{
					name = cell.Substring(0, open).Trim();
					code = cell.Substring(open + 1, close - open - 1).Trim();
				}
				source.mLanguages.Add(new LanguageData { Name = name, Code = code });
			}
			for (int r = 1; r < rows.Count; r++)
			{
				var row = rows[r];
				if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
				{
					continue;
				}
				var translations = new string[source.mLanguages.Count];
				for (int c = 0; c < translations.Length; c++)
				{
					translations[c] = c + 1 < row.Count ? row[c + 1] : string.Empty;
				}
				source.AddTerm(row[0].Trim(), translations);
			}
			return source;
		}

		/// <summary>RFC 4180 style: commas separate, quotes enclose, "" is a quote inside quotes.</summary>
		private static List<List<string>> ParseCsv(string text)
		{
			var rows = new List<List<string>>();
			var row = new List<string>();
			var cell = new StringBuilder();
			bool quoted = false;
			bool any = false;
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				if (quoted)
				{
					if (ch == '"')
					{
						if (i + 1 < text.Length && text[i + 1] == '"')
						{
							cell.Append('"');
							i++;
						}
						else
						{
							quoted = false;
						}
					}
					else
					{
						cell.Append(ch);
					}
					continue;
				}
				switch (ch)
				{
					case '"':
						quoted = true;
						any = true;
						break;
					case ',':
						row.Add(cell.ToString());
						cell.Clear();
						any = true;
						break;
					case '\r':
						break;
					case '\n':
						if (any || cell.Length > 0)
						{
							row.Add(cell.ToString());
							rows.Add(row);
						}
						row = new List<string>();
						cell.Clear();
						any = false;
						break;
					default:
						cell.Append(ch);
						any = true;
						break;
				}
			}
			if (any || cell.Length > 0)
			{
				row.Add(cell.ToString());
				rows.Add(row);
			}
			return rows;
		}
	}

	public static class LocalizationManager
	{
		public const string FileName = "Localization.csv";
		/// <summary>The PlayerPrefs key that keeps the chosen language for the next start.</summary>
		public const string LanguagePrefsKey = "I2 Language";

		public delegate void OnLocalizeCallback();

		/// <summary>Raised after the language changed and every Localize component was updated.</summary>
		public static event OnLocalizeCallback OnLocalizeEvent;

		private static List<LanguageSource> _sources;
		private static string _currentLanguage;
		private static string _currentLanguageCode;

		public static List<LanguageSource> Sources
		{
			get
			{
				EnsureLoaded();
				return _sources;
			}
		}

		public static string CurrentLanguage
		{
			get
			{
				EnsureLoaded();
				return _currentLanguage;
			}
			set
			{
				EnsureLoaded();
				var language = FindLanguage(value);
				if (language == null)
				{
					Debug.LogWarning("Localization: there is no language '" + value + "'.");
					return;
				}
				if (language.Name == _currentLanguage)
				{
					return;
				}
				_currentLanguage = language.Name;
				_currentLanguageCode = language.Code;
				PlayerPrefs.SetString(LanguagePrefsKey, language.Name);
				LocalizeAll();
			}
		}

		public static string CurrentLanguageCode
		{
			get
			{
				EnsureLoaded();
				return _currentLanguageCode;
			}
		}

		/// <summary>Index of the current language in Sources[0].mLanguages (-1 if it is not there).</summary>
		public static int IndexOfCurrentLanguage
		{
			get { return Sources[0].GetLanguageIndex(CurrentLanguage); }
		}

		/// <summary>Whether the current language is an English one (code "en" or "en-...").</summary>
		public static bool IsEnglish
		{
			get
			{
				var code = CurrentLanguageCode ?? string.Empty;
				if (code.Length > 0)
				{
					return code == "en" || code.StartsWith("en-", StringComparison.Ordinal);
				}
				return (CurrentLanguage ?? string.Empty).StartsWith("English", StringComparison.Ordinal);
			}
		}

		/// <summary>Whether the current language is Chinese, Japanese or Korean.</summary>
		public static bool UsingAsianLanguage
		{
			get
			{
				var code = (CurrentLanguageCode ?? string.Empty).ToLowerInvariant();
				if (code.StartsWith("zh", StringComparison.Ordinal) || code.StartsWith("ja", StringComparison.Ordinal) || code.StartsWith("ko", StringComparison.Ordinal))
				{
					return true;
				}
				var name = CurrentLanguage ?? string.Empty;
				return name.Contains("Chinese") || name.Contains("Japanese") || name.Contains("Korean");
			}
		}

		public static List<string> GetAllLanguages()
		{
			return Sources.SelectMany(s => s.mLanguages.Select(l => l.Name)).Distinct().ToList();
		}

		/// <summary>The term in the current language; an unknown term reads as its own name.</summary>
		public static string GetTermTranslation(string Term)
		{
			string translation;
			return TryGetTermTranslation(Term, out translation) ? translation : Term;
		}

		private static bool TryGetTermTranslation(string Term, out string Translation)
		{
			Translation = null;
			if (string.IsNullOrEmpty(Term))
			{
				return false;
			}
			foreach (var source in Sources)
			{
				var text = source.GetTranslation(Term, source.GetLanguageIndex(CurrentLanguage));
				if (text != null)
				{
					Translation = text;
					return true;
				}
			}
			return false;
		}

		/// <summary>Picks the language to start with: the one kept in PlayerPrefs if the file has it, else the first.</summary>
		public static void SelectStartupLanguage()
		{
			EnsureLoaded();
			CurrentLanguage = StartupLanguage().Name;
		}

		private static LanguageData StartupLanguage()
		{
			return FindLanguage(PlayerPrefs.GetString(LanguagePrefsKey)) ?? _sources[0].mLanguages[0];
		}

		/// <summary>As before a start: the next use reads the file and starts in the kept language (the objects that
		/// listened are gone with their run).</summary>
		internal static void ResetStandIn()
		{
			_sources = null;
		}

		/// <summary>Updates every Localize component, then raises OnLocalizeEvent.</summary>
		public static void LocalizeAll()
		{
			foreach (var localize in UnityEngine.Object.FindObjectsOfType<Localize>())
			{
				if (localize != null && localize.enabled)
				{
					localize.OnLocalize();
				}
			}
			if (OnLocalizeEvent != null)
			{
				OnLocalizeEvent();
			}
		}

		private static LanguageData FindLanguage(string language)
		{
			if (string.IsNullOrEmpty(language))
			{
				return null;
			}
			var languages = _sources[0].mLanguages;
			return languages.FirstOrDefault(l => l.Name == language)
				?? languages.FirstOrDefault(l => string.Equals(l.Name, language, StringComparison.OrdinalIgnoreCase))
				?? languages.FirstOrDefault(l => l.Code == language);
		}

		private static void EnsureLoaded()
		{
			if (_sources != null)
			{
				return;
			}
			_sources = new List<LanguageSource>();
			var path = FindFile();
			LanguageSource source;
			if (path != null)
			{
				source = LanguageSource.FromCsv(File.ReadAllText(path, Encoding.UTF8));
			}
			else
			{
				Debug.LogWarning("Localization: " + FileName + " was not found next to the program; every term reads as its name.");
				source = new LanguageSource();
			}
			if (source.mLanguages.Count == 0)
			{
				source.mLanguages.Add(new LanguageData { Name = "English", Code = "en" });
			}
			_sources.Add(source);
			var language = StartupLanguage();
			_currentLanguage = language.Name;
			_currentLanguageCode = language.Code;
		}

		private static string FindFile()
		{
			var candidates = new[]
			{
				Path.Combine(AppContext.BaseDirectory, FileName),
				Path.Combine(AppContext.BaseDirectory, "stubs", "I2", FileName),
				Path.Combine(Directory.GetCurrentDirectory(), FileName)
			};
			return candidates.FirstOrDefault(File.Exists);
		}
	}
}
