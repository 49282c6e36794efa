/*
 * Lookups over the battle score rows: a row by mode and score index, the index a score reaches,
 * and the gold for that index.
 */
using System.Collections.Generic;

public class TblReaderBattleScore
{
	public List<TblBattleScore> rows;

	public TblReaderBattleScore(List<TblBattleScore> rows)
	{
		this.rows = rows;
	}

	public TblBattleScore GetTable(int battleMode, int scoreIndex)
	{
		return rows.Find(r => r.BattleMode == battleMode && r.ScoreIndex == scoreIndex);
	}

	// ScoreIndex of the highest row whose Score <= score, 0 if none.
	public int GetIndex(int battleMode, int score)
	{
		// The rows need not be sorted: e.g. thresholds 0, 100 and 300 at indexes 1, 2 and 3 give 2
		// for a score of 150.
		int index = 0;
		foreach (TblBattleScore r in rows)
			if (r.BattleMode == battleMode && r.Score <= score && r.ScoreIndex > index)
				index = r.ScoreIndex;
		return index;
	}

	public int GetGold(int battleMode, int scoreIndex)
	{
		TblBattleScore r = GetTable(battleMode, scoreIndex);
		// A mode and index with no row pay 0 gold.
		return r == null ? 0 : r.Gold;
	}
}
