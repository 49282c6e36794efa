// The quest (AI mode) result: my score and battle gold, the score bonus through SendBonus, then the confirm button.
public class UIBattleResult_Quest : UIBattleResult_Alone_Team
{
	public void QuestInfo()
	{
		ShowRecord();
		Bonus();
	}
}
