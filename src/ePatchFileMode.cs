/// <summary>
/// States of a patch file: new, modified, deleted, or INVALID.
/// </summary>
public enum ePatchFileMode
{
	INVALID,
	NEW,
	MODIFY,
	DELETE,
}
