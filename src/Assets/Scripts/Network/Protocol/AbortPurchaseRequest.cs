using System;

namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    /// Request for method <see cref="Commands.IAPAbortPurchase"/> to abort purchase.
    /// </summary>
    [Serializable]
    public class AbortPurchaseRequest : CancelPurchaseRequest
    {
        public string abortReason;
    }
}
