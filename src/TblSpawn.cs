/// <summary>
/// A spawn row: an NPC id to spawn in one battle mode.
/// </summary>
public class TblSpawn
{
	public int BattleMode;
	public int NpcID;
}
