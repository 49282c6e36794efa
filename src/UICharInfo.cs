/// <summary>
/// Shows a character's name and its owned level, 0 when the account lacks the character, then opens
/// the character info screen; exiting hides that screen.
/// </summary>
public class UICharInfo : UIBase
{
	public int charIndex;
	public UILabel lblName;
	public UILabel lblLevel;

	public void SetInfo(int charIndex, bool own)
	{
		this.charIndex = charIndex;
		CharSlot slot = GameInfo.account.charInv.GetCharSlot(charIndex);
		lblName.text = Tm.GetTblChar(charIndex).GetCharName();
		lblLevel.text = slot == null ? "0" : slot.level.ToString();
		TSingleton<UIManager>.Instance.charInfo.Show();
	}

	public void OnButton_Exit()
	{
		TSingleton<UIManager>.Instance.charInfo.Hide();
	}
}
