/*
 * Drives one player's split-screen HUD: the crosshair and charge fill, the score counter and its
 * popup, the respawn timer, the eliminated notice, interaction and drop prompts, kick votes, the
 * mic icon and the screen borders. Init must run first: it places the panel, subscribes to
 * GameSystem and Player events, and syncs every element to the player's current state. OnDestroy
 * removes the same subscriptions. SetBounds anchors the panel to the player's screen rectangle and
 * places the score background, name label, mic sprite and kick-vote label by player count, screen
 * index and split style. Score changes are shown two frames late, and a shared pending counter
 * hides the popup two seconds after the most recent change.
 */
using System;
using System.Collections;
using I2.Loc;
using UnityEngine;
using Random = UnityEngine.Random;

public class PlayerGameScreen : MonoBehaviour
{
    public UISprite crosshairSprite;
    public UISprite crosshairFillSprite;
    public UISprite scoreBackground;
    public UILabel scoreCounter;
    public GameObject scorePopup;
    private PlayerMessageDisplay _playerMessageDisplay;
    /// <summary>
    /// Every tweener on the score popup, cached in Awake and replayed on each score change.
    /// </summary>
    private UITweener[] _scorePopupTweeners;
    /// <summary>
    /// Number of score popups whose two-second hide timer is still running; the popup is hidden
    /// only when this drops back to zero.
    /// </summary>
    private int _scoresPending;
    private int _lastScore;
    private UILabel _scorePopupLabel;
    private int _lastDisplayedScore;
    public QuadrantNotification invertAimPopup;
    public QuadrantNotification eliminatedPopup;
    public UISprite borderTop;
    public UISprite borderBottom;
    public UISprite borderLeft;
    public UISprite borderRight;
    public UILabel interactLabel;
    public UISprite interactProgressBar;
    public UILabel tooltipLabel;
    public TweenAlpha tooltipAlpha;
    public UILabel playerNameLabel;
    public UISprite playerNameLabelBG;
    public UILabel kickVotesLabel;
    public UILabel respawnTimerLabel;
    public UILabel respawnTimerSecondaryLabel;
    public TweenAlpha respawnTimerSecondaryAlpha;
    public UISprite micSprite;
    /// <summary>
    /// Interaction last shown to a local player, kept so RefreshTextForTranslation can rebuild the
    /// prompt text in a new language.
    /// </summary>
    private PlayerInteractManager.Interaction _currentInteraction;
    public UISprite controllerDisconnectedPrompt;
    public UIWidget UIWidget { get; private set; }
    public Player Player { get; private set; }
    public int ScorePanelWidth { get; private set; }
    public int ScorePanelHeight { get; private set; }
    /// <summary>
    /// False when the current weapon's gui name is empty, so OnShotReady keeps the crosshair hidden
    /// for that weapon.
    /// </summary>
    private bool _hasCrosshair = true;
    public TweenPosition mmClueCardContainer, mmControllerHint;

    /// <summary>
    /// Raised by Init and ReInit after SetBounds, with the screen rectangle and the player, so
    /// listeners can lay themselves out after the panel has been placed.
    /// </summary>
    public event Action<Rect, Player> OnInit;

    /// <summary>
    /// Caches the popup tweeners and label, and hides the popup and the tooltip container until an
    /// event shows them.
    /// </summary>
    protected void Awake()
    {
        _scorePopupTweeners = scorePopup.GetComponents<UITweener>();
        _scorePopupLabel = scorePopup.GetComponentInChildren<UILabel>();
        scorePopup.SetActive(false);
        tooltipLabel.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Must run before any event handler here, because the handlers read Player and the caches. A
    /// null player still gets its panel placed, but it receives no subscriptions.
    /// </summary>
    public void Init(Player player, int i, int midWidth)
    {
        if (GameSystem.Instance != null)
        {
            // If the match is already ending, this screen destroys itself instead of subscribing
            // to a player that is about to go away.
            if (GameSystem.Instance.state == GameSystem.GameState.PreGameOver || GameSystem.Instance.state == GameSystem.GameState.GameOver)
            {
                OnEndGame();
                return;
            }
        }

        var playerScreenRect = Player.PlayerScreenRectangle(i);
        Player = player;

        SetBounds(playerScreenRect, i, midWidth);

        if (player == null)
        {
            return;
        }

        UpdateColors();

        // Every subscription below is removed in OnDestroy; any new subscription needs a matching
        // removal there, or a destroyed screen stays referenced by the player.
        GameSystem.Instance.OnPreGameOver += OnEndGame;
        GameSystem.Instance.OnUpdateKickVotes += UpdateKickVotesLabel;

        scoreCounter.text = Player.score.ToString();

        Player.OnSetActive += OnSetActive;
        Player.Weapon.OnShotReady += OnShotReady;
        Player.OnUseWeaponSwitch += OnWeaponSwitch;
        Player.Weapon.OnChangeWeapon += ChangeWeapon;
        Player.OnScoreChange += OnScoreChange;
        Player.OnInvertAimIngame += InvertAimPopup;
        Player.OnCannotSwitchWeapon += CannotSwitchWeaponPopup;
        Player.OnDeath += HideDropPickupPrompt;
        Player.OnRespawn += Respawn;
        Player.OnColorsChanged += UpdateColors;
        Player.OnUpdateRespawnTimer += UpdateRespawnTimer;
        Player.OnControllerDisconnected += ShowControllerDisconnectedPrompt;
        Player.OnChangedJuggernautState += EnableJuggernautBorder;
        Player.PlayerInteractManager.OnInteractionChanged += OnInteractionChanged;
        Player.PlayerInteractManager.OnInteractionProgressChanged += OnInteractionChanged;
        Player.Weapon.OnChargingWeapon += OnChargingWeapon;
        Player.OnEliminated += CheckEliminatedPopup;
        Player.OnGrabPickup += ShowDropPickupPrompt;


        Player.InitialiseFog();

        // Applies the current weapon's crosshair now instead of waiting for the next
        // OnChangeWeapon event.
        if (Player.Weapon.Animator != null) ChangeWeapon(Player.Weapon.Animator);

        crosshairSprite.enabled = Player.Weapon.ShotReady;

        // Resets the interaction prompt: with None, the prompt container is hidden whatever the
        // progress is.
        OnInteractionChanged(PlayerInteractManager.Interaction.None);

        crosshairFillSprite.color = Player.col;

        var directionIndicator = GetComponentInChildren<DirectionIndicator>();
        if (directionIndicator != null)
        {
            // Requires a Hill in the scene whenever this screen has a DirectionIndicator child.
            directionIndicator.TrackObject(this,Player, FindObjectOfType<Hill>().transform);
        }

        _playerMessageDisplay = GetComponentInChildren<PlayerMessageDisplay>();
        _playerMessageDisplay.Init(Player);

        // Sends SetPlayer to every component on this object and its children; DontRequireReceiver
        // stops Unity from logging an error when no component handles it.
        BroadcastMessage("SetPlayer", Player, SendMessageOptions.DontRequireReceiver);

        if (OnInit != null)
        {
            OnInit(playerScreenRect, Player);
        }

        JoinMidgameBanner.Update();

        // Clears any notice left from an earlier state before deciding whether to show it again.
        // CheckEliminatedPopup only shows the notice when lives are exactly 0, so a negative count
        // still hides the respawn timer but shows no notice.
        eliminatedPopup.CloseEliminatedNotification(Player);

        if (Player.livesRemaining <= 0)
        {
            CheckEliminatedPopup();
        }

        UpdateKickVotesLabel();

        // The respawn timer stays invisible until UpdateRespawnTimer reports that the player is
        // dead with lives left.
        respawnTimerLabel.alpha = 0f;

        RepositionEliminationElements();

        // In training mode the score counter shows kills instead of score, and bots are also
        // marked on death.
        if (LobbyController.trainingMode)
        {
            UpdateTrainingScoreLabel();
            Player.OnKill += UpdateTrainingScoreLabel;
            Player.OnDeath += BotDeath;

            if (Player.LobbyCharacter.isBot)
            {
                // Turns the bot's counter text -90 degrees around z.
                scoreCounter.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
            }
        }

        UpdateChatIcon(player.LobbyCharacter.ChatUserTalkingMode);

        // A player that starts with no input device gets the disconnected prompt at once, since no
        // disconnect event will fire.
        if (player.PlayerInput.InputDevice == InControl.InputDevice.Null)
        {
            ShowControllerDisconnectedPrompt(true);
        }
    }

    /// <summary>
    /// Only the layout for more than six players moves the respawn timer; it sits at -110 with chat
    /// on and -180 without.
    /// </summary>
    public void RepositionRespawnLabelForChat(bool chatOn)
    {
        if (GameSystem.Instance.players.Length <= 6) return;
        respawnTimerLabel.bottomAnchor.absolute = chatOn ? -110 : -180;
        respawnTimerLabel.OnResize();
        respawnTimerSecondaryLabel.OnResize();
    }

    /// <summary>
    /// Two fixed anchor sets, one for more than six players and one for six or fewer. OnResize
    /// applies the new offsets, and the weapon switch panel is then told to update its player
    /// screens.
    /// </summary>
    private void RepositionEliminationElements()
    {
        var eliminationNotificationSprite = eliminatedPopup.GetComponent<UISprite>();
        if (GameSystem.Instance.players.Length > 6)
        {
            respawnTimerLabel.bottomAnchor.absolute = -187;
            eliminationNotificationSprite.bottomAnchor.absolute = 92;
            eliminationNotificationSprite.topAnchor.absolute = 86;
        }
        else
        {
            respawnTimerLabel.bottomAnchor.absolute = 2;
            eliminationNotificationSprite.bottomAnchor.absolute = 99;
            eliminationNotificationSprite.topAnchor.absolute = 93;
        }
        eliminationNotificationSprite.OnResize();
        respawnTimerLabel.OnResize();
        respawnTimerSecondaryLabel.OnResize();
        var weaponSwitchPanel = GetComponentInChildren<WeaponSwitchPanel>();
        if (weaponSwitchPanel != null) weaponSwitchPanel.UpdatePlayerScreens();
    }

    private void OnSetActive(bool playerActive)
    {
        if (crosshairSprite != null)
        {
            crosshairSprite.gameObject.SetActive(playerActive);
        }
    }

    /// <summary>
    /// Hides the crosshair while a switch is in progress; showing it again depends on the next
    /// OnShotReady or ChangeWeapon.
    /// </summary>
    private void OnWeaponSwitch(bool switching)
    {
        if (crosshairSprite != null)
        {
            crosshairSprite.enabled = !switching;
        }
    }

    /// <summary>
    /// The crosshair shows only when a shot is ready and the weapon has a crosshair sprite. Any
    /// rotation left from charging is cleared.
    /// </summary>
    private void OnShotReady(bool shotReady)
    {
        if (crosshairSprite != null)
        {
            crosshairSprite.enabled = shotReady && _hasCrosshair;

            if (crosshairSprite.transform.rotation != Quaternion.identity)
            {
                crosshairSprite.transform.rotation = Quaternion.identity;
            }
        }

        if (crosshairFillSprite != null)
        {
            // Only weapon index 4 uses the fill sprite; it starts empty and fills through
            // OnChargingWeapon. Every other weapon keeps it hidden.
            if (Player.Weapon.WeaponIndex == 4)
            {
                crosshairFillSprite.enabled = shotReady;
                crosshairFillSprite.fillAmount = 0;
            }
            else
            {
                crosshairFillSprite.enabled = false;
            }
        }
    }

    /// <summary>
    /// Fill and rotation both add 0.05 to the charge amount. For amount 0.5, fill is 0.55 and the
    /// crosshair turns to -198 degrees; at 1.0 the rotation is clamped to -360 degrees.
    /// </summary>
    public void OnChargingWeapon(float amount)
    {
        if (crosshairFillSprite == null) return;
        if (!crosshairFillSprite.enabled) crosshairFillSprite.enabled = true;

        crosshairFillSprite.fillAmount = amount + 0.05f;
        crosshairSprite.transform.rotation = Quaternion.Euler(0f, 0f, -Mathf.Clamp(360f * (amount + 0.05f), 0f, 360f));
    }

    public void ShowControllerDisconnectedPrompt(bool disconnected)
    {
        if (disconnected)
        {
            // The fade restarts only when the prompt is nearly invisible (alpha below 0.1), so
            // repeated disconnect reports don't replay a fade that has already run.
            if (controllerDisconnectedPrompt.alpha < 0.1f)
            {
                controllerDisconnectedPrompt.gameObject.SetActive(true);
                var tween = controllerDisconnectedPrompt.GetComponent<TweenAlpha>();
                tween.ResetToBeginning();
                tween.PlayForward();
            }
        }
        else
        {
            // On reconnect the prompt is hidden at once, with no fade.
            controllerDisconnectedPrompt.alpha = 0f;
            controllerDisconnectedPrompt.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clears the eliminated notice and the timer for the respawned player. In Murder Mystery,
    /// ChangeWeapon(null) hides the crosshair and the fill until a weapon change arrives.
    /// </summary>
    public void Respawn(Player p)
    {
        eliminatedPopup.CloseEliminatedNotification(p);
        respawnTimerLabel.alpha = 0f;

        if (LobbyController.trainingMode && GameSystem.Instance.state == GameSystem.GameState.MainGame)
        {
            UpdateTrainingScoreLabel();
        }

        if (GameSystem.gameMode is MurderMystery)
        {
            ChangeWeapon(null);
        }
    }


    /// <summary>
    /// Elimination mode never shows a countdown. The label is shown while the player is dead and
    /// lives are not exactly zero; otherwise it is hidden and the eliminated notice is checked.
    /// </summary>
    public void UpdateRespawnTimer(float time, bool autoRespawn = false)
    {
        if (GameSystem.gameMode is Elimination) return;

        if (!Player.Alive && Player.livesRemaining != 0)
        {
            // Runs only on the first update of a death, while the label is not yet fully opaque.
            // When the mode adds respawn time per death and this countdown differs from the base
            // respawn time, it also plays the "time increased" message.
            if (Math.Abs(respawnTimerLabel.alpha - 1f) > 0f)
            {
                respawnTimerLabel.alpha = 1f;
                respawnTimerLabel.OnResize();
                
                //animate initial respawn time increase
                var secondaryRespawnTimeIncrease = GameSystem.gameMode.info.respawnTimeIncreaseOnDeath;
                if (secondaryRespawnTimeIncrease > 0)
                {
                    respawnTimerSecondaryLabel.OnResize();
                    if (secondaryRespawnTimeIncrease > 0f && Math.Abs(time - GameSystem.gameMode.info.respawnTime) > 0f)
                    {
                        respawnTimerSecondaryLabel.text = string.Format(ScriptLocalization.Game_BombAssault_RespawnTimeIncreased, secondaryRespawnTimeIncrease);
                        respawnTimerSecondaryAlpha.ResetToBeginning();
                        respawnTimerSecondaryAlpha.PlayForward();
                    }
                }
            }
            // Shows the truncated time plus one, so 2.3 seconds reads 3 and 0.4 reads 1; the
            // displayed count never reaches 0.
            if(!autoRespawn)
                respawnTimerLabel.text = string.Format(ScriptLocalization.Futureproof_RespawnTimer, (int)time + 1);
            else
                respawnTimerLabel.text = string.Format(ScriptLocalization.Futureproof_AutoRespawnTimer, (int)time + 1);
        }
        else
        {
            respawnTimerLabel.alpha = 0f;
            CheckEliminatedPopup();
        }
    }

    /// <summary>
    /// Turning the effect on starts a colour-cycling coroutine that stops by itself once
    /// Player.IsJuggernaut is false. Turning it off paints all four borders black.
    /// </summary>
    public void EnableJuggernautBorder(bool on)
    {
        if (on) StartCoroutine(JuggernautBorderColorShift());
        else
        {
            borderTop.color = Color.black;
            borderBottom.color = Color.black;
            borderRight.color = Color.black;
            borderLeft.color = Color.black;
        }
    }

    /// <summary>
    /// Cycles the border colour red, then green, then blue, then back to red, one step per second
    /// while the player is the juggernaut.
    /// </summary>
    private IEnumerator JuggernautBorderColorShift()
    {
        var colorVector = Vector3.zero;

        var colorArray = new Vector3[3];
        colorArray[0] = new Vector3(1, 0, 0);
        colorArray[1] = new Vector3(0, 1, 0);
        colorArray[2] = new Vector3(0, 0, 1);

        var startingColorIndex = 0;
        var finalColorIndex = 1;

        var timer = 0f;

        // Waits one frame before first reading IsJuggernaut.
        yield return null;

        while (Player.IsJuggernaut)
        {
            // The Slerp parameter is timer / 2, so at timer 1 the colour is halfway along the arc:
            // red to green gives about (0.707, 0.707, 0). The next step then starts from the pure
            // target colour.
            colorVector = Vector3.Slerp(colorArray[startingColorIndex], colorArray[finalColorIndex], timer / 2);

            var newColor = new Color(colorVector.x, colorVector.y, colorVector.z);

            borderTop.color = newColor;
            borderBottom.color = newColor;
            borderLeft.color = newColor;
            borderRight.color = newColor;

            timer += Time.deltaTime;

            // When a step finishes, the target becomes the new start and the target index wraps
            // from 2 back to 0.
            if (timer >= 1)
            {
                colorVector = colorArray[finalColorIndex];
                startingColorIndex = finalColorIndex;
                finalColorIndex++;
                if (finalColorIndex > colorArray.Length - 1)
                {
                    finalColorIndex = 0;
                }
                timer = 0;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Tints the score and name backgrounds with the player colour. In Juggernaut the borders reset
    /// to black, and the coroutine recolours them later; in other modes they take the team colour.
    /// </summary>
    private void UpdateColors()
    {
        scoreBackground.color = Player.col;
        playerNameLabelBG.color = Player.col;
        playerNameLabel.text = Player.playerName;

        if (GameSystem.gameMode is Juggernaut)
        {
            EnableJuggernautBorder(false);
        }
        else
        {
            borderTop.color = Player.LobbyCharacter.teamColor;
            borderBottom.color = Player.LobbyCharacter.teamColor;
            borderLeft.color = Player.LobbyCharacter.teamColor;
            borderRight.color = Player.LobbyCharacter.teamColor;    
        }
    }

    private void BotDeath(Player p = null)
    {
        if (LobbyController.trainingMode && Player.LobbyCharacter.isBot)
        {
            scoreCounter.text = ":(";
        }
    }

    /// <summary>
    /// Unsubscribes everything Init subscribed. The GameSystem events are removed even when Player
    /// is null, because Init returns before those subscriptions only through its game-over path.
    /// </summary>
    protected void OnDestroy()
    {
        if (GameSystem.Instance != null)
        {
            GameSystem.Instance.OnPreGameOver -= OnEndGame;
            GameSystem.Instance.OnUpdateKickVotes -= UpdateKickVotesLabel;
        }

        // In layouts for more than six players, the score background is briefly reparented outside
        // this object. If it is still outside when this object is destroyed, it is destroyed
        // explicitly so it doesn't stay in the scene.
        if (scoreBackground.transform.parent != transform)
        {
            Destroy(scoreBackground.gameObject);
        }

        if (Player == null) return;

        Player.OnSetActive -= OnSetActive;
        Player.Weapon.OnShotReady -= OnShotReady;
        Player.OnUseWeaponSwitch -= OnWeaponSwitch;
        Player.Weapon.OnChangeWeapon -= ChangeWeapon;
        Player.OnScoreChange -= OnScoreChange;
        Player.OnInvertAimIngame -= InvertAimPopup;
        Player.OnCannotSwitchWeapon -= CannotSwitchWeaponPopup;
        Player.OnDeath -= HideDropPickupPrompt;
        Player.OnRespawn -= Respawn;
        Player.OnColorsChanged -= UpdateColors;
        Player.OnUpdateRespawnTimer -= UpdateRespawnTimer;
        Player.OnControllerDisconnected -= ShowControllerDisconnectedPrompt;
        Player.OnChangedJuggernautState -= EnableJuggernautBorder;
        Player.PlayerInteractManager.OnInteractionChanged -= OnInteractionChanged;
        Player.PlayerInteractManager.OnInteractionProgressChanged -= OnInteractionChanged;
        Player.Weapon.OnChargingWeapon -= OnChargingWeapon;
        Player.OnEliminated -= CheckEliminatedPopup;
        Player.OnGrabPickup -= ShowDropPickupPrompt;

        // These two subscriptions exist only when training mode was on during Init, so they are
        // removed under the same test.
        if (LobbyController.trainingMode)
        {
            Player.OnKill -= UpdateTrainingScoreLabel;
            Player.OnDeath -= BotDeath;
        }
    }

    /// <summary>
    /// Re-places an already initialised screen for a new index, for example after the player count
    /// changes. It needs Player set by Init, since it reads LobbyCharacter and fog directly.
    /// </summary>
    public void ReInit(int i, int midWidth)
    {
        var playerScreenRect = Player.PlayerScreenRectangle(i);
        SetBounds(playerScreenRect, i, midWidth);

        if (OnInit != null)
        {
            OnInit(playerScreenRect, Player);
        }

        RepositionEliminationElements();
        CheckEliminatedPopup();

        print("re-init");
        UpdateChatIcon(Player.LobbyCharacter.ChatUserTalkingMode);
        Player.InitialiseFog();
    }

    /// <summary>
    /// Waits a frame so the widget width is final, then narrows the name label. A width of 500
    /// gives (600 / 2) - 49 - 18 = 233. Index 3 is pivoted right with the mic on its right; index 4
    /// gets the mic on its left.
    /// </summary>
    IEnumerator ReduceWidthOfNameForFivePlayers(int playerNum)
    {
        yield return null;
        var scoreBoardWidth = GetComponent<UIWidget>().width;
        var reducedWidth = (scoreBoardWidth + 100) / 2 - 49 - 18;
        if (playerNum == 3) playerNameLabel.pivot = UIWidget.Pivot.Right;
        playerNameLabel.width = reducedWidth;
        if (playerNum == 3)
        {
            micSprite.rightAnchor.Set(1, 144);
            micSprite.leftAnchor.Set(1, 102);
        }
        else if (playerNum == 4)
        {
            micSprite.rightAnchor.Set(0, -144 + 42);
            micSprite.leftAnchor.Set(0, -144);
        }
    }

    /// <summary>
    /// Anchors the name to the score background, shrinking its text to fit. With right set, it runs
    /// from 8 to 250 past the background's edge and is left-aligned. Otherwise it spans -350 to
    /// -107 and is right-aligned. The mic sprite goes on the same side.
    /// </summary>
    void PositionNameOnRight(bool right)
    {
        playerNameLabel.SetAnchor(scoreBackground.transform);
        playerNameLabel.pivot = UIWidget.Pivot.Left;
        playerNameLabel.overflowMethod = UILabel.Overflow.ShrinkContent;

        if(right)
        {
            playerNameLabel.leftAnchor.absolute = 8;
            playerNameLabel.rightAnchor.absolute = 250;
            playerNameLabel.alignment = NGUIText.Alignment.Left;
        }
        else
        {
            playerNameLabel.leftAnchor.absolute = -350;
            playerNameLabel.rightAnchor.absolute = -107;
            playerNameLabel.alignment = NGUIText.Alignment.Right;
        }

        playerNameLabel.topAnchor.Set(1, -7);
        playerNameLabel.bottomAnchor.Set(0, 7);
        playerNameLabel.fontSize = 45;

        // The kick-vote label moves with the score background in this layout, so SetBounds
        // positions it relative to that background.
        kickVotesLabel.transform.parent = scoreBackground.transform;

        if(right)
        {
            micSprite.rightAnchor.Set(1, 44);
            micSprite.leftAnchor.Set(1, 44 - 42);
        }
        else
        {
            micSprite.rightAnchor.Set(0, -2);
            micSprite.leftAnchor.Set(0, -44);  
        }

        StartCoroutine(ResizeNameLabelDelayed());
    }

    /// <summary>
    /// Resizes the name label one frame late, then resets and resizes its background and the mic
    /// sprite one frame after that.
    /// </summary>
    IEnumerator ResizeNameLabelDelayed()
    {
        // Name string values aren't set correctly on the first frame after loading the scene.
        yield return null;

        playerNameLabel.OnResize();
        
        yield return null;

        playerNameLabelBG.ResetAnchors();
        playerNameLabelBG.OnResize();
        micSprite.OnResize();
    }

    /// <summary>
    /// Centres the name at the top of the whole screen widget. The horizontal anchors are cleared
    /// so the label resizes freely around x = 0. Kick votes sit 45 units below it, and the mic
    /// position depends on whether names are shown.
    /// </summary>
    void PositionNameOnCenterTop()
    {
        playerNameLabel.SetAnchor(transform);
        playerNameLabel.pivot = UIWidget.Pivot.Center;
        playerNameLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
        
        playerNameLabel.leftAnchor.target = null;
        playerNameLabel.rightAnchor.target = null;
        
        kickVotesLabel.transform.parent = playerNameLabel.transform;
        

        playerNameLabel.topAnchor.Set(1, -50);
        playerNameLabel.bottomAnchor.Set(1, -70);
        kickVotesLabel.transform.localPosition = new Vector3(0, -45, 0);
        playerNameLabel.alignment = NGUIText.Alignment.Center;
        playerNameLabel.fontSize = 23;
        
        playerNameLabel.transform.localPosition = new Vector3(0, playerNameLabel.transform.localPosition.y, 0);

        if (ConventionModeOptions.ShowPlayerNames)
        {
            micSprite.rightAnchor.Set(1, 22);
            micSprite.leftAnchor.Set(1, 1);
        }
        else
        {
            micSprite.rightAnchor.Set(1, -2);
            micSprite.leftAnchor.Set(1, -34);

            micSprite.bottomAnchor.Set(1, -19);
            micSprite.topAnchor.Set(1, -17);
        }
    }

    /// <summary>
    /// Centres the name just above the panel's top edge when top is true, or just below its bottom
    /// edge otherwise. Kick votes go 45 units to the inner side of the name.
    /// </summary>
    void PositionNameOnTop(bool top)
    {
        playerNameLabel.SetAnchor(transform);
        playerNameLabel.pivot = UIWidget.Pivot.Center;
        playerNameLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
        
        playerNameLabel.leftAnchor.target = null;
        playerNameLabel.rightAnchor.target = null;
        
        kickVotesLabel.transform.parent = playerNameLabel.transform;
        
        if (top)
        {
            playerNameLabel.topAnchor.Set(1, 20);
            playerNameLabel.bottomAnchor.Set(1, 0);
            kickVotesLabel.transform.localPosition = new Vector3(0, -45, 0);
        }
        else
        {
            playerNameLabel.topAnchor.Set(0, 0);
            playerNameLabel.bottomAnchor.Set(0, -20);
            kickVotesLabel.transform.localPosition = new Vector3(0, 45, 0);
        }
        playerNameLabel.alignment = NGUIText.Alignment.Center;
        playerNameLabel.fontSize = 23;
        
        playerNameLabel.transform.localPosition = new Vector3(0, playerNameLabel.transform.localPosition.y, 0);

        if (ConventionModeOptions.ShowPlayerNames)
        {
            micSprite.rightAnchor.Set(1, 22);
            micSprite.leftAnchor.Set(1, 1);
        }
        else
        {
            micSprite.rightAnchor.Set(1, -2);
            micSprite.leftAnchor.Set(1, -34);

            micSprite.bottomAnchor.Set(1, -19);
            micSprite.topAnchor.Set(1, -17);
        }
    }

    /// <summary>
    /// Lays out one player's HUD inside its screen rectangle. The rectangle edges are used as
    /// relative anchor positions from 0 to 1, and every branch below picks the score and name
    /// placement for a player count and screen index.
    /// </summary>
    private void SetBounds(Rect rect, int i, int midWidth)
    {
        // Measured before any resize: a background of 100 by 62 gives a panel of 98 by 60.
        ScorePanelWidth = scoreBackground.width - 2;
        ScorePanelHeight = scoreBackground.height - 2;

        var playerCount = GameSystem.Instance.players.Length;
        // With fewer than seven players, the background is forced to 98 by 60 and the cache is
        // cleared, so the size measured above is cached again. In the layout for more than six
        // players, SetRect resizes the background, so later calls reuse the first cached size
        // instead of measuring the resized one.
        if (playerCount < 7)
        {
            scoreBackground.width = 98;
            scoreBackground.height = 60;
            _cachedScoreWidth = -1;
        }
        if (_cachedScoreWidth == -1)
        {
            _cachedScoreWidth = ScorePanelWidth;
            _cachedScoreHeight = ScorePanelHeight;
        }
        else
        {
            ScorePanelWidth = _cachedScoreWidth;
            ScorePanelHeight = _cachedScoreHeight;
        }

        UIWidget = GetComponent<UIWidget>();
        // The panel is anchored to its grandparent and inset by half the score panel on each side,
        // so a 98-wide panel moves the left edge in by 49 and the right edge by -49.
        var parent = transform.parent.parent;
        UIWidget.leftAnchor.target = parent;
        UIWidget.rightAnchor.target = parent;
        UIWidget.bottomAnchor.target = parent;
        UIWidget.topAnchor.target = parent;

        UIWidget.ResetAnchors();

        UIWidget.leftAnchor.Set(rect.xMin, ScorePanelWidth / 2f);
        UIWidget.rightAnchor.Set(rect.xMax, -ScorePanelWidth / 2f);
        UIWidget.bottomAnchor.Set(rect.yMin, ScorePanelHeight / 2f);
        UIWidget.topAnchor.Set(rect.yMax, -ScorePanelHeight / 2f);

        playerNameLabel.gameObject.SetActive(ConventionModeOptions.ShowPlayerNames);

        scoreBackground.transform.localPosition = Vector3.zero;
        micSprite.enabled = false;

        micSprite.SetAnchor(ConventionModeOptions.ShowPlayerNames ? playerNameLabelBG.transform : scoreBackground.transform);

        // Pivots for up to four screens; indices above 3 keep their pivot here and are set in the
        // five- and six-player branch. With two players, index 1 gets TopLeft for either split
        // style.
        switch (i)
        {
            case 0:
                if (playerCount == 2)
                {
                    if (ConventionModeOptions.ScreenSplit == ConventionModeOptions.ScreenSplitStyle.Vertical)
                        UIWidget.pivot = UIWidget.Pivot.TopRight;
                    else
                        UIWidget.pivot = UIWidget.Pivot.BottomLeft;
                }
                else
                    UIWidget.pivot = UIWidget.Pivot.BottomRight;
                break;
            case 1:
                if (playerCount == 2)
                {
                    if (ConventionModeOptions.ScreenSplit == ConventionModeOptions.ScreenSplitStyle.Vertical)
                        UIWidget.pivot = UIWidget.Pivot.TopLeft;
                    else
                        UIWidget.pivot = UIWidget.Pivot.TopLeft;
                }
                else
                    UIWidget.pivot = UIWidget.Pivot.BottomLeft;
                break;
            case 2:
                UIWidget.pivot = playerCount == 3 ? UIWidget.Pivot.Top : UIWidget.Pivot.TopRight;
                break;
            case 3:
                UIWidget.pivot = UIWidget.Pivot.TopLeft;
                break;
        }

        if (playerCount == 2)
        {
            switch (ConventionModeOptions.ScreenSplit)
            {
                case ConventionModeOptions.ScreenSplitStyle.Vertical:
                    // The background moves half of midWidth toward the centre seam: midWidth 100
                    // puts index 0 at -50 and index 1 at +50.
                    scoreBackground.transform.localPosition = (midWidth * (i % 2 == 0 ? -1 : 1)) * Vector3.right / 2f;
                    if (i == 0)
                    {
                        PositionNameOnRight(false);
                    }
                    break;
                case ConventionModeOptions.ScreenSplitStyle.Horizontal:
                case ConventionModeOptions.ScreenSplitStyle.HorizontalFull:
                    // Horizontal splits move the background a full midWidth to the right and put
                    // the name on its right. Kick votes go above for index 0 and below for index
                    // 1.
                    scoreBackground.transform.localPosition = midWidth * Vector3.right;
                    PositionNameOnRight(true);
                    if (i == 0)
                    {
                        kickVotesLabel.transform.localPosition = new Vector3(0, 45, 0);
                    }
                    else
                    {
                        kickVotesLabel.transform.localPosition = new Vector3(0, -45, 0);
                    }
                    break;
                default:
                    // Any other split style throws, so a new style needs a case here.
                    throw new ArgumentOutOfRangeException();
            }
        }
        else if (playerCount == 3 && i == 2 && midWidth != 0)
        {
            // The third of three screens gets x = (-midWidth - width) / 2; midWidth 100 with width
            // 98 gives -99.
            scoreBackground.transform.localPosition = (float)(midWidth * (-1) - scoreBackground.width) * Vector3.right / 2f;
            PositionNameOnRight(false);
        }
        else if (playerCount > 6) 
        {
            // The background is reparented to the screen panel's parent and sized in panel pixels
            // to one ninth of the panel, at x = (rect.x / 3 - 1/6) * width + 1.
            // ResetBackgroundDelayed moves it back under this object one frame later, and
            // OnDestroy handles the case where that hasn't happened yet.
            scoreBackground.transform.parent = transform.parent;
            var screenPanel = transform.parent.GetComponent<UIPanel>();
            scoreBackground.SetRect((rect.x / 3f - 0.16666667f) * screenPanel.width + 1, (rect.y / 3f - 0.16666667f) * screenPanel.height + 1, 0.11111111f * screenPanel.width, 0.11111111f * screenPanel.height);
            StartCoroutine(ResetBackgroundDelayed());
            // Screens with index above 2 show the name above the background; indices 0 to 2 show
            // it below.
            PositionNameOnTop(i > 2);
        }
        else if (playerCount > 4)
        {
            //ok, since positioning the circles gets to be wonky, I am just hardcoding them.

            UIWidget.pivot = playerCount == 5
                ? new[]
                {
                    UIWidget.Pivot.BottomRight, UIWidget.Pivot.BottomLeft, UIWidget.Pivot.BottomLeft, UIWidget.Pivot.Top,
                    UIWidget.Pivot.Top
                }[i]
                : new[]
                {
                    UIWidget.Pivot.BottomRight, UIWidget.Pivot.BottomLeft, UIWidget.Pivot.BottomLeft,
                    UIWidget.Pivot.TopRight, UIWidget.Pivot.TopLeft, UIWidget.Pivot.TopLeft
                }[i];

            if (playerCount < 7)
            {
                // Indices 0 and 3 carry the name on the left; the rest carry it on the right.
                if (i == 0 || i == 3)
                {
                    PositionNameOnRight(false);
                }
                else
                {
                    PositionNameOnRight(true);
                }
            }
            else
            {
                PositionNameOnRight(true);
            }
            if (playerCount == 5)
            {
                if (i == 3 || i == 4) StartCoroutine(ReduceWidthOfNameForFivePlayers(i));
            }
        }
        else
        {
            // Three- or four-player layouts follow the same seam rule as a vertical split, with
            // the name on the right for odd indices.
            scoreBackground.transform.localPosition = (midWidth * (i % 2 == 0 ? -1 : 1)) * Vector3.right / 2f;
            PositionNameOnRight(i % 2 != 0);
        }
        // When the timer is shown, five- and six-player layouts replace the name placement above
        // with a centred top label. Index 4 applies it again one frame later.
        if (GameUIManager.ShowTimer)
        {
            if (playerCount == 5 || playerCount == 6)
            {
                PositionNameOnCenterTop();

                if (i == 4)
                    StartCoroutine(PositionNameOnCenterTopNextFrame());
            }
        }
        
        kickVotesLabel.enabled = true;
        // Kick votes go 45 units above for top-row screens: indices 0 and 1 with three or four
        // players, index 1 in a horizontal two-way split, and indices 0 to 2 with five or six
        // players. The layout for more than six players uses -35; every other case uses -45.
        if (playerCount > 2 && playerCount < 5 && i <= 1 || (playerCount == 2 && i == 1 && (ConventionModeOptions.ScreenSplit == ConventionModeOptions.ScreenSplitStyle.Horizontal || ConventionModeOptions.ScreenSplit == ConventionModeOptions.ScreenSplitStyle.HorizontalFull)) ||
            ((playerCount == 5 || playerCount == 6) && i < 3))
        {
            kickVotesLabel.transform.localPosition = new Vector3(0, 45, 0);
        }
        else if (playerCount > 6)
        {
            kickVotesLabel.transform.localPosition = new Vector3(0, -35, 0);
        }
        else
        {
            kickVotesLabel.transform.localPosition = new Vector3(0, -45, 0);
        }
        UpdateKickVotesLabel();

        // Borders appear only in team modes or Juggernaut, and only on edges inside the screen: a
        // rectangle reaching yMax = 1 has no top border.
        var showBorder = GameSystem.gameMode.info.useTeams || GameSystem.gameMode is Juggernaut;
        borderTop.enabled = showBorder && rect.yMax < 1;
        borderBottom.enabled = showBorder && rect.yMin > 0;
        borderLeft.enabled = showBorder && rect.xMin > 0;
        borderRight.enabled = showBorder && rect.xMax < 1;

        playerNameLabel.OnResize();
        playerNameLabelBG.OnResize();
        micSprite.OnResize();
    }

    /// <summary>
    /// Repeats the centre-top placement one frame later for index 4.
    /// </summary>
    IEnumerator PositionNameOnCenterTopNextFrame()
    {
        yield return null;
        PositionNameOnCenterTop();
    }

    /// <summary>
    /// -1 means no score panel size has been measured yet.
    /// </summary>
    int _cachedScoreWidth = -1, _cachedScoreHeight = -1;

    IEnumerator ResetBackgroundDelayed()
    {
        yield return null;
        scoreBackground.transform.parent = transform;
    }
    

    /// <summary>
    /// Destroys the whole HUD; it is also used by Init when the match is already over.
    /// </summary>
    void OnEndGame()
    {
        if (gameObject != null) Destroy(gameObject);
    }

    /// <summary>
    /// Hides the charge fill on every weapon change. A null animator also hides the crosshair,
    /// which Murder Mystery uses on respawn.
    /// </summary>
    void ChangeWeapon(WeaponAnimator weaponAnimator)
    {
        if (crosshairFillSprite != null)
        {
            crosshairFillSprite.enabled = false;
        }
        if (crosshairSprite == null)
        {
            return;
        }
        if (weaponAnimator == null)
        {
            crosshairSprite.enabled = false;
            return;
        }

        // The crosshair sprite name is the weapon's gui name with "Crosshair" appended. An empty
        // gui name means no crosshair for this weapon.
        var guiNameProperty = weaponAnimator.GetComponent<WeaponProperties>().weaponProperties.weapon.guiName;

        _hasCrosshair = guiNameProperty.trueValue.Length > 0;
        crosshairSprite.enabled = _hasCrosshair;
        crosshairSprite.spriteName = (string)guiNameProperty + "Crosshair";
    }

    void UpdateTrainingScoreLabel(Player p1 = null, Player p2 = null)
    {
        // StartCoroutine can't run on an inactive object, so inactive screens skip the update.
        if (LobbyController.trainingMode && gameObject != null && gameObject.activeSelf)
        {
            StartCoroutine(UpdateTrainingScoreLabelNextFrame());
        }
    }

    /// <summary>
    /// Runs one frame later. Bots show ":)", endless target-dummy mode shows "(INFINITY)", and
    /// other players show kills over the waypoint set count, for example "3/10".
    /// </summary>
    IEnumerator UpdateTrainingScoreLabelNextFrame()
    {
        yield return null;

        if (Player.LobbyCharacter.isBot)
        {
            scoreCounter.text = ":)";
        }
        else
        {
            if (GameSystem.gameMode.info.targetDummyEndlessMode)
            {
                scoreCounter.text = "(INFINITY)";
            }
            else
            {
                scoreCounter.text = string.Format("{0}/{1}", Player.kills, AIWaypointSet.SetCount);
            }
        }
    }

    void OnScoreChange(Player p, int newScore, int scoreDiff)
    {
        StartCoroutine(OnScoreChangeDelayed(p, newScore, scoreDiff));
    }

    /// <summary>
    /// Waits two frames before reading scores. In team modes the counter shows the sum over all
    /// non-null players on this player's team, so teammates with 4 and 6 show 10. A difference of
    /// zero updates the counter without a popup.
    /// </summary>
    IEnumerator OnScoreChangeDelayed(Player p, int newScore, int scoreDiff)
    {
        yield return null;
        yield return null;

        var score = newScore;
        if (GameSystem.gameMode.info.useTeams)
        {
            score = 0;
            foreach (var player in GameSystem.Instance.players)
            {
                if (player == null) continue;
                if (player.team == Player.team) score += player.score;
            }
        }

        scoreCounter.text = score.ToString();
        if (scoreDiff == 0)
        {
            yield break;
        }

        scorePopup.SetActive(true);
        if (scoreDiff > 0)
        {
            // Gains get an explicit "+", as in "+3"; losses already format with their minus sign,
            // as in "-2".
            _scorePopupLabel.text = "+" + scoreDiff;
        }
        else
        {
            _scorePopupLabel.text = string.Empty + scoreDiff; //don't need the subtraction symbol, it comes with the integerized score.
        }

        var mlg = false;
        if (Player != null && Player.Weapon != null && Player.Weapon.Animator != null)
        {
            mlg = Player.Weapon.Animator.isMLG;
        }
        foreach (var tweener in _scorePopupTweeners)
        {
            // Gain popups rise to y 77.24667; loss popups end at 0. In the "mlg" case the scale
            // tween is skipped, because the Go tween below drives the scale instead.
            if (tweener is TweenPosition) ((TweenPosition)tweener).to = new Vector3(0f, scoreDiff > 0 ? 77.24667f : 0f, 0f);
            if (mlg && tweener is TweenScale) continue;
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }

        if (scorePopup != null && scorePopup.transform != null)
        {
            if (mlg)
            {
                // Grows the popup from 0.4 to 7 times its size over one second while MLGSpin turns
                // it.
                scorePopup.transform.localScale = Vector3.one * 0.4f;
                Go.to(scorePopup.transform, 1f, new GoTweenConfig().setEaseType(GoEaseType.Linear).scale(Vector3.one * 7f));
                StartCoroutine(MLGSpin(scorePopup.transform));
            }
            else
            {
                scorePopup.transform.localRotation = Quaternion.identity;
            }
        }

        // Each popup adds to the pending count, so the hide timer from an earlier popup can't hide
        // a newer one.
        _lastDisplayedScore = newScore;
        StartCoroutine(ClearPendingScore());
    }

    /// <summary>
    /// Rotates 720 degrees per second for about one second, roughly two full turns.
    /// </summary>
    IEnumerator MLGSpin(Transform target)
    {
        target.localRotation = Quaternion.identity;
        var t = 0f;
        
        while (t < 1)
        {
            target.Rotate(transform.forward, 720f * Time.deltaTime);
            yield return null;
            t += Time.deltaTime;
        }
    }

    /// <summary>
    /// Popups at 0 s and 1.5 s give a count of 2, then 1 at 2 s, leaving the popup visible; it is
    /// hidden at 3.5 s, when the count reaches 0.
    /// </summary>
    IEnumerator ClearPendingScore()
    {
        _scoresPending++;
        yield return new WaitForSeconds(2f);
        _scoresPending--;

        if (_scoresPending <= 0)
        {
            _lastScore = Player.score;
            scorePopup.SetActive(false);
        }
    }

    /// <summary>
    /// Invert-aim messages stay up for 1 second; the weapon-switch refusal below uses the same
    /// notification for 2 seconds.
    /// </summary>
    void InvertAimPopup(string msg)
    {
        StartCoroutine(invertAimPopup.DisplayNotification(msg, 1.0f));
    }

    void CannotSwitchWeaponPopup(string msg)
    {
        StartCoroutine(invertAimPopup.DisplayNotification(msg, 2.0f));
    }

    /// <summary>
    /// Shows the notice only once per elimination and only at exactly zero lives. The text depends
    /// on joining next round, on Bomb Assault, or neither. The respawn timer is hidden in every
    /// case.
    /// </summary>
    void CheckEliminatedPopup()
    {
        if (!eliminatedPopup.gameObject.activeSelf && Player.livesRemaining == 0)
        {
            if (Player.JoinNextRound) StartCoroutine(eliminatedPopup.EliminatedNotification(ScriptLocalization.Game_Elimination_JoiningNextRound));
            else if (GameSystem.gameMode is BombAssault) StartCoroutine(eliminatedPopup.EliminatedNotification(ScriptLocalization.Game_BombAssault_BaseDestroyed));
            else StartCoroutine(eliminatedPopup.EliminatedNotification(ScriptLocalization.Game_Elimination_Eliminated));
        }

        if (respawnTimerLabel.alpha != 0)
        {

            respawnTimerLabel.alpha = 0;
        }
    }

    /// <summary>
    /// Chooses the same text as CheckEliminatedPopup, but writes it straight to the label for a
    /// language refresh.
    /// </summary>
    public void UpdateEliminatedPopupText()
    {
        if (Player.JoinNextRound) eliminatedPopup.label.text = ScriptLocalization.Game_Elimination_JoiningNextRound;
        else if (GameSystem.gameMode is BombAssault) eliminatedPopup.label.text = ScriptLocalization.Game_BombAssault_BaseDestroyed;
        else eliminatedPopup.label.text = ScriptLocalization.Game_Elimination_Eliminated;
    }

    /// <summary>
    /// Money pickups get no drop prompt. Keyboard players see the interact key in place of "(X)",
    /// while controller players get EmotePrefix in front of it.
    /// </summary>
    public void ShowDropPickupPrompt()
    {
        if (GameSystem.gameMode.info.pickupType == CaptureTheFunController.PickupType.Money)
            return;

        if (tooltipLabel.gameObject == null) return;
        tooltipLabel.transform.parent.gameObject.SetActive(true);
        tooltipLabel.text = ScriptLocalization.Game_Interact_Drop;
        if (Player.PlayerInput.keyboard)
        {
            tooltipLabel.text = tooltipLabel.text.Replace("(X)", KeyboardProfile.InteractKeyString());
        }
        else
        {
            tooltipLabel.text = tooltipLabel.text.Replace("(X)", Player.PlayerInput.EmotePrefix + "(X)");
        }
        // Started by name so HideDropPickupPrompt can stop it by name, because StopCoroutine with
        // a string only stops coroutines started with a string.
        StartCoroutine("DropPickupFade");
    }

    /// <summary>
    /// Keeps the prompt fully visible for 3 seconds, fades it, then hides the container 0.6 seconds
    /// later.
    /// </summary>
    IEnumerator DropPickupFade()
    {
        tooltipAlpha.ResetToBeginning();
        yield return new WaitForSeconds(3f);
        tooltipAlpha.PlayForward();
        yield return new WaitForSeconds(0.6f);
        tooltipLabel.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Takes an unused player argument so it can serve as an OnDeath handler; picking up or dying
    /// cancels any pending fade.
    /// </summary>
    public void HideDropPickupPrompt(Player p = null)
    {
        StopCoroutine("DropPickupFade");
        if (tooltipLabel != null) tooltipLabel.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Rewrites every visible text in the current language: name, interaction prompt, drop tooltip
    /// and eliminated notice. SetFont is called after the text changes.
    /// </summary>
    public void RefreshTextForTranslation()
    {
        playerNameLabel.text = Player.playerName;
        
        playerNameLabel.SetFont();

        switch (_currentInteraction)
        {
            case PlayerInteractManager.Interaction.None:
                break;
            case PlayerInteractManager.Interaction.GrabPickup:
                interactLabel.text = ScriptLocalization.Game_Interact_PickUp;
                break;
            case PlayerInteractManager.Interaction.ArmBase:
                interactLabel.text = ScriptLocalization.Game_Interact_ArmBase;
                break;
            case PlayerInteractManager.Interaction.DisarmBase:
                interactLabel.text = ScriptLocalization.Game_Interact_DisarmBase;
                break;
            default:
                Debug.LogException(new ArgumentOutOfRangeException("interaction"));
                break;
        }

        tooltipLabel.text = ScriptLocalization.Game_Interact_Drop;
        if (Player.PlayerInput.keyboard)
        {
            tooltipLabel.text = tooltipLabel.text.Replace("(X)", KeyboardProfile.InteractKeyString());
        }
        else
        {
            tooltipLabel.text = tooltipLabel.text.Replace("(X)", Player.PlayerInput.EmotePrefix + "(X)");
        }

        UpdateEliminatedPopupText();
    }

    /// <summary>
    /// The single-argument form passes progress -1, meaning no progress bar.
    /// </summary>
    void OnInteractionChanged(PlayerInteractManager.Interaction interaction)
    {
        OnInteractionChanged(interaction, -1f);
    }

    /// <summary>
    /// The prompt container shows when there is an interaction and either progress is reported or
    /// the player is local. Non-local players without progress stop here, so _currentInteraction
    /// only tracks shown prompts.
    /// </summary>
    void OnInteractionChanged(PlayerInteractManager.Interaction interaction, float progress)
    {
        interactLabel.transform.parent.gameObject.SetActive((progress >= 0 || Player.IsLocal) && interaction != PlayerInteractManager.Interaction.None);
        if (progress < 0 && !Player.IsLocal) return;

        _currentInteraction = interaction;

        // Any real interaction cancels the drop tooltip, so the two prompts never overlap.
        switch (_currentInteraction)
        {
            case PlayerInteractManager.Interaction.None:
                break;
            case PlayerInteractManager.Interaction.GrabPickup:
                interactLabel.text = ScriptLocalization.Game_Interact_PickUp;
                HideDropPickupPrompt();
                break;
            case PlayerInteractManager.Interaction.ArmBase:
                interactLabel.text = ScriptLocalization.Game_Interact_ArmBase;
                HideDropPickupPrompt();
                break;
            case PlayerInteractManager.Interaction.DisarmBase:
                interactLabel.text = ScriptLocalization.Game_Interact_DisarmBase;
                HideDropPickupPrompt();
                break;
            default:
                Debug.LogException(new ArgumentOutOfRangeException("interaction"));
                break;
        }

        if (Player.PlayerInput.keyboard)
        {
            interactLabel.text = interactLabel.text.Replace("(X)", KeyboardProfile.InteractKeyString());
        }
        else
        {
            interactLabel.text = interactLabel.text.Replace("(X)", Player.PlayerInput.EmotePrefix + "(X)");
        }

        // Positive progress shows the bar, so 0.4 fills 40 percent; zero or negative hides it.
        if (progress > 0)
        {
            interactProgressBar.gameObject.SetActive(true);
            interactProgressBar.fillAmount = progress;
        }
        else
        {
            interactProgressBar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shown only with more than two players and at least one vote, for example "(KICKVOTES) 2/3"
    /// against the required majority.
    /// </summary>
    public void UpdateKickVotesLabel()
    {
        if (Player != null && Player.LobbyCharacter != null && Player.LobbyCharacter.kickVotes.Count > 0 && GameSystem.Instance.players.Length > 2)
        {
            kickVotesLabel.enabled = true;
            kickVotesLabel.text = string.Format("(KICKVOTES) {0}/{1}", Player.LobbyCharacter.kickVotes.Count, PlayerOptions.MajorityVotesRequiredToKick);
        }
        else
        {
            kickVotesLabel.enabled = false;
        }
    }

    /// <summary>
    /// Headset and Kinect talking share one icon. Not talking and not in the chat system both hide
    /// the mic, and any other mode leaves it unchanged.
    /// </summary>
    public void UpdateChatIcon(LobbyCharacter.ChatTalkingMode mode)
    {
        if (micSprite == null) return;
        switch (mode)
        {
            case LobbyCharacter.ChatTalkingMode.NotTalking:
                micSprite.enabled = false;
                break;
            case LobbyCharacter.ChatTalkingMode.TalkingOverHeadset:
            case LobbyCharacter.ChatTalkingMode.TalkingOverKinect:
                micSprite.spriteName = "micIcon";
                micSprite.enabled = true;
                break;
            case LobbyCharacter.ChatTalkingMode.Muted:
                micSprite.spriteName = "micIconMuted";
                micSprite.enabled = true;
                break;
            case LobbyCharacter.ChatTalkingMode.MutedTalking:
                micSprite.spriteName = "micIconMutedTalking";
                micSprite.enabled = true;
                break;
            case LobbyCharacter.ChatTalkingMode.NotInChatSystem:
                micSprite.enabled = false;
                break;
        }
    }
}
