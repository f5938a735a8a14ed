/*
 * Static fields hold mini-game results as global mutable state. Any code can read or overwrite
 * them, and each value stays until something replaces it, since nothing here resets them.
 */
using Assets.Scripts.Network.Protocol;

namespace Assets.Scripts.Components.MiniGames
{
    public static class MiniGameSharedData
    {
        public static float WinValue;
        public static SpinResult.MiniGameResultType WinType;
        public static SpinResult.MiniGameType MiniGameType;
        public static bool SkipMiniGame;
        public static int WinSymbolsCount;
        public static string PrizeCoinsId;
        public static bool NeedRequestFreeSpins;
        public static BonusGamePayouts CollectGamePayouts;
        public static float CollectGameCoins;
    }
}
