/*
 * Field-only types: a reply listing PurchaseData, each naming an offer, an SKU id, an SKU index
 * and a purchase state as strings.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Network.Protocol.IAPs {
public class IncompleteStatesRespone
{
    public List<PurchaseData> incompletePurchases;
}

    public class PurchaseData
    {
        public string offerName;
        public string skuId;
        /// <summary>
        /// skuIndex is a string here but an int in VerifyPurchaseData.
        /// </summary>
        public string skuIndex;
        public string PurchaseState;
    }
}
