namespace Assets.Scripts.Network.Protocol.IAPs
{
    /// <summary>
    /// Request for method <see cref="Commands.IAPVerifyPurchase"/> to verify purchase.
    /// </summary>
    public class VerifyPurchaseRequest
    {
        public class PayloadGoogle
        {
            public string type;
            /// <summary>
            /// The receipt token that was saved under "ReceptId_" plus the sku ID.
            /// </summary>
            public string token; // receptId
            /// <summary>
            /// The Android package name the receipt was issued for.
            /// </summary>
            public string packageName; // android package
        }
        
        public class VerifyPurchase
        {
            public string userName;
            public string purchaseId;
            public PayloadGoogle payload;
        }
    }
}
