using System;

namespace Assets.Scripts.Network.Protocol
{
    /// <summary>
    /// Base request action.
    /// </summary>
    [Serializable]
    public class BaseRequest
    {
        // User Name
        public string userName;

        public BaseRequest()
        {
            // A request built before the user name is set carries that earlier value.
            userName = SharedData.UserName;
        }
    }
}
