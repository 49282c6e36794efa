/// <summary>
/// Resource folder kinds; Sound is the only entry.
/// </summary>
public enum RscPath
{
	Sound,
}
