using System;

namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    /// Request for method <see cref="Commands.SocialAccount"/> to send user account data with facebook token.
    /// </summary>
    [Serializable]
    public class SocialAccountRequest : BaseRequest
    {
        public string token;
    }
}
