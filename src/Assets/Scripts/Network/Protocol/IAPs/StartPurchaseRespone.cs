/*
 * Field-only reply carrying a single purchaseId string.
 */
namespace Assets.Scripts.Network.Protocol.IAPs
{
    public class StartPurchaseRespone
    {
        public string purchaseId;
    }
}
