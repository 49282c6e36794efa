/// <summary>
/// Shared constant: a speed factor for the player's lobby pawn.
/// </summary>
public static class GlobalData
{
	public const float LOBBY_PAWN_SPEEDUP_PLAYER = 2f;
}
