/*
 * Splits the active children of this object, or a supplied list, into pages of itemsPerPage.
 * Page-edge items get a PageScrollViewEdgeItem so selecting them scrolls the parent UIPanel to
 * their page's first item. In continuous mode every item gets a ContinuousScrollViewItem and is
 * recorded for Scroll. Init must run before any scrolling and schedules a scroll to page 0 one
 * frame later. _totalItems carries the previous Init's count so a rebuild can drop that many old
 * items first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the grid into pages of items
/// </summary>
public class PageScrollView : MonoBehaviour
{
    public int itemsPerPage;                                // Number of items per page
    private List<Transform> _firstOfEachPage;                // List of the first button for each page
    private int _totalItems;                                // Total amount of buttons in the grid
    public bool continuous;                                 // Simple scroll down, no pages

    private List<Transform> _buttonsPosList = null;

    private bool openedOnce = false;

    public void Init(bool killOldChildren = true, List<Transform> modifiedList = null)
    {
        if (_firstOfEachPage != null)
        {
            _firstOfEachPage.Clear();
        }
        else
        {
            _firstOfEachPage = new List<Transform>();
        }

        if (continuous)
        {
            _buttonsPosList = new List<Transform>();
        }

        // Count of items added to this page
        // Stop when this is equal to items per page
        int itemCount = 0;
        int curPage = 0;

        List<Transform> transformChildList = new List<Transform>();
        foreach (Transform child in transform)
        {
            transformChildList.Add(child);
        }

        foreach (Transform t in modifiedList != null ? modifiedList : transformChildList)
        {
            // The first _totalItems entries are treated as old items: destroyed when
            // killOldChildren is true, otherwise counted down and laid out again. Destroy takes
            // effect at the end of the frame, so transform.childCount below still includes them.
            if (_totalItems > 0)
            {
                _totalItems--;

                if (killOldChildren)
                {
                    Destroy(t.gameObject);
                    continue;
                }
            }

            if (!t.gameObject.activeSelf)
            {
                continue;
            }

            // If item is the first of a page, add to the list of firstOfEachPage
            if (itemCount % itemsPerPage == 0 && t != null)
            {
                _firstOfEachPage.Add(t);
            }

            if (!continuous)
            {
                // Edge items are the first and last of each page plus the item at childCount - 1;
                // with 4 per page, page 1's edges are items 4 and 7.
                if (itemCount % itemsPerPage == 0 || itemCount == (curPage * itemsPerPage) + (itemsPerPage - 1) || itemCount == transform.childCount - 1)
                {
                    PageScrollViewEdgeItem edgeItem = t.gameObject.AddComponent<PageScrollViewEdgeItem>();
                    edgeItem.Init(curPage, this);
                }
            }
            else
            {
                ContinuousScrollViewItem edgeItem = t.gameObject.AddComponent<ContinuousScrollViewItem>();
                edgeItem.Init(itemCount, this);

                _buttonsPosList.Add(t);
            }

            // Track the count of the items on this page
            ++itemCount;

            // curPage advances after every itemsPerPage active items, e.g. right after item 3 with
            // 4 per page.
            if (itemCount > 0 && (itemCount % itemsPerPage) == 0)
            {
                ++curPage;
            }
        }

        _totalItems = itemCount;

        StartCoroutine(InitialScrollDelay());
    }

    private IEnumerator InitialScrollDelay()
    {
        yield return null;
        ScrollToPage(0);
    }

    /// <summary>
    /// Brings item num into view as the last of an itemsPerPage window: with 4 per page, num 6
    /// targets item 3, and nums below 3 clamp to item 0. _buttonsPosList is filled only in
    /// continuous mode.
    /// </summary>
    public void Scroll(int num)
    {
        int topButtonNum = num - (itemsPerPage - 1);

        if (topButtonNum < 0)
        {
            topButtonNum = 0;
        }

        var target = _buttonsPosList[topButtonNum];

        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        UIScrollView view = panel.GetComponent<UIScrollView>();
        // Negating the target's position in panel space gives the offset that moves it to the
        // panel origin; without vertical scrolling the current y is kept.
        Vector3 temp = -panel.cachedTransform.InverseTransformPoint(target.position);

        if (!view.canMoveVertically)
        {
            temp.y = panel.cachedTransform.localPosition.y;
        }

        // Strength 8 springs gently, while ScrollToPage uses 200 to arrive almost at once.
        SpringPanel.Begin(panel.cachedGameObject, temp, 8f);
    }

    public void ScrollToPage(int page)
    {
        // Pages past the last recorded first item are ignored.
        if (page > _firstOfEachPage.Count - 1)
            return;

        var target = _firstOfEachPage[page];
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        UIScrollView view = panel.GetComponent<UIScrollView>();
        Vector3 temp = -panel.cachedTransform.InverseTransformPoint(target.position);

        if (!view.canMoveVertically)
        {
            temp.y = panel.cachedTransform.localPosition.y;
        }

        SpringPanel.Begin(panel.cachedGameObject, temp, 200);
    }

    /// <summary>
    /// Returns early with no items, no view or no vertical scrollbar; otherwise makes the scrollbar
    /// fully opaque and always shown, then refreshes it.
    /// </summary>
    public void ToggleScrollBarIfNeeded(UIScrollView view)
    {
        if (_totalItems == 0 || view == null || view.verticalScrollBar == null)
        {
            return;
        }

        bool showScrollBar = _totalItems > itemsPerPage;
        view.verticalScrollBar.alpha = 1;
        view.showScrollBars = UIScrollView.ShowCondition.Always;
        view.UpdateScrollbars();
    }
}
