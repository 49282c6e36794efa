/*
 * Plays the survival result screen. SetInfo loads the base data, hides each panel and scales it to
 * zero, takes the bonus gold and reward characters from the score reward, then starts
 * Survival_Enter through callback. The coroutine fills the score and gold labels and shows one
 * star per score index. It then pops in the play time and gold panels and slides in the bonus
 * gold. Last it shows any chest, the bonus character and the confirm button.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class UIBattleResult_Survival : UIBattleResultBase {
    public GameObject objChest;
    public UISprite sprChestOpen;
    public UISprite sprChestClose;
    public UISprite sprChestBody;
    public UILabel lblTier;
    public GameObject obj_bonusChar;
    public UISprite sprIcon;
    public UISprite sprIconEdge;
    public UILabel lblCharCount;
	
	public GameObject objStar;
	public GameObject objGold;
	public UILabel lblGold;
	public UILabel lblBonusGold;
	public GameObject objPlayTime;
	public UILabel lblPlayTime;
    public GameObject objKillCount;
    public UILabel lblKillCount;
	public GameObject objWeight;
	public UILabel lblWeight;

	public GameObject btnConfirm;

    public void SetInfo() {
		Init();
        // With no users there is nothing to show, so only the confirm button appears.
        if (UserInfo.Count == 0) {
            btnConfirm.SetActive(true);
            return;
        }
		ObjActive();
        btnConfirm.gameObject.SetActive(false);

        // A list that holds -1 marks that there is no reward character; Survival_Enter checks
        // rewardChars[0] against it.
        if (rewardChars == null) {
            rewardChars = new List<int>();
            rewardChars.Add(-1);
        }

        if (scoreReward != null) {
            bonusGold = scoreReward.gold;
            // An empty chars list leaves rewardChars as it was.
            if (scoreReward.chars.Count > 0) {
                rewardChars.Clear();
                for (int i = 0; i < scoreReward.chars.Count; i++) {
                    rewardChars.Add(scoreReward.chars[i].i);
                }
            }
        } else {
            bonusGold = 0;
        }

        callback();
	}

	IEnumerator Survival_Enter() {
		// The score is the kill count times 100 plus sw. For example, kc 3 and sw 45 give 345, and
		// 12 and 34 give 1,234 after formatting.
		int iScore = battleReward.kc * 100 + battleReward.sw;
		lblPlayTime.text = iScore.ToString("#,##0");
		lblGold.text =  battleReward.gold.ToString();

        if (rewardChars != null && rewardChars[0] != -1) {
            CharSlot charSlot = GameInfo.account.charInv.GetCharSlot(rewardChars[0]);
            sprIcon.spriteName = charSlot.tblChar.IconName;
            lblCharCount.text = "x" + GetTblBattleScore(scoreIndex).CharCount;
        }

		yield return new WaitForSeconds( 0.3f );
		if( scoreIndex != 0 )
		{
			objStar.SetActive(true);
			// Turns on the first scoreIndex children of objStar, half a second apart.
			for(int i = 0; i < scoreIndex; i++)
			{
				objStar.transform.GetChild(i).gameObject.SetActive(true);
				yield return new WaitForSeconds( 0.5f );
			}
		}
		lblBonusGold.text = "+ " + bonusGold.ToString("#,##0");

		yield return new WaitForSeconds( 0.4f );
		objPlayTime.SetActive(true);
		// Grows from zero, the scale set in ObjActive, to 1.3 in 0.2 seconds, then settles back to
		// 1.
		objPlayTime.transform.DOScale( Vector3.one * 1.3f, 0.2f).OnComplete(()=> {
			objPlayTime.transform.DOScale(Vector3.one, 0.3f);
		});
		yield return new WaitForSeconds( 0.4f );
		objGold.SetActive(true);
		objGold.transform.DOScale( Vector3.one * 1.3f, 0.2f).OnComplete(()=> {
			objGold.transform.DOScale(Vector3.one, 0.3f).OnComplete(()=> {
				// The bonus label slides from x 900 to x 148, but only when there is bonus gold.
				if(bonusGold > 0)
				{
					lblBonusGold.gameObject.SetActive(true);
					lblBonusGold.transform.DOLocalMoveX(148f, 0.3f);
				}
            });
		});

        yield return new WaitForSeconds(0.4f);
        if (GameInfo.account.SurvivalChestReward != null) {
            objChest.SetActive(true);
            TblItem tblChest = Tm.GetTblItem(GameInfo.account.SurvivalChestIndex);
            if (tblChest != null) {
                sprChestOpen.spriteName = tblChest.OpenIcon;
                sprChestClose.spriteName = tblChest.CloseIcon;
                sprChestBody.spriteName = tblChest.BodyIcon;
                GameInfo.battleInfo.QuestOrder = 0;
                lblTier.text = GameInfo.account.tier + Tm.Text("T_UI_COMMON_GRADE", false);
            }
			yield return new WaitForSeconds( 0.4f );
        }

        // Without a reward character, the button shows at once and the coroutine ends.
        if (rewardChars != null && rewardChars[0] != -1) {
            obj_bonusChar.SetActive(true);
        } else {
            btnConfirm.gameObject.SetActive(true);
            yield break;
        }
		yield return new WaitForSeconds( 0.3f );
		btnConfirm.gameObject.SetActive(true);
	}

	void callback() {
		StartCoroutine( Survival_Enter() );
	}
	
	void ObjActive() {
		// Hides each animated part and shrinks it to zero, so the DOScale pops in Survival_Enter
		// start from nothing.
		gameObject.SetActive( true );
        obj_bonusChar.SetActive(false);

        objStar.gameObject.SetActive(false);
        objChest.SetActive(false);
		objPlayTime.SetActive(false);
		objPlayTime.transform.localScale = Vector3.zero;
		objGold.SetActive( false );
		objGold.transform.localScale = Vector3.zero;
		objWeight.SetActive(false);
		objWeight.transform.localScale = Vector3.zero;
		objKillCount.SetActive(false);
		objKillCount.transform.localScale = Vector3.zero;
		lblBonusGold.gameObject.SetActive(false);
		lblBonusGold.transform.localPosition = new Vector3(900f, 0f, 0f);
		btnConfirm.gameObject.SetActive( false );
	}
}
