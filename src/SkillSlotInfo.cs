/*
 * One skill slot: the skill table row it holds and the server time its cooldown ends. The
 * remaining cooldown is derived from coolEndTime through the server clock.
 */
using System;

public class SkillSlotInfo
{
    public SkillSlotInfo(int slotIndex)
    {
        this.slotIndex = slotIndex;
    }

    public int slotIndex { get; protected set; }
    public TblSkill tblSkill { get; protected set; }

    public DateTime coolEndTime { get; set; }

    public int skillIndex
    {
        // Requires a skill to have been set.
        get { return tblSkill.Index; }
    }

    /// <summary>
    /// 스킬의 인덱스를 Slot에 설정
    /// </summary>
    public void SetSkill(int skillIndex)
    {
        // Index 0 leaves the current skill unchanged.
        if (skillIndex == 0) return;

        tblSkill = Tm.GetTblSkill(skillIndex);
    }

    /// <summary>
    /// 스킬이 시전된 시간! 를 저장
    /// </summary>
    public void SetCooltime(DateTime endTime)
    {
        coolEndTime = endTime;
    }

    /// <summary>
    /// 현재 남아있는 쿨타임
    /// </summary>
    public float GetCooltime()
    {
        return GameInfo.server.CalcPeriod(coolEndTime);
    }

    /// <summary>
    /// 쿨타임 계산
    /// </summary>
    public bool IsCooling()
    {
        float cooltime = GameInfo.server.CalcPeriod(coolEndTime);
        return cooltime > 0;
    }

    public void BeginCooltime(Pawn owner)
    {
        // End time = now + (Cooltime − SkillCooltimeDec) seconds; for example, 10 − 2 gives 8000
        // ms after ServerNow.
        coolEndTime = GameInfo.server.ServerNow.AddMilliseconds((tblSkill.Cooltime - owner.tblCharLevelValue.SkillCooltimeDec) * 1000.0f);
    }

}
