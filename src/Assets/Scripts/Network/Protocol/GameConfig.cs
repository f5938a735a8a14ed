/*
 * Describes one game's setup as field-only data. GameConfig gathers grid size, a visual pack,
 * symbol strips, win lines, a mini-game config, win type values, a pay table, special wins, an
 * ante bet, symbol groups and an available-symbol list. Nested pieces reuse outside types:
 * MiniGameConfig for the bonus game, and SpinResult.Prize inside each WinSpecialPrize. Each
 * SymbolsGroupdata places one symbol by giving a start and count over reels and another over
 * symbols.
 */
using System.Collections.Generic;


namespace Assets.Scripts.Network.Protocol
{
    public class GameConfig
    {
        public Size size;
        public VisualPack visualPack;
        public List<Strip> strips;
        public List<int[]> winLines;
        public MiniGameConfig bonusGame;
        public WinTypesConfig winRateForTypes;
        public PayTableCofig paytable;
        public List<WinSpecial> winSpecials;
        public float anteBet;
        public List<SymbolsGroupdata> symbolGroups;
        /// <summary>
        /// Under FullSerializer's default naming, the JSON key is this exact spelling, including
        /// the capital A.
        /// </summary>
        public List<int> AvaibleSymbols;
    }

    public class SymbolsGroupdata
    {
        /// <summary>
        /// Indices is a struct, so copying reelIndices copies both numbers, and a default Indices
        /// has start 0 and count 0.
        /// </summary>
        public struct Indices
        {
            public int start;
            public int count;
        }

        public class SymbolsGroupLocation
        {
            public Indices reelIndices;
            public Indices symbolIndices;
        }
        public string id;
        public int symbol;
        public SymbolsGroupLocation location;
    }

    public class Strip
    {
        public string id;
        public int[] symbols;
    }

    public class WinTypesConfig
    {
        public int bigWinValue;
        public int megaWinValue;
        public int extraWinValue;
    }

    public class Size
    {
        public int rows;
        public int cols;
    }
    public class PayTableCofig
    {
            public List<PayTableSymbolData> symbols;
            public List<PayTableText> texts;
    }
    public class PayTableText
    {
        public string slot;
        public string icon;
        public string header;
        public string content;
    }

    public class PayTableSymbolData
    {
        public int symbol;
        public string type;
        public int winLineMultiplier;
        /// <summary>
        /// Each PayTableWinSequence pairs a length with a multiplier, and one symbol may list
        /// several.
        /// </summary>
        public PayTableWinSequence[] sequences;
        public string text;
    }

    public class PayTableWinSequence
    {
        public int length;
        public int multiplier;
    }

    public class VisualPack
    {
        public string localUrl;
        public uint version;
    }

    public class WinSpecial
    {
        public string symbolType;
        public List<WinSpecialPrize> prizes;
    }

    public class WinSpecialPrize
    {
        public int count;
        /// <summary>
        /// values reuses the Prize class nested in SpinResult.
        /// </summary>
        public List<SpinResult.Prize> values;
    }
}
