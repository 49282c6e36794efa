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
}
