/*
 * A map entry in the map-selection list: Init sets its background from the scene name, its label
 * and its rotation toggle. OnSelect keeps only one entry highlighted: it unhighlights the button
 * stored in LobbyMapSwitch.previouslySelectedButton, then records itself and colours its three
 * frames.
 */
using UnityEngine;

public class MapCheckbox : LobbyMapButton
{
    public UISprite labelFrame;
    public UISprite checkboxFrame;
    public UIToggle toggle;

    public void Init(string sceneName, string mapName, bool inRotation)
    {
        SetBackground(sceneName);
        label.text = mapName;
        toggle.value = inRotation;
    }

    public override void OnSelect(bool selected)
    {
        if(selected)
        {
            if (LobbyMapSwitch.previouslySelectedButton != null)
            {
                // OnSelect is overridden here, so when the previous button is a MapCheckbox this
                // call resets all three of its frames to the default colour.
                LobbyMapSwitch.previouslySelectedButton.OnSelect(false);
            }
            LobbyMapSwitch.previouslySelectedButton = this;
            frame.color = frameHighlightColour;
            labelFrame.color = frameHighlightColour;
            checkboxFrame.color = frameHighlightColour;
        }
        else
        {
            frame.color = frameDefaultColour;
            labelFrame.color = frameDefaultColour;
            checkboxFrame.color = frameDefaultColour;
        }
    }
}
