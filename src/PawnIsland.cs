using UnityEngine;

// An island of the lobby map (tagged "Island", on the ground layer): open once the account's level reaches its number.
public class PawnIsland : MonoBehaviour
{
	public int island = 1;
	public PawnIslandFsmState? currentState;

	public void RefreshState()
	{
		currentState = GameInfo.account.level >= island ? PawnIslandFsmState.Open : PawnIslandFsmState.Lock;
	}
}
