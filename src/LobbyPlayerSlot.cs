/*
 * One player slot in the lobby. It shows the name, level, wins, host and bot icons and a hover
 * frame, and opens PlayerOptions for its lobbyCharacter when clicked while slotted. Two coroutines
 * animate it: a short sideways recoil with a sound as player feedback, and a scale pulse on join
 * that raises the slot's widgets one depth step and lowers them afterwards. EnableHostIcon anchors
 * the host icon to the level badge in lobbies over four players and to the name label otherwise.
 */
using UnityEngine;
using System.Collections;

public class LobbyPlayerSlot : MonoBehaviour {
    public UILabel nameLabel;
    public UILabel invertedLabel;
    public UIButton editProfileButton;
    public UILabel editProfileButtonLabel;
    public UISprite backgroundSprite;
    public UISprite teamSprite;

    public TweenPosition feedbackTween;
    public TweenScale joinedTween;

    public UISprite selectProfileLabel;

    public UISprite hostIcon;
    public UISprite botIcon;
    public UILabel winsLabel;
    public UILabel levelLabel;
    private UISprite _levelLabelBG;

    public UILabel kickVotesLabel;

    public UILabel chatLabel;

    public GameObject hoverFrame;

    public GameObject controllerDisconnected;

    public bool slotted;

    public LobbyCharacter lobbyCharacter;

    public TweenAlpha tutorialAlpha;
    public UILabel tutorialLabel;
    public bool tutorialTextInitialised;

    private bool _isShooting;
    private Vector3 _originalPos;
    private Vector3 _shootPos;
    
    void Awake() {
        // The level label's child sprite is reused for the join depth change and for host icon
        // anchoring.
        _levelLabelBG = levelLabel.GetComponentInChildren<UISprite>();
    }

    void Start() {
        _originalPos = transform.localPosition;
        _shootPos = transform.localPosition;
        // The recoil position is 15 units left of the resting position, so x 100 recoils to 85.
        _shootPos.x -= 15f;
        feedbackTween.from = _originalPos;
        feedbackTween.to = _shootPos;
        hoverFrame.SetActive(false);
    }

    public void TriggerPlayerFeedback() {
        // _isShooting blocks a new recoil until the current one has started reversing.
        if (!_isShooting) {
            StartCoroutine(ShootAnimation());
        }
    }

    public void PlayJoinedAnimation() {   
        StartCoroutine(JoinAnimation());
    }

    IEnumerator JoinAnimation() {
        // Each widget goes up one depth step for the pulse and back down one at the end, so the
        // net change is zero once the coroutine completes.
        backgroundSprite.depth++;
        nameLabel.depth++;
        invertedLabel.depth++;
        editProfileButtonLabel.depth++;
        levelLabel.depth++;
        _levelLabelBG.depth++;
        winsLabel.depth++;

        // One frame passes between raising the depth and starting the tween; the pulse then runs
        // 0.1 s forward and 0.1 s back.
        yield return null;
        joinedTween.PlayForward();
        yield return new WaitForSeconds(0.1f);
        joinedTween.PlayReverse();
        yield return new WaitForSeconds(0.1f);

        backgroundSprite.depth--;
        nameLabel.depth--;
        invertedLabel.depth--;
        editProfileButtonLabel.depth--;
        levelLabel.depth--;
        _levelLabelBG.depth--;
        winsLabel.depth--;
    }

    public void TutorialText() {
        // An empty tutorial text hides the hint; otherwise the label is built from the translated
        // term plus the edit-profile line.
        if (!string.IsNullOrEmpty(lobbyCharacter.tutorialText)) {
            if (!tutorialTextInitialised) {
                string text = I2.Loc.LocalizationManager.GetTermTranslation(lobbyCharacter.tutorialText) + "\n" + I2.Loc.ScriptLocalization.Tutorial_EditProfileToEquip;
                tutorialLabel.text = text;
                tutorialTextInitialised = false;
            }

            // A hint that is already visible is not restarted.
            if (tutorialAlpha.gameObject.activeSelf) {
                return;
            }
            tutorialAlpha.gameObject.SetActive(true);
            tutorialAlpha.ResetToBeginning();
            tutorialAlpha.PlayForward();
        } else {
            if (!tutorialAlpha.gameObject.activeSelf) {
                return;
            }
            tutorialAlpha.gameObject.SetActive(false);
        }
    }

    IEnumerator ShootAnimation() {
        _isShooting = true;
        feedbackTween.PlayForward();
        GetComponent<AudioSource>().Play();
        // The wait uses 0.01 s, and the duration is then set to 0.1 s before the reverse.
        feedbackTween.duration = 0.01f;
        yield return new WaitForSeconds(feedbackTween.duration);
        feedbackTween.duration = 0.1f;
        
        feedbackTween.PlayReverse();
        _isShooting = false;
    }

    public void CustomiseKeyboardProfile() {
        LobbyController.Instance.CustomiseKeyboardProfile();
    }

    public void EnableSelectProfileLabel(bool on, int bottomAnchor = -32) {
        selectProfileLabel.gameObject.SetActive(on);
        selectProfileLabel.bottomAnchor.absolute = bottomAnchor;
    }

    public void OnHover(bool enabled) {
        // The hover frame shows only when a character is in the slot; selection is treated the
        // same as hover.
        hoverFrame.SetActive(enabled && lobbyCharacter != null);
    }

    public void OnSelect(bool enabled) {      
        OnHover(enabled);
    }

    public void OnClick() {
        OpenPlayerOptions();
    }

    public void OpenPlayerOptions() {
        if (lobbyCharacter != null && slotted) {
            PlayerOptions.Instance.Activate(lobbyCharacter);
        }
    }

    public void EnableHostIcon(bool on) {
        // During matchmaking only the party leader shows the icon, whatever value of on was
        // passed.
        if (NetworkManager.IsMatchmaking && lobbyCharacter != null && !lobbyCharacter.mmPartyLeader) {
            on = false;
        }
        hostIcon.enabled = on;
        if (on) {
            if (LobbyController.lobbySize > 4) {
                hostIcon.topAnchor.target = _levelLabelBG.transform;
                hostIcon.bottomAnchor.target = _levelLabelBG.transform;
                hostIcon.leftAnchor.target = _levelLabelBG.transform;
                hostIcon.rightAnchor.target = _levelLabelBG.transform;
            } else {
                hostIcon.topAnchor.target = nameLabel.transform;
                hostIcon.bottomAnchor.target = nameLabel.transform;
                hostIcon.leftAnchor.target = nameLabel.transform;
                hostIcon.rightAnchor.target = nameLabel.transform;
            }
        }

        // Anchors are reset even when the icon is hidden.
        hostIcon.ResetAnchors();
    }
}
