/// <summary>
/// Values of the int LobbyController.partyMode as PlayerMessageDisplay reads them. NoPoints is 0:
/// party mode off, the same as LobbyController.PartyMode.Off.
/// </summary>
public static class PartyMode
{
	public const int NoPoints = LobbyController.PartyMode.Off;
}
