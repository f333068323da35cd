// Stands in for NGUI's UIKeyNavigation: makes an object reachable by keyboard and pad. On the navigation keys
// (OnKey with an arrow, sent by UICamera to the selected object) it selects its explicit neighbour (onUp, onDown,
// onLeft, onRight) when that one is active, otherwise the nearest enabled, visible UIKeyNavigation in that direction
// unless its constraint forbids searching that way. OnClick selects onClick when set. Enabled ones are in `list`; one
// with startsSelected becomes the selected object when it starts or is enabled again while nothing (active) is selected.
using UnityEngine;

public class UIKeyNavigation : MonoBehaviour
{
	public enum Constraint
	{
		None,
		Vertical,
		Horizontal,
		Explicit
	}

	/// <summary>The enabled ones, in the order they were enabled.</summary>
	public static readonly BetterList<UIKeyNavigation> list = new BetterList<UIKeyNavigation>();

	/// <summary>The one handling a key.</summary>
	public static UIKeyNavigation current;

	public Constraint constraint = Constraint.None;
	public GameObject onUp;
	public GameObject onDown;
	public GameObject onLeft;
	public GameObject onRight;
	public GameObject onClick;
	public bool startsSelected;

	[System.NonSerialized] private bool mStarted;

	protected void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
		if (mStarted) SelectIfStartsSelected();
	}

	/// <summary>At the scene's start the selection waits for Start, when every script of the scene is awake.</summary>
	protected void Start()
	{
		mStarted = true;
		SelectIfStartsSelected();
	}

	private void SelectIfStartsSelected()
	{
		if (!startsSelected || !enabled) return;
		GameObject sel = UICamera.selectedObject;
		if (sel == null || !sel.activeInHierarchy) UICamera.selectedObject = gameObject;
	}

	protected void OnDisable()
	{
		list.Remove(this);
	}

	public GameObject GetLeft()
	{
		return Neighbour(onLeft, Constraint.Vertical, Vector3.left, false);
	}

	public GameObject GetRight()
	{
		return Neighbour(onRight, Constraint.Vertical, Vector3.right, false);
	}

	public GameObject GetUp()
	{
		return Neighbour(onUp, Constraint.Horizontal, Vector3.up, true);
	}

	public GameObject GetDown()
	{
		return Neighbour(onDown, Constraint.Horizontal, Vector3.down, true);
	}

	/// <summary>The explicit neighbour when usable; else, unless the constraint (or Explicit) rules the direction out,
	/// the nearest one in the direction.</summary>
	private GameObject Neighbour(GameObject explicitNeighbour, Constraint blocking, Vector3 direction, bool vertical)
	{
		if (IsUsable(explicitNeighbour)) return explicitNeighbour;
		if (constraint == blocking || constraint == Constraint.Explicit) return null;
		return Get(direction, vertical);
	}

	private static bool IsUsable(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	/// <summary>The centre of the object's widget, or its position.</summary>
	private static Vector3 Centre(Component c)
	{
		UIWidget w = c.GetComponent<UIWidget>();
		if (w == null) return c.transform.position;
		Vector3[] corners = w.worldCorners;
		return (corners[0] + corners[2]) * 0.5f;
	}

	/// <summary>The nearest enabled, active UIKeyNavigation in the direction; sideways distance counts double.</summary>
	private GameObject Get(Vector3 direction, bool vertical)
	{
		Vector3 from = Centre(this);
		GameObject best = null;
		float bestScore = float.MaxValue;
		foreach (UIKeyNavigation nav in list)
		{
			if (nav == this || nav == null || !nav.enabled || !nav.gameObject.activeInHierarchy || !IsSeen(nav)) continue;
			Vector3 delta = Centre(nav) - from;
			float along = vertical ? delta.y * direction.y : delta.x * direction.x;
			if (along <= 0.001f) continue;
			float side = vertical ? delta.x : delta.y;
			float score = along * along + 4f * side * side;
			if (score < bestScore)
			{
				bestScore = score;
				best = nav.gameObject;
			}
		}
		return best;
	}

	/// <summary>A window hidden by its alpha (as the profile editor is under its submenus) is out of reach.</summary>
	private static bool IsSeen(UIKeyNavigation nav)
	{
		UIWidget w = nav.GetComponent<UIWidget>();
		return w == null || w.finalAlpha > 0.001f;
	}

	protected void OnKey(KeyCode key)
	{
		if (!enabled || !gameObject.activeInHierarchy) return;
		GameObject go = null;
		switch (key)
		{
			case KeyCode.LeftArrow: go = GetLeft(); break;
			case KeyCode.RightArrow: go = GetRight(); break;
			case KeyCode.UpArrow: go = GetUp(); break;
			case KeyCode.DownArrow: go = GetDown(); break;
		}
		if (go == null) return;
		UIKeyNavigation previous = current;
		current = this;
		try
		{
			UICamera.selectedObject = go;
		}
		finally
		{
			current = previous;
		}
	}

	protected void OnClick()
	{
		if (enabled && IsUsable(onClick)) UICamera.selectedObject = onClick;
	}
}
