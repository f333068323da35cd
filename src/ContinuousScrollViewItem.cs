/*
 * Stores its index and owning PageScrollView; when selected, it asks the view to scroll to that
 * index unless the left mouse button was just released.
 */
using UnityEngine;

public class ContinuousScrollViewItem : MonoBehaviour {

    private int _buttonNumber;
    private PageScrollView _myView;

    public void Init(int buttonNumber, PageScrollView view) {
        _buttonNumber = buttonNumber;
        _myView = view;
    }

    void OnSelect(bool select) {
        if(Input.GetMouseButtonUp(0)) {
        }else{
            _myView.Scroll(_buttonNumber);
        }
    }
}
