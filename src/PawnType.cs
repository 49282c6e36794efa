/// <summary>
/// Who a pawn belongs to; CreatePlayer gives Npc pawns no skill set.
/// </summary>
public enum PawnType
{
	User,
	Npc,
	AI,
}
