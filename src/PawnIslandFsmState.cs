/// <summary>
/// An island's state: Lock until the account level reaches the island's number, then Open.
/// </summary>
public enum PawnIslandFsmState
{
	Lock,
	Open,
}
