/*
 * Field-only reply for preparing a game. StripsInfo lists strips by id with Symbol replacements,
 * plus placeholder Symbols, symbol group ids and a pinned int array. Each Symbol pairs a symbol
 * value with an index. SpinResult reuses StripsInfo and BonusGameProgress.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Network.Protocol
{
    public class PrepareGameResponse
    {
        public StripsInfo stripsInfo;
        public BonusGameProgress bonusProgress;
    }

    public class StripsInfo
    {
        public List<StripInfo> strips;
        public List<Symbol> placeholders;
        public List<string> symbolGroups;
        public int[] pinned;
    }

    public class StripInfo
    {
        public string id;
        public List<Symbol> replacements;
    }

    public class Symbol
    {
        public int symbol;
        public int index;
    }
}
