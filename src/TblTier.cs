/// <summary>
/// A tier row with its tier point value and image name.
/// </summary>
public class TblTier
{
	public int Tier;
	public int TierPoint;
	public string TierImage;
}
