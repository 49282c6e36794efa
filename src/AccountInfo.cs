/// <summary>
/// Account state that the lobby's login answer fills by JSON conversion; a battle's score reward
/// adds to its gold.
/// </summary>
public class AccountInfo
{
	public string _id;
	public string nick;
	public int gold;
	public int tp;
	public int tpMax;
	public int tier;
	public int tierMax;
	public int level;
	public CharInv charInv = new CharInv();
	public DeckInv deckInv = new DeckInv();
	public ChestReward SurvivalChestReward;
	public int SurvivalChestIndex;
}
