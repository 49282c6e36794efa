/*
 * Looks up character rows by index and draws random player characters; Get returns null when no
 * row has the index.
 */
using System.Collections.Generic;

public class TblReaderChar
{
	public List<TblChar> rows;

	public TblReaderChar(List<TblChar> rows)
	{
		this.rows = rows;
	}

	public TblChar Get(int index)
	{
		return rows.Find(r => r.Index == index);
	}

	public List<TblChar> GetPlayerList()
	{
		return rows.FindAll(r => !r.Npc);
	}

	// CharCount picks, with repeats, among player characters unlocked by a tier up to tier.
	public List<int> GetGradeRandomCharIndex(int tier, TblBattleScore tblBattleScore)
	{
		List<TblChar> pool = rows.FindAll(r => !r.Npc && r.OpenIsland == 0 && r.Tier <= tier);
		List<int> chars = new List<int>();
		// An empty pool ends the loop at once and returns an empty list; each draw takes an index
		// from 0 to Count-1 and removes nothing.
		for (int i = 0; i < tblBattleScore.CharCount && pool.Count > 0; i++)
			chars.Add(pool[UnityEngine.Random.Range(0, pool.Count)].Index);
		return chars;
	}
}
