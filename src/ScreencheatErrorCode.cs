/// <summary>
/// Online errors, given to NetworkHandler.ResetOnline and shown by
/// NetworkHandler.DisplayScreencheatErrorDelayed (by name in English, by number otherwise).
/// </summary>
public enum ScreencheatErrorCode
{
	LostConnectionToOnlineServers,
	HostMigrationNotYetImplemented,
	FailedToCreateMatchTicket,
	CreatePrivateSessionFailed,
	UserSignedOut,
	PrimaryUserSignedOut,
	KickedFromGame,
	SessionWasFull,
	SessionDoesntExist,
	JoinFailed,
	PrejoinTimedOut,
	AfkKicker
}
