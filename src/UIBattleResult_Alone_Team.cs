using UnityEngine;

// Solo and tutorial results (with the best other user's score) and team results (win, lose or draw by the teams'
// weights): my score and battle gold, then the score bonus through SendBonus, then the confirm button.
public class UIBattleResult_Alone_Team : UIBattleResultBase
{
	public UILabel lblScore;
	public UILabel lblGold;
	public UILabel lblBonusGold;
	public UILabel lblResult;
	public GameObject btnConfirm;

	public void AloneInfo()
	{
		ShowRecord();
		SetYourRecord();
		lblResult.text = yourRecord.score.ToString("#,##0");
		Bonus();
	}

	public void TeamInfo()
	{
		ShowRecord();
		int mine = 0, other = 0;
		foreach (UserInfoRecord r in UserInfo)
			if (r.team == myRecord.team) mine += r.weight; else other += r.weight;
		lblResult.text = Tm.Text(GetTeamResult() == 1 ? "T_UI_RESULT_DRAW" : mine > other ? "T_UI_RESULT_WIN" : "T_UI_RESULT_LOSE");
		Bonus();
	}

	protected void ShowRecord()
	{
		Init();
		gameObject.SetActive(true);
		btnConfirm.SetActive(false);
		lblScore.text = myRecord.score.ToString("#,##0");
		lblGold.text = battleReward.gold.ToString("#,##0");
	}

	protected void Bonus()
	{
		SendBonus(scoreIndex, () =>
		{
			lblBonusGold.text = "+ " + bonusGold.ToString("#,##0");
			btnConfirm.SetActive(true);
		});
	}
}
