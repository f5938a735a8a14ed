using System;

namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    /// Request for method <see cref="Commands.IAPStartPurchase"/> to start purchase.
    /// </summary>
    [Serializable]
    public class StartPurchaseRequest : BaseRequest
    {
        public string skuId;
        public int skuIndex;
        public string offerName;
    }
}
