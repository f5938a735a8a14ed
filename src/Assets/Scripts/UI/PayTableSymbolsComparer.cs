/*
 * Orders pay table symbols by the sum of their sequence multipliers, highest first, so a list sort
 * puts the best payers at the front; equal sums compare as equal.
 */
using Assets.Scripts.Network.Protocol;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.UI
{
    public class PayTableSymbolsComparer : IComparer<PayTableSymbolData>
    {
        public int Compare(PayTableSymbolData symbolOne, PayTableSymbolData symbolTwo)
        {
            var multiplierSum1 = symbolOne.sequences.Sum(s => s.multiplier);
            var multiplierSum2 = symbolTwo.sequences.Sum(s => s.multiplier);
            if (multiplierSum1 == multiplierSum2)
            {
                return 0;
            }
            // Sums 80 and 30 give -1, so the first symbol sorts earlier.
            if (multiplierSum1 > multiplierSum2)
            {
                return -1;
            }
            if (multiplierSum1 < multiplierSum2)
            {
                return 1;
            }
            return 0;
        }
    }
}
