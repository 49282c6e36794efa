/// <summary>
/// Kinds of message box: Ok and Verify.
/// </summary>
public enum MsgBoxType
{
	Ok,
	Verify,
}
