/*
 * Places a UI marker where a target appears in a player's camera view, mapped onto that player's
 * screen panel. When the target is off-screen or behind the camera, the marker is clamped to an
 * inner square and a pivot arrow turns toward it. TrackObject must be called before LateUpdate
 * does anything, and the tracked player's death and respawn toggle visibility. InitCamping instead
 * makes it a camping marker, shown and hidden by that player's events. Every show or hide goes
 * through SetEnabled, which fades with a TweenAlpha when one is present.
 */
using UnityEngine;

public class DirectionIndicator : MonoBehaviour
{
	public Transform pivot;
	public float extraHeight = 2.5f;

    private PlayerGameScreen _playerScreen;
    private Player _player;
    private Transform _target;
    private UISprite _uiSprite;
    private UILabel _uiLabel;
    private UISprite _pivotUiSprite;
    private UIWidget _uiWidget;
    public UISprite backgroundIcon;

    public bool showTextAndSprite = false;

    private TweenScale tweenScale;
    /// <summary>
    /// World distances between target and player over which the marker fades in. With the defaults,
    /// 1 or less gives alpha 0, 1.5 gives 0.5 and 2 or more gives 1.
    /// </summary>
    public float fadeMaxDist = 2f;
    public float fadeMinDist = 1f;

    public bool ShowOffScreen { get; set; }
    public Player TrackingPlayer { get; set; }
    /// <summary>
    /// Half-size, in viewport units, of the square the marker stays inside; 0.45 keeps it 5% in
    /// from each edge.
    /// </summary>
    private float _maxDistFromCenter = 0.45f;

    /// <summary>
    /// Extra UI units added to the lower and upper bounds of the vertical clamp. ShowText raises
    /// the lower one to 40 when a background icon is used.
    /// </summary>
    private int _verticalClampOffset = 10;
    private int _verticalTopClampOffset = 5; 

    TweenAlpha _tweenAlpha;

    protected void Awake()
    {
        _uiSprite = GetComponentInChildren<UISprite>();
        _uiLabel = GetComponentInChildren<UILabel>();
        _uiWidget = GetComponent<UIWidget>();
        _pivotUiSprite = (pivot != null) ? pivot.GetComponentInChildren<UISprite>() : null;
        tweenScale = GetComponentInChildren<TweenScale>();
        _tweenAlpha = GetComponent<TweenAlpha>();
        if(_uiLabel != null) _uiLabel.enabled = false;
    }

    protected void OnDestroy()
    {
        if( _campingPlayer != null )
        {
            _campingPlayer.OnFoundCamping -= ShowCamping;
            _campingPlayer.OnStoppedCamping -= HideCamping;
        } 
        if( _player != null)
        {
            _player.OnDeath -= OnPlayerDeath;
            _player.OnRespawn -= OnPlayerRespawn;
        }
    }

	public void TrackObject(PlayerGameScreen playerScreen, Player player, Transform target, bool showOffScreen = true)
    {
        ShowOffScreen = showOffScreen;
		_player = player;
		_target = target;
        _playerScreen = playerScreen;

        _player.OnDeath += OnPlayerDeath;
        _player.OnRespawn += OnPlayerRespawn;
    }

    public void OnPlayerDeath(Player p)
    {
        SetEnabled(false);
    }

    public void OnPlayerRespawn(Player p)
    {
        SetEnabled(true);
    }

    public void SetMaxDistFromCenter( float dist )
    {
        _maxDistFromCenter = dist;
    }

    private Player _campingPlayer;
    public void InitCamping( Player player )
    {
        Tint(player.col);
        _campingPlayer = player;
        _campingPlayer.OnFoundCamping += ShowCamping;
        _campingPlayer.OnStoppedCamping += HideCamping;

        _uiSprite.enabled = false;
        // A camping marker stays hidden until the player's OnFoundCamping event calls ShowCamping.
        gameObject.SetActive(false);
    }

    public void ShowCamping()
    {
        // Returning while already shown keeps the scale tween from restarting on repeated events.
        if(gameObject.activeSelf)
            return;

        gameObject.SetActive(true);
        _uiSprite.enabled = true;
        tweenScale.enabled = true;
        tweenScale.PlayForward();

        // The sprite is only changed inside this branch. The pickup carrier gets the pinata or
        // bomb icon depending on the mode, and any other camper gets the camp icon; otherwise the
        // previous sprite is kept.
        if(CaptureTheFunController.Instance.WithWeapon != null) // CTF/CTC
        {
            if(CaptureTheFunController.Instance.HasPickup(_campingPlayer))
            {
                if(GameSystem.gameMode is CaptureTheFun)
                {
                    _uiSprite.spriteName = "PinataIcon";
                }
                else if (GameSystem.gameMode is BombAssault)
                {
                    _uiSprite.spriteName = "BombIcon";
                }                
            }
            else
            {
                _uiSprite.spriteName = "CampIcon";
            }
        }
    }

    public void HideCamping()
    {
        gameObject.SetActive(false);
    }

    public void Tint(Color col)
    {
        if (_uiSprite != null) _uiSprite.color = col;
        if (_uiLabel != null) _uiLabel.color = col;
    }

    public void TintBase(Color col)
    {
        if (_uiSprite != null) _uiSprite.color = col;
        if (backgroundIcon != null) backgroundIcon.color = col;
    }

    public void EnableCrosshairIcon( bool on)
    {
        if(on)
        {
            _uiSprite.spriteName = "baseTargetIcon";
        }
        else
        {
            _uiSprite.spriteName = "baseIcon";
        }
    }

    public void SetSprite( string sprite)
    {
        _uiSprite.spriteName = sprite;
    }

    public void ShowText(string text )
    {
        _uiLabel.enabled = true;
        _uiLabel.text = text;
        // The icon is hidden in favour of the text unless showTextAndSprite is set.
        _uiSprite.enabled = false || showTextAndSprite;

        if(backgroundIcon != null)
        {
            // With a background icon, the lower clamp grows from 10 to 40 and the pivot drops to
            // make room for the label; HideText restores both.
            _verticalClampOffset = 40;
            backgroundIcon.enabled = true;
            pivot.transform.localPosition = new Vector3(0, -29f, 0f);
        }
    }

    public void HideText()
    {
        _uiLabel.enabled = false;
        _uiSprite.enabled = true;

        if (backgroundIcon != null)
        {
            _verticalClampOffset = 10;
            backgroundIcon.enabled = false;
            pivot.transform.localPosition = new Vector3( 0, -1.6f, 0);
        }

    }

	protected void LateUpdate()
    {
		if(_target == null || _player == null)
        {
			return;
        }

        // While the player is dead the marker stays where it was, already hidden by OnPlayerDeath.
        if(_player != null && !_player.Alive)
        {
            return;
        }

		Vector3 screenPos = _player.Camera.WorldToViewportPoint(_target.position + _target.up*extraHeight);
		// relScreen is measured from the view centre, so (0,0) is the crosshair and ±0.5 are the
		// edges. Its z keeps the depth, which is negative behind the camera.
		Vector3 relScreen = screenPos - new Vector3(0.5f, 0.5f, 0.0f);
        bool wasBehind = false;
        
        if (relScreen.z < 0)   // target is behind player
        {
            if (!ShowOffScreen)
            {
                SetEnabled(false);
                return;
            }
            else
            {
                // mirror target position
                wasBehind = true;
                relScreen.z = 0;
                if (relScreen.sqrMagnitude < 0.001f)   // handle target inside crosshair (target origin or depth is 0)
                    relScreen = Vector3.right * 0.5f;   // point something to the right of crosshair
                else if (Mathf.Abs(relScreen.x) < _maxDistFromCenter && Mathf.Abs(relScreen.y) < _maxDistFromCenter) // Point to mirror
                {
                    // force mirrored position well off screen (along larger screen coordinate)
                    float mag = Mathf.Max(Mathf.Abs(relScreen.x), Mathf.Abs(relScreen.y));
                    // Example: a target behind at (0.1, 0.05) has mag 0.1 and becomes (0.5, 0.25).
                    // It is negated to (-0.5, -0.25) and then clamped below to (-0.45, -0.225).
                    relScreen /= mag * 2.0f;
                }

                relScreen *= -1;
            }
        }

		// Rotate the pivot
        if (pivot != null)
        {
            if (Mathf.Abs(relScreen.x) > _maxDistFromCenter || Mathf.Abs(relScreen.y) > _maxDistFromCenter || wasBehind)
            {
                pivot.gameObject.SetActive(true);
                // The angle equals atan2(y, x) in degrees minus 90. A target straight up gives 0
                // and one to the right gives -90, so an unrotated pivot points up.
                pivot.rotation = Quaternion.Euler(0, 0, -Mathf.Atan2(-relScreen.y, relScreen.x) * 180 / Mathf.PI - 90);
            }
            else
            {
                pivot.gameObject.SetActive(false);
            }
        }

		if ( Mathf.Abs(relScreen.x) > _maxDistFromCenter || Mathf.Abs(relScreen.y) > _maxDistFromCenter) //Clip icon position on edge of screen
        {
            if (!ShowOffScreen)
            {
                SetEnabled(false);
                return;
            }
            else
            {
                float mag = Mathf.Max(Mathf.Abs(relScreen.x), Mathf.Abs(relScreen.y));
                // Scaling by the larger axis keeps the direction and lands the point on the
                // square's border: (0.9, 0.3) becomes (0.45, 0.15).
                relScreen *= _maxDistFromCenter / mag;
            }
        }

        // Fading uses the world distance between target and player, not the distance on screen.
        float distFromCenter = Vector3.Distance(_target.transform.position, _player.transform.position);

        float alpha = Mathf.Clamp01((distFromCenter - fadeMinDist) / (fadeMaxDist - fadeMinDist));
        _uiWidget.alpha = alpha;
        SetEnabled(true);

        screenPos = new Vector3(0.5f, 0.5f, 0.0f) + relScreen;

        // Bottom-left local corner of the player's panel, pushed out by half the score panel on
        // each axis. The width and height below grow by the full score panel, and screenPos from 0
        // to 1 is spread across that area.
        Vector3 screenCorner = _playerScreen.UIWidget.localCorners[0] - new Vector3(_playerScreen.ScorePanelWidth / 2f, _playerScreen.ScorePanelHeight / 2f);

        int panelWidth = _playerScreen.UIWidget.width + _playerScreen.ScorePanelWidth;
        int panelHeight = _playerScreen.UIWidget.height + _playerScreen.ScorePanelHeight;
        // Example: with panelHeight 400 and screenCorner.y -200, bottom is -200 + 20 + 10 = -170.
        float bottom = screenCorner.y + panelHeight / 20f + _verticalClampOffset;
        float top = screenCorner.y + _playerScreen.UIWidget.height + panelHeight / 20f + _verticalTopClampOffset;
        float y = 0f;
        if(_verticalClampOffset != 0)
            y = Mathf.Clamp(screenCorner.y + panelHeight * screenPos.y, bottom, top);
        else
            y = screenCorner.y + panelHeight * screenPos.y;
        transform.localPosition = new Vector3(screenCorner.x + panelWidth * screenPos.x, y, 0);
	}

    private void SetEnabled(bool isEnabled)
    {
        if(_uiSprite == null)
        {
            return;
        }

        // A dead TrackingPlayer forces the sprite and label off without touching the fade.
        if (TrackingPlayer != null && !TrackingPlayer.Alive)
        {
            _uiSprite.enabled = false;
            _uiLabel.enabled = false;
            return;
        }
        if(_tweenAlpha != null )
        {
            if (isEnabled)
                _tweenAlpha.PlayForward();
            else
            {
                // Fading out returns before the sprite flags change, so the tween alone hides the
                // marker.
                _tweenAlpha.PlayReverse();
                return;

            }
        }
        // The icon shows only when enabled and not replaced by visible text. With a label showing
        // and showTextAndSprite false, it stays off.
        _uiSprite.enabled = isEnabled && (showTextAndSprite || _uiLabel == null || !_uiLabel.enabled);

        if(showTextAndSprite && _uiLabel != null )
        {
            _uiLabel.enabled = isEnabled;
        }

        if (_pivotUiSprite != null)
        {
            _pivotUiSprite.enabled = isEnabled;
        }
    }
}
