// Stands in for NGUI's NGUIText: the text settings labels use (alignment, symbol style) and the markup helpers.
// Markup in a text: [RRGGBB] or [RRGGBBAA] starts a colour, [-] ends it, [b] [i] [u] [s] [sub] [sup] [c] and
// [url=...] with their closing [/x] forms, and [AA] sets an alpha.
using System.Text;
using UnityEngine;

public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified
	}

	public enum SymbolStyle
	{
		None,
		Normal,
		Colored
	}

	/// <summary>The text without its markup.</summary>
	public static string StripSymbols(string text)
	{
		if (string.IsNullOrEmpty(text)) return text;
		StringBuilder sb = null;
		int last = 0;
		for (int i = 0; i < text.Length; )
		{
			int len = text[i] == '[' ? SymbolLength(text, i) : 0;
			if (len > 0)
			{
				if (sb == null) sb = new StringBuilder(text.Length);
				sb.Append(text, last, i - last);
				i += len;
				last = i;
			}
			else
			{
				i++;
			}
		}
		if (sb == null) return text;
		sb.Append(text, last, text.Length - last);
		return sb.ToString();
	}

	/// <summary>The length of the markup symbol starting at index, or 0 when there is none.</summary>
	public static int SymbolLength(string text, int index)
	{
		if (index + 2 >= text.Length || text[index] != '[') return 0;
		int close = text.IndexOf(']', index + 1);
		if (close < 0) return 0;
		string inner = text.Substring(index + 1, close - index - 1);
		switch (inner)
		{
			case "-":
			case "b": case "/b":
			case "i": case "/i":
			case "u": case "/u":
			case "s": case "/s":
			case "c": case "/c":
			case "sub": case "/sub":
			case "sup": case "/sup":
			case "/url":
				return inner.Length + 2;
		}
		if (inner.StartsWith("url=")) return inner.Length + 2;
		if ((inner.Length == 6 || inner.Length == 8 || inner.Length == 2) && IsHex(inner)) return inner.Length + 2;
		return 0;
	}

	private static bool IsHex(string s)
	{
		foreach (char c in s)
		{
			if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'))) return false;
		}
		return true;
	}

}
