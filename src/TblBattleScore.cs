/// <summary>
/// A score threshold row per battle mode, with its gold and character count.
/// </summary>
public class TblBattleScore
{
	public int BattleMode;
	public int ScoreIndex;
	public int Score;
	public int Gold;
	public int CharCount;
}
