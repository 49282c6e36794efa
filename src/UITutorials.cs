// The tutorial screen: Show(text) shows the text.
public class UITutorials : UIBase
{
	public UILabel lblText;

	public override void OnShow(object custom)
	{
		base.OnShow(custom);
		lblText.text = custom as string;
	}
}
