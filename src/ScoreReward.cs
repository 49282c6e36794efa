/*
 * A score reward: gold and a list of character rewards, which starts empty.
 */
using System.Collections.Generic;

public class ScoreReward
{
	public int gold;
	public List<CharReward> chars = new List<CharReward>();
}
