/*
 * Shows and hides the split-screen divider objects to match the player count, the convention split
 * style and whether the game mode uses teams. Start subscribes to GameSystem events: game start
 * and the zero tick of the start countdown lay out the dividers, a disconnect lays them out again
 * only while they are showing, and pregame and pre-game-over hide everything. Initialise sets
 * every divider group on each call, so it can be re-run at any time. _showing records whether a
 * layout is currently applied, and ReInit lets other code run the layout again.
 */
using UnityEngine;

public class ScreenDividers : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the last instance to wake is the one returned.
    /// </summary>
    public static ScreenDividers Instance { get; private set; }

    public GameObject topDivider;
    public GameObject bottomDivider;
    public GameObject centerDivider;
    public GameObject[] p2Dividers;
    public GameObject[] p3Dividers;
    public GameObject[] p56Dividers;
    public GameObject[] p5Dividers;
    public GameObject[] p6Dividers;
    public GameObject[] p78Dividers;
    public GameObject[] p7Dividers;
    public GameObject[] p8Dividers;
    public GameObject p78CenterDivider;

    public GameObject[] p5TeamDividers;
    public GameObject[] p7TeamDividers;

    public Camera blackBackgroundCamera;

    /// <summary>
    /// True while a layout is applied; OnPlayerDisconnected checks it so a disconnect between
    /// rounds does not bring the dividers back.
    /// </summary>
    private bool _showing;

    public void Awake()
    {
        Instance = this;
        // The black background camera starts disabled so it does not render.
        blackBackgroundCamera.enabled = false;
    }

	// Use this for initialization
	public void Start()
	{
	    GameSystem.Instance.OnStartGame += Initialise;
	    GameSystem.Instance.OnPlayerDisconnected += OnPlayerDisconnected;
        GameSystem.Instance.OnPreGameOver += HideDividers;
        GameSystem.Instance.OnPregame += HideDividers;
	    // Every countdown tick is reported, but only the tick at zero lays out the dividers.
	    GameSystem.Instance.OnStartGameCountdown += i =>
	                                               {
	                                                   if (i == 0)
	                                                       Initialise();
	                                               };
        // Hidden until a game starts.
        HideDividers();
    }

    private void OnPlayerDisconnected()
    {
        // Re-running reads the new player count, so losing one of four players switches to the
        // three-player layout.
        if (_showing)
            Initialise();
    }

    private void Initialise()
    {
        _showing = true;
        int pc = GameSystem.Instance.players.Length;
        // One or two players follow the convention split style; HorizontalFull shows the same
        // centre divider as Horizontal and differs only in the p2Dividers set below.
        if (pc <= 2)
        {
            switch (ConventionModeOptions.ScreenSplit)
            {
                case ConventionModeOptions.ScreenSplitStyle.Vertical:
                    SetDividers(true, true, false);
                    break;
                case ConventionModeOptions.ScreenSplitStyle.Horizontal:
                    SetDividers(false, false, true);
                    break;
                case ConventionModeOptions.ScreenSplitStyle.HorizontalFull:
                    SetDividers(false, false, true);
                    break;
            }
                
        }
        else if (pc == 3)
        {
            SetDividers(true, false, true);
        }
        else if (pc == 4)
        {
            SetDividers(true, true, true);
        }

	    // Five to eight players turn off the top, bottom and centre dividers and enable groups by
	    // count: 6 players enable p56 and p6, 7 players enable p78 and p7.
	    if (pc > 4)
	    {
	        SetDividers(false, false, false);
	        SetAll(p78Dividers, pc > 6);
	        SetAll(p7Dividers, pc == 7);
	        SetAll(p8Dividers, pc == 8);
	        SetAll(p56Dividers, pc <= 6);
	        SetAll(p5Dividers, pc == 5);
	        SetAll(p6Dividers, pc == 6);
	    }
	    else
	    {
	        SetAll(p78Dividers, false);
	        SetAll(p7Dividers, false);
	        SetAll(p8Dividers, false);
	        SetAll(p56Dividers, false);
	        SetAll(p5Dividers, false);
	        SetAll(p6Dividers, false);
	    }

        // Team modes and Juggernaut clear every divider, restore _showing (which HideDividers
        // resets) and show team dividers only for five or seven players; the p3, p2 and centre p78
        // settings below still apply after this.
        if (GameSystem.gameMode.info.useTeams || GameSystem.gameMode is Juggernaut)
        {
            HideDividers();
            _showing = true;
            SetAll(p5TeamDividers, pc == 5);
            SetAll(p7TeamDividers, pc == 7);
        }


        foreach (var p3Divider in p3Dividers)
        {
	        p3Divider.SetActive(pc == 3);
	    }
        foreach (var p2Divider in p2Dividers)
        {
            // Only the plain Horizontal style with exactly two players uses these.
            p2Divider.SetActive(pc == 2 && ConventionModeOptions.ScreenSplit == ConventionModeOptions.ScreenSplitStyle.Horizontal);
        }

	    p78CenterDivider.SetActive(pc > 6);
    }

    private void SetAll(GameObject[] gameObjects, bool b)
    {
        foreach (var gameObject in gameObjects)
        {
            gameObject.SetActive(b);
        }
    }

    private void SetDividers(bool top, bool bottom, bool center)
    {
        topDivider.SetActive(top);
        bottomDivider.SetActive(bottom);
        centerDivider.SetActive(center);
    }

    /// <summary>
    /// Turns off every group, team groups included, and marks the dividers as not showing.
    /// </summary>
    private void HideDividers()
    {
        _showing = false;
        topDivider.SetActive(false);
        bottomDivider.SetActive(false);
        centerDivider.SetActive(false);
        foreach (var p3Divider in p3Dividers)
        {
            p3Divider.SetActive(false);
	    }
        foreach (var p2Divider in p2Dividers)
        {
            p2Divider.SetActive(false);
        }
        SetAll(p56Dividers, false);
	    SetAll(p5Dividers, false);
	    SetAll(p6Dividers, false);
	    SetAll(p78Dividers, false);
	    SetAll(p7Dividers, false);
	    SetAll(p8Dividers, false);
	    p78CenterDivider.SetActive(false);
	    SetAll(p5TeamDividers, false);
	    SetAll(p7TeamDividers, false);
    }

    public void ReInit()
    {
        Initialise();
    }
}
