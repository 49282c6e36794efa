// A pawn's values that buffs, triggers and the growth row change.
public class PawnParameterBox
{
	public float runSpeedRate;
	public TblGrowth tblGrowth;
	public float scale = 1f;
	public float dashSpeed;
	public bool dash;
	public bool fever;
}
