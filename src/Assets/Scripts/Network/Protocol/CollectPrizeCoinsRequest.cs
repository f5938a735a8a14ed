using System;

namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    /// Request for method <see cref="Commands.GetPrizecoins"/> to collect PrizecCoins.
    /// </summary>    
    [Serializable]
    public class CollectPrizeCoinsRequest : BaseRequest
    {
        public string prizecoinsId;
    }
}
