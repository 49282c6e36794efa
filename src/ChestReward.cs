/*
 * Holds one chest's gold, rubies, character rewards, rubies spent and end time.
 */
using UnityEngine;

public class ChestReward
{
    public int gold;
    public int ruby;
    public System.Collections.Generic.List<CharReward> chars;
    public int rubyUsed;
    public System.DateTime endTime;
};
