using System;

namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    ///  Request for method <see cref="Commands.IAPCancelPurchase"/> to cancel purchase.
    /// </summary>
    [Serializable]
    public class CancelPurchaseRequest : BaseRequest
    {
        public string purchaseId;
    }
}
