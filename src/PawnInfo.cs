/// <summary>
/// Which kind of pawn to make and the character index that picks its table row and prefab.
/// </summary>
public class PawnInfo
{
	public PawnType pawnType;
	public int charIndex;
}
