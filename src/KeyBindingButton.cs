/*
 * A button that rebinds one key. SetEditing puts it into listening mode and takes every other
 * registered binding button out of it. LateUpdate then passes the first pressed keyboard or mouse
 * key to the setKeyCode callback and marks KeyBindingMenu as custom and edited, while Escape
 * cancels and restores the label. All instances share a static list and the cached KeyCode values.
 */
using System;
using UnityEngine;

public class KeyBindingButton : MonoBehaviour {
    public UILabel label;

    private UIButton _myButton;
    private KeyCode _myKey;
    public Action<KeyCode> setKeyCode;

    private bool _editing;
    private bool _skipOnce;

    private static Array keycodes; 

    private static System.Collections.Generic.List<KeyBindingButton> _bindingButtons;
    private void Awake() {
        // Enum.GetValues runs once and the result is shared by all instances.
        if(keycodes == null) keycodes = Enum.GetValues(typeof(KeyCode));
        if(_bindingButtons == null) _bindingButtons = new System.Collections.Generic.List<KeyBindingButton>();
        _myButton = GetComponent<UIButton>();
        _bindingButtons.Add(this);
    }

    public void Init(Action<KeyCode> setCode, KeyCode initial) {
        setKeyCode = setCode;
        _myKey = initial;
        label.text = _myKey.ToString();
    }

    public void Refresh(KeyCode initial) {
        _myKey = initial;
        label.text = _myKey.ToString();
    }

    private void DisableEditing() {
        _editing = false;
        label.text = _myKey.ToString();
        KeyBindingMenu.Instance.mouseBlockerCollider.enabled = false;
        if(_myButton != null && _myButton.gameObject != null) {
            _myButton.enabled = true;
        }
    }

    public void SetEditing() {
        if(_editing) {
            return;
        }
        // Binding Space sets _skipOnce, which swallows the next SetEditing call instead of
        // reopening editing.
        if(_skipOnce) {
            _skipOnce = false;
            return;
        }
        foreach(KeyBindingButton binding in _bindingButtons) {
            if(binding != this && binding != null && binding.gameObject != null) {
                binding.DisableEditing();
            }
        }
        label.text = "...";
        KeyBindingMenu.Instance.mouseBlockerCollider.enabled = true;
        _editing = true;
        KeyBindingMenu.isEditing = true;
        // The button itself is disabled and UI selection cleared while it listens for a key.
        _myButton.enabled = false;
        UICamera.selectedObject = null;
    }

    private void LateUpdate() {
        if(_editing) {
            if(InputManagerController.IsEscapeKeyDown()) {
                DisableEditing();
                KeyBindingMenu.isEditing = false;
                SelectButton();
                return;
            }
            if(Input.anyKey) {
                // Keys from JoystickButton0 upward are skipped. With no break, several keys
                // pressed in the same frame each reach setKeyCode in enum order, and the last one
                // stays bound.
                foreach(KeyCode kc in keycodes) {
                    if(Input.GetKeyDown(kc) && kc < KeyCode.JoystickButton0) {
                        _myKey = kc;
                        setKeyCode(_myKey);

                        DisableEditing();
                        KeyBindingMenu.Instance.SetToCustom();
                        KeyBindingMenu.isEditing = false;
                        KeyBindingMenu.hasEdited = true;
                        SelectButton();

                        if(kc == KeyCode.Space) {
                            _skipOnce = true;
                        }
                    }
                }
            }
        }
    }

    private void SelectButton() {
        UICamera.Notify(this.gameObject, "OnHover", true);
        UICamera.selectedObject = this.gameObject;
    }

}
