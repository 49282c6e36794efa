/// <summary>
/// Four rarity grades of a character, from Normal up to Legend.
/// </summary>
public enum CharRarity
{
	Normal,
	Rare,
	Epic,
	Legend,
}
