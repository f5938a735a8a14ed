/*
 * Field-only reply giving a validity flag, an offer name and a long timeToLive.
 */
namespace Assets.Scripts.Network.Protocol.IAPs
{
    public class ShowOfferResponse
    {
        public bool valid;
        public string offerName;
        public long timeToLive;
    }
}
