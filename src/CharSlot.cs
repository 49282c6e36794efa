/// <summary>
/// A held character whose table row is looked up by index on every read.
/// </summary>
public class CharSlot
{
	public int index;
	public int level;
	public int count;

	public TblChar tblChar
	{
		get { return Tm.GetTblChar(index); }
	}
}
