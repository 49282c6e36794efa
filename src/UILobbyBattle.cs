public class UILobbyBattle : UIBase
{
	public void GoGame(BattleMode mode)
	{
		// the waiting screen shows the mode until the battle server's enter fills the rest
		GameInfo.ClearBattleInfos();
		GameInfo.battleInfo.battleMode = (int)mode;
		SyriRelNetBase<NetLobby>.Instance.Send_BattleJoin((int)mode);
		TSingleton<UIManager>.Instance.battleWaiting.Show();
	}
}
