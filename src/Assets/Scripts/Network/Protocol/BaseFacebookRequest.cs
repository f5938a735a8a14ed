using System;

namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    /// Request for method <see cref="Commands.SocialAccount"/> to send user account data with sosial account.
    /// </summary>
    [Serializable]
    public class BaseFacebookRequest : SocialAccountRequest
    {
        public string userId;
    }
}
