/// <summary>
/// A skill table row: its icon, cooldown and buff index.
/// </summary>
public class TblSkill
{
	public int Index;
	public int IsInstall;
	public string IconName;
	public float Cooltime;
	public int Buff;
}
