/*
 * Captures a character slot's table row, its skill and its level; skillIndex needs a non-null
 * skill.
 */
using System;

public class SkillInfo
{
    public TblChar tblChar;
    public TblSkill tblSkill;
    public int level;

    public SkillInfo(CharSlot charSlot)
    {
        tblChar = charSlot.tblChar;
        tblSkill = tblChar.tblSkill;
        level = charSlot.level;
    }

    public int skillIndex
    {
        get { return tblSkill.Index; }
    }
}
