public class UIBattleResult_Alone_Team : UIBattleResultBase
{
	public void AloneInfo()
	{
		throw new System.NotImplementedException();
	}

	public void TeamInfo()
	{
		throw new System.NotImplementedException();
	}
}
