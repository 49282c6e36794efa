/// <summary>
/// How the account signs in; None is 0, the value an unset preference gives.
/// </summary>
public enum LoginType
{
	None,
	Guest,
	Google,
	Facebook,
}
