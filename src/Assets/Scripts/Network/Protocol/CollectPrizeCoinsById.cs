/*
 * Field-only reply holding a boolean status and a float prize sum.
 */
namespace Assets.Scripts.Network.Protocol
{
    public class CollectPrizeCoinsById
    {
        public bool status;
        public float prizeSum;
    }
}
