/*
 * Static helper that shows or hides the cursor and switches mouse input on the scene's UICamera,
 * remembering the last requested visibility. While _disableMouse is set, ShowMouse always hides
 * the cursor. When called repeatedly, MouseBailoutCheck disables the mouse once UsingController
 * has stayed true for more than 3 seconds since the last call that saw it false, and turns it back
 * on as soon as that flag is false again.
 */
using UnityEngine;

public static class MouseControl {

    static bool _lastShowValue;
    static bool _disableMouse = false;
    static float _lastMouseInput;

    static UICamera _uiCamera;
    /// <summary>
    /// Found once with FindObjectOfType and cached; it is searched again only after the cached
    /// object is gone.
    /// </summary>
    static UICamera UICamera {
        get {
            if(_uiCamera == null) {
                _uiCamera = Object.FindObjectOfType<UICamera>();
            }
            return _uiCamera;
        }
    }

    /// <summary>
    /// Reapplies the remembered visibility by hiding the cursor first and then restoring it.
    /// </summary>
    public static void RefreshMouse() {
        bool showVal = _lastShowValue;
        ShowMouse(false);
        ShowMouse(showVal);
    }

    public static void ShowMouse(bool show) {
        _lastShowValue = show;
        if(_disableMouse) {
            show = false;
        }

        Cursor.visible = show;
        Screen.lockCursor = !show;
        UICamera.useMouse = show;

    }

    /// <summary>
    /// Acts only when the mouse is already disabled and convention mode is on, forcing the cursor
    /// hidden and locked.
    /// </summary>
    public static void DisableMouse() {
        if(_disableMouse && ConventionModeOptions.ConventionMode) {
            Cursor.visible = false;
            Screen.lockCursor = true;
            UICamera.useMouse = false;
            return;
        }
    }

    public static void MouseBailoutCheck() {
        if(!ControllerEmoteButton.UsingController) {
            if(_disableMouse) {
                _disableMouse = false;
                ShowMouse(_lastShowValue);
                UICamera.useMouse = true;
            }
            _lastMouseInput = Time.time;
            return;
        }
        if(!_disableMouse) {
            if(Time.time - _lastMouseInput > 3) {
                _disableMouse = true;

                ShowMouse(_lastShowValue);

                UICamera.useMouse = false;
            }
        }
    }

    public static void EndConventionMode() {
        _disableMouse = false;

        ShowMouse(_lastShowValue);
        
        UICamera.useMouse = true;
    }
}
