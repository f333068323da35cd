/*
 * On selection, unless the left mouse button was just released, scrolls its PageScrollView to the
 * page given in Init.
 */
using UnityEngine;

public class PageScrollViewEdgeItem : MonoBehaviour
{
    private int _myPage;
    private PageScrollView _myView;

    public void Init(int page, PageScrollView view)
    {
        _myPage = page;
        _myView = view;
    }

    void OnSelect(bool select)
    {
        if(!Input.GetMouseButtonUp(0))
            _myView.ScrollToPage(_myPage);
    }
}
