// Stands in for NGUI's UITextList: a log shown in one label. Add appends a paragraph (the oldest go once there are
// more than paragraphHistory); the label shows the paragraphs one a line, oldest first, newest at the bottom.
using System.Collections.Generic;
using UnityEngine;

public class UITextList : MonoBehaviour
{
	public enum Style
	{
		Text,
		Chat
	}

	public UILabel textLabel;
	public Style style = Style.Chat;
	public int paragraphHistory = 100;

	private readonly List<string> mParagraphs = new List<string>();

	public int paragraphCount
	{
		get { return mParagraphs.Count; }
	}

	public void Add(string text)
	{
		mParagraphs.Add(text ?? "");
		while (paragraphHistory > 0 && mParagraphs.Count > paragraphHistory) mParagraphs.RemoveAt(0);
		Rebuild();
	}

	public void Clear()
	{
		mParagraphs.Clear();
		Rebuild();
	}

	private void Rebuild()
	{
		if (textLabel == null) textLabel = GetComponent<UILabel>();
		if (textLabel != null) textLabel.text = string.Join("\n", mParagraphs);
	}
}
