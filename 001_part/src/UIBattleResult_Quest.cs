using UnityEngine;

// The quest (AI mode) result: my score and battle gold, the score bonus through SendBonus, then the confirm button.
public class UIBattleResult_Quest : UIBattleResultBase
{
	public UILabel lblScore;
	public UILabel lblGold;
	public UILabel lblBonusGold;
	public GameObject btnConfirm;

	public void QuestInfo()
	{
		Init();
		gameObject.SetActive(true);
		btnConfirm.SetActive(false);
		lblScore.text = myRecord.score.ToString("#,##0");
		lblGold.text = battleReward.gold.ToString("#,##0");
		SendBonus(scoreIndex, () =>
		{
			lblBonusGold.text = "+ " + bonusGold.ToString("#,##0");
			btnConfirm.SetActive(true);
		});
	}
}
