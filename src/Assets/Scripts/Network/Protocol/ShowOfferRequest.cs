namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    /// Request for method <see cref="Commands.ShowOffer"/> get data for show Offer.
    /// </summary>
    public class ShowOfferRequest
    {
        public string userName;
        public string offerName;
        public string sessionId;
        public string userId;
    }
}
