/// <summary>
/// A character level's row, giving its skill cooldown decrease.
/// </summary>
public class TblCharLevelValue
{
	public int Level;
	public float SkillCooltimeDec;
}
