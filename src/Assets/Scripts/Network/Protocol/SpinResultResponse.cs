/*
 * Describes spin outcomes as data. SpinResult carries the win, symbol positions, lines,
 * anticipation, special actions, experience, free-spin portions, a level prize, stickers, strips,
 * bonus progress, a bonus prize and symbol groups. The two reply types wrap it under spinResult or
 * freeSpinResult. Nested enums name special actions, mini-game result types and mini-game types.
 * Only Position has a method, an equality that looks at the grid cell alone.
 */
using System.Collections.Generic;


namespace Assets.Scripts.Network.Protocol
{
    public class SpinResultResponse
    {
        public SpinResult spinResult;
    }

    public class FreeSpinResultResponse
    {
        public SpinResult freeSpinResult;
    }

    public class SpinResult
    {
        public enum SpecialAction
        {
            runFreeSpins,
            runBonusGame,
            runAnimation
        }

        public enum MiniGameResultType
        {
            animation,
            freespins,
            coins,
            none
        }

        /// <summary>
        /// ScreenObjectsSwitcher compares GameObject names against these member names, so renaming
        /// a member changes which objects it matches.
        /// </summary>
        public enum MiniGameType
        {
            ChooseOne,
            Match3,
            UntilItStop,
            TwoMultiplier,
            CollectBonus
        }

        public class Position
        {
            public int symbol;
            public int placeholder;
            public int column;
            public int row;

            /// <summary>
            /// Two Positions are equal when row and column match; symbol and placeholder are
            /// ignored. A null argument returns false, and an argument of another type makes the
            /// cast throw InvalidCastException. List methods such as Contains and IndexOf on
            /// symbolPositions or stickers rely on this equality.
            /// </summary>
            public override bool Equals(object obj)
            {
                Position second = (Position)obj;
                if (second == null) return false;
                return this.row == second.row && this.column == second.column;
            }
        }

        public class Line
        {
            public int[] positions;
            public int count;
            public int symbol;
        }

        public class SpecialData
        {
            public SpecialAction action;
            public Position[] positions;
            public Prize prize;
        }

        public class Prize
        {
            public int count;
            public int current_bet_mult;
            public MiniGameResultType type;
            public float win_mult;
            public float weight;
            public string prizecoinsId;
            public string text;

        }

        /// <summary>
        /// A struct holding a list reference: a default ReelData has symbols null, and copies share
        /// one list.
        /// </summary>
        public struct ReelData
        {
            public List<int> symbols;
        }

        public float win;
        public List<Position> symbolPositions;
        public Line[] lines;
        public AnticipationData anticipation;
        public List<SpecialData> specials;
        public float usedBet;
        public float experience;
        public List<FreeSpinPortion> portions;
        public NewLevelPrize newLevelPrize;
        public List<Position> stickers;
        public StripsInfo stripsInfo;
        public BonusGameProgress bonusProgress;
        public BonusGamePrize bonusPrize;
        public List<SymbolGroup> symbolGroups;
    }

    public class AnticipationData
    {
        public bool[] columns;
        public bool success;
    }

    public class NewLevelPrize
    {
        public int previousLevelIndex;
        public int currentLevelIndex;
        /// <summary>
        /// basePrize and adsPrize each pair a prize coins sum with its id, and adsMultiplier is a
        /// separate int.
        /// </summary>
        public PrizeCoinsEntry basePrize;
        public PrizeCoinsEntry adsPrize;
        public int adsMultiplier;
    }

    public class PrizeCoinsEntry
    {
        public float prizecoinsSum;
        public string prizecoinsId;
    }

    public class SymbolGroup
    {
        public string id;
        public List<SpinResult.Position> positions;
    }
}
