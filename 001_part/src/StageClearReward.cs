public class StageClearReward
{
}
