public class UserInfoRecord
{
	public string _id;
	public PawnType pawnType;
	public int score;
	public int team;
	public int weight;
}
