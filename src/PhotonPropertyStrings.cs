/// <summary>
/// Keys of the Photon room custom properties (RoomSetting.PhotonValues). The room list reads the
/// same keys from each room.
/// </summary>
public static class PhotonPropertyStrings
{
	public const string GameMode = "g";
	public const string FriendsOnly = "f";
	public const string Started = "s";
	public const string PlayersNotSpectating = "p";
	public const string HumanPlayersNotSpectating = "hp";
	public const string Map = "m";
	public const string Password = "pw";
	public const string RandomModeMask = "pm";
	public const string RandomMapMask = "rm";
	public const string BotCount = "bc";
	public const string TeamMode = "t";
}
