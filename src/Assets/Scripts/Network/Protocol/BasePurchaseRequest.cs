using System;

namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    /// Base request for purchase with UnityIAP
    /// </summary>

    [Serializable]
    public class BasePurchaseRequest : BaseRequest
    {
        public string purchaseId;
    }
}
