/*
 * Runs the chat bubble in one player's split-screen view. It shows that player's incoming chat
 * lines for a few seconds and lets a local keyboard user type and send messages. Awake subscribes
 * to the shared chat manager and waits for the screen's OnInit to call Init. Init binds the
 * player, decides whether this view reads the keyboard and lays out the bubble. Update turns key
 * presses into opening, sending or cancelling a chat. The static Typing flag is shared by all
 * instances.
 */
using System.Collections;
using UnityEngine;

public class QuadrantChatManager : MonoBehaviour
{
    public GameObject chatSprite;

    public UISprite enterSprite;

    public static bool Typing { get; private set; }

    private int _enterLeft;
    private int _enterRight;
    private PlayerGameScreen _playerGameScreen;
    private Player _player;
    private PlayerInput _playerInput;
    private UIInput _uiInput;
    private UILabel _uiLabel;
    private int _labelLeft;
    private int _labelRight;
    private GameChatManager _gameChatManager;
    private bool _isTyping;
    private bool _isDisappearPending;
    private float _disappearTime;
    private bool _useInput;

    protected void Awake()
    {
        _gameChatManager = FindObjectOfType<GameChatManager>();
        _gameChatManager.onMessage += OnMessage;
        _playerGameScreen = GetComponent<PlayerGameScreen>();
        _uiInput = GetComponentInChildren<UIInput>();
        _uiLabel = _uiInput.label;
        _playerGameScreen.OnInit += Init;
        // These are the baseline anchor offsets. Init applies its shifts relative to them, so
        // calling Init again does not stack offsets.
        _labelLeft = _uiLabel.leftAnchor.absolute;
        _labelRight = _uiLabel.rightAnchor.absolute;
        _enterLeft = enterSprite.leftAnchor.absolute;
        _enterRight = enterSprite.rightAnchor.absolute;
        SetVisible(false);
    }

    protected void OnDestroy()
    {
        _gameChatManager.onMessage -= OnMessage;
    }

    private void OnMessage(Player player, string s)
    {
        // Only lines sent by this view's player are shown, and never while typing, because the
        // bubble's text is the input's own label.
        if (player != _player || _isTyping || ConventionModeOptions.DisableTextChat)
            return;

        print("recieved");
        StartCoroutine(SetText(s));
    }

    private void SetVisible(bool visible)
    {
        chatSprite.SetActive(visible);
        if (_playerGameScreen != null)
        {
            _playerGameScreen.RepositionRespawnLabelForChat(visible);
        }
    }

    private IEnumerator SetText(string s)
    {
        while (_uiInput.isSelected)
            yield return null;
        _uiLabel.text = s;

        SetVisible(true);
        // Each new line moves the hide deadline to three seconds from now. Only the first
        // coroutine runs the countdown; later ones just move the deadline and exit.
        _disappearTime = Time.time + 3;

        if (_isDisappearPending)
            yield break;
        _isDisappearPending = true;

        // The wait repeats while the deadline keeps moving. A line at t=10 sets 13 and another at
        // t=12 sets 15, so the waiter wakes at 13 and sleeps two more seconds.
        while (_disappearTime > Time.time)
        {
            yield return new WaitForSeconds(Mathf.Max(0, _disappearTime - Time.time));
        }

        if (!_isTyping)
            SetVisible(false);
        _isDisappearPending = false;
    }

    private IEnumerator AdjustWidthDelayed()
    {
        yield return null;
        var sprite = chatSprite.GetComponent<UISprite>();
        var root = GetComponent<UIWidget>();
        int offset = 60;
        // The horizontal inset is 60 units, or a fifth of the root width from 1000 up; a 1200-wide
        // view gets 240.
        if (root.width >= 1000)
        {
            offset = root.width/5;
        }
        sprite.leftAnchor.absolute = offset;
        sprite.rightAnchor.absolute = -offset;


        var numPlayers = GameSystem.Instance.players.Length;
        // && binds tighter than ||, so there are three cases: player 1 with names shown in a
        // horizontal split, players 1–2 with four players, or players 1–3 with five or six
        // players.
        if (ConventionModeOptions.ShowPlayerNames && ConventionModeOptions.ScreenSplit == ConventionModeOptions.ScreenSplitStyle.Horizontal && _player.playerNumber == 1
            || (numPlayers == 4 && _player.playerNumber <= 2 || (numPlayers > 4 && numPlayers < 7 && _player.playerNumber <= 3)))
        {
            sprite.bottomAnchor.absolute = 58;
            sprite.topAnchor.absolute = 71;

        }
    }

    private void Init(Rect rect, Player player)
    {
        _player = player;
        _playerInput = player.GetComponent<PlayerInput>();
        _useInput = _playerInput.keyboard;
        // Keyboard input is kept only when the player's lobby character is a local human.
        // Otherwise the component reference is also dropped, so OpenChat and OnSubmit never toggle
        // it.
        if (_player.LobbyCharacter == null || _player.LobbyCharacter != null && !_player.LobbyCharacter.LocalHuman)
        {
            _playerInput = null;
            _useInput = false;
        }

        var sprite = chatSprite.GetComponent<UISprite>();
        // Only let player use the chat if there is no lobby character with a keyboard
        if (!_useInput)
        {

            bool keyboardAvailable = false;

            foreach (var lc in LobbyCharacter.characters)
            {
                if (lc.Local && lc.keyboardPlayer)
                {
                    keyboardAvailable = true;
                    break;
                }
            }

            // If no keyboard is assigned to a lobby character, let the player being spawned use it
            if (!keyboardAvailable)
            {
                // Only the first local player in the players array can get the keyboard, and only
                // if that is the player being initialised.
                foreach (var p in GameSystem.Instance.players)
                {
                    if (p != null && p.IsLocal)
                    {
                        if (p == player)
                        {
                            _useInput = true;
                        }
                        break;
                    }
                }
            }
        }

        sprite.color = player.col;
        int leftOffset = 0;
        int absoluteOffset = 0;
        // With exactly four players, odd-numbered players get a mirrored bubble. The enter icon
        // moves left by its own width and the text moves 20 units left.
        if (GameSystem.Instance.players.Length == 4 && _player.playerNumber % 2 != 0)
        {
            sprite.flip = UISprite.Flip.Horizontally;
            leftOffset = enterSprite.width;
            absoluteOffset = 20;
        }
        _uiLabel.leftAnchor.absolute = _labelLeft - absoluteOffset;
        _uiLabel.rightAnchor.absolute = _labelRight - absoluteOffset;
        enterSprite.leftAnchor.absolute = _enterLeft - leftOffset;
        enterSprite.rightAnchor.absolute = _enterRight - leftOffset;
        if (!_player.IsLocal)
        {
            enterSprite.enabled = false;
            _uiLabel.alignment = NGUIText.Alignment.Center;
        }

        _player.OnColorsChanged += () => sprite.color = player.col;
        StartCoroutine(AdjustWidthDelayed());
    }

    protected void Update()
    {
        if (GameSystem.Instance.state == GameSystem.GameState.Paused
            || ConventionModeOptions.DisableTextChat)
            return;

        if (_player == null)
        {
            if (GameUIManager.Instance != null)
            {
                GameUIManager.Instance.RemoveScreen(_playerGameScreen);
            }
            Destroy(gameObject);
        }

        // Since enter is the player send button, detect keyboard input at the start if the player hits open chat
        if (_playerInput != null && !_useInput && _playerInput.keyboard)
        {
            // A keyboard player who was not given the keyboard in Init claims it by pressing the
            // chat key or Return.
            if (Input.GetKeyDown(KeyboardProfile.Chat) || Input.GetKeyDown(KeyCode.Return))
            {
                _useInput = true;
            }
        }

        // At most one action runs per frame. Return sends only while the input is selected and the
        // bubble is visible; otherwise the chat keys open the chat and Escape cancels it.
        if (_useInput && Input.GetKeyDown(KeyCode.Return) && _uiInput.isSelected && chatSprite.activeSelf)
            OnSubmit();
        else
        if (_useInput && (Input.GetKeyDown(KeyboardProfile.Chat) || Input.GetKeyDown(KeyboardProfile.ChatAlternate)))
            StartCoroutine(OpenChat());
        else
        if (_useInput && Input.GetKeyDown(KeyCode.Escape))
            StartCoroutine(CancelChat());
    }

    private IEnumerator CancelChat()
    {
        yield return null;
        // Cancelling is an empty submit, which restores input and hides the bubble without sending
        // anything.
        _uiInput.value = string.Empty;
        OnSubmit();
    }

    private IEnumerator OpenChat()
    {
        yield return null;
        enterSprite.enabled = true;
        _uiLabel.alignment = NGUIText.Alignment.Left;
        _uiInput.isSelected = true;
        _isTyping = true;
        SetVisible(true);
        // _playerInput is null unless a local human's lobby character owns the player.
        if (_playerInput != null)
            _playerInput.enabled = false;
        Typing = true;
    }

    public void OnSubmit()
    {
        // NGUI symbol markup and trailing line breaks are removed first. An empty result sends
        // nothing and hides the bubble.
        string s = NGUIText.StripSymbols(_uiInput.value);
        s = s.TrimEnd('\r', '\n');
        print("Text submitted= " + s);
        _uiInput.value = string.Empty;
        _uiInput.isSelected = false;
        if (_playerInput != null)
            _playerInput.enabled = true;
        enterSprite.enabled = false;
        _isTyping = false;
        _uiLabel.alignment = NGUIText.Alignment.Center;
        if (!string.IsNullOrEmpty(s))
            _gameChatManager.SubmitMessage(_player, s);
        else
            SetVisible(false);
        Typing = false;
    }
}
