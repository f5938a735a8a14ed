/*
 * Field-only mini-game setup: a visual pack, a type from SpinResult.MiniGameType, and reason data.
 * The reason data has min and max target coins, weighted multipliers and MultiplierBonusGamePayout
 * entries.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Network.Protocol
{
    public class MiniGameConfig
    {
        public VisualPack visualPack;
        public SpinResult.MiniGameType type;
        public BonusGameReasonData reason;
    }

    public class BonusGameReasonData
    {
        public string type;
        public float minTargetCoins;
        public float maxTargetCoins;
        public List<WeightedMultiplier> multipliers;
        public List<MultiplierBonusGamePayout> payouts;
    }

    public class WeightedMultiplier
    {
        public float weight;
        public float multiplier;
    }
}
