/// <summary>
/// A battle waits until the start message sets it to Running.
/// </summary>
public enum BattleState
{
	Waiting,
	Running,
}
