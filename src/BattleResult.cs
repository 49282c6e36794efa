/// <summary>
/// An empty result holder that the battle's result answer creates beside its reward.
/// </summary>
public class BattleResult
{
}
