/*
 * Field-only reply wrapping VerifyPurchaseData with an SKU id, an int SKU index and a verification
 * string.
 */
namespace Assets.Scripts.Network.Protocol.IAPs {
public class VerifyPurchaseRespone
{
    public VerifyPurchaseData purchase;
}

public class VerifyPurchaseData
{
    public string skuId;
    public int skuIndex;
    public string purchaseVerification;
}
}
