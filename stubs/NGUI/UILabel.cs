// Stands in for NGUI's UILabel: a widget that shows a text in a font (a bitmap UIFont or a dynamic Font) at a size,
// with its overflow, alignment, effect and symbol (colour code) settings. Labels that resize with their text take an
// approximate size from it (half the font size per character, the font size per line).
using System;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
		Outline8
	}

	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight
	}

	[SerializeField] private string mText = "";
	[SerializeField] private int mFontSize = 16;
	[SerializeField] private Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] private NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
	[SerializeField] private Effect mEffectStyle = Effect.None;
	[SerializeField] private Color mEffectColor = Color.black;
	[SerializeField] private NGUIText.SymbolStyle mSymbols = NGUIText.SymbolStyle.Normal;
	[SerializeField] private bool mEncoding = true;
	[SerializeField] private int mMaxLineCount;
	[SerializeField] private Font mTrueTypeFont;
	[SerializeField] private UIFont mFont;

	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText == value) return;
			mText = value;
			ProcessText();
			MarkAsChanged();
		}
	}

	public int fontSize
	{
		get { return mFontSize; }
		set
		{
			value = Mathf.Clamp(value, 0, 256);
			if (mFontSize == value) return;
			mFontSize = value;
			ProcessText();
			MarkAsChanged();
		}
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set
		{
			if (mOverflow == value) return;
			mOverflow = value;
			ProcessText();
			MarkAsChanged();
		}
	}

	public NGUIText.Alignment alignment
	{
		get { return mAlignment; }
		set
		{
			if (mAlignment == value) return;
			mAlignment = value;
			MarkAsChanged();
		}
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set
		{
			if (mEffectStyle == value) return;
			mEffectStyle = value;
			MarkAsChanged();
		}
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set
		{
			if (mEffectColor == value) return;
			mEffectColor = value;
			MarkAsChanged();
		}
	}

	/// <summary>How [RRGGBB]-style symbols in the text are treated.</summary>
	public NGUIText.SymbolStyle symbolStyle
	{
		get { return mSymbols; }
		set
		{
			if (mSymbols == value) return;
			mSymbols = value;
			MarkAsChanged();
		}
	}

	/// <summary>Whether colour codes and other symbols in the text are read as markup (and not shown).</summary>
	public bool supportEncoding
	{
		get { return mEncoding; }
		set
		{
			if (mEncoding == value) return;
			mEncoding = value;
			MarkAsChanged();
		}
	}

	/// <summary>The most lines shown; 0 for no limit.</summary>
	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set
		{
			if (mMaxLineCount == value) return;
			mMaxLineCount = Mathf.Max(value, 0);
			ProcessText();
			MarkAsChanged();
		}
	}

	public Font trueTypeFont
	{
		get { return mTrueTypeFont; }
		set
		{
			if (mTrueTypeFont == value) return;
			mTrueTypeFont = value;
			if (value != null) mFont = null;
			MarkAsChanged();
		}
	}

	public UIFont bitmapFont
	{
		get { return mFont; }
		set
		{
			if (mFont == value) return;
			mFont = value;
			if (value != null) mTrueTypeFont = null;
			MarkAsChanged();
		}
	}

	/// <summary>The text as the label shows it: limited to maxLineCount lines (markup is kept).</summary>
	public string processedText
	{
		get
		{
			if (mMaxLineCount <= 0 || mOverflow == Overflow.ResizeFreely) return mText;
			string[] lines = mText.Split('\n');
			if (lines.Length <= mMaxLineCount) return mText;
			return string.Join("\n", lines, 0, mMaxLineCount);
		}
	}

	/// <summary>The text a player reads: processedText without its markup when encoding is on.</summary>
	public string visibleText
	{
		get
		{
			string s = processedText;
			return mEncoding ? NGUIText.StripSymbols(s) : s;
		}
	}

	/// <summary>
	/// The game's addition: sets the label's font again after a language change. The stand-in has one font per
	/// label, so the label keeps its font and is redrawn.
	/// </summary>
	public void SetFont()
	{
		ProcessText();
		MarkAsChanged();
	}

	/// <summary>Shows the value of the progress bar (or slider) whose onChange is running, as a percentage: a slider's
	/// value label is wired to it.</summary>
	public void SetCurrentPercent()
	{
		if (UIProgressBar.current != null) text = Mathf.RoundToInt(UIProgressBar.current.value * 100f) + "%";
	}

	public override void OnResize()
	{
		ProcessText();
		base.OnResize();
	}

	/// <summary>Labels that size themselves from their text take their size from it.</summary>
	private void ProcessText()
	{
		if (mOverflow != Overflow.ResizeFreely && mOverflow != Overflow.ResizeHeight) return;
		string s = mEncoding ? NGUIText.StripSymbols(mText) : mText;
		string[] lines = s.Split('\n');
		float charWidth = Mathf.Max(1, mFontSize) * 0.5f;
		int lineCount;
		if (mOverflow == Overflow.ResizeFreely)
		{
			int longest = 0;
			foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
			lineCount = lines.Length;
			if (mMaxLineCount > 0) lineCount = Mathf.Min(lineCount, mMaxLineCount);
			int w = Mathf.Max(Mathf.CeilToInt(longest * charWidth), minWidth);
			int h = Mathf.Max(lineCount * Mathf.Max(1, mFontSize), minHeight);
			ResizeTo(w, h);
		}
		else
		{
			int perLine = Mathf.Max(1, Mathf.FloorToInt(width / charWidth));
			lineCount = 0;
			foreach (string line in lines) lineCount += Mathf.Max(1, Mathf.CeilToInt(line.Length / (float)perLine));
			if (mMaxLineCount > 0) lineCount = Mathf.Min(lineCount, mMaxLineCount);
			ResizeTo(width, Mathf.Max(lineCount * Mathf.Max(1, mFontSize), minHeight));
		}
	}

	private void ResizeTo(int w, int h)
	{
		if (w == mWidth && h == mHeight) return;
		// Anchored edges keep their place: only the free size follows the text.
		if (isAnchoredHorizontally) w = mWidth;
		if (isAnchoredVertically) h = mHeight;
		mWidth = w;
		mHeight = h;
	}
}
