/// <summary>
/// A reward record with one int field, i.
/// </summary>
public class CharReward
{
	public int i;
}
