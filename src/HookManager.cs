/*
 * Singleton loads the HookManager asset from Resources on first use and caches it; a null result
 * is tried again on the next access.
 */
using UnityEngine;


public class HookManager : MonoBehaviour
{
    public LobbyController lobbyController;
    
    private static HookManager _singleton;

	public static HookManager Singleton
	{
		get
		{
			if(_singleton == null)
			{                
                    _singleton = Resources.Load<HookManager>("HookManager");
			}
			return _singleton;
		}
	}
}
