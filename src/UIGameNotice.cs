// The game notice screen: Show(GameNoticeInfo) shows its title and text; OnButton_Exit closes it.
public class UIGameNotice : UIBase
{
	public UILabel lblTitle;
	public UILabel lblText;

	public override void OnShow(object custom)
	{
		base.OnShow(custom);
		GameNoticeInfo info = (GameNoticeInfo)custom;
		lblTitle.text = info.title;
		lblText.text = info.text;
	}

	public void OnButton_Exit()
	{
		TSingleton<UIManager>.Instance.gmNotice.Hide();
	}
}
