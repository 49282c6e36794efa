/// <summary>
/// An item table row with its open, closed and body icon names.
/// </summary>
public class TblItem
{
	public int Index;
	public string OpenIcon;
	public string CloseIcon;
	public string BodyIcon;
}
