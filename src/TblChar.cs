/*
 * A character table row; its skill row and display name are looked up through Tm on each access.
 */
using UnityEngine;

public class TblChar
{
	public int Index;
	public string Name;
	public bool Npc;
	public CharRarity Rarity;
	public int OpenIsland;
	public int Tier;
	public string IconName;
	public int SkillIndex;
	public float Speed;

	public TblSkill tblSkill
	{
		// Searched afresh on every read.
		get { return Tm.GetTblSkill(SkillIndex); }
	}

	public string GetCharName()
	{
		return Tm.Text(Name);
	}

	public Color GetColor_CharRarity()
	{
		switch (Rarity)
		{
			case CharRarity.Rare: return new Color(0.3f, 0.6f, 1f, 1f);
			case CharRarity.Epic: return new Color(0.7f, 0.3f, 1f, 1f);
			case CharRarity.Legend: return new Color(1f, 0.6f, 0.1f, 1f);
			// Any rarity without its own colour shows white.
			default: return new Color(1f, 1f, 1f, 1f);
		}
	}
}
