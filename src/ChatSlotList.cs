/*
 * Keeps a singleton list of on-screen chat slots, one per lobby character, stacked upward under
 * this object. The first AddChatUser builds the list from every character already in the chat
 * system. Later adds skip characters that already have a slot. Slots take themselves out through
 * RemoveChatUser, and Disable hides the panel and destroys all slots.
 */
using UnityEngine;
using System.Collections.Generic;


public class ChatSlotList : MonoBehaviour 
{

	public static ChatSlotList Instance;
	public bool Active = false;
	
	public GameObject chatSlotPrefab;
	private List<ChatSlot> _chatSlots;

	protected void Awake()
	{
		// Active is set true first so that the guard in Disable passes and the panel starts
		// hidden.
		Instance = this;
		Active = true;
		Disable();
	}

	public void Enable()
	{

	}
	
	public void Disable()
	{
        if (Active)
        {
            Active = false;
            gameObject.SetActive(false);
            if (_chatSlots != null)
            {
                foreach (ChatSlot c in _chatSlots)
                {
                    Destroy(c.gameObject);
                }
                _chatSlots.Clear();
            }
        }
	}

	private void InitList()
	{
		if(_chatSlots != null) _chatSlots.Clear();

		_chatSlots = new List<ChatSlot>();

		if(LobbyCharacter.characters != null)
        {
            foreach (LobbyCharacter lobbyCharacter in LobbyCharacter.characters)
            {
				// This call does not loop back into InitList, since _chatSlots is already non-null
				// here. A character passed to the outer AddChatUser that is in chat gets its slot
				// here and is then found as a duplicate.
				if(lobbyCharacter.ChatUserTalkingMode != LobbyCharacter.ChatTalkingMode.None && lobbyCharacter.ChatUserTalkingMode != LobbyCharacter.ChatTalkingMode.NotInChatSystem)
                 	AddChatUser(lobbyCharacter);
            }
        }
	}
	
	public void AddChatUser(LobbyCharacter lobbyChar)
	{
		if(_chatSlots == null)
        {
			InitList();
        }

		foreach(ChatSlot c in _chatSlots)
        {
			if(c.lobbyChar == lobbyChar)
            {
				return;
            }
        }

		ChatSlot slot = ((GameObject)Instantiate(chatSlotPrefab, Vector3.zero, Quaternion.identity)).GetComponent<ChatSlot>();
		slot.InitUser(lobbyChar);
		slot.transform.parent = transform;
		slot.transform.localScale = Vector3.one;
		_chatSlots.Add(slot);

		SetSlotPositions();
	}
	
	public void RemoveChatUser(ChatSlot slot)
    {
		_chatSlots.Remove(slot);
		Destroy(slot.gameObject);
		SetSlotPositions();
	}	
	
	private void SetSlotPositions()
    {
		int slotCount = 0;
		foreach( ChatSlot c in _chatSlots)
        {
			// Slots are spaced 40 units apart in list order, so the third slot sits at y = 80, and
			// a removal closes the gap.
			c.GetComponent<UIWidget>().transform.localPosition = Vector3.up * 40f * slotCount++;
        }
	}
}
