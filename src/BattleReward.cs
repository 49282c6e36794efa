/// <summary>
/// A battle's reward, read from the third element of the result answer.
/// </summary>
public class BattleReward
{
	public int gold;
	public int tp;
	public int kc;
	public int sw;
}
