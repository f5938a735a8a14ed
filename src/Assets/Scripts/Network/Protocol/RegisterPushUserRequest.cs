using System;

namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    /// Request for method <see cref="Commands.RegisterUser"/> to register your user for push notifications.
    /// </summary>
    [Serializable]
    public class RegisterPushUserRequest : BaseRequest
    {
        public string pushPlayerId;
    }
}
