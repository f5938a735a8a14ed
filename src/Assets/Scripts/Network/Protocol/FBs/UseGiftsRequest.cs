/*
 * Request and reply shapes for using gifts. The request names a user and lists gift ids. The reply
 * returns coins, freeSpins and a remainReceivedGifts array.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Network.Protocol.FBs {
[Serializable]
public sealed class UseGiftsRequest {
    public string userName;
    public string userId;
    public string[] giftIds;
}

public class UseGiftsResponse
{
    public float coins;
    public int freeSpins;
    public ReceivedGift[] remainReceivedGifts;
}
}
