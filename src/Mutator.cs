/// <summary>
/// Match mutators. Bit n of MutatorManager.MutatorsEnabled (the GameSetting Mutators mask) is the
/// mutator whose value is n, so the order must stay as it is. Kirby is first and Count is one past
/// the last: values 0 to 20 are the seventeen with unlock levels and the four that are always off.
/// Each name is also the I2 term "Menu_Mutator_" + name.
/// </summary>
public enum Mutator
{
	Kirby,
	ReverseShooting,
	Bearpocalypse,
	FreeSwitching,
	FlipGravityJump,
	PlankDolls,
	Matyrdom,
	DangerBears,
	Geddan,
	MassiveForce,
	HyperMode,
	WilhelmScream,
	BabyMode,
	GiantRagdolls,
	LowGravity,
	SlowMode,
	MultiTrackDrifting,
	SlowMoKills,
	IceSkates,
	Ragdolls,
	Australian,
	Count
}
