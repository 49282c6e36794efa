public class BattleResult
{
}
