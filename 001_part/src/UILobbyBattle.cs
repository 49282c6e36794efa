public class UILobbyBattle : UIBase
{
	public void GoGame(BattleMode mode)
	{
		throw new System.NotImplementedException();
	}
}
