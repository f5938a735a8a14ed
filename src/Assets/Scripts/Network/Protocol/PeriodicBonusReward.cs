/*
 * Field-only reply wrapping RewardInfo, which holds current and next indices and a sequence of
 * BonusRewardDescription steps.
 */
namespace Assets.Scripts.Network.Protocol
{
    public class PeriodicBonusReward
    {
        public RewardInfo reward;
    }

    public class RewardInfo
    {
        public int currentIndex;
        public int nextIndex;
        public BonusRewardDescription[] sequence;
    }
}
