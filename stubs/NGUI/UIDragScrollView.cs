// Stands in for NGUI's UIDragScrollView: marks an item whose dragging scrolls the given scroll view.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}
