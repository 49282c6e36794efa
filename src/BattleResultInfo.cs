/// <summary>
/// The result answer sets gotResult; entering a battle resets the whole record.
/// </summary>
public class BattleResultInfo
{
	public bool gotResult;
	public BattleReward battleReward;
	public BattleResult battleResult;
	public StageClearReward stageClearReward;
	public ScoreReward ScoreReward;
}
