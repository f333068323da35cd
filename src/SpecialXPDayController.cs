/*
 * Shows a banner saying whether a special XP day is active. In the main menu it requests the time
 * from a time server, up to two attempts, shifts it to UTC minus seven hours and sets the static
 * IsSpecialEXPTime when that day is Saturday. In the lobby it only displays the flag already set.
 * The banner is hidden when an OnlineMenu exists with useMultiplayer off, or when in a room.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using System;
using System.Text.RegularExpressions;

public class SpecialXPDayController : MonoBehaviour
{
    const string URL = "http://nist.time.gov/actualtime.cgi";
    public static bool IsSpecialEXPTime = false;

    public UILabel mainText;
    public UISprite bgSprite;
    public TweenAlpha alphaTween;
    public GameObject badge;

    private DateTime _retrievedDateTime; 

    public static SpecialXPDayController Instance
    {
        get; private set;
    }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // && binds tighter than ||, so being in a room hides the banner whatever the OnlineMenu
        // state.
        if (OnlineMenu.Instance != null && !OnlineMenu.useMultiplayer || NetworkManager.InRoom)
        {
            gameObject.SetActive(false);
            return;
        }

        mainText.text = ScriptLocalization.Menu_ScreencheatSpecialDay_NotActiveMessage;

        if (LobbyController.Instance != null)
        {
            DisplayMessage();
        }
        else if (MainMenuController.Instance != null)
        {
            CheckSpecialXPDayInMainMenu();
        }
    }

    public void DisplayMessage()
    {
        if (IsSpecialEXPTime)
        {
            mainText.text = ScriptLocalization.Menu_ScreencheatSpecialDay_Message;
            mainText.color = Color.white;
            mainText.leftAnchor.absolute = 119;
            // Colour components are 0 to 1 floats, so this is full red, no green and about one
            // third blue.
            bgSprite.color = new Color(255f/255f, 0, 84f/255f);
            badge.SetActive(true);
        }
        else
        {
            mainText.text = ScriptLocalization.Menu_ScreencheatSpecialDay_NotActiveMessage;
            badge.SetActive(false);
        }

        alphaTween.PlayForward();

    }

    /// <summary>
    /// Activates the object only when on and IsSpecialEXPTime are both true; every other case hides
    /// it.
    /// </summary>
    public void ShowMessage(bool on)
    {
        if (IsSpecialEXPTime && on)
        {
            gameObject.SetActive(true);
            return;
        }

        gameObject.SetActive(false);
    }

    public void CheckSpecialXPDayInMainMenu()
    {
        bgSprite.alpha = 0;

        StartCoroutine(CheckSpecialXPDay());
    }

    public IEnumerator CheckSpecialXPDay()
    {
        // DateTime.MinValue marks no time retrieved; the loop stops after two requests or after
        // the first successful parse.
        _retrievedDateTime = DateTime.MinValue;

        int attempts = 0;
        while (attempts < 2 && _retrievedDateTime == DateTime.MinValue)
        {
            WWW www = new WWW(URL);
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                // Takes the characters after time=" up to the next quote.
                string time = Regex.Match(www.text, @"(?<=\btime="")[^""]*").Value;
                print("time: " + www.text);
                long rawTime;
                if (long.TryParse(time, out rawTime))
                {
                    // Dividing by 1000 before adding as milliseconds treats the server value as
                    // microseconds since the Unix epoch, e.g. 1,000,000 becomes 1000 ms. The
                    // Unspecified epoch date is taken as UTC by ToLocalTime.
                    double milliseconds = rawTime / 1000.0;
                    _retrievedDateTime = new DateTime(1970, 1, 1).AddMilliseconds(milliseconds).ToLocalTime();
                }
            }
            attempts++;
        }

        CheckSpecialEXPTime();
        DisplayMessage();

        yield return null;
    }

    public void CheckSpecialEXPTime()
    {
        DateTime retrievedDateTime = _retrievedDateTime;

        if (retrievedDateTime == DateTime.MinValue)
        {
            IsSpecialEXPTime = false;
            print("Error: special xp check failed");
            return;
        }

        DateTime universalTime = retrievedDateTime.ToUniversalTime();
        // ToUniversalTime recovers the UTC instant; subtracting seven hours means Sunday 03:00 UTC
        // still counts as Saturday.
        DateTime converted = universalTime.AddHours(-7);
        DayOfWeek retrievedDayOfWeek = converted.DayOfWeek;

        IsSpecialEXPTime = (retrievedDayOfWeek == DayOfWeek.Saturday);
    }
}
