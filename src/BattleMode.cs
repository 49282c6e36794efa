public enum BattleMode
{
	First = 1,
	Solo = 2,
	Team = 3,
	Survival = 4,
	// No score rows: the result screens skip the score index for mode 6.
	AI = 6,
}
