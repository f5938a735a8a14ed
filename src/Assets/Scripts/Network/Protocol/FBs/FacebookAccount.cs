/*
 * Field-only account record with user data, GiftCooldown entries and ReceivedGift entries.
 */
namespace Assets.Scripts.Network.Protocol.FBs {
public class FacebookAccount

{
    public string userId;
    public string name;
    public string picture;
    public GiftCooldown[] giftCooldowns;
    public ReceivedGift[] receivedGifts;
}

}
