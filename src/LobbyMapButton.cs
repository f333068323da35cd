/*
 * A map selection button whose frame colour and select-fade tween follow selection. The static
 * MapList.previouslySelectedButton holds the last selected button, so selecting a new one first
 * deselects the old one. Hovering is treated the same as selecting. Other methods set the icon
 * sprite, the medal sprites and the lock state.
 */
using UnityEngine;

public class LobbyMapButton : MonoBehaviour {
    public UISprite frame;
    public UILabel label;
    public UISprite backgroundSprite;
    public UnityEngine.Color frameDefaultColour = new UnityEngine.Color(100f / 255f, 40f / 255f, 0f, 1f);
    public UnityEngine.Color frameHighlightColour = new UnityEngine.Color(255f / 255f, 153f / 255f, 0f, 1f);

    public TweenAlpha selectAlpha;
    public UISprite selectSprite;

    public UISprite[] medals;
    public UISprite lockedIcon;

    public virtual void OnSelect(bool selected) {
        if (selected) {
            // Deselecting the previous holder first keeps a single highlighted button at a time.
            if (MapList.previouslySelectedButton != null) {
                MapList.previouslySelectedButton.OnSelect(false);
            }
            MapList.previouslySelectedButton = this;
            
            frame.color = frameHighlightColour;
            selectAlpha.enabled = true;
            selectAlpha.ResetToBeginning();
            selectAlpha.PlayForward();
        } else {
            frame.color = frameDefaultColour;

            selectAlpha.ResetToBeginning();
            selectAlpha.enabled = false;
            selectSprite.alpha = 0f;

        }
    }

    public void OnHover(bool hover) {
        OnSelect(hover);
    }

    public void SetBackground(string map) {
        // The sprite name is the map string with "Icon" appended, so "Forest" gives "ForestIcon".
        GetComponent<UIButton>().normalSprite = map + "Icon";
    }

    public void SetMedal(int num, string medalName) {
        medals[num].enabled = true;
        medals[num].spriteName = medalName;
    }

    public void SetUnlocked(bool on) {
        // A locked button loses both key navigation and its collider, so neither controller nor
        // pointer can reach it.
        lockedIcon.enabled = !on;
        GetComponent<UIKeyNavigation>().enabled = on;
        GetComponent<BoxCollider>().enabled = on;
    }
}
