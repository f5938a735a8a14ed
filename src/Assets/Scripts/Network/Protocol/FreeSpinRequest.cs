using System;

namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    /// Request for method <see cref="Commands.GetFreeSpins"/> to Get FreeSpins.
    /// </summary>
    [Serializable]
    public class FreeSpinRequest : BaseGameRequest
    {
        public string portionId;
    }
}
