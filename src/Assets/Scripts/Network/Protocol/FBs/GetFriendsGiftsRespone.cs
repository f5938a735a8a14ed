/*
 * Field-only gift types: a reply listing ReceivedGift entries, each with an id and a GiftSender,
 * and a GiftCooldown giving a user's timeTillReady as a long.
 */
namespace Assets.Scripts.Network.Protocol.FBs {
using UnityEngine;


public class GetReceivedGiftsRespone
{
    public ReceivedGift[] receivedGifts;
}

public class ReceivedGift
{
    public string id;
    public GiftSender sender;
}

public class GiftSender
{
    public string userId;
    public string name;
    public string picture;
}

public class GiftCooldown
{
    public string userId;
    public long timeTillReady;
}
}
