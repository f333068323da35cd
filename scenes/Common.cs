// The objects that several scenes hold alike: the kept singletons (audio, input, platform), the screen fader, the
// black defocus, the confirm prompt, notifications, the special XP day banner and the option rows that lists are
// made of.
using System;
using UnityEngine;

public static class Common
{
	/// <summary>The singletons that keep themselves across scenes (later copies remove themselves).</summary>
	public static void Persistent()
	{
		AudioManager audio = View.Obj<AudioManager>("AudioManager");
		audio.tracks = new[] { new AudioManager.TrackPair { mainLoop = View.Clip("Track", 60f) } };
		audio.menuMusic = new AudioManager.TrackPair { mainLoop = View.Clip("MenuMusic", 60f) };
		audio.killConfirmed = View.Clip("KillConfirmed");
		audio.killConfirmedNegative = View.Clip("KillConfirmedNegative");
		audio.wilhelmScream = View.Clip("WilhelmScream");
		// The Australian mutator's sounds: its music, and the clip that every other sound becomes.
		audio.aussieMode = new[] { View.Clip("AussieMode") };
		audio.aussieModeMusic = View.Clip("AussieModeMusic", 60f);
		OptionsView.AddAnnouncer(audio.gameObject);
		View.Obj<InputManagerController>("InputManagerController");
		View.Obj<PlatformManager>("PlatformManager");
	}

	public static ScreenFader Fader(GameObject uiRoot)
	{
		GameObject go = View.Obj("ScreenFader", uiRoot);
		ScreenFader fader = go.Add<ScreenFader>();
		fader.sprite = go.Add<UISprite>();
		fader.sprite.depth = 100;
		fader.tween = View.Fade(go, 1f, 0f, 0.5f);
		fader.collider = go.Add<BoxCollider>();
		return fader;
	}

	public static BlackDefocus Defocus(GameObject uiRoot)
	{
		GameObject go = View.Obj("BlackDefocus", uiRoot);
		BlackDefocus defocus = go.Add<BlackDefocus>();
		defocus.sprite = go.Add<UISprite>();
		defocus.sprite.alpha = 0f;
		defocus.tween = View.Fade(go, 0f, 0.6f);
		defocus.backCollider = View.Obj<UIWidget>("Back", go);
		defocus.backCollider.Add<BoxCollider>();
		return defocus;
	}

	/// <summary>The yes/no prompt; it hides itself when it wakes.</summary>
	public static ConfirmPrompt Prompt(GameObject uiRoot)
	{
		GameObject go = View.Obj("ConfirmPrompt", uiRoot, typeof(UIWidget));
		ConfirmPrompt prompt = go.Add<ConfirmPrompt>();
		prompt.alpha = View.Fade(go, 0f, 1f);
		prompt.scale = View.Scale(go);
		prompt.message = View.Label(go, "Message", "");
		prompt.yesButton = View.Button(go, "Yes", "", View.Call(prompt, "YesButtonPress"));
		prompt.noButton = View.Button(go, "No", "", View.Call(prompt, "NoButtonPress"));
		prompt.yesButtonObject = prompt.yesButton.gameObject;
		View.Row(prompt.yesButton, prompt.noButton);
		return prompt;
	}

	/// <summary>
	/// A notification at that depth: hidden until shown (or, not hidden, shown until its fade first plays); its fade
	/// runs from shown to hidden (played in reverse to show). With a spinner, for the notices that wait for an answer.
	/// </summary>
	public static QuadrantNotification Notification(GameObject parent, string name = "Notification", int depth = 0, bool hidden = true, bool spinner = true)
	{
		GameObject go = View.Obj(name, parent, typeof(UIWidget));
		UIWidget widget = go.GetComponent<UIWidget>();
		if (hidden) widget.alpha = 0f;
		QuadrantNotification n = go.Add<QuadrantNotification>();
		n.alpha = View.Fade(go, 1f, 0f);
		n.scale = View.Scale(go);
		n.label = View.Label(go, "Label", "");
		n.sprite = View.Sprite(go, "Background");
		if (spinner)
		{
			n.progressSpinner = View.Obj("Spinner", go);
			n.progressSpinner.SetActive(false);
		}
		widget.depth = depth;
		return n;
	}

	public static WarningBubble Warning(GameObject parent)
	{
		GameObject go = View.Obj("Warning", parent, typeof(UIWidget));
		WarningBubble w = go.Add<WarningBubble>();
		w.label = View.Label(go, "Label", "");
		w.positionTween = View.Move(go);
		w.alphaTween = View.Fade(go, 0f, 1f);
		return w;
	}

	/// <summary>
	/// The special XP day banner of the main menu and the online lobby: it asks a time server whether today is the day
	/// (it can't here, so the day is off) and fades in with its message; the badge shows only on the day.
	/// </summary>
	public static SpecialXPDayController SpecialXPDay(GameObject uiRoot)
	{
		GameObject go = View.Obj("SpecialXPDay", uiRoot);
		SpecialXPDayController day = go.Add<SpecialXPDayController>();
		day.bgSprite = View.Sprite(go, "Background");
		day.alphaTween = View.Fade(day.bgSprite.gameObject, 0f, 1f);
		day.mainText = View.Label(day.bgSprite.gameObject, "Message", "");
		day.badge = View.Sprite(day.bgSprite.gameObject, "Badge").gameObject;
		return day;
	}

	/// <summary>A row with a description (its term, or none for the lists that set it) and a value that Left/Right change.</summary>
	public static OptionListSetting OptionRow(GameObject parent, string name, string description = "")
	{
		GameObject go = View.Obj(name, parent, typeof(UISprite), typeof(BoxCollider));
		OptionListSetting row = go.Add<OptionListSetting>();
		row.description = View.Label(go, "Description", description);
		row.valueLabel = View.Label(go, "Value", "");
		UIKeyNavigation nav = go.Add<UIKeyNavigation>();
		nav.constraint = UIKeyNavigation.Constraint.Vertical;
		return row;
	}

	/// <summary>The option row as a prefab, for the lists that make their rows at run time (with the components their
	/// rows have besides).</summary>
	public static GameObject OptionRowPrefab(string name = "OptionRow", params Type[] components)
	{
		return Engine.Asset(() =>
		{
			GameObject go = OptionRow(null, name).gameObject;
			foreach (Type t in components) go.AddComponent(t);
			return go;
		});
	}

	/// <summary>
	/// An option list's button row as a prefab: the description is its text; a click (Return) runs its action. The
	/// components given come after its collider; a height of 0 leaves the sprite's own.
	/// </summary>
	public static GameObject ButtonRowPrefab(int height = 0, params Type[] components)
	{
		return Engine.Asset(() =>
		{
			GameObject go = View.Obj("ButtonRow", null, typeof(UISprite), typeof(BoxCollider));
			foreach (Type t in components) go.AddComponent(t);
			if (height > 0) go.GetComponent<UISprite>().height = height;
			OptionListButton row = go.Add<OptionListButton>();
			row.description = View.Label(go, "Description", "");
			go.Add<UIButton>().onClick.Add(View.Call(row, "Press"));
			go.Add<UIKeyNavigation>().constraint = UIKeyNavigation.Constraint.Vertical;
			return go;
		});
	}

	/// <summary>
	/// A checkbox row: a click on the row (Return) flips the box, whose change runs the setting; the tick (a label of
	/// that name and term) shows while the box is on. A height of 0 leaves the sprite's own.
	/// </summary>
	public static CheckboxSetting CheckboxRow(GameObject parent, string name, string tick, string tickTerm, int height = 0)
	{
		GameObject go = View.Obj(name, parent, typeof(UISprite), typeof(BoxCollider));
		if (height > 0) go.GetComponent<UISprite>().height = height;
		CheckboxSetting row = go.Add<CheckboxSetting>();
		row.myButtonBackground = go.Add<UIButton>();
		row.description = View.Label(go, "Description", "");
		row.toggle = View.Obj<UIToggle>("Check", go);
		row.toggle.activeSprite = View.Label(row.toggle.gameObject, tick, tickTerm);
		row.toggle.onChange.Add(View.Call(row, "ToggleValue"));
		go.Add<UIKeyNavigation>().constraint = UIKeyNavigation.Constraint.Vertical;
		return row;
	}

	/// <summary>The checkbox row as a prefab, for the option lists.</summary>
	public static GameObject CheckboxRowPrefab(string tick, string tickTerm, int height = 0)
	{
		return Engine.Asset(() => CheckboxRow(null, "CheckboxRow", tick, tickTerm, height).gameObject);
	}
}
