/*
 * Asks for a first profile name when the loaded profiles need one, then hands control back to the
 * main menu. PassControl either enables the menu right away or reveals this hidden prompt, which
 * checks the typed name and saves it into the first profile on confirm.
 */
using System;
using System.Collections;
using I2.Loc;
using UnityEngine;

public class InitialProfile : MonoBehaviour
{
    private static InitialProfile _instance;

    public UIInput profileName;
    public UIButton confirmButton;
    public WarningBubble nameWarningLabel;

    //Step 1 of unity loading, awake happens before level start, use for references
    protected void Awake()
    {
        // The prompt starts hidden and PassControl reveals it, so Awake must run before
        // PassControl is called.
        gameObject.SetActive(false);
        _instance = this;
    }

    public static void PassControl()
    {
        Profile.LoadProfiles();
        if (!Profile.needsUserName)
        {
            MainMenuController.Instance.SetMainMenuEnabled(true);
        }
        else
        {
            _instance.gameObject.SetActive(true);
            // The coroutine is started after SetActive(true) because Unity cannot start coroutines
            // on an inactive object.
            _instance.StartCoroutine(_instance.Activate());

        }
    }

    private IEnumerator Activate()
    {
        // Waits one frame so the input is selected only after the activation has taken effect.
        yield return null;

        UICamera.selectedObject = profileName.gameObject;
        MainMenuController.Instance.SetMainMenuEnabled(false);
        BlackDefocus.In(13, -1, -1, 0.6f);
    }

    protected void Update()
    {
        if (InputManagerController.IsStartKeyDown())
        {
            Confirm();
        }
    }

    public void NameChange()
    {
        var nav = profileName.GetComponent<UIKeyNavigation>();
        // Key navigation is off while typing so that arrow keys edit the text. Validation here
        // skips trimming, so spaces being typed are kept.
        nav.enabled = false;
        ValidateName(false);
    }
    public void SubmitName()
    {
        var nav = profileName.GetComponent<UIKeyNavigation>();
        nav.enabled = true;
        UICamera.selectedObject = confirmButton.gameObject;
        ValidateName();
    }

    public void Confirm()
    {
        if (!ValidateName())
            return;
        Profile.profiles[0].name = profileName.value;
        Profile.needsUserName = false;
        Profile.SaveProfiles();
        gameObject.SetActive(false);
        MainMenuController.Instance.SetMainMenuEnabled(true);
        BlackDefocus.Out();
    }

    /// <summary>
    /// Fails and shows the warning only for an empty name. With trim on, a name made only of spaces
    /// is written back as empty and so fails.
    /// </summary>
    private bool ValidateName(bool trim = true)
    {
        if (trim)
            profileName.value = profileName.value.Trim();
        nameWarningLabel.ResetWarning();
        if (profileName.value.Length == 0)
        {
            nameWarningLabel.ShowWarning(ScriptLocalization.Menu_Lobby_ProfileMenu_NameCantEmpty);
            nameWarningLabel.gameObject.SetActive(true);
            return false;
        }
        return true;
    }
}
