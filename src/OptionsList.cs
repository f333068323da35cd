/*
 * Base class that builds a vertical list of option rows from prefabs. Each Add method instantiates
 * a prefab through AddObject, adds the supplied callbacks to its component and returns it.
 * AddObject parents rows to delegateListContainer or to this transform, sets them to the list
 * widget's width and places each below the previous one, tracking them in _slots. StackMenu hides
 * and pushes the current rows so a submenu can be built in the same list; UnstackMenu destroys the
 * submenu rows, brings back the pushed ones and can reselect the button that opened the submenu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OptionsList : MonoBehaviour {
	public GameObject settingPrefab;
    public GameObject sliderPrefab;
    public GameObject buttonPrefab;
    public GameObject checkboxPrefab;

    private UIWidget _uiWidget;

    protected UIScrollView _scrollView;
    public Transform delegateListContainer;

    public float spacing = 10f;

    /// <summary>
    /// Each entry is the row list of a hidden parent menu; the top entry is the one restored next.
    /// </summary>
    readonly Stack<List<UIWidget>> _stackedMenus = new Stack<List<UIWidget>>();
    protected List<UIWidget> _slots = new List<UIWidget>();

    protected virtual void Awake() {
        _uiWidget = GetComponent<UIWidget>();
    }

    /// <summary>
    /// Makes row width follow the container widget instead of this object's own widget.
    /// </summary>
    protected void SetWidgetFromDelegateListContainer() {
        if(delegateListContainer != null) {
            _uiWidget = delegateListContainer.GetComponent<UIWidget>();
        }
    }

    protected OptionListSetting AddSetting(string settingName, Action<int> increment, Func<string> settingValue) {
        OptionListSetting setting = AddObject(settingPrefab).GetComponent<OptionListSetting>();
        setting.myIncrement += increment;
        setting.settingValue += settingValue;
        setting.description.text = settingName;

        return setting;
    }

    /// <summary>
    /// A locked checkbox keeps its value but has its toggle component disabled.
    /// </summary>
    protected CheckboxSetting AddCheckbox(string settingName, Action<bool> increment, bool value, bool locked = false) {
        CheckboxSetting setting = AddObject(checkboxPrefab).GetComponent<CheckboxSetting>();
        setting.InitCheckbox(value);
        setting.myIncrement += increment;
        setting.description.text = settingName;
        if(locked) {
            setting.toggle.enabled = false;
        }

        return setting;
    }

    protected SliderSetting AddSlider(string sliderName, Action<float> increment, Action<float> setValue) {
	    // The slider is instantiated from sliderPrefab, so that prefab must carry a SliderSetting
	    // component or this returns null.
	    SliderSetting setting = AddObject(sliderPrefab).GetComponent<SliderSetting>();
	    setting.myIncrement += increment;
	    setting.mySetValue += setValue;

	    return setting;
	}

    protected OptionListButton AddButton(string buttonName, Action onPress) {
        OptionListButton button = AddObject(buttonPrefab).GetComponent<OptionListButton>();
        button.description.text = buttonName;
        button.onPress += onPress;

        return button;
    }

    protected bool IsMenuStacked { get { return _stackedMenus.Count > 0; } }

    /// <summary>
    /// Records the current UI selection as the entry button; calling SetStackedMenuEntryButton
    /// afterwards overrides it.
    /// </summary>
    protected void StackMenu() {

        foreach(UIWidget widget in _slots) {
            widget.gameObject.SetActive(false);
        }
        _stackedMenus.Push(_slots);
        _slots = new List<UIWidget>();

        _stackedMenuEntryButton = UICamera.selectedObject;
    }

    private GameObject _stackedMenuEntryButton;
    public void SetStackedMenuEntryButton(GameObject button) {
        _stackedMenuEntryButton = button;
    }

    /// <summary>
    /// Stack.Pop throws when nothing is stacked, so callers check IsMenuStacked first.
    /// </summary>
    protected void UnstackMenu(bool usedController = false) {
        ClearAll();

        _slots = _stackedMenus.Pop();

        foreach(UIWidget widget in _slots) {
            widget.gameObject.SetActive(true);
        }

        if(usedController) {
            ReselectEntryButton();
        }
    }

    /// <summary>
    /// The entry button needs a UIButton; its state is forced to Hover so it shows as highlighted.
    /// </summary>
    protected void ReselectEntryButton() {
        UICamera.selectedObject = _stackedMenuEntryButton;
        _stackedMenuEntryButton.GetComponent<UIButton>().state = UIButtonColor.State.Hover;
    }

    protected void ClearAll() {

        foreach(UIWidget widget in _slots) {
            widget.gameObject.SetActive(false);
            Destroy(widget.gameObject);
        }
        _slots.Clear();
    }

    /// <summary>
    /// Prefers a UISprite as the row widget and falls back to a UIWidget.
    /// </summary>
    GameObject AddObject(GameObject prefab) {
        GameObject settingObject = (GameObject) Instantiate(prefab);

        if(delegateListContainer != null) {
            settingObject.transform.parent = delegateListContainer;
        }else{
            settingObject.transform.parent = transform;
        }

        settingObject.transform.localScale = Vector3.one;

        UIWidget widget = settingObject.GetComponent<UISprite>();
        if(widget == null) {
            widget = settingObject.GetComponent<UIWidget>();
        }

        if(_uiWidget == null) {
            _uiWidget = GetComponent<UIWidget>();
        }

        widget.width = _uiWidget.width;

        // For a previous row at y 0 with height 40 and spacing 10, the new row is placed at y -50.
        if(_slots.Count > 0) {
            UIWidget last = _slots[_slots.Count-1];
            settingObject.transform.localPosition = last.transform.localPosition - Vector3.up * (last.height + spacing);
        }else{
            settingObject.transform.localPosition = Vector3.zero;
        }

        _slots.Add(widget);

        // Each row prefab needs a UIDragScrollView when a scroll view is set.
        if(_scrollView != null) {
            settingObject.GetComponent<UIDragScrollView>().scrollView = _scrollView;
        }

        return settingObject;
    }

    public void SelectFirst() {
        if(HasSlots()) {
            UICamera.selectedObject = _slots[0].gameObject;
            UICamera.Notify(_slots[0].gameObject, "OnHover", true);
        }
    }

    /// <summary>
    /// Waits one frame before selecting the first row.
    /// </summary>
    public void SelectFirstDelayed() {
        StartCoroutine(SelectFirstDelayedCoroutine());
    }

    private IEnumerator SelectFirstDelayedCoroutine() {
        yield return null;
        SelectFirst();
        yield break;
    }

    public bool HasSlots() {
        return _slots != null && _slots.Count > 0;
    }

    /// <summary>
    /// Returns null for an empty list; any other index has to be in range.
    /// </summary>
    public GameObject GetSlot(int num) {
        if(_slots.Count == 0) return null;
        return _slots[num].gameObject;
    }

    /// <summary>
    /// Every row needs a UIKeyNavigation component.
    /// </summary>
    public void EnableSlots(bool on) {
        if(_slots == null) return;
        foreach(UIWidget widget in _slots) {
            widget.GetComponent<UIKeyNavigation>().enabled = on;
        }
    }

    /// <summary>
    /// Sends RefreshText to this object and all its children; objects without that method are
    /// skipped.
    /// </summary>
    public void RefreshAll() {
        BroadcastMessage("RefreshText", SendMessageOptions.DontRequireReceiver);
    }
   
}
