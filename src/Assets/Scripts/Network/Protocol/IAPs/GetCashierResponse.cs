/*
 * Field-only reply wrapping an array of SKUData entries.
 */
namespace Assets.Scripts.Network.Protocol.IAPs
{
    public class GetCashierResponse
    {
        public SKUData[] skus;
    }
}
