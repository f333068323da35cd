/*
 * Builds the create-room option list with one setting, the player count, which cycles the shared
 * OnlineMenu.lobbySize between 2 and 8.
 */
using UnityEngine;
using I2.Loc;

public class OnlineOptionsList : OptionsList
{
    public UIToggle friendsOnly;

    protected override void Awake()
    {
        base.Awake();
    }

    public void InitButtons()
    {
        if(HasSlots()) ClearAll();

        transform.parent.GetComponent<UIWidget>().height = 585;
        AddSetting(ScriptLocalization.Menu_Lobby_Online_PlayerCount, IncrementLobbySize, () => OnlineMenu.lobbySize.ToString());
    }

    private void IncrementLobbySize(int i)
    {
        OnlineMenu.lobbySize += i;
        // Wraps around: stepping down from 2 gives 8, and stepping up from 8 gives 2.
        if(OnlineMenu.lobbySize < 2) OnlineMenu.lobbySize = 8;
        else if(OnlineMenu.lobbySize > 8) OnlineMenu.lobbySize = 2;
    }


}
