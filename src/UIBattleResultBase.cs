/*
 * Base class for battle result screens. Init copies the battle users and reward data from
 * GameInfo, resets the bonus gold and score index, and finds the local player's record. Subclasses
 * use scoreIndex to look up the score table, SendBonus to grant gold and characters, and
 * GetTeamResult to compare team weights. Init must run first, because every other method reads
 * UserInfo.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIBattleResultBase : MonoBehaviour {
    protected List<UserInfoRecord> UserInfo;
    protected BattleReward battleReward;
    protected BattleResult battleResult;
    protected StageClearReward stageClearReward;
    protected ScoreReward scoreReward;

    protected int bonusGold;
    protected List<int> rewardChars;

    protected UserInfoRecord myRecord;
    protected UserInfoRecord yourRecord;
    protected int scoreIndex;

    public void Init() {
        UserInfo = GameInfo.battleInfo.userInfos;
        battleReward = GameInfo.battleResultInfo.battleReward;
        battleResult = GameInfo.battleResultInfo.battleResult;
        stageClearReward = GameInfo.battleResultInfo.stageClearReward;
        scoreReward = GameInfo.battleResultInfo.ScoreReward;

        bonusGold = 0;
        scoreIndex = 0;
        SetMyRecord();
    }

    /// <summary>
    /// Returns the score row for scoreIndex only when the current account appears in UserInfo;
    /// otherwise it returns null.
    /// </summary>
    public TblBattleScore GetTblBattleScore(int scoreIndex) {
        TblBattleScore tblBattleScore = null;
        for (int i = 0; i < UserInfo.Count; i++) {
            if (GameInfo.account._id == UserInfo[i]._id) {
                tblBattleScore = Tm.tblReaderBattleScore.GetTable(GameInfo.battleInfo.battleMode, scoreIndex);
                break;
            }
        }
        return tblBattleScore;
    }

    public void SetMyRecord() {
        if (UserInfo.Count == 0)
            return;

        int index = 0;
        // The last user record with the account's id wins. If nothing matches, the first record is
        // used.
        for (int i = 0; i < UserInfo.Count; i++)
            if (UserInfo[i].pawnType == PawnType.User && UserInfo[i]._id == GameInfo.account._id)
                index = i;

        myRecord = UserInfo[index];

        // For the AI battle mode, scoreIndex stays 0.
        if (GameInfo.battleInfo.battleMode != (int)BattleMode.AI)
            scoreIndex = Tm.tblReaderBattleScore.GetIndex(GameInfo.battleInfo.battleMode, myRecord.score);
    }

    public void SetYourRecord() {
        int index = 0;
        // Takes the last user record with a different id, and falls back to the first record when
        // there is none.
        for (int j = 0; j < UserInfo.Count; j++)
            if (UserInfo[j].pawnType == PawnType.User && UserInfo[j]._id != GameInfo.account._id)
                index = j;

        yourRecord = UserInfo[index];
    }

    /// <summary>
    /// When a score row exists, adds its gold to the account locally, draws random reward
    /// characters for the player's tier and sends both. Otherwise the callback runs at once, so the
    /// caller continues either way.
    /// </summary>
    public void SendBonus(int scoreIndex, System.Action callback) {
        TblBattleScore tblBattleScore = GetTblBattleScore(scoreIndex);
        if (tblBattleScore != null) {
            bonusGold = Tm.tblReaderBattleScore.GetGold(GameInfo.battleInfo.battleMode, tblBattleScore.ScoreIndex);
            GameInfo.account.gold += bonusGold;
            rewardChars = Tm.tblReaderChar.GetGradeRandomCharIndex(GameInfo.account.tier, tblBattleScore);
            SyriRelNetBase<NetLobby>.Instance.Send_ScoreReward(scoreIndex, bonusGold, rewardChars, callback);
        } else
            callback();
    }
    
    

    public int GetTeamResult() {
        int iWeight1 = 0;
        int iWeight2 = 0;
        for (int i = 0; i < UserInfo.Count; i++) {
            if (UserInfo[i].team == 1) {
                iWeight1 += UserInfo[i].weight;
            }
            else if (UserInfo[i].team == 2) {
                iWeight2 += UserInfo[i].weight;
            }
        }
        // Returns 1 only when the total weights of team 1 and team 2 are equal, for example 3+4
        // against 7. Teams other than 1 and 2 are ignored.
        if (iWeight2 == iWeight1)
            return 1;
        return 0;
    }
}
