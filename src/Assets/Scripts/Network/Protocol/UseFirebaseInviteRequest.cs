using System;

namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    /// Request for method <see cref="Commands.UseFirebaseInvite"/> to send firebase (shot)token.
    /// </summary>
    [Serializable]
    public class UseFirebaseInviteRequest : BaseRequest
    {
        public string token;       
    }
}
