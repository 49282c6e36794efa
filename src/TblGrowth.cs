/// <summary>
/// A growth table row holding a camera value.
/// </summary>
public class TblGrowth
{
	public int Index;
	public float Camera;
}
