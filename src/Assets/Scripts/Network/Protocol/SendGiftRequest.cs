using System;
using UnityEngine.Events;

namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    /// Request for method <see cref="Commands.SendGift"/> to send gift.
    /// </summary>
    [Serializable]
    public sealed class SendGiftRequest : BaseRequest
    {
        public string userId;
        public string friendId;
    }
 }
