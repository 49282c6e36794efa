/// <summary>
/// A battle mode table row; its name and description are text keys resolved through Tm.Text.
/// </summary>
public class TblBattleMode
{
	public int Index;
	public string Name;
	public string Desc;
	public string BGM;
	public string Resource;
	public BattleResultType BattleResultType;
	public string TexWaitingBack;

	public string GetName()
	{
		return Tm.Text(Name);
	}

	public string GetDesc()
	{
		return Tm.Text(Desc);
	}
}
