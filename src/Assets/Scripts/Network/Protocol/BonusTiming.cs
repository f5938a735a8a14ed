/*
 * Field-only types for a named bonus's timeout, period and reward, and for one reward step whose
 * type comes from SpinResult.MiniGameResultType.
 */
namespace Assets.Scripts.Network.Protocol
{
    public class BonusTiming
    {
        public string bonusName;
        public int timeout;
        public string giveOutRule;
        public int period;
        public RewardInfo reward;
    }

    public class BonusRewardDescription
    {
        public SpinResult.MiniGameResultType type;
        public int count;
        public int defBetMult;
        public int adsMultiplier;
    }
}
