/// <summary>
/// Result kinds: solo, tutorial, team, AI and survival battles.
/// </summary>
public enum BattleResultType
{
	Solo,
	Tutorial,
	Team,
	AI,
	Survival,
}
