/// <summary>
/// A buff table row: its effect kind, visuals, one parameter and a duration in seconds.
/// </summary>
public class TblBuff
{
	public int Index;
	public AffectType AffectType;
	public string IconName;
	public string Sound;
	public string Slot1;
	public string Effect1;
	public float Param1;
	public float Duration;
}
