/// <summary>
/// The game notice from the login answer; it is null when the server sends none.
/// </summary>
public class GameNoticeInfo
{
	public string title;
	public string text;
}
