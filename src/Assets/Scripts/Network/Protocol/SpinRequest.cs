using System;

namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    /// Request for methods <see cref="Commands.Spin"/> or <see cref="Commands.FreeSpin"/> to Get Spin combination.
    /// </summary>
    [Serializable]
    public class SpinRequest : BaseGameRequest
    {           
        public string betPerLine;
        public string pricePerLine;
        public string winMultiplier;
    }
}
