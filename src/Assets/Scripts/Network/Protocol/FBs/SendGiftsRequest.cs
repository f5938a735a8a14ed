/*
 * Field-only reply for sending a gift: a status string and a long timeTillReady.
 */
namespace Assets.Scripts.Network.Protocol.FBs {
using UnityEngine;


public class SendGiftsResponse
{
    public SendGiftResult result;
}

public class SendGiftResult
{
    public string status;
    public long timeTillReady;
}
}
