/*
 * Declares three field-only reply types. AggregatedGamesInfo gathers lists of game names,
 * GameStatus, GameConfig and FreeSpinsStatusData, plus two URL strings. BalanceExperience holds
 * two floats, and FreeSpinsStatusData groups FreeSpinPortion entries under a gameName.
 */
using System.Collections.Generic;


namespace Assets.Scripts.Network.Protocol
{
    public class AggregatedGamesInfo
    {
        public List<string> names;
        public List<GameStatus> statuses;
        public List<GameConfig> configs;
        public List<FreeSpinsStatusData> freespins;
        public string resourcesUrl;
        public string iconsLocalUrl;
    }

    public class BalanceExperience
    {
        public float balance;
        public float experience;
    }

    public class FreeSpinsStatusData
    {
        public string gameName;
        public List<FreeSpinPortion> portions;
    }
}
