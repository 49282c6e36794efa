/// <summary>
/// Kinds of sonar mark; First equals Ally, the lowest value.
/// </summary>
public enum SonarType
{
	Ally,
	Enemy,
	Friend,
	Infection,
	First = Ally,
}
