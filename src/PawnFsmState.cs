/// <summary>
/// Pawn behaviour states; PawnFsm starts in Idle, plays Spawn, and leaves Move when the pawn
/// arrives.
/// </summary>
public enum PawnFsmState
{
	Spawn,
	Idle,
	Move,
	Peace,
	Fear,
	Dead,
}
