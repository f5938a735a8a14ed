/*
 * Field-only reply wrapping a list of FreeSpinPortion entries.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Network.Protocol
{
    public class FreeSpinDataResponse
    {
        public List<FreeSpinPortion> portions;
    }
}
