/*
 * Field-only reply carrying a balance and an experience value as floats.
 */
namespace Assets.Scripts.Network.Protocol
{
    public class BalanceAndExpResponse
    {
        public float balance;
        public float experience;
    }
}
