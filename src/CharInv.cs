using System.Collections.Generic;

public class CharInv
{
	public Dictionary<int, CharSlot> slots = new Dictionary<int, CharSlot>();

	public CharSlot GetCharSlot(int charIndex)
	{
		CharSlot slot;
		slots.TryGetValue(charIndex, out slot);
		return slot;
	}

	// slots the server sent, in place of the held ones; a character the account did not hold is marked new (a lobby pawn)
	public void SetSlots(List<CharSlot> received)
	{
		foreach (CharSlot slot in received)
		{
			if (!slots.ContainsKey(slot.index))
				LocalInfo.SetNewChar(slot.index, true);
			slots[slot.index] = slot;
		}
	}
}
