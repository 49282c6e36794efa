// what the lobby's login answer gives the loader
public class AccountLoginResult
{
	public string accountId;
	public bool created;
	public LoginType loginType;
}
