/*
 * Holds skill state: a SkillInfo per character keyed by skill index and by character index,
 * ordered skill slots with cooldowns, boss skill indices and an unlock list. InitForLobby rebuilds
 * it for a single character with one slot, and the boss PushSkill overload appends further slots.
 * Slots are looked up by position or by the skill they currently hold.
 */
using System;
using System.Collections.Generic;

public class SkillSet
{
    public int curCharIndex { get; set; }
    public Dictionary<int, SkillInfo> skills { get; protected set; }
    public Dictionary<int, SkillInfo> skillsByCharIndex { get; protected set; }
    public List<int> bossSkills { get; protected set; }
    public List<SkillSlotInfo> slots { get; protected set; }
    public List<int> unlocks { get; protected set; }

    public SkillSet()
    {
        skills = new Dictionary<int, SkillInfo>();
        skillsByCharIndex = new Dictionary<int, SkillInfo>();
        bossSkills = new List<int>();
        slots = new List<SkillSlotInfo>();
        unlocks = new List<int>();
    }

    /// <summary>
    /// bossSkills is not cleared here, so its entries remain across resets.
    /// </summary>
    public void Reset()
    {
        curCharIndex = 0;
        skills.Clear();
        skillsByCharIndex.Clear();
        slots.Clear();
        unlocks.Clear();
    }

    public void InitForLobby(CharSlot charSlot)
    {
        Reset();

        if (charSlot == null) return;

        curCharIndex = charSlot.index;

        SkillSlotInfo slotInfo = new SkillSlotInfo(0);
		
        slots.Add(slotInfo);
		
        PushSkill(charSlot);

        // Slot 0 gets the character's skill with a cooldown ending now, so it starts ready.
        SetSkillSlotInfo(0, charSlot.tblChar.SkillIndex, GameInfo.server.ServerNow);


    }

	public void RefreshUnlocks(List<int> deck) 
	{
		unlocks.Clear ();
		unlocks.AddRange (deck);
    }

    public SkillSlotInfo GetSkillSlotInfo(int index)
    {
        if (index < 0) return null;
        if (index >= slots.Count) return null;

        return slots[index];
    }

    public SkillSlotInfo GetSkillSlotInfoBySkill(int skillIndex)
    {
        if (skillIndex < 0) return null;

        // Returns null when no slot holds the skill; a slot with no skill set is passed over.
        return slots.Find(v => v.tblSkill != null && v.skillIndex == skillIndex);
    }

    public void PushSkill(CharSlot charSlot)
    {
        if (charSlot == null)
            return;

        // Characters with a skill index of 0 or less are not recorded, and GetCurrentCharLevel
        // then returns 1. Dictionary.Add throws if the skill or character index is already
        // present.
        if (charSlot.tblChar.SkillIndex <= 0)
            return;

        SkillInfo skillInfo = new SkillInfo(charSlot);
        skills.Add(skillInfo.skillIndex, skillInfo);
        skillsByCharIndex.Add(charSlot.index, skillInfo);
    }

    /// <summary>
    /// The slot is appended at the end whatever index slotInfo carries, so callers keep the two in
    /// step.
    /// </summary>
    public void PushSkill(int skillIndex, SkillSlotInfo slotInfo)
    {
        bossSkills.Add(skillIndex);

        slots.Add(slotInfo);
    }

    public void SetSkillSlotInfo(int slotIndex, SkillSlotInfo info)
    {
        SetSkillSlotInfo(slotIndex, info.skillIndex, info.coolEndTime);
    }

    public void SetSkillSlotInfo(int slotIndex, int skillIndex, DateTime endTime)
    {
        if (slotIndex < 0) return;

        if (slotIndex >= slots.Count) return;

        slots[slotIndex].SetSkill(skillIndex);
        slots[slotIndex].SetCooltime(endTime);
    }

    /// <summary>
    /// 스킬의 진화 처리
    /// </summary>
    /// <param name="currentSkill">현재 스킬의 인덱스</param>
    /// <param name="nextSkill">진화할 스킬 인덱스</param>
    /// <param name="endTime">스킬 발동 시간</param>
    public SkillSlotInfo SetNextSkill(int currentSkill, int nextSkill, DateTime endTime)
    {
        // currentSkill must be held by some slot; otherwise si is null.
        SkillSlotInfo si = GetSkillSlotInfoBySkill(currentSkill);
        si.SetSkill(nextSkill);
        si.SetCooltime(endTime);

        return si;
    }

    public int GetCurrentCharLevel()
    {
        SkillInfo skillInfo = null;
        
        if (skillsByCharIndex.TryGetValue(curCharIndex, out skillInfo))
        {
            return skillInfo.level;
        }

        return 1;
    }
}
