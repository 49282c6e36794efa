/*
 * Keeps tier rows, finds their highest tier once when built, and maps tier points to a tier.
 */
using System.Collections.Generic;

public class TblReaderTier
{
	public List<TblTier> rows;
	public int maxTier;

	public TblReaderTier(List<TblTier> rows)
	{
		this.rows = rows;
		foreach (TblTier r in rows)
			if (r.Tier > maxTier)
				maxTier = r.Tier;
	}

	public TblTier Get(int tier)
	{
		return rows.Find(r => r.Tier == tier);
	}

	// Highest tier whose TierPoint <= tp (0 if none); clamp keeps it within 1..maxTier.
	public int GetTier(int tp, bool clamp)
	{
		int tier = 0;
		// With tiers 1, 2 and 3 at TierPoint 0, 100 and 300, tp 150 gives tier 2, since row order
		// does not matter.
		foreach (TblTier r in rows)
			if (r.TierPoint <= tp && r.Tier > tier)
				tier = r.Tier;
		if (clamp)
			tier = System.Math.Min(System.Math.Max(tier, 1), maxTier);
		return tier;
	}
}
