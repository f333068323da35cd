using UnityEngine;

/// <summary>
/// One row of the voice-chat list; it polls its character's talking mode every frame and asks the
/// list to remove it after 1.5 seconds of being idle.
/// </summary>
public class ChatSlot : MonoBehaviour 
{
	public UILabel playerName;
	public UILabel micLabel;

	public LobbyCharacter lobbyChar;
	/// <summary>
	/// -1 is the sentinel for "no countdown running"; any other value is seconds left before this
	/// slot removes itself from the list.
	/// </summary>
	private float _expiryTimer = -1f;
	
	public void InitUser(LobbyCharacter lobbyCharacter)
    {
		lobbyChar = lobbyCharacter;
		playerName.text = lobbyCharacter.Name;

		SetMicIcon();
		_expiryTimer = -1f;		
	}

	private void SetMicIcon()
    {
		LobbyCharacter.ChatTalkingMode talkMode = lobbyChar.ChatUserTalkingMode;
		if( talkMode == LobbyCharacter.ChatTalkingMode.TalkingOverKinect || talkMode == LobbyCharacter.ChatTalkingMode.TalkingOverHeadset )  
        {
			micLabel.text = "(MIC)";
			_expiryTimer = -1f;
		}
		else if( talkMode == LobbyCharacter.ChatTalkingMode.Muted ) 
        {
			micLabel.text = "(MUTED)";
        }
        else if (talkMode == LobbyCharacter.ChatTalkingMode.MutedTalking)
        {
            micLabel.text = "(MUTEDTALKING)";
        }
        else 
        {
			micLabel.text = string.Empty;
			// Only starts the countdown once, so a user who stays idle is not given a fresh 1.5
			// seconds every frame. Talking again clears it, so the slot is only removed after
			// an unbroken idle period.
			if( _expiryTimer == -1f )
            {
				_expiryTimer = 1.5f;
            }
        }
	}
	
    protected void Update()
    {
        if (_expiryTimer != -1)
        {
            // Unscaled time keeps the countdown running while the game is paused with a zero time
            // scale.
            _expiryTimer -= Time.unscaledDeltaTime;
            if (_expiryTimer < 0)
            {
                ChatSlotList.Instance.RemoveChatUser(this);
            }
        }

        SetMicIcon();
    }
}
