/*
 * Keeps UI labels showing either a controller button glyph or keyboard key text, and switches
 * every live instance together. Each instance adds itself to a static list in Awake and removes
 * itself in OnDestroy; TurnOnControllerEmotes and TurnOffControllerEmotes walk that list, calling
 * AddControllerEmote or RemoveControllerEmote, and update the shared UsingController and
 * _emoteType. A glyph is the controllerEmote text prefixed with a platform tag from
 * PlatformModifier, so changing controller type swaps the tag inside the label. When the label is
 * re-localized, its new text is read again and the current mode reapplied.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using InControl;
using UnityEngine;

public class ControllerEmoteButton : MonoBehaviour {
    public enum ControllerEmoteType {
        Xbox360,
        XboxOne,
        PlayStation,
        Steam,
        None
    };
    /// <summary>
    /// Shared type for every label; the per-instance _emote records which tag this label currently
    /// shows.
    /// </summary>
    private static ControllerEmoteType _emoteType;

    public static ControllerEmoteType EmoteType {
        get {
            return _emoteType;
        }
    }

    private ControllerEmoteType _emote;
    public string controllerEmote;
    public string keyboardEmote;

    public UILabel label;
    private Localize _localize;
    private bool _emoteOnly = false;
    private string _rawText;

    private static List<ControllerEmoteButton> _instances = new List<ControllerEmoteButton>();
    private bool _showingControllerEmote = true;

    private static bool _usingController = true;
    public static bool UsingController {
        get {
            return _usingController;
        }
        private set {
            _usingController = value;
        }
    }

    protected void Awake() {
        if(_instances == null) _instances = new List<ControllerEmoteButton>();
        _instances.Add(this);

        if(label == null) {
            label = GetComponent<UILabel>();
        }
        // True when the label consists only of the controller emote, in which case the whole text
        // is swapped instead of a substring.
        _emoteOnly = label.text == controllerEmote;
        _rawText = label.text.Replace(controllerEmote, "{0}");

        _localize = GetComponent<Localize>();
        // Uses a Localize on this object only when it targets the label; otherwise it looks for
        // one on the label's object.
        if(_localize == null || _localize.mTarget != label) {
            if(label != null) {
                _localize = label.GetComponent<Localize>();
            }
        }

        if(_localize != null) {
            // Localization replaces the text, so the state is reset to a showing-Xbox360 glyph,
            // whose tag is empty, and the current mode is applied to the fresh text.
            _localize.LocalizeEvent += () => {
                _showingControllerEmote = true;
                _emote = ControllerEmoteType.Xbox360;
                _rawText = label.text.Replace(controllerEmote, "{0}");

                if(UsingController) {
                    AddControllerEmote(_emoteType);
                }else if(!UsingController && _showingControllerEmote) {
                    RemoveControllerEmote();
                }
            };
        }
    }

    protected void Start() {
        if(UsingController) {
            AddControllerEmote(_emoteType);
        }else if(!UsingController && _showingControllerEmote) {
            RemoveControllerEmote();
        }
    }

    protected void OnDestroy() {
        _instances.Remove(this);
    }

    /// <summary>
    /// While BlockChangeEmote holds, only the flag is set and no labels change. Otherwise labels
    /// are rewritten only when switching from keyboard or when the controller type changes.
    /// </summary>
    public static void TurnOnControllerEmotes(ControllerEmoteType emoteType) {
        if(BlockChangeEmote()) {
            UsingController = true;
            return;
        }
        if(_instances != null) {
            if(!UsingController || emoteType != _emoteType) {
                foreach(ControllerEmoteButton controllerEmoteButton in _instances) {
                    controllerEmoteButton.AddControllerEmote(emoteType);
                }
                UsingController = true;
                _emoteType = emoteType;
            }
        }
    }

    /// <summary>
    /// Holds while the game is paused and the pausing player's device differs from the active
    /// device.
    /// </summary>
    private static bool BlockChangeEmote() {
        if(GameSystem.Instance != null && GameSystem.Instance.state == GameSystem.GameState.Paused && PauseScreen.Instance.pausedPlayer != null && PauseScreen.Instance.pausedPlayer.PlayerInput.InputDevice != InputManager.ActiveDevice) {
            UsingController = true;
            return true;
        }
        return false;
    }

    public static void TurnOffControllerEmotes() {
        if(BlockChangeEmote()) {
            UsingController = false;
            return;
        }
        if(_instances != null) {
            if(UsingController) {
                foreach(ControllerEmoteButton controllerEmoteButton in _instances) {
                    controllerEmoteButton.RemoveControllerEmote();
                }

                UsingController = false;
            }
        }
    }

    public void ForceRemoveControllerEmote() {
        _showingControllerEmote = true;
        RemoveControllerEmote();
    }

    /// <summary>
    /// Does nothing if the keyboard text is already shown. Otherwise the whole label becomes
    /// keyboardEmote, or the glyph substring is replaced by it, or the glyph and a following space
    /// are removed. For example, with an empty keyboardEmote, a label of "[PS4]A Jump" becomes
    /// "Jump". The substring path also resets the shared _emoteType to None.
    /// </summary>
    public void RemoveControllerEmote() {
        if(!_showingControllerEmote) {
            return;
        }

        if(label == null) {
            Debug.LogError("No label set on " + this);
            return;
        }

        string mod = PlatformModifier(_emote) + controllerEmote;
        if(_emoteOnly || label.text == mod) {
            label.text = keyboardEmote;
            _showingControllerEmote = false;
            return;
        }

        if(String.IsNullOrEmpty(keyboardEmote)) {
            label.text = label.text.Replace(mod + " ", String.Empty);
            label.text = label.text.Replace(mod, String.Empty);
        }else{
            label.text = label.text.Replace(mod, keyboardEmote);
        }

        _showingControllerEmote = false;

        _emoteType = ControllerEmoteType.None;
        _emote = ControllerEmoteType.None;
    }

    /// <summary>
    /// Cases are checked in this order: the same type is already shown; an old non-empty tag is
    /// swapped, e.g. "[XONE]" to "[PS4]"; an emote-only or empty label becomes the glyph; the glyph
    /// is prepended to the stripped text; the current glyph or keyboard text is replaced.
    /// </summary>
    private void AddControllerEmote(ControllerEmoteType emoteType) {
        if(_showingControllerEmote && _emote == emoteType) {
            return;
        }

        if(label == null) {
            Debug.LogError("No label set on " + this);
            return;
        }

        string mod = PlatformModifier(emoteType);
        string oldMod = PlatformModifier(_emote);
        if(_showingControllerEmote && _emote != emoteType && !String.IsNullOrEmpty(oldMod)) {
            label.text = label.text.Replace(oldMod, mod);
            _showingControllerEmote = true;
            _emote = emoteType;
            return;
        }

        if(_emoteOnly || String.IsNullOrEmpty(label.text)) {
            label.text = mod + controllerEmote;
            _showingControllerEmote = true;
            _emote = emoteType;
            return;
        }

        if(String.IsNullOrEmpty(keyboardEmote)) {
            // With controllerEmote "A", a label of "A Jump" switching to PlayStation strips to
            // "Jump" and becomes "[PS4]A Jump".
            string labelText = label.text.Replace(controllerEmote, String.Empty).Replace(mod + controllerEmote, String.Empty).Trim();

            if(String.IsNullOrEmpty(labelText)) {
                label.text = mod + controllerEmote;
            } else {
                label.text = mod + controllerEmote + " " + labelText;
            }
        } else {
            string replace = _showingControllerEmote ? PlatformModifier(_emote) + controllerEmote : keyboardEmote;
            label.text = label.text.Replace(replace, mod + controllerEmote);
        }

        _showingControllerEmote = true;
        _emote = emoteType;
    }

    /// <summary>
    /// Only XboxOne and PlayStation have tags; Xbox360, Steam and None return an empty string, so
    /// their glyph is the bare controllerEmote.
    /// </summary>
    public static string PlatformModifier(ControllerEmoteType emoteType) {
        string mod = String.Empty;
        switch(emoteType) {
            case ControllerEmoteType.XboxOne:
                mod = "[XONE]";
                break;
            case ControllerEmoteType.PlayStation:
                mod = "[PS4]";
                break;
        }

        return mod;
    }

    public static string CurrentPlatformModifier() {
        return PlatformModifier(_emoteType);
    }

    /// <summary>
    /// Both this and the parameterless PlatformModifier fall back to the Xbox360 tag when the
    /// active device is not a UnityInputDevice.
    /// </summary>
    public static string ActiveDevicePlatformModifier() {
        UnityInputDevice device = InputManager.ActiveDevice as UnityInputDevice;
        return device == null ? PlatformModifier() : PlatformModifier(device.Profile.emoteType);
    }

    public static string PlatformModifier() {
        UnityInputDevice device = InputManager.ActiveDevice as UnityInputDevice;
        return PlatformModifier(device != null ? device.Profile.emoteType : ControllerEmoteType.Xbox360);
    }

    public static ControllerEmoteType PlatformEmoteType() {
        return ControllerEmoteType.Xbox360;
    }

    /// <summary>
    /// The label changes only while the keyboard text is shown; in that case the old keyboard text
    /// is replaced, or the whole label when it was emote-only or matched the old text.
    /// </summary>
    public void SetKeyboardEmote(string emote) {
        string oldEmote = keyboardEmote;
        keyboardEmote = emote;

        if(_showingControllerEmote) return;

        if(_emoteOnly || String.IsNullOrEmpty(oldEmote) || label.text == oldEmote) {
            label.text = keyboardEmote;
        } else {
            label.text = label.text.Replace(oldEmote, keyboardEmote);
        }
    }
}
