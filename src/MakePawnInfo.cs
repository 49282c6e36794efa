/// <summary>
/// A pawn the battle scene still has to make, built from a user record.
/// </summary>
public class MakePawnInfo
{
	public PawnInfo pawnInfo;
	public string sid, nick;
	public UnityEngine.Vector3 pos;
	public float angle;
	public System.Collections.Generic.List<object> buffs;
	public int team;
}
