/*
 * Builds and lays out the per-player game screens and the shared one-shot timer. Awake registers
 * the singleton and finds the timer, and Start hooks Initialise to game start and
 * PlayerDisconnected to disconnects. Initialise sizes the timer and creates one PlayerGameScreen
 * per entry in GameSystem's players array, then places the timer according to player count and
 * screen split. On a disconnect, screens whose player has gone are destroyed. ReInitScreens then
 * re-indexes the survivors, creates any missing screens and repeats the timer layout before
 * refreshing dividers, viewports and anchored UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameUIManager : MonoBehaviour
{

    public GameObject playerGameScreenPrefab;
    /// <summary>
    /// Null until the first Initialise; PlayerDisconnected and ReInitScreens do nothing before
    /// then.
    /// </summary>
    private List<PlayerGameScreen> _playerGameScreens;
    public static GameUIManager Instance
    {
        get;
        private set;

    }

    /// <summary>
    /// Timer width passed to each screen's Init and ReInit; it is 0 when no timer is shown.
    /// </summary>
    private int _midWidth;

    private OneShotTimer _oneShotTimer;
    /// <summary>
    /// Start sets this from the timer's height, but CalculateMidWidth later overwrites it with 60
    /// or 0.
    /// </summary>
    private int _counterHeightBase;
    private UIWidget _sevenEightPlayerDivider;

    /// <summary>
    /// When this is true at game start, Initialise is put off by one frame.
    /// </summary>
    public bool delayInitialisation = false;

    protected void Awake()
    {

        _oneShotTimer = FindObjectOfType<OneShotTimer>();
        Instance = this;
    }
    public void Start()
    {
        GameSystem.Instance.OnStartGame += Initialise;
        GameSystem.Instance.OnPlayerDisconnected += PlayerDisconnected;

        var timerWidget = _oneShotTimer.GetComponent<UIWidget>();

        _counterHeightBase = timerWidget.height;
        _sevenEightPlayerDivider = ScreenDividers.Instance.p78CenterDivider.GetComponent<UIWidget>();
    }

    private IEnumerator InitialiseNextFrame()
    {
        // The flag is cleared before the wait so that the retried Initialise runs instead of
        // deferring again.
        delayInitialisation = false;
        yield return null;
        Initialise();
    }

    private void Initialise()
    {
        if (delayInitialisation)
        {
            StartCoroutine(InitialiseNextFrame());
            return;
        }

        // Must come first, because it sets _midWidth and _counterHeightBase, which Init below and
        // the timer layout both use.
        CalculateMidWidth();

        var players = GameSystem.Instance.players;
        var count = players.Length;


        _playerGameScreens = new List<PlayerGameScreen>();
        for (int i = 0; i < count; i++)
        {

            // Each screen is parented under this object and receives its player, its index and the
            // timer width.
            var slot = (Instantiate(playerGameScreenPrefab) as GameObject).transform;
            slot.parent = transform;
            // Fix an Instantiate bug (Unity 4.5) causing Object to be scaled by parent scale
            slot.localScale = playerGameScreenPrefab.transform.localScale;

            var playerSlot = slot.GetComponent<PlayerGameScreen>();

            _playerGameScreens.Add(playerSlot);

            playerSlot.Init(players[i], i, _midWidth);
        }

        if (ShowTimer)
        {
            var oneShotTimerWidget = _oneShotTimer.GetComponent<UIWidget>();
            var panel = GetComponent<UIPanel>();

            // The reload medal shows only when the mode has both a time limit and one-shot
            // reloading.
            bool showReloadMedal = GameSystem.gameMode.info.timeLimit > 0 && GameSystem.gameMode.info.oneShotReloading;

            // With more than six players and the medal showing, the timer drops its background.
            _oneShotTimer.backgroundSprite.enabled = !(showReloadMedal && count > 6);

            if (count == 2)
            {
                //Only change position back to center if it's not showing a reload medal (which should stay at the top)
                switch (ConventionModeOptions.ScreenSplit)
                {
                    case ConventionModeOptions.ScreenSplitStyle.Vertical:
                        if (showReloadMedal)
                        {
                            // With a base of 60 this gives 118. The centre y is panel.height/2 -
                            // height/2 + 1, using integer halving of the height, so for a 720-high
                            // panel it is 360 - 59 + 1 = 302.
                            oneShotTimerWidget.height = 2*_counterHeightBase - 2;
                            _oneShotTimer.transform.localPosition = Vector2.up * (panel.height / 2f - oneShotTimerWidget.height/2) + Vector2.up;
                        }
                        else
                        {
                            oneShotTimerWidget.height = _counterHeightBase;
                            _oneShotTimer.transform.localPosition = Vector2.up * (panel.height / 2f - oneShotTimerWidget.height / 2) + Vector2.up;
                        }
                        break;
                    case ConventionModeOptions.ScreenSplitStyle.Horizontal:
                        // Moves the timer left to x = -0.35 × panel width + half its own width;
                        // for example, -448 + 70 = -378 for a 1280-wide panel and a 140-wide
                        // timer.
                        _oneShotTimer.transform.localPosition = Vector2.right * (-panel.width * 0.35f + oneShotTimerWidget.width / 2);
                        oneShotTimerWidget.height = 2 * _counterHeightBase - 2;
                        break;
                    case ConventionModeOptions.ScreenSplitStyle.HorizontalFull:
                        // Same rule, but from the panel's left edge: -640 + 70 = -570 for those
                        // sizes.
                        _oneShotTimer.transform.localPosition = Vector2.right * (-panel.width * 0.5f + oneShotTimerWidget.width / 2);
                        oneShotTimerWidget.height = 2 * _counterHeightBase - 2;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                OverscanCompensation(count);
            }
            else
            {
                // With three or more players the timer is centred at 118 high for a base of 60, or
                // at a quarter of the seven/eight-player divider's height when there are more than
                // six players and no medal.
                _oneShotTimer.transform.localPosition = Vector2.zero;
                oneShotTimerWidget.height = 2 * _counterHeightBase - 2;

                if (count > 6 && !showReloadMedal)
                {
                    oneShotTimerWidget.height =_sevenEightPlayerDivider.height / 4;
                }
            }
            if (LobbyController.trainingMode)
            {
                // Training re-anchors the medal and the label after the size above is set.
                SetUpTrainingTimer(count);
            }
        }
    }

    private void OverscanCompensation(int playerCount)
    {
    }

    /// <summary>
    /// Sets the timer width to 190 in training with a vertical split, otherwise 140, copies it to
    /// _midWidth and uses a base height of 60. When no timer is shown, or the mode or timer is
    /// missing, both values are 0 and the widget is left as it is.
    /// </summary>
    private void CalculateMidWidth()
    {
        if (GameSystem.gameMode != null && _oneShotTimer != null && ShowTimer)
        {
            var oneShotTimerWidget = _oneShotTimer.GetComponent<UIWidget>();
            if (LobbyController.trainingMode && ConventionModeOptions.ScreenSplit == ConventionModeOptions.ScreenSplitStyle.Vertical)
            {
                oneShotTimerWidget.width = 190;
            }
            else
            {
                oneShotTimerWidget.width = 140;
            }

            _midWidth = oneShotTimerWidget.width;

            _counterHeightBase = 60;
        }
        else
        {
            _midWidth = 0;
            _counterHeightBase = 0;
        }
    }

    /// <summary>
    /// Chooses one of two fixed anchor layouts for the 44-wide medal and the label. A two-player
    /// vertical split puts the medal at -112..-68 and the label's left edge at 50; every other case
    /// centres the medal at -22..22 and lifts the label's bottom to 50.
    /// </summary>
    private void SetUpTrainingTimer(int playerCount)
    {
        var label = _oneShotTimer.GetComponentInChildren<UILabel>();
        if (playerCount != 2 || ConventionModeOptions.ScreenSplit != ConventionModeOptions.ScreenSplitStyle.Vertical)
        {
            _oneShotTimer.medalSprite.topAnchor.absolute = 4;
            _oneShotTimer.medalSprite.bottomAnchor.absolute = -40;
            _oneShotTimer.medalSprite.leftAnchor.absolute = -22;
            _oneShotTimer.medalSprite.rightAnchor.absolute = 22;

            label.bottomAnchor.absolute = 50;
            label.leftAnchor.absolute = 2;
        }
        else
        {
            _oneShotTimer.medalSprite.topAnchor.absolute = 39;
            _oneShotTimer.medalSprite.bottomAnchor.absolute = 18;
            _oneShotTimer.medalSprite.leftAnchor.absolute = -112;
            _oneShotTimer.medalSprite.rightAnchor.absolute = -68;

            label.bottomAnchor.absolute = 2;
            label.leftAnchor.absolute = 50;
        }
    }

    /// <summary>
    /// True when the mode uses one-shot reloading, has a time limit, or training mode is on;
    /// GameSystem.gameMode must be set when this is read.
    /// </summary>
    public static bool ShowTimer
    {
        get { return GameSystem.gameMode.info.oneShotReloading ||
            GameSystem.gameMode.info.timeLimit > 0 ||
            LobbyController.trainingMode; }
    }

    /// <summary>
    /// Runs on each disconnect event; a null entry in the list, which is seen before or after a
    /// game, makes it leave with nothing changed.
    /// </summary>
    public void PlayerDisconnected()
    {
        if (_playerGameScreens == null)
            return;

        var removeScreensCount = 0;

        for (var i = 0; i < _playerGameScreens.Count; i++ )
        {
            if (_playerGameScreens[i] == null)
            {
                Debug.Log("Not destroying screens; pre or post game");
                //Need two return statements instead of one since the second gets called after screens are removed
                return;
            }

            // A screen is dropped when it has no player, when its player is no longer in the
            // players array, or when its player's number differs from i - 1.
            if (_playerGameScreens[i].Player == null || !Array.Exists(GameSystem.Instance.players, p => p == _playerGameScreens[i].Player)
                || _playerGameScreens[i].Player.playerNumber != i - 1)
            {
                Debug.Log("Destroying Screen " + i);
                Destroy(_playerGameScreens[i].gameObject);
                // After RemoveAt, the next screen shifts into slot i, so i is stepped back to
                // visit it.
                _playerGameScreens.RemoveAt(i);
                i--;
            }
            else
            {
                // Kept screens are re-initialised with index i minus removeScreensCount.
                var playerNumber = (i - removeScreensCount);
                _playerGameScreens[i].ReInit(playerNumber, _midWidth);
            }
        }
    
        ReInitScreens();
    }

    /// <summary>
    /// Only takes the screen out of the list; its GameObject is not destroyed here.
    /// </summary>
    public void RemoveScreen(PlayerGameScreen screen)
    {
        _playerGameScreens.Remove(screen);
    }

    /// <summary>
    /// Matches the screen list to GameSystem's players array by index. A slot past the end of the
    /// list, or one holding null, gets a fresh screen from the prefab; any other slot is
    /// re-initialised with its index and _midWidth. Passing recalculateMidWidth reruns
    /// CalculateMidWidth first.
    /// </summary>
    public void ReInitScreens(bool recalculateMidWidth = false)
    {
        if (_playerGameScreens == null)
            return;

        var players = GameSystem.Instance.players;
        var count = players.Length;

        if (recalculateMidWidth)
            CalculateMidWidth();

        for (var i = 0; i < count; i++)
        {
            if (i > _playerGameScreens.Count && _playerGameScreens[i] != null)
            {
                if (_playerGameScreens[i].Player == null || _playerGameScreens[i].Player != GameSystem.Instance.players[i])
                {
                    Destroy(_playerGameScreens[i].gameObject);
                    _playerGameScreens[i] = null;
                }
            }

            if (i >= _playerGameScreens.Count || _playerGameScreens[i] == null)
            {
                var slot = (Instantiate(playerGameScreenPrefab) as GameObject).transform;
                slot.parent = transform;
                // Fix an Instantiate bug (Unity 4.5) causing Object to be scaled by parent scale
                slot.localScale = playerGameScreenPrefab.transform.localScale;

                var playerSlot = slot.GetComponent<PlayerGameScreen>();
                playerSlot.Init(players[i], i, _midWidth);
                _playerGameScreens.Add(playerSlot);
                // Init has already set this screen's index, so ReInit is skipped.
                continue;
            }

            _playerGameScreens[i].ReInit(i, _midWidth);
        }

        // Repeats the timer layout from Initialise for the current count; in the three-or-more
        // case here the height starts at 2 × base, which is 120 for a base of 60.
        if (ShowTimer)
        {
            var oneShotTimerWidget = _oneShotTimer.GetComponent<UIWidget>();
            var panel = GetComponent<UIPanel>();

            bool showReloadMedal = GameSystem.gameMode.info.timeLimit > 0 && GameSystem.gameMode.info.oneShotReloading;

            _oneShotTimer.backgroundSprite.enabled = !(showReloadMedal && count > 6);

            if (count == 2)
            {
                //Only change position back to center if it's not showing a reload medal (which should stay at the top)
                switch (ConventionModeOptions.ScreenSplit)
                {
                    case ConventionModeOptions.ScreenSplitStyle.Vertical:
                        if (showReloadMedal)
                        {
                            oneShotTimerWidget.height = 2 * _counterHeightBase - 2;
                            _oneShotTimer.transform.localPosition = Vector2.up * (panel.height / 2f - oneShotTimerWidget.height / 2) + Vector2.up;
                        }
                        else
                        {
                            oneShotTimerWidget.height = _counterHeightBase;
                            _oneShotTimer.transform.localPosition = Vector2.up * (panel.height / 2f - oneShotTimerWidget.height / 2) + Vector2.up;
                        }
                        break;
                    case ConventionModeOptions.ScreenSplitStyle.Horizontal:
                        _oneShotTimer.transform.localPosition = Vector2.right * (-panel.width * 0.35f + oneShotTimerWidget.width / 2);
                        oneShotTimerWidget.height = 2 * _counterHeightBase - 2;
                        break;
                    case ConventionModeOptions.ScreenSplitStyle.HorizontalFull:
                        _oneShotTimer.transform.localPosition = Vector2.right * (-panel.width * 0.5f + oneShotTimerWidget.width / 2);
                        oneShotTimerWidget.height = 2 * _counterHeightBase - 2;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                OverscanCompensation(count);
            }
            else
            {
                _oneShotTimer.transform.localPosition = Vector2.zero;
                oneShotTimerWidget.height = 2 * _counterHeightBase;

                if (count > 6 && !showReloadMedal)
                {
                    oneShotTimerWidget.height = _sevenEightPlayerDivider.height / 4;
                }
            }
            if (LobbyController.trainingMode)
            {
                SetUpTrainingTimer(count);
            }
        }

        // Once the screens change, the dividers, every non-null player's viewport and all anchored
        // UI rects are refreshed, in that order.
        ScreenDividers.Instance.ReInit();

        foreach (var player in GameSystem.Instance.players)
        {
            if (player != null)
            {
                player.SetUpViewport();
            }
        }
        UIRect.UpdateOnResizeRects();
    }
}
