/*
 * Field-only level table: LevelConfig entries each hold a name, a long needed experience, a bets
 * array, a defaultBetIndex and an int reach prize.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Network.Protocol
{
    public class LevelsConfig
    {
        public List<LevelConfig> levels;
    }

    public class LevelConfig
    {
        public string name;
        public long needed_experience;
        public float[] bets;
        public int defaultBetIndex;
        public int reachPrizeInCoins;
    }
}
