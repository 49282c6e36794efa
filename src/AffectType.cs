/// <summary>
/// Kinds of buff effect; a pawn keeps one buff entry per kind.
/// </summary>
public enum AffectType
{
	None,
	Stealth,
	Piranha,
	Dash,
	Fever,
	Peace,
	Stun,
	Insight,
	SpeedySwim,
	Fear,
	Purify,
}
