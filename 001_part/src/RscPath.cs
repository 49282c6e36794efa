public enum RscPath
{
	Sound,
}
