using System.Collections.Generic;

// A battle's user: the score row's fields, and who enters where (sid, nick, character, packet position, angle)
public class UserInfoRecord
{
	public string _id, sid, nick;
	public PawnType pawnType;
	public int score;
	public int team;
	public int weight;
	public int charIndex;
	public List<object> pos;
	public float angle;
}
