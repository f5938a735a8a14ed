/*
 * Field-only reply wrapping a list of BonusTiming entries.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Network.Protocol
{
    public class PeriodicBonusTiming
    {
        public List<BonusTiming> timings;
    }

}
