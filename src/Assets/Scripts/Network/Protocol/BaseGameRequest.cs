/*
 * Request base that adds the current theme id as the game name.
 */
using System;

namespace Assets.Scripts.Network.Protocol
{
    [Serializable]
    public class BaseGameRequest : BaseRequest
    {
        public string gameName;

        public BaseGameRequest()
        {
            gameName = SharedData.ThemeId;
        }
    }
}
