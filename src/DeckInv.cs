using System.Collections.Generic;

/// <summary>
/// Decks are lists of character indexes; the player plays decks[0][0].
/// </summary>
public class DeckInv
{
	public List<List<int>> decks = new List<List<int>>();
}
