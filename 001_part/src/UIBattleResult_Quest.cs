public class UIBattleResult_Quest : UIBattleResultBase
{
	public void QuestInfo()
	{
		throw new System.NotImplementedException();
	}
}
