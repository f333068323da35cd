/// <summary>
/// Bot skill. Easy, Medium and Hard are 0, 1 and 2: the room's BotDifficulty int, the bot options
/// list and the (int) formulas of the bots use those numbers. Dreamcrusher lies past what the
/// options list reaches. UseDefault means a bot has no difficulty of its own and takes the room's.
/// The name also makes the sprite "bot" + name.
/// </summary>
public enum AIDifficulty
{
	UseDefault = -1,
	Easy = 0,
	Medium = 1,
	Hard = 2,
	Dreamcrusher = 3
}
