// Helpers that lay out a scene's objects as the editor would: GameObjects with their components and inspector
// values, NGUI widgets wired to the methods the scripts offer for them, and blank placeholders for the art.
using System;
using UnityEngine;

public static class View
{
	/// <summary>The "Ignore Raycast" layer: triggers and projectiles sit on it, out of the way of shots, sight lines and
	/// ground probes.</summary>
	public const int IgnoreRaycastLayer = 2;

	/// <summary>A GameObject under a parent (or at the root) with components added in order.</summary>
	public static GameObject Obj(string name, GameObject parent = null, params Type[] components)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent.transform, false);
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	/// <summary>A component added to a new child object.</summary>
	public static T Obj<T>(string name, GameObject parent = null) where T : Component
	{
		return Obj(name, parent).AddComponent<T>();
	}

	public static T Add<T>(this GameObject go) where T : Component
	{
		return go.AddComponent<T>();
	}

	public static T Add<T>(this Component c) where T : Component
	{
		return c.gameObject.AddComponent<T>();
	}

	/// <summary>"UI Root" with its camera (UICamera), as every scene with UI has.</summary>
	public static GameObject UIRoot()
	{
		GameObject root = Obj("UI Root", null, typeof(UIRoot));
		root.layer = 5;
		GameObject cam = Obj("Camera", root, typeof(Camera), typeof(UICamera));
		cam.layer = 5;
		return root;
	}

	/// <summary>A label with its term (see Term); a label whose text a script sets takes none (an empty term).</summary>
	public static UILabel Label(GameObject parent, string name, string term)
	{
		return Term(Obj<UILabel>(name, parent), term);
	}

	/// <summary>
	/// Gives a fixed label (or a text field, for its hint) I2's Localize component with its term, a row of
	/// stubs/I2/Localization.csv, as in the game: it shows the term's text in the current language and follows a change
	/// of language. An empty term adds nothing.
	/// </summary>
	public static T Term<T>(T target, string term) where T : Component
	{
		if (!string.IsNullOrEmpty(term)) target.Add<I2.Loc.Localize>().SetTerm(term);
		return target;
	}

	public static UISprite Sprite(GameObject parent, string name)
	{
		return Obj<UISprite>(name, parent);
	}

	/// <summary>A button: sprite, collider, UIButton wired to the handlers, key navigation, and a label child (with the
	/// term, as Label).</summary>
	public static UIButton Button(GameObject parent, string name, string term, params EventDelegate[] onClick)
	{
		GameObject go = Obj(name, parent, typeof(UISprite), typeof(BoxCollider));
		UIButton button = go.Add<UIButton>();
		go.Add<UIKeyNavigation>();
		Label(go, "Label", term);
		button.onClick.AddRange(onClick);
		return button;
	}

	public static EventDelegate Call(MonoBehaviour target, string method)
	{
		return new EventDelegate(target, method);
	}

	public static EventDelegate Call(EventDelegate.Callback callback)
	{
		return new EventDelegate(callback);
	}

	/// <summary>Links objects top to bottom for the arrow keys.</summary>
	public static void Column(params Component[] items)
	{
		for (int i = 0; i < items.Length; i++)
		{
			UIKeyNavigation nav = items[i].GetComponent<UIKeyNavigation>() ?? items[i].gameObject.Add<UIKeyNavigation>();
			nav.constraint = UIKeyNavigation.Constraint.Explicit;
			nav.onUp = i > 0 ? items[i - 1].gameObject : null;
			nav.onDown = i + 1 < items.Length ? items[i + 1].gameObject : null;
		}
	}

	/// <summary>Links objects left to right for the arrow keys.</summary>
	public static void Row(params Component[] items)
	{
		for (int i = 0; i < items.Length; i++)
		{
			UIKeyNavigation nav = items[i].GetComponent<UIKeyNavigation>() ?? items[i].gameObject.Add<UIKeyNavigation>();
			nav.constraint = UIKeyNavigation.Constraint.Explicit;
			nav.onLeft = i > 0 ? items[i - 1].gameObject : null;
			nav.onRight = i + 1 < items.Length ? items[i + 1].gameObject : null;
		}
	}

	/// <summary>An alpha tween on the object, waiting (disabled) until a script plays it.</summary>
	public static TweenAlpha Fade(GameObject go, float from, float to, float duration = 0.3f)
	{
		TweenAlpha t = go.Add<TweenAlpha>();
		t.from = from;
		t.to = to;
		t.duration = duration;
		t.enabled = false;
		return t;
	}

	/// <summary>A window: a widget of that depth that slides (in place) and fades in when it opens.</summary>
	public static GameObject Window(GameObject parent, string name, int depth)
	{
		GameObject go = Obj(name, parent);
		go.Add<UIWidget>().depth = depth;
		Move(go);
		Fade(go, 0f, 1f);
		return go;
	}

	public static TweenPosition Move(GameObject go, float duration = 0.3f)
	{
		TweenPosition t = go.Add<TweenPosition>();
		t.duration = duration;
		t.enabled = false;
		return t;
	}

	public static TweenScale Scale(GameObject go, float duration = 0.3f)
	{
		TweenScale t = go.Add<TweenScale>();
		t.from = Vector3.one;
		t.to = Vector3.one;
		t.duration = duration;
		t.enabled = false;
		return t;
	}

	/// <summary>A blank sound of the given length (art and sound are placeholders).</summary>
	public static AudioClip Clip(string name, float seconds = 1f)
	{
		return AudioClip.Create(name, Mathf.Max(1, Mathf.RoundToInt(seconds * 44100f)), 1, 44100, false);
	}

	/// <summary>A blank material of the given shader.</summary>
	public static Material Material(string shader = "Standard")
	{
		return new Material(Shader.Find(shader));
	}
}
